/*
 * Adds keyboard shortcuts to a XamDataGrid through PreviewKeyDown. Space changes
 * IsSelectedAsActive on the selected row view models, Ctrl+A selects all filtered-in records, and
 * Escape clears the selection. Each helper returns false while the active cell is in edit mode, so
 * the key is left to the editor. Otherwise the key is marked handled and the grid does not process
 * it further.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Catel.Windows.Interactivity;
using Infragistics.Windows.DataPresenter;

namespace PLMPerformanceAnalytics.Behaviors
{
    using ViewModels;

    public class StatisticsGridSelectAndActivateRowsByKeys : BehaviorBase<XamDataGrid>
    {
        protected override void Initialize()
        {
            AssociatedObject.PreviewKeyDown += AssociatedObjectOnPreviewKeyDown;
        }

        protected override void Uninitialize()
        {
            AssociatedObject.PreviewKeyDown -= AssociatedObjectOnPreviewKeyDown;
        }

        private void AssociatedObjectOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space-Key
            if (e.Key == Key.Space)
            {
                // PreviewKeyDown runs before the grid handles the key, so setting Handled here
                // stops the grid's own Space handling.
                if (ActivateRecordsBySpaceKey())
                {
                    e.Handled = true;
                    return;
                }
            }

            // CTRL + A 
            if (e.Key == Key.A)
            {
                // Either Ctrl key counts for Ctrl+A.
                if (Keyboard.IsKeyDown(Key.LeftCtrl)
                    || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (SelectAllRows())
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }

            if (e.Key == Key.Escape)
            {
                if (UnSelectAllRows())
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        private bool ActivateRecordsBySpaceKey()
        {
            var activeCell = AssociatedObject.ActiveCell;
            if (activeCell?.IsInEditMode == true)
                return false;

            var selectedViewModels = AssociatedObject.SelectedItems.Records.OfType<DataRecord>().Select(x => x.DataItem).OfType<MetricStatisticsRowViewModel>() ?? Array.Empty<MetricStatisticsRowViewModel>() ;

            foreach (var selectedViewModel in selectedViewModels)
            {
                // Only the left modifiers are checked. Left Ctrl clears the flag on every selected
                // row, Left Shift sets it, and any other case toggles each row separately, so a
                // mixed selection stays mixed after being inverted.
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    selectedViewModel.VisualState.IsSelectedAsActive = false;
                }
                else if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    selectedViewModel.VisualState.IsSelectedAsActive = true;
                }
                else
                {
                    selectedViewModel.VisualState.IsSelectedAsActive = !selectedViewModel.VisualState.IsSelectedAsActive;
                }
            }

            // Returns true even when nothing is selected, so outside edit mode Space is always
            // consumed.
            return true;
        }

        private bool SelectAllRows()
        {
            var activeCell = AssociatedObject.ActiveCell;
            if (activeCell?.IsInEditMode == true)
                return false;

            // Takes only the records that pass the current filter, and materializes them before
            // the selection is cleared.
            var records = AssociatedObject.RecordManager.GetFilteredInDataRecords().Cast<Record>().ToArray();
            AssociatedObject.SelectedItems.Records.Clear();
            AssociatedObject.SelectedItems.Records.AddRange(records);
            return true;
        }

        private bool UnSelectAllRows()
        {
            var activeCell = AssociatedObject.ActiveCell;
            if (activeCell?.IsInEditMode == true)
                return false;

            AssociatedObject.SelectedItems.Records.Clear();
            return true;
        }
    }
}
