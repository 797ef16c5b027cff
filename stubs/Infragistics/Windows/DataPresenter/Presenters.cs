// Stand-in for the element presenters of Infragistics' DataPresenter (Infragistics.Windows.DataPresenter): the
// control that shows a data record and the one that shows a cell value. The grid stand-in draws nothing; these
// hold their record, field and selection for templates and styles.
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.DataPresenter;

public class DataRecordPresenter : Control
{
    public static readonly DependencyProperty RecordProperty = DependencyProperty.Register(
        nameof(Record), typeof(Record), typeof(DataRecordPresenter));

    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
        nameof(IsSelected), typeof(bool), typeof(DataRecordPresenter));

    public Record Record
    {
        get => (Record)GetValue(RecordProperty);
        set => SetValue(RecordProperty, value);
    }

    public DataRecord DataRecord => Record as DataRecord;

    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }
}

public class CellValuePresenter : Control
{
    public static readonly DependencyProperty RecordProperty = DependencyProperty.Register(
        nameof(Record), typeof(DataRecord), typeof(CellValuePresenter));

    public static readonly DependencyProperty FieldProperty = DependencyProperty.Register(
        nameof(Field), typeof(Field), typeof(CellValuePresenter));

    public DataRecord Record
    {
        get => (DataRecord)GetValue(RecordProperty);
        set => SetValue(RecordProperty, value);
    }

    public Field Field
    {
        get => (Field)GetValue(FieldProperty);
        set => SetValue(FieldProperty, value);
    }
}
