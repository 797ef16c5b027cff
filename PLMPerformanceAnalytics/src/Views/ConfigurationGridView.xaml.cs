/*
 * Code-behind for a grid of configuration entities that routes the grid's record events to a
 * ConfigurationGridViewModel. Edits are stored through the view model's TryStore and deletions
 * through TryDeleteRecords, and the grid's update and delete actions are set from their results.
 * The view model can ask the view to set a record's changed flag, which is done by invoking a
 * non-public grid method through reflection. Column extents, positions, sorting, grouping and
 * filters are saved to session settings per entity type name when the grid unloads, and restored
 * when its field layout is initialized. Row selection and context menu command states are kept in
 * step with the view model.
 */
using Infragistics.Controls.Menus;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Valsalor.Library.Extensions.Wpf.Commanding;
using Nito.AsyncEx;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.ViewModels;
using PLMPerformanceAnalytics.ViewModels.ConfigurationViewModels;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using Catel.MVVM;
using Selnerix.TouchControls;

namespace PLMPerformanceAnalytics.Views
{
    public partial class ConfigurationGridView
    {
        #region Initialization
        /// <summary>
        /// DataContextChanged is hooked before InitializeComponent, so a DataContext assigned while
        /// the XAML loads still reaches OnDataContextChanged.
        /// </summary>
        public ConfigurationGridView()
        {
            DataContextChanged += OnDataContextChanged;
            InitializeComponent();
        }

        /// <summary>
        /// Filled on first use by the handler below, so the reflection lookup runs once per view
        /// instead of on every request.
        /// </summary>
        private MethodInfo? internalSetDataChangedMethodInfo;

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            ViewModel.RequestDataGridSetIsDataChanged += (s, e) =>
            {
                // Finds the grid record wrapping the requested item; if the grid holds no such
                // record, the request is ignored.
                var dataRecord = ConfigurationDataGrid.Records.OfType<DataRecord>().FirstOrDefault(x => x.DataItem == e.DataItem);
                if (dataRecord == null)
                {
                    return;
                }

                // Skips the reflective call when the flag already has the requested value.
                if (dataRecord.IsDataChanged == e.IsDataChanged)
                {
                    return;
                }

                // Looks up the non-public instance method by name and its (bool, bool) signature;
                // if it is not found, an exception is thrown instead of leaving the flag unchanged
                // without notice.
                internalSetDataChangedMethodInfo ??= dataRecord.GetType().GetMethod("InternalSetDataChanged", BindingFlags.NonPublic | BindingFlags.Instance, [typeof(bool), typeof(bool)]);
                if (internalSetDataChangedMethodInfo == null)
                {
                    throw new Exception($"Failed to reflect the method [InternalSetDataChanged] on [{dataRecord.GetType().FullName}]");
                }

                internalSetDataChangedMethodInfo.Invoke(dataRecord, [e.IsDataChanged, false]);
            };
        }

        /// <summary>
        /// Direct cast: it throws if DataContext holds another type and yields null when
        /// DataContext is null, which OnDataContextChanged checks for.
        /// </summary>
        private ConfigurationGridViewModel ViewModel => (ConfigurationGridViewModel)DataContext;
        #endregion

        public void ForceSaveChanges()
        {
            // Only data records are committed; a null or non-data active record is left alone.
            if (ConfigurationDataGrid.ActiveRecord is DataRecord)
            {
                DataPresenterCommands.EndEditModeAndCommitRecord.Execute(null, ConfigurationDataGrid);
            }
        }

        private void DebugCall(DataRecord? affectedDataRecord, [CallerMemberName] string callerMemberName = "")
        {
        }
        
        private void OnRecordAdding(object sender, RecordAddingEventArgs e)
        {
            this.DebugCall(e.Record);
        }

        private void OnRecordAdded(object sender, RecordAddedEventArgs e)
        {
            this.DebugCall(e.Record);
        }
        
