/*
 * Code-behind for the metric statistics grid. It follows its MainViewModel DataContext so that it
 * can answer the view model's requests for the grid control. When the grid loads, its saved
 * customizations are handed to the view model as the default layout.
 */
namespace PLMPerformanceAnalytics.Views
{
	using System.Windows.Controls;
    using Infragistics.Windows.DataPresenter;
    using PLMPerformanceAnalytics.ViewModels;

	/// <summary>
	/// Interaction logic for MetricStatisticsView.xaml
	/// </summary>
	public partial class MetricStatisticsView : UserControl
    {
        public MetricStatisticsView()
		{
            // Hooked before InitializeComponent, so every DataContext change from then on is seen.
            this.DataContextChanged += this.OnDataContextChanged;
            this.InitializeComponent();
        }

        private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Unhooks from the previous view model so that it stops receiving this view's grid.
            if (e.OldValue is MainViewModel oldViewModel)
                oldViewModel.RequestingStatisticsXamDataGrid -= this.ViewModelOnRequestingStatisticsXamDataGrid;
            if (e.NewValue is MainViewModel newViewModel)
                newViewModel.RequestingStatisticsXamDataGrid += this.ViewModelOnRequestingStatisticsXamDataGrid;
        }

        private void ViewModelOnRequestingStatisticsXamDataGrid(object sender, MainViewModel.RequestingXamDataGridEventArgs e)
        {
            // The view model's request is answered by filling the event args with this view's
            // grid.
            e.XamDataGrid = this.MetricStatisticsXamDataGrid;
        }

        private void MetricStatisticsXamDataGrid_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (DataContext is not MainViewModel viewModel)
                return;
            // Captured when the grid first loads, before the user changes anything, so the view
            // model keeps the starting layout.
            var xmlString = this.MetricStatisticsXamDataGrid.SaveCustomizations(true);
            viewModel.DefaultMetricsStatisticsGridLayoutXml = xmlString;
        }
    }
}
