// Stand-in for Infragistics' XamDataGrid / DataPresenterBase (Infragistics.Windows.DataPresenter): a plain control
// (it draws no rows) that builds one DataRecord per item of DataSource, creates the field layout on the first data
// (raising FieldLayoutInitializing/-Initialized; fields are generated from the item's properties when none were
// added), keeps the records in the order of the layout's SortedFields, keeps selection and active record/cell (with
// IsSynchronizedWithCurrentItem the active record's item becomes the current item of a collection view source), and
// runs the editing flow: StartEditMode (F2), EndEditModeAndCommitRecord (Enter, and when the active record
// changes) and DeleteSelectedDataRecords (Delete), raising the edit-mode, record-updating and records-deleting
// events around it.
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;

namespace Infragistics.Windows.DataPresenter;

public abstract partial class DataPresenterBase : Control
{
    public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
        nameof(DataSource), typeof(IEnumerable), typeof(DataPresenterBase),
        new PropertyMetadata(null, (d, e) => ((DataPresenterBase)d).OnDataSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));

    public static readonly DependencyProperty FieldSettingsProperty = DependencyProperty.Register(
        nameof(FieldSettings), typeof(FieldSettings), typeof(DataPresenterBase));

    public static readonly DependencyProperty IsSynchronizedWithCurrentItemProperty = DependencyProperty.Register(
        nameof(IsSynchronizedWithCurrentItem), typeof(bool), typeof(DataPresenterBase));

    public static readonly DependencyProperty ActiveRecordProperty = DependencyProperty.Register(
        nameof(ActiveRecord), typeof(Record), typeof(DataPresenterBase),
        new PropertyMetadata(null, (d, e) => ((DataPresenterBase)d).OnActiveRecordChanged((Record)e.OldValue, (Record)e.NewValue)));

    private List<Record> recordsInSourceOrder = new();
    private Dictionary<object, DataRecord> recordsByItem = new(ReferenceEqualityComparer.Instance);
    private Cell activeCell;
    private ValueEditor activeEditor;

    static DataPresenterBase()
    {
        RegisterCommand(DataPresenterCommands.StartEditMode, x => x.StartEditMode());
        RegisterCommand(DataPresenterCommands.EndEditModeAndCommitRecord, x => x.EndEditModeAndCommitRecord());
        RegisterCommand(DataPresenterCommands.DeleteSelectedDataRecords, x => x.DeleteSelectedDataRecords());
    }

    protected DataPresenterBase()
    {
        RecordManager = new RecordManager(this, null);
        SelectedItems.Records.CollectionChanged += (_, _) => OnSelectedItemsChanged(new SelectedItemsChangedEventArgs());
        SetCurrentValue(FieldSettingsProperty, new FieldSettings());
    }

    public IEnumerable DataSource
    {
        get => (IEnumerable)GetValue(DataSourceProperty);
        set => SetValue(DataSourceProperty, value);
    }

    /// <summary>
    /// Settings for all fields; a field's own settings win.
    /// </summary>
    public FieldSettings FieldSettings
    {
        get => (FieldSettings)GetValue(FieldSettingsProperty);
        set => SetValue(FieldSettingsProperty, value);
    }

    public bool IsSynchronizedWithCurrentItem
    {
        get => (bool)GetValue(IsSynchronizedWithCurrentItemProperty);
        set => SetValue(IsSynchronizedWithCurrentItemProperty, value);
    }

    public Record ActiveRecord
    {
        get => (Record)GetValue(ActiveRecordProperty);
        set => SetValue(ActiveRecordProperty, value);
    }

    /// <summary>
    /// Setting a cell ends the current edit mode and makes the cell's record the active record.
    /// </summary>
    public Cell ActiveCell
    {
        get => activeCell;
        set
        {
            if (!EndEditMode(true))
            {
                return;
            }

            activeCell = value;
            if (value != null)
            {
                ActiveRecord = value.Record;
            }
        }
    }

    public RecordCollection Records { get; } = new();

    public RecordManager RecordManager { get; }

    public SelectedItemHolder SelectedItems { get; } = new();

    public FieldLayoutCollection FieldLayouts { get; } = new();

    public event EventHandler<FieldLayoutInitializingEventArgs> FieldLayoutInitializing;
    public event EventHandler<FieldLayoutInitializedEventArgs> FieldLayoutInitialized;
    public event EventHandler<RecordAddingEventArgs> RecordAdding;
    public event EventHandler<RecordAddedEventArgs> RecordAdded;
    public event EventHandler<RecordUpdatingEventArgs> RecordUpdating;
    public event EventHandler<RecordUpdatedEventArgs> RecordUpdated;
    public event EventHandler<RecordUpdateCancelingEventArgs> RecordUpdateCanceling;
    public event EventHandler<RecordUpdateCanceledEventArgs> RecordUpdateCanceled;
    public event EventHandler<RecordsDeletingEventArgs> RecordsDeleting;
    public event EventHandler<RecordsDeletedEventArgs> RecordsDeleted;
    public event EventHandler<EditModeStartingEventArgs> EditModeStarting;
    public event EventHandler<EditModeEndingEventArgs> EditModeEnding;
    public event EventHandler<SelectedItemsChangedEventArgs> SelectedItemsChanged;

    /// <summary>
    /// Raised after the user sorted the records by a label; this stand-in shows no labels, so it never raises it.
    /// </summary>
    public event EventHandler<SortedEventArgs> Sorted;

    protected virtual void OnFieldLayoutInitializing(FieldLayoutInitializingEventArgs e) => FieldLayoutInitializing?.Invoke(this, e);
    protected virtual void OnFieldLayoutInitialized(FieldLayoutInitializedEventArgs e) => FieldLayoutInitialized?.Invoke(this, e);
    protected virtual void OnRecordAdding(RecordAddingEventArgs e) => RecordAdding?.Invoke(this, e);
    protected virtual void OnRecordAdded(RecordAddedEventArgs e) => RecordAdded?.Invoke(this, e);
    protected virtual void OnRecordUpdating(RecordUpdatingEventArgs e) => RecordUpdating?.Invoke(this, e);
    protected virtual void OnRecordUpdated(RecordUpdatedEventArgs e) => RecordUpdated?.Invoke(this, e);
    protected virtual void OnRecordUpdateCanceling(RecordUpdateCancelingEventArgs e) => RecordUpdateCanceling?.Invoke(this, e);
    protected virtual void OnRecordUpdateCanceled(RecordUpdateCanceledEventArgs e) => RecordUpdateCanceled?.Invoke(this, e);
    protected virtual void OnRecordsDeleting(RecordsDeletingEventArgs e) => RecordsDeleting?.Invoke(this, e);
    protected virtual void OnRecordsDeleted(RecordsDeletedEventArgs e) => RecordsDeleted?.Invoke(this, e);
    protected virtual void OnEditModeStarting(EditModeStartingEventArgs e) => EditModeStarting?.Invoke(this, e);
    protected virtual void OnEditModeEnding(EditModeEndingEventArgs e) => EditModeEnding?.Invoke(this, e);
    protected virtual void OnSelectedItemsChanged(SelectedItemsChangedEventArgs e) => SelectedItemsChanged?.Invoke(this, e);

    private static void RegisterCommand(RoutedCommand command, Action<DataPresenterBase> execute)
    {
        CommandManager.RegisterClassCommandBinding(typeof(DataPresenterBase),
            new CommandBinding(command, (sender, _) => execute((DataPresenterBase)sender)));
    }

    #region Records

    private void OnDataSourceChanged(IEnumerable oldValue, IEnumerable newValue)
    {
        if (oldValue is INotifyCollectionChanged oldCollection)
        {
            oldCollection.CollectionChanged -= OnDataSourceCollectionChanged;
        }

        if (newValue is INotifyCollectionChanged newCollection)
        {
            newCollection.CollectionChanged += OnDataSourceCollectionChanged;
        }

        RebuildRecords();
    }

    private void OnDataSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => RebuildRecords();

    /// <summary>
    /// Records of items still in the source are kept (with their changed flag); selection and active record
    /// drop the records whose items are gone.
    /// </summary>
    private void RebuildRecords()
    {
        var items = DataSource?.Cast<object>().ToList() ?? new List<object>();
        EnsureFieldLayout(items);

        var previous = recordsByItem;
        var current = new Dictionary<object, DataRecord>(ReferenceEqualityComparer.Instance);
        var records = new List<Record>();
        foreach (var item in items)
        {
            if (!previous.Remove(item, out var record))
            {
                record = new DataRecord(this, RecordManager, null, item);
            }

            current.TryAdd(item, record);
            records.Add(record);
        }

        recordsByItem = current;
        recordsInSourceOrder = records;
        ApplySort();

        foreach (var removed in SelectedItems.Records.Where(x => !records.Contains(x)).ToList())
        {
            SelectedItems.Records.Remove(removed);
        }

        if (ActiveRecord != null && !records.Contains(ActiveRecord))
        {
            ActiveRecord = null;
        }
    }

    private void EnsureFieldLayout(List<object> items)
    {
        if (FieldLayouts.Count > 0 || DataSource == null)
        {
            return;
        }

        // Only one field layout is ever built here, from the first item's type, so items of any
        // other type share it. The real grid adds a layout for each item type it meets.
        var itemType = items.FirstOrDefault()?.GetType() ?? GetElementType(DataSource.GetType());
        if (itemType == null)
        {
            return;
        }

        var layout = new FieldLayout(itemType.Name);
        FieldLayouts.Add(layout);
        layout.SortedFields.CollectionChanged += (_, _) => ApplySort();
        OnFieldLayoutInitializing(new FieldLayoutInitializingEventArgs(layout));

        if (layout.FieldItems.Count == 0)
        {
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(itemType))
            {
                if (property.IsBrowsable)
                {
                    layout.FieldItems.Add(new Field { Name = property.Name, Label = property.DisplayName });
                }
            }
        }

        OnFieldLayoutInitialized(new FieldLayoutInitializedEventArgs(layout));
    }

    private static Type GetElementType(Type sourceType)
    {
        return sourceType.GetInterfaces().Append(sourceType)
            .FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            ?.GetGenericArguments()[0];
    }

    /// <summary>
    /// Orders the records by the first layout's SortedFields; without sorted fields they are in source order.
    /// </summary>
    private void ApplySort()
    {
        IEnumerable<Record> ordered = recordsInSourceOrder;
        // Only the first layout's SortedFields order the records here, whichever layout a record
        // belongs to. The real grid sorts the records of each field layout by that layout's own
        // sorted fields.
        var sortedFields = FieldLayouts.FirstOrDefault()?.SortedFields;
        if (sortedFields != null)
        {
            IOrderedEnumerable<Record> sorted = null;
            foreach (var description in sortedFields)
            {
                var fieldName = description.FieldName;
                object Key(Record record) => record is DataRecord dataRecord
                    ? TypeDescriptor.GetProperties(dataRecord.DataItem)[fieldName]?.GetValue(dataRecord.DataItem)
                    : null;

                var descending = description.Direction == ListSortDirection.Descending;
                sorted = sorted == null
                    ? descending ? ordered.OrderByDescending(Key, CellValueComparer.Instance) : ordered.OrderBy(Key, CellValueComparer.Instance)
                    : descending ? sorted.ThenByDescending(Key, CellValueComparer.Instance) : sorted.ThenBy(Key, CellValueComparer.Instance);
            }

            ordered = sorted ?? ordered;
        }

        Records.Reset(ordered);
    }

    private sealed class CellValueComparer : IComparer<object>
    {
        public static readonly CellValueComparer Instance = new();

        public int Compare(object x, object y)
        {
            if (x == null || y == null)
            {
                return x == null ? (y == null ? 0 : -1) : 1;
            }

            return x is IComparable comparable && x.GetType() == y.GetType()
                ? comparable.CompareTo(y)
                : string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCulture);
        }
    }

    #endregion

    #region Editing

    private void OnActiveRecordChanged(Record oldValue, Record newValue)
    {
        if (activeCell != null && !ReferenceEquals(activeCell.Record, newValue))
        {
            EndEditMode(true);
            activeCell = null;
        }

        if (oldValue is DataRecord { IsDataChanged: true } changedRecord)
        {
            CommitRecord(changedRecord);
        }

        if (IsSynchronizedWithCurrentItem && DataSource is ICollectionView view)
        {
            view.MoveCurrentTo((newValue as DataRecord)?.DataItem);
        }
    }

    private void StartEditMode()
    {
        if (activeCell is not { IsInEditMode: false } cell || !IsEditAllowed(cell.Field))
        {
            return;
        }

        var editor = CreateEditor(cell);
        var args = new EditModeStartingEventArgs(cell, editor);
        OnEditModeStarting(args);
        if (args.Cancel)
        {
            return;
        }

        cell.IsInEditMode = true;
        activeEditor = editor;
    }

    private bool IsEditAllowed(Field field) => field.AllowEdit ?? field.Settings.AllowEdit ?? FieldSettings?.AllowEdit ?? true;

    private ValueEditor CreateEditor(Cell cell)
    {
        ValueEditor editor = cell.Field switch
        {
            TemplateField templateField => new TemplateEditor
            {
                DisplayTemplate = templateField.DisplayTemplate,
                EditTemplate = templateField.EditTemplate,
                IsInEditMode = true
            },
            DateTimeField dateTimeField => new XamDateTimeEditor { Mask = dateTimeField.Mask },
            _ => new XamTextEditor()
        };

        var style = cell.Field.Settings.EditorStyle ?? FieldSettings?.EditorStyle;
        if (style != null && (style.TargetType == null || style.TargetType.IsInstanceOfType(editor)))
        {
            editor.Style = style;
        }

        editor.DataContext = cell.Record;
        editor.Value = cell.Value;
        return editor;
    }

    /// <summary>
    /// False when a handler cancelled the end of edit mode. An accepted edited value is written to the record.
    /// </summary>
    private bool EndEditMode(bool acceptChanges)
    {
        if (activeCell is not { IsInEditMode: true } cell)
        {
            return true;
        }

        var args = new EditModeEndingEventArgs(cell, activeEditor, acceptChanges);
        OnEditModeEnding(args);
        if (args.Cancel)
        {
            return false;
        }

        if (args.AcceptChanges && !Equals(activeEditor.Value, cell.Value))
        {
            cell.Record.SetCellValue(cell.Field, activeEditor.Value);
        }

        cell.IsInEditMode = false;
        activeEditor = null;
        return true;
    }

    private void EndEditModeAndCommitRecord()
    {
        if (EndEditMode(true) && ActiveRecord is DataRecord { IsDataChanged: true } record)
        {
            CommitRecord(record);
        }
    }

    /// <summary>
    /// RecordUpdating decides: AcceptChanges clears the changed flag and raises RecordUpdated,
    /// CancelUpdateRetainChanges keeps the changes pending.
    /// </summary>
    private void CommitRecord(DataRecord record)
    {
        var args = new RecordUpdatingEventArgs(record);
        OnRecordUpdating(args);
        if (args.Action != RecordUpdatingAction.AcceptChanges)
        {
            return;
        }

        record.InternalSetDataChanged(false, true);
        OnRecordUpdated(new RecordUpdatedEventArgs(record));
    }

    /// <summary>
    /// Removes the selected records' items from the data source (an editable collection view or a resizable
    /// list) unless RecordsDeleting is cancelled or the user declines the grid's prompt.
    /// </summary>
    private void DeleteSelectedDataRecords()
    {
        var records = SelectedItems.Records.OfType<DataRecord>().ToList();
        if (activeCell?.IsInEditMode == true || records.Count == 0)
        {
            return;
        }

        var args = new RecordsDeletingEventArgs(records);
        OnRecordsDeleting(args);
        if (args.Cancel)
        {
            return;
        }

        if (args.DisplayPromptMessage &&
            MessageBox.Show($"Delete {records.Count} record(s)?", "Delete Records", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
        {
            return;
        }

        foreach (var record in records)
        {
            if (DataSource is IEditableCollectionView { CanRemove: true } view)
            {
                view.Remove(record.DataItem);
            }
            else if (DataSource is IList { IsReadOnly: false, IsFixedSize: false } list)
            {
                list.Remove(record.DataItem);
            }
        }

        if (DataSource is not INotifyCollectionChanged)
        {
            RebuildRecords();
        }

        OnRecordsDeleted(new RecordsDeletedEventArgs());
    }

    #endregion
}

public class XamDataGrid : DataPresenterBase
{
}
