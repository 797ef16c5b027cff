/*
 * Code-behind for the main window. It restores and saves the window rectangle through per-machine,
 * per-user settings, and creates the MainViewModel that serves as DataContext, whose load step
 * runs once the window has loaded. Ribbon tab selection drives one configuration content
 * presenter: the configuration and events-editor tabs check a radio button whose Tag is an entity
 * type, which saves and disposes any current grid and builds a new ConfigurationGridView, while
 * other tabs clear it. Application-menu tabs host server-status and maintenance controls, the
 * events popup builds its view on first open and a new view model each time, and key presses on
 * the base tab drive chart reload, zoom fitting and period navigation.
 */
namespace PLMPerformanceAnalytics.Views
{
	using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using Infragistics;
    using Infragistics.Windows.Ribbon;
    using Catel.Windows;
    using Data;
    using Valsalor.Library.Extensions.Core;
    using JFPropertyEditor.Wpf;
    using Nito.AsyncEx.Synchronous;
    using PLMPerformanceAnalytics.ViewModels;

	/// <summary>
	/// Main Window
	/// </summary>
    public partial class MainViewWindow
    {
        /// <summary>
        /// Created once in the constructor and also set as DataContext; the key handlers call it
        /// directly rather than through DataContext.
        /// </summary>
        private readonly MainViewModel viewModel;
        /// <summary>
        /// Set only for a button whose RibbonTabItem ancestor is the configuration tab, so
        /// re-selecting that tab can re-check it; the events-editor button never overwrites it.
        /// </summary>
        private RadioButtonTool lastCheckedConfigurationTabRadioButtonTool;

	    /// <summary>
		/// Initializes a new instance of the <see cref="MainViewWindow"/> class.
		/// </summary>
		public MainViewWindow()
		{
			InitializeComponent();

			// Runs in the constructor, before the window is shown, so the Manual startup location
			// and the restored Left and Top take effect.
			RestoreWindowPosition();

            this.viewModel = new MainViewModel(Dispatcher);
            this.DataContext = this.viewModel;
            Loaded += (sender, args) =>
            {
                var mainViewWindow = (MainViewWindow)sender;
                var vm = mainViewWindow.viewModel;
                // Invoke runs the lambda at Input priority and returns once ViewLoadedAndAttached
                // first yields; the rest of the load continues asynchronously on the dispatcher.
                Dispatcher.Invoke(async () => await vm.ViewLoadedAndAttached(), System.Windows.Threading.DispatcherPriority.Input);
            };
            SubscribeToApplicationMenu2010SelectedTabChanged();
            Closing += (s, e) => {
                // Preferences and position are saved in Closing, while the view model and the
                // window's actual size are still available.
                MainViewPreferences.FromMainViewModel(viewModel).Save();
                this.SaveWindowPosition();
            };
            Closed += (s, e) => {
                // Clearing the presenter makes any open configuration grid save its changes and
                // disposes its view model.
                ClearConfigurationContentPresenter();
            };
		}

        private void RestoreWindowPosition()
        {
            try
            {
                using var context = Session.GetContext();
                // The setting is keyed by "machine:user", so each user on each machine keeps their
                // own rectangle; the read blocks the UI thread, and the null default means a
                // missing setting returns early with default placement.
                var json = context.Settings.Get("WindowPosition", SettingsOptions.Synchronously().WithInstanceName(Environment.MachineName + ":" + Environment.UserName), (string)null).WaitAndUnwrapException();
                if (string.IsNullOrEmpty(json))
                    return;
                // Parses the invariant-culture text written by SaveWindowPosition; a malformed
                // value throws before anything is applied and is swallowed below, leaving default
                // placement.
                var rect = Rect.Parse(json);
                WindowStartupLocation = WindowStartupLocation.Manual;
                this.Left = rect.Left;
                this.Top = rect.Top;
                // Width and Height go through LimitedToMin with 800 and 600, the same thresholds
                // SaveWindowPosition checks before storing.
                this.Width = rect.Width.LimitedToMin(800d);
                this.Height = rect.Height.LimitedToMin(600d);
            }
            catch (Exception)
            {
	            /*ignore*/
			}
        }

