/*
 * After the grid sorts, writes each row's display position into RuntimeSortOrder and raises the
 * sort-order notification. This keeps the numbers that the drag-and-drop reordering reads in line
 * with what the user sees.
 */
using System.Linq;
using Catel.Windows.Interactivity;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;

namespace PLMPerformanceAnalytics.Behaviors
{
    using ViewModels;

    public class StatisticsGridSynchronizeSortOrderToViewModel : BehaviorBase<XamDataGrid>
    {
        protected override void Initialize()
        {
            AssociatedObject.Sorted += OnGridSorted;
        }

        protected override void Uninitialize()
        {
            AssociatedObject.Sorted -= OnGridSorted;
        }

        private void OnGridSorted(object sender, SortedEventArgs e)
        {
            // Takes the records in their sorted order and drops anything that is not a DataRecord
            // holding a MetricStatisticsRowViewModel, so the numbers are contiguous from 0.
            var sorted = AssociatedObject.Records.Select(r => (r as DataRecord)?.DataItem as MetricStatisticsRowViewModel).Where(x => x != null).ToList();

            var i = 0;
            foreach (var viewModel in sorted)
            {
                if (viewModel != null)
                    viewModel.VisualState.RuntimeSortOrder = i++;
            }

            // The DataContext must be a MainViewModel or the cast throws.
            var mainViewModel = (MainViewModel)AssociatedObject.DataContext;
            mainViewModel.ContentViewModel.MetricDataSeriesNotificationSource.OnSortOrderChanged();
        }
    }
}