        private void OnRecordUpdating(object sender, RecordUpdatingEventArgs e)
        {
            this.DebugCall(e.Record);

            // Items that are not ConfigurationEntityViewModel keep the grid's default update
            // action.
            if (e.Record.DataItem is not ConfigurationEntityViewModel edited)
            {
                return;
            }

            // TryStore reports success plus an optional exception; a failure without an exception
            // cancels the update with no message box.
            var (success, ex) = ViewModel.TryStore(edited);
            if (!success && ex != null)
            {
                WpfMessageBox.Show(ex.Message, "Failed to update record");
            }

            // On failure the update is cancelled but the user's edits stay in the cells, so they
            // can be corrected and committed again.
            e.Action = success ? RecordUpdatingAction.AcceptChanges : RecordUpdatingAction.CancelUpdateRetainChanges;
        }

        private void OnRecordUpdated(object sender, RecordUpdatedEventArgs e)
        {
            this.DebugCall(e.Record);
        }

        private void OnRecordUpdateCanceling(object sender, RecordUpdateCancelingEventArgs e)
        {
            this.DebugCall(e.Record);
        }

        private void OnRecordUpdateCanceled(object sender, RecordUpdateCanceledEventArgs e)
        {
            this.DebugCall(e.Record);
        }

        /// <summary>
        /// These fields carry state between deletion events: the time of the last cancelled
        /// deletion, and the result that OnRecordsDeleted consumes.
        /// </summary>
        private DateTime? onRecordsDeletingLastCancelledTimestamp;
        private ConfigurationGridViewModel.TryDeleteResult? lastOnRecordsDeletingResult;

        private void OnRecordsDeleting(object sender, RecordsDeletingEventArgs e)
        {
            DebugCall(e.Records.FirstOrDefault() as DataRecord);
            
            // For 100 ms after a cancelled deletion, any further deleting event is cancelled
            // without asking the view model. For example, after a cancel at 0 ms, an event at 40
            // ms is cancelled, and one at 150 ms clears the timestamp and proceeds.
            if (onRecordsDeletingLastCancelledTimestamp.HasValue)
            {
                if ((DateTime.Now.Subtract(onRecordsDeletingLastCancelledTimestamp.Value).TotalMilliseconds < 100))
                {
                    e.Cancel = true;
                    return;
                }

                onRecordsDeletingLastCancelledTimestamp = null;
            }

            // The grid's own confirmation prompt is turned off; TryDeleteRecords receives the main
            // window as owner and decides whether the deletion goes ahead.
            e.DisplayPromptMessage = false;

            var ownerWindow = Dialogs.GetMainWindow();
            var records = e.Records.OfType<DataRecord>().ToList();
            var toDeleteCollection = records.Select(x => x.DataItem).OfType<ConfigurationEntityViewModel>().ToList();
            // AsyncContext.Run blocks until the async call completes, because e.Cancel has to be
            // set before this handler returns.
            var result = AsyncContext.Run(() => ViewModel.TryDeleteRecords(ownerWindow, toDeleteCollection));
            if (result.Cancelled)
            {
                e.Cancel = true;
                onRecordsDeletingLastCancelledTimestamp = DateTime.Now;
                return;
            }

            // Kept only when the deletion was not cancelled, so OnRecordsDeleted handles the
            // result of the latest deletion that went through.
            this.lastOnRecordsDeletingResult = result;
        }

        private void OnRecordsDeleted(object sender, RecordsDeletedEventArgs e)
        {
            DebugCall(null);
            
            // After the grid removes the rows, items the view model failed to delete are
            // re-attached. Clearing the field keeps a later deletion from replaying this result.
            this.lastOnRecordsDeletingResult?.ReAttachFailedToDeleteViewModels();
            this.lastOnRecordsDeletingResult = null;
        }

        private void DataPresenterBase_OnFieldLayoutInitializing(object? sender, FieldLayoutInitializingEventArgs e)
        {
            // Columns are taken from the view model's configured entity view model type and added
            // to the layout being initialized.
            var fieldItems = ConfigurationEntityViewModel.GetDataGridFields(ViewModel.ConfigurationEntityViewModelType);
            e.FieldLayout.FieldItems.AddRange(fieldItems);
        }

        /// <summary>
        /// Settings key shared by saving and loading; GetInstanceName adds the entity type name, so
        /// each entity type keeps its own grid layout.
        /// </summary>
        private const string SettingName = "ConfigurationDataGridCustomizations";