        private void SaveWindowPosition()
        {
            //Maximizing window in "normal" mode produces weird width & height values
            if (ActualWidth < 800) return;
            // A window smaller than 800x600 (for example 640 wide) is not saved, so the last
            // stored rectangle is kept.
            if (ActualHeight < 600) return;
            try
            {
                using var context = Session.GetContext();
                var rect = new Rect(Left, Top, this.ActualWidth, this.ActualHeight);

                // Invariant culture keeps the separators the same on every locale, so Rect.Parse
                // reads the value back.
                var value = rect.ToString(CultureInfo.InvariantCulture);
                // WaitWithoutException blocks until the save finishes without rethrowing a failed
                // task's exception.
                context.Settings.Save("WindowPosition", value, SettingsOptions.Synchronously().WithInstanceName(Environment.MachineName + ":" + Environment.UserName)).WaitWithoutException();
            }
            catch (Exception)
            {
	            /*ignore*/
            }
        }

		private void OnEditGridPreferencesButtonClick(object sender, RoutedEventArgs e)
        {
	        var gridPreferences = MetricStatisticsGridPreferencesProvider.Get.Instance;
	        // The editor works on the shared preferences instance, which is saved asynchronously
	        // whenever the editor closes, changed or not.
	        PropertyEditor.Show(gridPreferences).Closed += async (_, _) => await gridPreferences.SaveAsync();
        }

        /// <summary>
        /// Handles the RibbonTabItem selected event, disposing the previously loaded <see cref="ConfigurationGridViewModel"/>
        /// if the selected tab is not a configuration tab.
        /// </summary>
        private void OnRibbonTabItemSelected(object sender, Infragistics.Windows.Ribbon.Events.RibbonTabItemSelectedEventArgs e)
        {
            // Re-checks the remembered button, then shows the grid for whichever button is
            // checked; if none is, the null sender makes ConfigurationPanesButtonChecked clear and
            // return.
            if (e.NewSelectedRibbonTabItem == this.ConfigurationRibbonTabItem)
            {
                if (this.lastCheckedConfigurationTabRadioButtonTool != null)
                    this.lastCheckedConfigurationTabRadioButtonTool.IsChecked = true;
                var checkedRadioButton = this.GetConfigurationRadioButtonTools().FirstOrDefault(x => x.IsChecked == true);
                this.ConfigurationPanesButtonChecked(checkedRadioButton, new RoutedEventArgs());
            }
            else if (e.NewSelectedRibbonTabItem == this.EventsEditorTabItem)
            {
                // The events-editor tab always shows the grid of its single fixed button.
                this.EventsEditorRadioButtonTool.IsChecked = true;
                this.ConfigurationPanesButtonChecked(this.EventsEditorRadioButtonTool, new RoutedEventArgs());
            }
            else
            {
                // Any other tab detaches the configuration grid after it saves.
                this.ClearConfigurationContentPresenter();
            }

            if (this.ConfigurationContentPresenter != null && this.ContentView != null)
            {
                // The base tab shows ContentView and hides the presenter; every other tab does the
                // reverse.
                this.ConfigurationContentPresenter.Visibility = e.NewSelectedRibbonTabItem != this.BaseRibbonTabItem
                                                                ? Visibility.Visible
                                                                : Visibility.Hidden;
                this.ContentView.Visibility = e.NewSelectedRibbonTabItem == this.BaseRibbonTabItem 
                                              ? Visibility.Visible
                                              : Visibility.Hidden;
            }
        }

        private IEnumerable<RadioButtonTool> GetConfigurationRadioButtonTools()
        {
            // Only buttons tagged with an entity Type count as configuration buttons; the result
            // is a list snapshot.
            return this.ConfigurationRibbonTabItem.LogicalDescendantsOfType<RadioButtonTool>()
                       .Where(x => x.Tag is Type)
                       .ToList();
        }

        private void ApplicationMenu2010_OnOpened(object sender, RoutedEventArgs e)
        {
            this.SelectedApplicationMenuItemChanged();
        }

        private void ApplicationMenu2010_OnClosed(object sender, RoutedEventArgs e)
        {
            // Closing the menu drops both hosted controls; they are created again on the next open
            // or tab change.
            this.PlmPerfServiceStatusContentControl.Content = null;
            this.DatabaseMaintenanceContentControl.Content = null;
        }

        private void SubscribeToApplicationMenu2010SelectedTabChanged()
        {
            var propertyDescriptor = DependencyPropertyDescriptor.FromProperty(ApplicationMenu2010.SelectedTabProperty, typeof(ApplicationMenu2010));
            // AddValueChanged gives a callback for every change of SelectedTab, which has no
            // routed changed event of its own here.
            propertyDescriptor.AddValueChanged(this.ApplicationMenu2010, (s, e) => this.SelectedApplicationMenuItemChanged());
        }

