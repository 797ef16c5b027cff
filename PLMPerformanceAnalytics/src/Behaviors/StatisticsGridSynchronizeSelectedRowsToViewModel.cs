/*
 * On every selection change, copies the grid's selection into IsSelected on each row view model
 * and then tells the notification source that the selection changed. All records are visited, so
 * rows that were deselected are reset to false as well.
 */
using System.Linq;
using Catel.Windows.Interactivity;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

namespace PLMPerformanceAnalytics.Behaviors
{
    using ViewModels;

    public class StatisticsGridSynchronizeSelectedRowsToViewModel : BehaviorBase<XamDataGrid>
    {
        protected override void Initialize()
        {
            AssociatedObject.SelectedItemsChanged += OnSelectedItemsChanged;
        }

        protected override void Uninitialize()
        {
            AssociatedObject.SelectedItemsChanged -= OnSelectedItemsChanged;
        }

        private void OnSelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            // Rows whose item is not a MetricStatisticsRowViewModel are left out of both lists.
            var allViewModels = AssociatedObject.Records.OfType<DataRecord>().Select(r => r.DataItem).OfType<MetricStatisticsRowViewModel>().ToList();
            var selectedViewModels = AssociatedObject.SelectedItems.Records.OfType<DataRecord>().Select(r => r.DataItem).OfType<MetricStatisticsRowViewModel>().ToList();
            foreach (var viewModel in allViewModels)
            {
                // Contains scans the selected list for every row, so the cost grows with rows
                // times selected rows.
                var isSelected = selectedViewModels.Contains(viewModel);
                viewModel.VisualState.IsSelected = isSelected;
            }

            // The DataContext must be a MainViewModel or the cast throws.
            var mainViewModel = (MainViewModel) AssociatedObject.DataContext;
            mainViewModel.ContentViewModel.MetricDataSeriesNotificationSource
                .OnSelectionChanged();
        }
    }
}
