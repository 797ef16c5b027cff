// Stand-in for enums of Infragistics' DataPresenter (Infragistics.Windows.DataPresenter): the parts of the saved
// customizations and the answers to RecordUpdating.
namespace Infragistics.Windows.DataPresenter;

[Flags]
public enum CustomizationType
{
    None = 0,
    FieldExtent = 1,
    FieldPosition = 2,
    GroupingAndSorting = 4,
    RecordFilters = 8,
    All = FieldExtent | FieldPosition | GroupingAndSorting | RecordFilters
}

public enum RecordUpdatingAction
{
    AcceptChanges,
    CancelUpdateRetainChanges
}