        private void SelectedApplicationMenuItemChanged()
        {
            var selectedItem = this.ApplicationMenu2010.SelectedTab;
            this.PlmPerfServiceStatusContentControl.Content = null;
            // Both hosts are emptied first, so the null checks below always pass and each
            // selection creates a new control.
            this.DatabaseMaintenanceContentControl.Content = null;
            if (selectedItem == this.PlmPerfServiceStatusMenuItem)
            {
                if (this.PlmPerfServiceStatusContentControl.Content == null)
                    this.PlmPerfServiceStatusContentControl.Content = ServerStatusWindow.GetAsNewControl();
            }
            else if (selectedItem == this.DatabaseMaintenanceMenuItem)
            {
                if (this.DatabaseMaintenanceContentControl.Content == null)
                    this.DatabaseMaintenanceContentControl.Content = DatabaseMaintenanceViewModel.CreateDefaultView(out _, null);
            }
        }

        private void OnPlmPerfServiceStatusNewWindowButtonClicked(object sender, RoutedEventArgs e)
        {
            // Opens the server status in its own window, independent of the menu-hosted control.
            ServerStatusWindow.ShowAsNewWindow();
        }

        /// <summary>
        /// Handles checked event for configuration buttons, which show the associated GridView.
        /// Called on load of these buttons, since their checked value is initially true.
        /// </summary>
        private void ConfigurationPanesButtonChecked(object sender, RoutedEventArgs e)
        {
            // The current grid is saved and disposed before anything else, even when the sender
            // turns out to be unusable.
            this.ClearConfigurationContentPresenter();

            // if sender is null, we aren't loaded in the DataContext yet, return
            if (!(sender is FrameworkElement button ))
                return;

            // tag should be the entity type represented by the button
            if (!(button.Tag is Type entityType))
                return;

            // uncheck all other ribbon buttons
            foreach (var radioButton in this.GetConfigurationRadioButtonTools())
                if (radioButton != button)
                    if (radioButton.IsChecked.GetValueOrDefault())
                        radioButton.IsChecked = false;

            // Only a button on the configuration tab is remembered, so the events-editor button
            // cannot replace the configuration selection.
            if (button is RadioButtonTool radioButtonTool)
                if (radioButtonTool.FindLogicalAncestorByType<RibbonTabItem>() == this.ConfigurationRibbonTabItem)
                    this.lastCheckedConfigurationTabRadioButtonTool = radioButtonTool;

            this.InitializeConfigurationContentPresenter(entityType);
        }

        private void ClearConfigurationContentPresenter()
        {
            // Does nothing unless the presenter holds a ConfigurationGridView, which saves its
            // pending changes before being detached.
            if (this.ConfigurationContentPresenter?.Content is ConfigurationGridView cgv)
                cgv.ForceSaveChanges();
            else
                return; // we clear the content presenter whenever any ribbon button is checked, including buttons on
                        // other tabs besides the configuration tab. We don't want to close the configuration presenter

            this.ConfigurationContentPresenter.Content = null;
            // The grid's view model is disposed after the view is detached from the presenter.
            if (cgv.DataContext is ConfigurationGridViewModel viewModel)
                viewModel.Dispose();
        }

        /// <summary>
        /// Initializes the <see cref="ConfigurationContentPresenter"/> with a new <see cref="ConfigurationGridView"/> for the
        /// specified <paramref name="entityType"/>
        /// </summary>
        private void InitializeConfigurationContentPresenter(Type entityType)
        {
            // attempt to initialize view model
            if (!ConfigurationGridViewModel.TryGetFor(entityType, out var viewModel, this))
                throw new Exception($"Failed to create a {nameof(ConfigurationGridViewModel)} instance for the entity type {entityType.Name}.");

            // create configuration grid view based on entity
            var configurationGridView = new ConfigurationGridView()
            {
                DataContext = viewModel
            };

            // add view to content presenter
            this.ConfigurationContentPresenter.Content = configurationGridView;
        }

        private async void EventsPopupOnOpened(object sender, EventArgs e)
        {
            if (!(DataContext is MainViewModel vm)) 
                return;
            if (!(sender is Popup popup)) 
                return;

            // On first open, the view's DataContext is bound one-way to the EventsViewModel
            // property instead of being set directly, and the view is reused on later opens.
            if (popup.Child is not EventsView eventsView)
            {
                var eventsViewBinding = new Binding(nameof(MainViewModel.EventsViewModel))
                {
                    Source = vm,
                    Mode = BindingMode.OneWay
                };
                eventsView = new EventsView { MinWidth = 100 };
                eventsView.SetBinding(DataContextProperty, eventsViewBinding);
                popup.Child = eventsView;
            }

            // Create a new view model
            var eventsViewModel = new EventsViewModel(vm.MeasurementProfile, vm.ContentViewModel.ViewTimeZone);
            // A new view model is built from the current profile and time zone on every open and
            // is initialized before it is assigned, so the view gets a ready instance.
            await eventsViewModel.InitializeAsync();
            vm.EventsViewModel = eventsViewModel;
        }

