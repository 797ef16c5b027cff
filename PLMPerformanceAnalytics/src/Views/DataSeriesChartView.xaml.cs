/*
 * Lets the main view model get the zoom-and-pan behavior attached to this view's chart. The
 * constructor registers a handler for the view model's request event through a
 * DataContextSubscriber. The handler answers each request by writing that behavior into the event
 * arguments.
 */
using System.Windows.Controls;

namespace PLMPerformanceAnalytics.Views;

using System.Linq;
using System.Windows;

using Behaviors;

using Valsalor.Library.Extensions.Wpf;

using ViewModels;

/// <summary>
/// Interaction logic for DataSeriesChartView.xaml
/// </summary>
public partial class DataSeriesChartView : UserControl
{
    /// <summary>
    /// Holds the subscriber built in the constructor, so it stays referenced for as long as the
    /// view exists.
    /// </summary>
    private readonly DataContextSubscriber dataContextSubscriber;
    

    /// <summary>
    /// Initializes a new instance of the <see cref="DataSeriesChartView"/> class.
    /// </summary>
    public DataSeriesChartView()
    {
        // The first callback attaches the request handler to a MainViewModel and the second
        // detaches it again.
        this.dataContextSubscriber = DataContextSubscriber
            .CreateFor<DataSeriesChartView, MainViewModel>
            (
                this
                , (view
                    , viewModel) =>
                {
                    viewModel.XamDataChartZoomAndPanBehaviorRequestFromMainChartView += view.XamDataChartZoomAndPanBehaviorRequestHandler;
                }
                , (view
                    , viewModel) =>
                {
                    viewModel.XamDataChartZoomAndPanBehaviorRequestFromMainChartView -= view.XamDataChartZoomAndPanBehaviorRequestHandler;
                }
            );

        this.InitializeComponent();
    }

    private void XamDataChartZoomAndPanBehaviorRequestHandler
        (
            object? sender
            , MainViewModel.RequestXamDataChartZoomAndPanBehaviorEventArgs e
        )
    {
        // Looks up the behaviors attached to the XamDataChart element. If none of them is a
        // XamDataChartZoomAndPanBehavior, FirstOrDefault leaves the requested behavior null, and
        // the requester has to cope with that.
        var behaviors = Microsoft.Xaml.Behaviors.Interaction.GetBehaviors(XamDataChart);
        e.RequestedBehavior = behaviors.OfType<XamDataChartZoomAndPanBehavior>().FirstOrDefault();
    } // XamDataChartZoomAndPanBehaviorRequestHandler(object?, MainViewModel.RequestXamDataChartZoomAndPanBehaviorEventArgs)
} // DataSeriesChartView
