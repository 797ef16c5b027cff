/*
 * Backs one chart panel by pulling data views from the shared content view model, filtered by the
 * metric kinds the panel is built with. The constructor subscribes to the content view model. When
 * the selected averages specification changes, the panel re-raises that change along with its
 * averages view, so bindings fetch again. The series view is built on first read and then cached.
 * The averages view is requested anew on every read.
 */
using PLMPerformanceAnalytics.Behaviors;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model.Configuration;
using System.ComponentModel;
using System.Linq;

namespace PLMPerformanceAnalytics.ViewModels
{
    public class MainChartViewModelDataContextProxy : DataContextProxyBehavior<MainChartViewModel>
    {
    }

    public class MainChartViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// These kinds select the series the panel shows, and whether it counts as the first panel.
        /// </summary>
        private readonly MetricKind[] forMetricKinds;

        private ICollectionView metricDataSeriesView;
        private ICollectionView averagesChartDataView;

        public MainChartViewModel(MainViewModel mainViewModel, MetricKind[] forMetricKinds, string customTitle=null, bool showEvents=true)
        {
            MainViewModel = mainViewModel;
            this.forMetricKinds = forMetricKinds;
            this.customTitle = customTitle;
            this.showEvents = showEvents;
            mainViewModel.ContentViewModel.PropertyChanged += ContentViewModel_PropertyChanged;
        }

        private void ContentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The literal must match the name the content view model raises; any other property
            // change is ignored.
            if (e.PropertyName == "SelectedResultValueSpecificationForAveragesChartData")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(e.PropertyName));
                // Raising this name makes bindings call the getter again, which asks the content
                // view model for a view using the new specification.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AveragesChartDataCollectionView)));
            }
        }

        internal MetricKind[] ForMetricKinds => forMetricKinds;

        public MainViewModel MainViewModel { get; }

        /// <summary>
        /// The first read creates the view and later reads return the same instance, so the series
        /// filter is fixed by the kinds given at construction.
        /// </summary>
        public ICollectionView MetricDataSeriesCollectionView
            => metricDataSeriesView ?? (metricDataSeriesView = MainViewModel.ContentViewModel.GetMetricDataSeriesCollectionView(forMetricKinds));
        public ICollectionView AveragesChartDataCollectionView
        {
            get
            {
                var resultValueSpecification = Is1stPanel ? MainViewModel.ContentViewModel.SelectedResultValueSpecificationForAveragesChartData : GetPingResultValueSpecification();
                // Nothing is cached here: each read builds a view from whichever specification
                // applies at that moment.
                return averagesChartDataView = MainViewModel.ContentViewModel.GetAveragesChartDataCollectionView(forMetricKinds, resultValueSpecification);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Applies the same choice as the averages view, so a binding to this property matches the
        /// data shown.
        /// </summary>
        public ResultValueSpecification SelectedResultValueSpecificationForAveragesChartData
        {
            get
            {
                if (Is1stPanel)
                {
                    return MainViewModel.ContentViewModel.SelectedResultValueSpecificationForAveragesChartData;
                }
                else
                {
                    return GetPingResultValueSpecification();
                }
            }
        }

        /// <summary>
        /// A panel counts as the first one only when its metric kinds include Performance; every other
        /// panel falls back to the ping specification.
        /// </summary>
        private bool Is1stPanel => forMetricKinds.Any(x => x == MetricKind.Performance);
        private bool Is2ndPanel => !Is1stPanel;
        /// <summary>
        /// Takes the first enabled Ping series; if none is enabled, the result is null and
        /// the averages are requested with a null specification.
        /// </summary>
        private ResultValueSpecification GetPingResultValueSpecification()
            => All.MetricSeries.Entities.Where(x => x.MetricIsEnabledToView).Where(x => x.MetricKind == MetricKind.Ping).Select(x => x.ResultValueSpecification).FirstOrDefault();

        private readonly string customTitle;
        public string CustomTitle => customTitle;
        /// <summary>
        /// A null or empty title both count as no custom title.
        /// </summary>
        public bool HasCustomTitle => !string.IsNullOrEmpty(customTitle);

        private readonly bool showEvents;
        public bool ShowEvents => showEvents;
        /// <summary>
        /// When events are turned off, bindings receive null instead of the shared events view.
        /// </summary>
        public ICollectionView EventsCollectionView => showEvents ? MainViewModel.ContentViewModel.EventsCollectionView : null;
    }
}