        /// <summary>
        /// The settings context stays alive until the awaited save finishes, because the using
        /// declaration disposes it only when the method ends.
        /// </summary>
        private async void ConfigurationDataGrid_OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (sender is not XamDataGrid dataGrid)
            {
                return;
            }

            string customizations = dataGrid.SaveCustomizations(true);
            using var context = Session.GetContext();

            var instanceName = GetInstanceName();

            await context.Settings.Save(SettingName, customizations, SettingsOptions.Async().WithInstanceName(instanceName));
        }

        private async void OnFieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            if (sender is not XamDataGrid dataGrid)
            {
                return;
            }

            using var context = Session.GetContext();

            var instanceName = GetInstanceName();
            // Reads what ConfigurationDataGrid_OnUnloaded saved for this entity type; an empty or
            // missing value leaves the default layout.
            var value = await context.Settings.Get(SettingName, SettingsOptions.Async().WithInstanceName(instanceName));
            if (!string.IsNullOrEmpty(value))
            {
                const CustomizationType typeToLoad = CustomizationType.FieldExtent | CustomizationType.FieldPosition | CustomizationType.GroupingAndSorting | CustomizationType.RecordFilters;
                // Every customization kind in All except the four loaded kinds is ignored, so only
                // column extent, position, grouping and sorting, and record filters are restored.
                const CustomizationType typeToIgnore = CustomizationType.All ^ typeToLoad;

                dataGrid.LoadCustomizations(value, false, out _, typeToIgnore);
            }

            // Added after the awaited load, so a DisplayName ascending sort is appended to
            // whatever sorting was restored.
            e.FieldLayout.SortedFields.Add(new FieldSortDescription("DisplayName", System.ComponentModel.ListSortDirection.Ascending, false));
        }

        private string GetInstanceName()
        {
            // Unlike ViewModel, this throws a descriptive InvalidOperationException when
            // DataContext is missing or holds another type.
            if (DataContext is not ConfigurationGridViewModel viewModel)
            {
                throw new InvalidOperationException("ConfigurationGridViewModel not available on DataContext of view.");
            }

            return viewModel.EntityType.Name;
        }

        private void OnEditModeStarting(object sender, EditModeStartingEventArgs e)
        {
            DebugCall(null);
            
            // Only fields tagged with this exact string are affected; the editor's original brush
            // is parked in its Tag so that OnEditModeEnding can restore it.
            if (e.Cell.Field.Tag is string tag && tag == "ForceForegroundColorBlackOnEditMode")
            {
                // Grayed text should be black (more visible)
                e.Editor.Tag = e.Editor.Foreground;
                e.Editor.Foreground = Brushes.Black;
            }
        }

        private void OnEditModeEnding(object sender, EditModeEndingEventArgs e)
        {
            DebugCall(null);
            
            if (e.Cell.Field.Tag is string tag && tag == "ForceForegroundColorBlackOnEditMode")
            {
                // Grayed text should be black (more visible)
                if (e.Editor.Tag is Brush originalBrush)
                {
                    e.Editor.Foreground = originalBrush;    
                }
            }
        }

        /// <summary>
        /// Hands the selected rows' items to the view model, whose commands act on them (or, with
        /// none selected, on the current item the grid keeps on its active record).
        /// </summary>
        private void OnSelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            ViewModel.SelectedConfigurationEntityViewModelObjects = ConfigurationDataGrid.SelectedItems.Records.OfType<DataRecord>().Select(x => x.DataItem).ToArray();
        }

        private void XamContextMenu_OnOpening(object sender, OpeningEventArgs e)
        {
            if (sender is not XamContextMenu xamContextMenu)
            {
                return;
            }

            // Only top-level menu items are refreshed. CanExecute is re-queried for both Command
            // and AsyncCommand, so their enabled state matches the current selection when the menu
            // opens.
            foreach (var xamMenuItem in xamContextMenu.Items.OfType<XamMenuItem>())
            {
                (xamMenuItem.Command as Command)?.RaiseCanExecuteChanged();
                (xamMenuItem.Command as AsyncCommand)?.RaiseCanExecuteChanged();
            }
        }
    }
}
