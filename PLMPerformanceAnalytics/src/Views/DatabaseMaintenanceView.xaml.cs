/*
 * Takes its view model through the constructor as DataContext and, on first load, hands the view
 * model the InfoSysControl declared in the XAML.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.ViewModels;
using Dapper;

namespace PLMPerformanceAnalytics.Views
{
    /// <summary>
    /// Interaction logic for DatabaseMaintenanceView.xaml
    /// </summary>
    public partial class DatabaseMaintenanceView : UserControl
    {
        public DatabaseMaintenanceView(DatabaseMaintenanceViewModel viewModel)
        {
            this.DataContext = viewModel;
            Loaded += OnLoaded;
            InitializeComponent();
        }

        private void OnLoaded(object sender, EventArgs e)
        {
            // Unsubscribed at once, so the control is handed over only on the first Loaded, even
            // if the view is loaded again.
            Loaded -= OnLoaded;
            ((DatabaseMaintenanceViewModel)this.DataContext).SetInfoSysControl(this.InfoSysControl);
        }
    }
}
