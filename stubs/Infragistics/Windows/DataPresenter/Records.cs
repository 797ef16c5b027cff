// Stand-in for the records of Infragistics' DataPresenter (Infragistics.Windows.DataPresenter): one DataRecord per
// data item, which reads and writes the item's cell values and keeps the item's changed flag (also set through the
// non-public InternalSetDataChanged that the client reaches by reflection); the record collections, the selection
// and the active cell.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Infragistics.Windows.DataPresenter;

public abstract class Record : INotifyPropertyChanged
{
    internal Record(DataPresenterBase dataPresenter, RecordManager recordManager, Record parentRecord)
    {
        DataPresenter = dataPresenter;
        RecordManager = recordManager;
        ParentRecord = parentRecord;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public DataPresenterBase DataPresenter { get; }

    /// <summary>
    /// The manager of the record list this record belongs to.
    /// </summary>
    public RecordManager RecordManager { get; }

    /// <summary>
    /// Null for a root record.
    /// </summary>
    public Record ParentRecord { get; }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

public class DataRecord : Record
{
    internal DataRecord(DataPresenterBase dataPresenter, RecordManager recordManager, Record parentRecord, object dataItem)
        : base(dataPresenter, recordManager, parentRecord)
    {
        DataItem = dataItem;
    }

    public object DataItem { get; }

    /// <summary>
    /// True once a cell value was written and until the record's changes are committed.
    /// </summary>
    public bool IsDataChanged { get; private set; }

    public object GetCellValue(Field field)
    {
        return GetProperty(field).GetValue(DataItem);
    }

    /// <summary>
    /// Writes the value into the data item's property (converted to the property's type where needed) and marks
    /// the record as changed.
    /// </summary>
    public void SetCellValue(Field field, object value)
    {
        var property = GetProperty(field);
        property.SetValue(DataItem, ConvertTo(property, value));
        InternalSetDataChanged(true, true);
    }

    internal void InternalSetDataChanged(bool isDataChanged, bool raiseNotification)
    {
        if (IsDataChanged == isDataChanged)
        {
            return;
        }

        IsDataChanged = isDataChanged;
        if (raiseNotification)
        {
            OnPropertyChanged(nameof(IsDataChanged));
        }
    }

    private PropertyDescriptor GetProperty(Field field)
    {
        return TypeDescriptor.GetProperties(DataItem)[field.Name]
               ?? throw new ArgumentException($"The data item {DataItem.GetType().Name} has no property {field.Name}.", nameof(field));
    }

    private static object ConvertTo(PropertyDescriptor property, object value)
    {
        var type = property.PropertyType;
        if (value == null)
        {
            return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
        }

        if (type.IsInstanceOfType(value))
        {
            return value;
        }

        var converter = property.Converter;
        return converter.CanConvertFrom(value.GetType())
            ? converter.ConvertFrom(value)
            : Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type);
    }
}

/// <summary>
/// The manager of one list of records; Field is the parent field of child records (null at the root).
/// </summary>
public class RecordManager
{
    private readonly DataPresenterBase owner;

    internal RecordManager(DataPresenterBase owner, Field field)
    {
        this.owner = owner;
        Field = field;
    }

    public Field Field { get; }

    /// <summary>
    /// The data records that pass the record filters; the stand-in has no filters, so all of them.
    /// </summary>
    public IEnumerable<DataRecord> GetFilteredInDataRecords()
    {
        return owner.Records.OfType<DataRecord>().Where(x => x.RecordManager == this).ToList();
    }
}

/// <summary>
/// The records in display (sorted) order.
/// </summary>
public class RecordCollection : IReadOnlyList<Record>
{
    private List<Record> records = new();

    public int Count => records.Count;

    public Record this[int index] => records[index];

    public IEnumerator<Record> GetEnumerator() => records.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    internal void Reset(IEnumerable<Record> newRecords)
    {
        records = newRecords.ToList();
    }
}

public class SelectedRecordCollection : ObservableCollection<Record>
{
    /// <summary>
    /// Adds the records not yet selected, with one change notification.
    /// </summary>
    public void AddRange(IEnumerable<Record> records)
    {
        var added = false;
        foreach (var record in records.Where(x => !Items.Contains(x)).ToList())
        {
            Items.Add(record);
            added = true;
        }

        if (added)
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}

public class SelectedItemHolder
{
    public SelectedRecordCollection Records { get; } = new();
}

/// <summary>
/// The cell of Field in Record.
/// </summary>
public class Cell
{
    internal Cell(DataRecord record, Field field)
    {
        Record = record;
        Field = field;
    }

    public DataRecord Record { get; }

    public Field Field { get; }

    public bool IsInEditMode { get; internal set; }

    public object Value => Record.GetCellValue(Field);
}
