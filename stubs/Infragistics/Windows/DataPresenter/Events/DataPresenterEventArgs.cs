// Stand-in for the event arguments of Infragistics' DataPresenter (Infragistics.Windows.DataPresenter.Events):
// record adding/updating/deleting, field layout initialization, edit mode, selection and sorting.
using System.Collections.ObjectModel;
using Infragistics.Windows.Editors;

namespace Infragistics.Windows.DataPresenter.Events;

public abstract class DataRecordEventArgs : EventArgs
{
    protected DataRecordEventArgs(DataRecord record)
    {
        Record = record;
    }

    public DataRecord Record { get; }
}

public abstract class CancelableDataRecordEventArgs : DataRecordEventArgs
{
    protected CancelableDataRecordEventArgs(DataRecord record) : base(record)
    {
    }

    public bool Cancel { get; set; }
}

public class RecordAddingEventArgs : CancelableDataRecordEventArgs
{
    public RecordAddingEventArgs(DataRecord record) : base(record)
    {
    }
}

public class RecordAddedEventArgs : DataRecordEventArgs
{
    public RecordAddedEventArgs(DataRecord record) : base(record)
    {
    }
}

/// <summary>
/// Action tells the grid whether to accept the record's changes (the default) or to keep them pending.
/// </summary>
public class RecordUpdatingEventArgs : DataRecordEventArgs
{
    public RecordUpdatingEventArgs(DataRecord record) : base(record)
    {
    }

    public RecordUpdatingAction Action { get; set; } = RecordUpdatingAction.AcceptChanges;
}

public class RecordUpdatedEventArgs : DataRecordEventArgs
{
    public RecordUpdatedEventArgs(DataRecord record) : base(record)
    {
    }
}

public class RecordUpdateCancelingEventArgs : CancelableDataRecordEventArgs
{
    public RecordUpdateCancelingEventArgs(DataRecord record) : base(record)
    {
    }
}

public class RecordUpdateCanceledEventArgs : DataRecordEventArgs
{
    public RecordUpdateCanceledEventArgs(DataRecord record) : base(record)
    {
    }
}

/// <summary>
/// DisplayPromptMessage false skips the grid's own confirmation.
/// </summary>
public class RecordsDeletingEventArgs : EventArgs
{
    public RecordsDeletingEventArgs(IList<DataRecord> records)
    {
        Records = new ReadOnlyCollection<DataRecord>(records);
    }

    public ReadOnlyCollection<DataRecord> Records { get; }

    public bool Cancel { get; set; }

    public bool DisplayPromptMessage { get; set; } = true;
}

public class RecordsDeletedEventArgs : EventArgs
{
}

public class FieldLayoutInitializingEventArgs : EventArgs
{
    public FieldLayoutInitializingEventArgs(FieldLayout fieldLayout)
    {
        FieldLayout = fieldLayout;
    }

    public FieldLayout FieldLayout { get; }
}

public class FieldLayoutInitializedEventArgs : EventArgs
{
    public FieldLayoutInitializedEventArgs(FieldLayout fieldLayout)
    {
        FieldLayout = fieldLayout;
    }

    public FieldLayout FieldLayout { get; }
}

public abstract class EditModeEventArgs : EventArgs
{
    protected EditModeEventArgs(Cell cell, ValueEditor editor)
    {
        Cell = cell;
        Editor = editor;
    }

    public Cell Cell { get; }

    public ValueEditor Editor { get; }

    public bool Cancel { get; set; }
}

public class EditModeStartingEventArgs : EditModeEventArgs
{
    public EditModeStartingEventArgs(Cell cell, ValueEditor editor) : base(cell, editor)
    {
    }
}

/// <summary>
/// AcceptChanges false drops the edited value.
/// </summary>
public class EditModeEndingEventArgs : EditModeEventArgs
{
    public EditModeEndingEventArgs(Cell cell, ValueEditor editor, bool acceptChanges) : base(cell, editor)
    {
        AcceptChanges = acceptChanges;
    }

    public bool AcceptChanges { get; set; }
}

public class SelectedItemsChangedEventArgs : EventArgs
{
}

public class SortedEventArgs : EventArgs
{
}
