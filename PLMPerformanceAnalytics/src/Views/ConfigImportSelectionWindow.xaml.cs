/*
 * Shows a modal import-selection dialog centered on the active window, with the given view model
 * as its data context. The two buttons set DialogResult so the caller can tell start from cancel,
 * then read the choices back from SelectionViewModel.
 */
using PLMPerformanceAnalytics.ViewModels;
using System.Linq;
using System.Windows;

namespace PLMPerformanceAnalytics.Views
{
    /// <summary>
    /// Interaktionslogik für ConfigImportSelectionWindow.xaml
    /// </summary>
    public partial class ConfigImportSelectionWindow : Window
    {
        public ConfigImportSelectionViewModel SelectionViewModel;

        public ConfigImportSelectionWindow(ConfigImportSelectionViewModel selectionViewModel)
        {
            // If no window is active, Owner stays null and the dialog has no owner to center on.
            var mainAppWindow = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            Owner = mainAppWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            InitializeComponent();

            SelectionViewModel = selectionViewModel;
            DataContext = SelectionViewModel;
        }

        private void btnStartImport_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
