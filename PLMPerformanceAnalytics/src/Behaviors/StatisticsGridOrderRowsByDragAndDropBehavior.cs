/*
 * Lets the user reorder the rows of a XamDataGrid that holds MetricStatisticsRowViewModel items by
 * dragging the selected rows onto another row. OnAttached stores the grid, records it in a weak
 * table and adds an implicit row style whose Loaded handler makes each DataRecordPresenter a drag
 * source and drop target. Drag start packs the data items of the selected records, and drop
 * rewrites RuntimeSortOrder on every row, re-sorts the grid by that field and notifies the main
 * view model. A static class handler marks left presses on already-selected rows of attached grids
 * as handled, so the grid's own press handling does not reset a multi-row selection before the
 * drag begins.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Catel.Windows.Interactivity;
using Infragistics.DragDrop;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;

namespace PLMPerformanceAnalytics.Behaviors
{
    using ViewModels;

    public class StatisticsGridOrderRowsByDragAndDropBehavior : BehaviorBase<XamDataGrid>
    {
        private DataPresenterBase dataGrid = null;
        /// <summary>
        /// Throws InvalidOperationException when used before OnAttached has set the field.
        /// </summary>
        private DataPresenterBase DataGrid => dataGrid ?? throw new InvalidOperationException($"{nameof(dataGrid)} instance must not be null.");
        /// <summary>
        /// When this is null, OnRecordPresenterLoaded falls back to the "dragTemplate" resource of
        /// the enclosing Window.
        /// </summary>
        public static readonly DependencyProperty DragTemplateProperty = DependencyProperty.Register("DragTemplate", typeof(DataTemplate), typeof(StatisticsGridOrderRowsByDragAndDropBehavior));
        public DataTemplate DragTemplate { get => (DataTemplate) GetValue(DragTemplateProperty); set => SetValue(DragTemplateProperty, value); }
        private static readonly Brush DragOverBrush;
        private static readonly Style DragOverStyle;
        private static readonly ConditionalWeakTable<object, object> AttachedGrids = new();

        static StatisticsGridOrderRowsByDragAndDropBehavior()
        {
            // With StartPoint (0,1) at the bottom and EndPoint (0,0) at the top, offset 0 is the
            // bottom edge. The row is therefore transparent at the bottom and solid DarkGreen over
            // its top quarter (0.75 to 1.0). Freezing makes the stops and the brush read-only, so
            // one static instance can be shared by every row.
            GradientStop end = new GradientStop(Colors.Transparent, 0.0);
            GradientStop middle = new GradientStop(Colors.DarkGreen, 0.75);
            GradientStop start = new GradientStop(Colors.DarkGreen, 1.0);
            end.Freeze();
            middle.Freeze();
            start.Freeze();

            DragOverBrush = new LinearGradientBrush()
            {
                StartPoint = new Point(0, 1),
                EndPoint = new Point(0, 0),
                GradientStops = new GradientStopCollection {end, middle, start}
            };
            DragOverBrush.Freeze();

            // Applied as the DropTargetStyle of each row, so a row gets the green band while rows
            // are dragged over it.
            DragOverStyle = new Style(typeof(DataRecordPresenter));
            DragOverStyle.Setters.Add(new Setter(Control.BackgroundProperty, DragOverBrush));

            // A class handler runs before the grid's own handling of the press. It is registered
            // once and fires for every XamDataGrid in the application, which is why the handler
            // looks the sender up among the grids this behavior is attached to.
            EventManager.RegisterClassHandler(typeof(XamDataGrid), UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(XamDataGrid_MouseLeftButtonDown));
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            dataGrid = AssociatedObject;

            // Held weakly, so the grid and this behavior go with their view.
            AttachedGrids.AddOrUpdate(AssociatedObject, this);

            // A style keyed by its type is applied implicitly to every DataRecordPresenter inside
            // the grid. Its Loaded setter is how each row gets wired for drag and drop.
            Style dataRecordPresenterStyle = new Style(typeof(DataRecordPresenter));
            dataRecordPresenterStyle.Setters.Add(new EventSetter(FrameworkElement.LoadedEvent, new RoutedEventHandler(OnRecordPresenterLoaded)));
            DataGrid.Resources.Add(typeof(DataRecordPresenter), dataRecordPresenterStyle);

            // The grid itself is also made a drop target, but only the Drop handler on the row
            // drag sources reorders anything.
            DropTarget dropTarget = new DropTarget() { IsDropTarget = true };
            DragDropManager.SetDropTarget(DataGrid, dropTarget);
        }

        private void OnRecordPresenterLoaded(object sender, RoutedEventArgs e)
        {
            DataRecordPresenter recordPresenter = sender as DataRecordPresenter;

            // Loaded can fire again for the same presenter, and this check keeps a second
            // DragSource and duplicate handlers off the row.
            if (DragDropManager.GetDragSource(recordPresenter) != null)
                return;

            DragSource dragSource = new DragSource { IsDraggable = true };
            dragSource.DragStart += dragSource_DragStart;
            dragSource.Drop += OnRecordDragDrop;

            // The fallback needs a Window ancestor, which the cast requires.
            DataTemplate dataTemplate = DragTemplate ?? ((Window)Utilities.GetAncestorFromType(DataGrid, typeof(Window), true)).Resources["dragTemplate"] as DataTemplate;
            dragSource.DragTemplate = dataTemplate;

            DragDropManager.SetDragSource(recordPresenter, dragSource);

            DropTarget dropTarget = new DropTarget { IsDropTarget = true };
            dropTarget.DropTargetStyle = DragOverStyle;
            DragDropManager.SetDropTarget(recordPresenter, dropTarget);
        }

        private void dragSource_DragStart(object sender, DragDropStartEventArgs e)
        {
            var draggedItems = new ArrayList();
            // The drag carries the grid's whole selection, not only the row where the drag
            // started. Records that are not DataRecords are skipped.
            SelectedRecordCollection selectedRecords = DataGrid.SelectedItems.Records;
            DataRecord lastDataRecord = null;

            foreach (Record record in selectedRecords)
            {
                if (!(record is DataRecord dataRecord))
                    continue;

                lastDataRecord = dataRecord;
                draggedItems.Add(dataRecord.DataItem);
            }

            var draggingData = new DraggingData {Items = draggedItems};
            // SourceProperty is set only when the last collected record has a parent record, and
            // it then takes the field name of that record's manager.
            if (lastDataRecord?.ParentRecord != null)
                draggingData.SourceProperty = lastDataRecord.RecordManager.Field.Name;

            e.Data = draggingData;
        }

        private void OnRecordDragDrop(object sender, DropEventArgs dragInfo)
        {
            // Hit-tests the drop point inside the drop target and walks up to its row presenter.
            // If no row is hit, the drop does nothing.
            DataRecordPresenter recordPresenter = Utilities.GetAncestorFromType(VisualTreeHelper.HitTest(dragInfo.DropTarget, dragInfo.GetPosition(dragInfo.DropTarget)).VisualHit, typeof(DataRecordPresenter), true) as DataRecordPresenter;
            if (recordPresenter == null)
                return;

            // The cast throws if the target row's item is not a MetricStatisticsRowViewModel.
            MetricStatisticsRowViewModel dropTargetViewModel = (MetricStatisticsRowViewModel)recordPresenter.DataRecord.DataItem;
            dropTargetViewModel.GetType();

            var draggingData = (DraggingData)dragInfo.Data;

            var draggedViewModels = draggingData.Items.OfType<MetricStatisticsRowViewModel>().ToList();

            // The dragged rows take the target's current order value, and rows from there on move
            // down.
            var dropPosition = dropTargetViewModel.VisualState.RuntimeSortOrder;

            // Collects the rows that were not dragged in their current order; their indexes in
            // this list are compared with dropPosition below.
            var notDraggedViewModels = DataGrid.DataSource.OfType<MetricStatisticsRowViewModel>()
                .OrderBy(x => x.VisualState.RuntimeSortOrder).ToList()
                .Where(r => !draggedViewModels.Contains(r)).ToList();

            // Trace with rows A0 B1 C2 D3 and D dropped on B: dropPosition is 1, so A keeps 0, B
            // becomes 2, C becomes 3 and D gets 1, which gives A D B C. Dropping A on C gives
            // dropPosition 2: B becomes 0, C becomes 1, D becomes 3 and A gets 2, which gives B C
            // A D.
            for (int i = 0; i < notDraggedViewModels.Count; i++)
            {
                int order = i;
                if (i >= dropPosition)
                    order += draggedViewModels.Count;

                notDraggedViewModels[i].VisualState.RuntimeSortOrder = order;
            }

            // Dragged rows keep the order in which they were collected from the selection.
            for (int i = 0; i < draggedViewModels.Count; i++)
            {
                draggedViewModels[i].VisualState.RuntimeSortOrder = dropPosition + i;
            }

            // Replaces any sort the user set on the first field layout with an ascending sort on
            // RuntimeSortOrder, so the new numbers become the visible order.
            FieldSortDescription sortDescription = new FieldSortDescription("RuntimeSortOrder", System.ComponentModel.ListSortDirection.Ascending, false);
            var sortDescriptions = DataGrid.FieldLayouts[0].SortedFields;
            sortDescriptions.Clear();
            sortDescriptions.Add(sortDescription);

            // The grid's DataContext must be a MainViewModel or the cast throws.
            var mainViewModel = (MainViewModel) DataGrid.DataContext;
            mainViewModel.ContentViewModel.MetricDataSeriesNotificationSource.OnSortOrderChanged();
        }

        private static void XamDataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Every XamDataGrid in the application reaches this handler, and only grids registered
            // in OnAttached are affected.
            if (AttachedGrids.TryGetValue(sender, out _))
            {
                DataRecordPresenter recordPresenter = Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(DataRecordPresenter), true) as DataRecordPresenter;
                if (recordPresenter != null && recordPresenter.IsSelected)
                    e.Handled = true;
            }
        }

        /// <summary>
        /// Payload passed from dragSource_DragStart to OnRecordDragDrop through the drag-and-drop
        /// event arguments.
        /// </summary>
        public class DraggingData
        {
            public IList Items { get; set; }
            public string SourceProperty { get; set; }
        }
    }
}
