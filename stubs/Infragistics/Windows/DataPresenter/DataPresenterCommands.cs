// Stand-in for Infragistics' DataPresenterCommands (Infragistics.Windows.DataPresenter): the routed commands the
// grid stand-in handles (edit mode, commit, delete), with their keys.
using System.Windows.Input;

namespace Infragistics.Windows.DataPresenter;

public static class DataPresenterCommands
{
    public static readonly RoutedUICommand StartEditMode = new(
        "Start Edit Mode", nameof(StartEditMode), typeof(DataPresenterCommands),
        new InputGestureCollection { new KeyGesture(Key.F2) });

    public static readonly RoutedUICommand EndEditModeAndCommitRecord = new(
        "End Edit Mode And Commit Record", nameof(EndEditModeAndCommitRecord), typeof(DataPresenterCommands),
        new InputGestureCollection { new KeyGesture(Key.Enter) });

    public static readonly RoutedUICommand DeleteSelectedDataRecords = new(
        "Delete Selected Data Records", nameof(DeleteSelectedDataRecords), typeof(DataPresenterCommands),
        new InputGestureCollection { new KeyGesture(Key.Delete) });
}
