using System.Windows;

namespace PLMPerformanceAnalytics.ViewModels;

/// <summary>
/// How one metric series (and the events tied to it) is shown: active or not, inside the current filter,
/// selected, and its place in the run-time sort order. Chart series bind their visibility to
/// <see cref="HidingVisibility"/>.
/// </summary>
public class VisualStateViewModel : ViewModelBase
{
    private bool isSelectedAsActive;
    private bool isIncludedInCurrentFilter;
    private bool isSelected;
    private int runtimeSortOrder;

    public bool IsSelectedAsActive
    {
        get => isSelectedAsActive;
        set
        {
            if (SetProperty(ref isSelectedAsActive, value))
                OnPropertyChanged(nameof(HidingVisibility));
        }
    }

    public bool IsIncludedInCurrentFilter
    {
        get => isIncludedInCurrentFilter;
        set
        {
            if (SetProperty(ref isIncludedInCurrentFilter, value))
                OnPropertyChanged(nameof(HidingVisibility));
        }
    }

    public bool IsSelected
    {
        get => isSelected;
        set => SetProperty(ref isSelected, value);
    }

    public int RuntimeSortOrder
    {
        get => runtimeSortOrder;
        set => SetProperty(ref runtimeSortOrder, value);
    }

    /// <summary>
    /// Visible only while active and inside the current filter; hidden keeps the layout (axes stay).
    /// </summary>
    public Visibility HidingVisibility => IsSelectedAsActive && IsIncludedInCurrentFilter ? Visibility.Visible : Visibility.Hidden;
}