        private async void MainViewWindow_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Shortcuts apply only while the base (chart) tab is selected.
            if (BaseRibbonTabItem.IsSelected)
                if (await HandleChartViewKeyDownAsync(e))
                    e.Handled = true;
        }

        /// <summary>Handles chart view key down, returns true if handled</summary>
        private async Task<bool> HandleChartViewKeyDownAsync(KeyEventArgs e)
        {
            // Global
            var shift = VALSALOR.Tools.KeyboardApi.ShiftKeyDown;
            // Modifier states are read once and shared by every shortcut below.
            var alt = VALSALOR.Tools.KeyboardApi.AltKeyDown;
            var ctrl = VALSALOR.Tools.KeyboardApi.CtrlKeyDown;

            // F5
            if (e.Key == Key.F5)
            {
                var aggregationMode = ChartViewMetricsAggregationMode.KeepAsCurrent;
                // Shift gives NotAggregated and Ctrl gives AggregatedByDays; Ctrl is checked last,
                // so Ctrl+Shift+F5 gives AggregatedByDays.
                if (shift)
                    aggregationMode = ChartViewMetricsAggregationMode.NotAggregated;
                if (ctrl)
                    aggregationMode = ChartViewMetricsAggregationMode.AggregatedByDays;
                await viewModel.ReloadMetrics(aggregationMode);
                return true;
            }

            // Ctrl + F
            if (e.Key == Key.F && ctrl)
            {
                this.viewModel.FitChartScaleAndZoom();
                return true;
            }

            // Other combos with Ctrl
            if (!ctrl)
                return false;
            // Stays null for keys outside the switch, so nothing is changed for them.
            PeriodOfTimeDefinition? periodOfTimeDefinition = null;
            switch (e.Key)
            {
                case Key.Left:
                    // Ctrl+Left steps one day back; adding Shift steps a week, Alt a month and
                    // Shift+Alt a year; Ctrl+Right mirrors this forward.
                    if (shift && alt)
                        periodOfTimeDefinition = PeriodOfTimeDefinition.OneYearBack;
                    else if (alt)
                        periodOfTimeDefinition = PeriodOfTimeDefinition.OneMonthBack;
                    else if (shift)
                        periodOfTimeDefinition = PeriodOfTimeDefinition.OneWeekBack;
                    else
                        periodOfTimeDefinition = PeriodOfTimeDefinition.OneDayBack;
                    break;
                case Key.Right:
                    if (shift && alt)
                        periodOfTimeDefinition = PeriodOfTimeDefinition.OneYearForward;
                    else if (alt)
                        periodOfTimeDefinition = PeriodOfTimeDefinition.OneMonthForward;
                    else if (shift)
                        periodOfTimeDefinition = PeriodOfTimeDefinition.OneWeekForward;
                    else
                        periodOfTimeDefinition = PeriodOfTimeDefinition.OneDayForward;
                    break;
                case Key.D:
                    // With Ctrl, D, W, M and Y pick the current period, and Shift picks the
                    // previous one; for example, Ctrl+Shift+M gives LastMonth.
                    periodOfTimeDefinition = shift ? PeriodOfTimeDefinition.Yesterday : PeriodOfTimeDefinition.Today;
                    break;
                case Key.W:
                    periodOfTimeDefinition = shift ? PeriodOfTimeDefinition.LastWeek : PeriodOfTimeDefinition.ThisWeek;
                    break;
                case Key.M:
                    periodOfTimeDefinition = shift ? PeriodOfTimeDefinition.LastMonth : PeriodOfTimeDefinition.ThisMonth;
                    break;
                case Key.Y:
                    periodOfTimeDefinition = shift ? PeriodOfTimeDefinition.LastYear : PeriodOfTimeDefinition.ThisYear;
                    break;
            }

            if (periodOfTimeDefinition != null)
                await this.viewModel.SetPeriodOfTime(periodOfTimeDefinition.Value);
            // Period shortcuts also return false, so the caller leaves e.Handled unset for them.
            return false;
        }
    }
}
