/*
 * Makes a right-clicked row the grid's ActiveRecord before the grid handles the click. The handler
 * walks from the clicked element up to its DataRecordPresenter and ignores clicks outside a row or
 * on records without a data item. The event is not marked handled, so later right-click handling
 * still runs.
 */
using System.Windows;
using System.Windows.Input;
using Catel.Windows.Interactivity;
using GongSolutions.Wpf.DragDrop.Utilities;
using Infragistics.Windows.DataPresenter;

namespace PLMPerformanceAnalytics.Behaviors
{
    public class XamDataGridSetActiveRecordOnRightClickBehavior : BehaviorBase<XamDataGrid>
    {
        protected override void Initialize()
        {
            AssociatedObject.PreviewMouseRightButtonDown += PreviewMouseRightButtonDownHandler;
        }

        protected override void Uninitialize()
        {
            AssociatedObject.PreviewMouseRightButtonDown -= PreviewMouseRightButtonDownHandler;
        }

        private void PreviewMouseRightButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            if (!(e.OriginalSource is DependencyObject original))
                return;

                // GetVisualAncestor walks up the visual tree from the clicked element to the row
                // presenter that contains it.
                var recordPresenter = original.GetVisualAncestor<DataRecordPresenter>();
                if (recordPresenter == null)
                    return;

                var record = recordPresenter.Record as DataRecord;
                if (record?.DataItem == null)
                    return;

                AssociatedObject.ActiveRecord = record;
        }
    }
}
