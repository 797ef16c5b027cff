using System.Windows;
using System.Windows.Input;
using Catel.MVVM;
using PLMPerformanceAnalytics.ViewModels;
using System.Windows.Controls;

namespace PLMPerformanceAnalytics.Views;

/// <summary>
/// Interaction logic for EventsView.xaml
/// </summary>
public partial class EventsView
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EventsView"/> class.
    /// </summary>
    public EventsView()
    {
        this.InitializeComponent();
    }

    private void OnButtonPreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        // Handling the tunnelling preview event keeps the bubbling MouseUp from reaching handlers
        // that skip handled events.
        e.Handled = true;
    }

    private void OnEventsListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // ListBox.SelectedItems cannot be bound, so the selection is handed over here.
        if (DataContext is EventsViewModel viewModel)
            viewModel.SelectedEventsObjects = ((ListBox)sender).SelectedItems.Cast<object>().ToArray();
    }

    private void OnTestButtonClick(object sender, RoutedEventArgs e)
    {
        WpfMessageBox.Show("CLICK!", "TEST");
    }
} // EventsView
