/*
 * Shows one kind of configuration entity view model in a grid. The constructor picks the entity
 * type and its repository from the type argument. ConfigurationEntityViewModels loads every entity
 * from that repository the first time it is read and wires events on each item added later, so
 * data-changed requests from items reach the grid's own event. The selection is kept in the base
 * class as an object array and read back filtered to the type argument. The export, import and
 * duplicate commands act on the selected items, or on the collection view's current item when
 * nothing is selected, and pass the work to one lazily created ConfigurationExportImportHandler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Catel.MVVM;
using Grpc.Core;
using Valsalor.Library.Extensions.Core;
using Valsalor.Library.Extensions.Wpf.Commanding;
using Selnerix.TouchControls;
using PLMPerformanceAnalytics.Behaviors;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.ViewModels.ConfigurationViewModels;

namespace PLMPerformanceAnalytics.ViewModels
{
    /// <summary>
    /// The type argument fixes the entity type, the repository and which items the grid accepts;
    /// view models of other types are dropped or rejected.
    /// </summary>
    public class ConfigurationGridViewModel<TConfigurationEntityViewModel> : ConfigurationGridViewModel where TConfigurationEntityViewModel : ConfigurationEntityViewModel, new()
    {
        public ConfigurationGridViewModel()
        {
            // The entity type comes from the view model type, and the repository is looked up for
            // it using the base class's Context.
            var entityType = ConfigurationEntityViewModel.GetSupportedEntityType<TConfigurationEntityViewModel>();
            var repository = Data.Repository.GetRepositoryFor(entityType, Context);
            EntityType = entityType;
            ConfigurationEntityViewModelType = typeof(TConfigurationEntityViewModel);
            Repository = repository;
            // Holds the runtime type of the repository, which can be more specific than
            // IRepository.
            RepositoryType = repository.GetType();
        }

        public override Type EntityType { get; }

        public override Type ConfigurationEntityViewModelType { get; }

        public override Type RepositoryType { get; }

        public override IRepository Repository { get; }

        private ICollectionView configurationEntityViewModelsCollectionView;
        /// <summary>
        /// CollectionViewSource.GetDefaultView returns the same view for the same collection, so
        /// bindings to that collection share its current item. Reading this view also forces the
        /// collection to load.
        /// </summary>
        public override ICollectionView ConfigurationEntityViewModelsCollectionView => configurationEntityViewModelsCollectionView ??= CollectionViewSource.GetDefaultView(ConfigurationEntityViewModels);

        protected override void AppendConfigurationEntityViewModel(ConfigurationEntityViewModel configurationEntityViewModel)
        {
            // Items of another view model type are skipped without an error.
            if (configurationEntityViewModel is TConfigurationEntityViewModel tConfigurationEntityViewModel)
            {
                ConfigurationEntityViewModels.Add(tConfigurationEntityViewModel);
            }
        }

        private ObservableCollection<TConfigurationEntityViewModel> entityViewModels;

        public ObservableCollection<TConfigurationEntityViewModel> ConfigurationEntityViewModels
        {
            get
            {
                if (entityViewModels != null)
                {
                    return entityViewModels;
                }

                // After disposal, each read returns a new empty collection that is neither cached
                // nor wired to the handler, and the repository is not queried.
                if (WasDisposed)
                {
                    return new ObservableCollection<TConfigurationEntityViewModel>();
                }

                // GetAll is awaited through .Result, so the calling thread blocks until the load
                // ends. Entities whose view model is not TConfigurationEntityViewModel are
                // dropped.
                var configurationEntityViewModels = Repository.GetAll(ExecutionMode.Synchronously).Result
                                                              .OfType<ConfigurationEntity>()
                                                              .Select(ConfigurationEntityViewModel.GetConfigurationEntityViewModel)
                                                              .OfType<TConfigurationEntityViewModel>();

                entityViewModels = new ObservableCollection<TConfigurationEntityViewModel>();
                // The handler is attached before the initial items are added, so they get wired
                // whenever AddRange raises CollectionChanged for them.
                entityViewModels.CollectionChanged += EntityViewModelsOnCollectionChanged;

                entityViewModels.AddRange(configurationEntityViewModels);

                return entityViewModels;
            }
        }

        public override void AddOrReplaceConfigurationEntityViewModel(ConfigurationEntityViewModel configurationEntityViewModel, Guid? existingEntityIdToReplace = null)
        {
            // A view model of the wrong type throws an ArgumentException instead of being added.
            if (configurationEntityViewModel is not TConfigurationEntityViewModel tConfigurationEntityViewModel)
            {
                throw new ArgumentException($"Cannot add ConfigurationEntityViewModel of type ({configurationEntityViewModel.GetType().Name}, must be {typeof(TConfigurationEntityViewModel).Name})");
            }

            // If no item's entity id matches existingEntityIdToReplace, the view model is
            // appended. For example, a match at index 2 puts the new view model at index 2.
            var existingConfigViewModel = ConfigurationEntityViewModels.FirstOrDefault(x => x.AbstractEntity.Id == existingEntityIdToReplace);

            if (existingConfigViewModel == null)
            {
                ConfigurationEntityViewModels.Add(tConfigurationEntityViewModel);

                return;
            }

            var indexOfExistingConfigViewModel = ConfigurationEntityViewModels.IndexOf(existingConfigViewModel);

            // Setting through the indexer raises a Replace notification, so the handler unwires
            // the old item and wires the new one.
            ConfigurationEntityViewModels[indexOfExistingConfigViewModel] = tConfigurationEntityViewModel;
        }

        /// <summary>
        /// An Add fills only NewItems and a Remove fills only OldItems. A Replace fills both, and a
        /// Move lists the same item in both, so it is unwired and then wired again and keeps one
        /// subscription.
        /// </summary>
        private void EntityViewModelsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var newItems = (e.NewItems?.OfType<ConfigurationEntityViewModel>()) ?? Enumerable.Empty<ConfigurationEntityViewModel>();
            var newItemList = newItems.ToList();

            var oldItems = (e.OldItems?.OfType<ConfigurationEntityViewModel>()) ?? Enumerable.Empty<ConfigurationEntityViewModel>();
            var oldItemList = oldItems.ToList();

            var newItem = newItemList.FirstOrDefault();
            var oldItem = oldItemList.FirstOrDefault();

            foreach (var oldViewModel in oldItemList)
            {
                oldViewModel.PropertyChanged -= ConfigurationEntityOnPropertyChangedHandler;
                oldViewModel.RequestDataGridSetIsDataChanged -= ConfigurationEntityOnRequestDataGridSetIsDataChangedHandler;
            }

            foreach (var newViewModel in newItemList)
            {
                newViewModel.PropertyChanged += ConfigurationEntityOnPropertyChangedHandler;
                newViewModel.RequestDataGridSetIsDataChanged += ConfigurationEntityOnRequestDataGridSetIsDataChangedHandler;
            }
        }

        private void ConfigurationEntityOnPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Forwards an item's request as the grid's own event, so listeners subscribe to the grid
        /// once, not to each item.
        /// </summary>
        private void ConfigurationEntityOnRequestDataGridSetIsDataChangedHandler(object sender, RequestDataGridSetIsDataChangedEventArgs args)
        {
            OnRequestDataGridSetIsDataChanged(args);
        }

        public TConfigurationEntityViewModel[] SelectedConfigurationEntityViewModels
        {
            // Builds a new array on every read from the base class's object array. Items of other
            // types are left out, and a null array gives an empty one.
            get => SelectedConfigurationEntityViewModelObjects?.OfType<TConfigurationEntityViewModel>().ToArray() ?? Array.Empty<TConfigurationEntityViewModel>();
            set
            {
                if (Equals(SelectedConfigurationEntityViewModels, value))
                {
                    return;
                }

                // The selection is stored in the base class as objects. Both properties that
                // depend on it are then raised so bindings update.
                SelectedConfigurationEntityViewModelObjects = value.Cast<object>().ToArray();
                OnPropertyChanged(nameof(IsAnySelectedOrCurrentEntityViewModel));
                OnPropertyChanged(nameof(SelectedConfigurationEntityViewModels));
            }
        }

        protected override void OnSelectedConfigurationEntityViewModelObjectsChanged(object oldValue, object newValue)
        {
            // Only these two commands have their can-execute state refreshed on a selection
            // change.
            ExportSelectedToClipboardCommand.RaiseCanExecuteChanged();
            DuplicateSelectedCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Null when the view has no current item or the item is of another type.
        /// </summary>
        public TConfigurationEntityViewModel CurrentEntityViewModel => ConfigurationEntityViewModelsCollectionView.CurrentItem as TConfigurationEntityViewModel;

        public bool IsAnySelectedOrCurrentEntityViewModel => SelectedConfigurationEntityViewModels.Length > 0 || CurrentEntityViewModel != null;

        private bool ClipboardContainsJsonWithConfigEntities()
        {
            try
            {
                // Reading the WPF clipboard can throw, for example when another process holds it
                // open. Any failure makes this return false, which disables the import command.
                string s = Clipboard.GetText();
                return ImportExportHandler.JsonContainsEntityData(s, EntityType);
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        ///     Get a list of all selected configuration entities (or the current one)
        /// </summary>
        /// <returns>List of selected or current entities</returns>
        public ICollection<TConfigurationEntityViewModel> GetSelectedOrCurrentEntityViewModels()
        {
            // A selection takes priority over the current item, so the current item is used only
            // when nothing is selected. With nothing selected and no current item, an empty list
            // is returned.
            if (SelectedConfigurationEntityViewModels.Length > 0)
            {
                return SelectedConfigurationEntityViewModels;
            }
            else if (CurrentEntityViewModel != null)
            {
                return [CurrentEntityViewModel];
            }

            return new List<TConfigurationEntityViewModel>();
        }

        private ConfigurationExportImportHandler importExportHandler;

        /// <summary>
        /// One handler is created on first use and shared by all export, import and duplicate
        /// commands.
        /// </summary>
        private ConfigurationExportImportHandler ImportExportHandler => importExportHandler ??= new ConfigurationExportImportHandler();

        private Command exportSelectedToClipboardCommand;

        /// <summary>
        /// Enabled only while at least one item is selected or there is a current item.
        /// </summary>
        public override Command ExportSelectedToClipboardCommand => exportSelectedToClipboardCommand ??= new Command(
            ExportSelectedToClipboard,
            () => IsAnySelectedOrCurrentEntityViewModel);

        private void ExportSelectedToClipboard()
        {
            var selectedEntityViewModels = GetSelectedOrCurrentEntityViewModels();

            ImportExportHandler.ExportSelectedToClipboard(selectedEntityViewModels);
        }

        private Command exportSelectedToFileCommand;

        public override Command ExportSelectedToFileCommand => exportSelectedToFileCommand ??= new Command(
            ExportSelectedToFile,
            () => IsAnySelectedOrCurrentEntityViewModel);

        private void ExportSelectedToFile()
        {
            var selectedEntityViewModels = GetSelectedOrCurrentEntityViewModels();

            ImportExportHandler.ExportSelectedToFile(selectedEntityViewModels);
        }

        private AsyncCommand exportDataOfCurrentMetricSerieToFileCommand;

        /// <summary>
        /// Enabled only in a grid of MetricSerie entities that has a current item.
        /// </summary>
        public override AsyncCommand ExportDataOfCurrentMetricSerieToFileCommand => exportDataOfCurrentMetricSerieToFileCommand ??= new AsyncCommand(
            ExportDataOfCurrentMetricSerieToFile,
            () => EntityType == typeof(MetricSerie) && CurrentEntityViewModel != null);

        private async Task ExportDataOfCurrentMetricSerieToFile()
        {
            // The current item is checked again when the command runs. If its entity is not a
            // MetricSerie, a message is shown and nothing is exported.
            if (CurrentEntityViewModel?.AbstractEntity is not MetricSerie metricSerie)
            {
                await Dialogs.ShowMessageAsync("There is no current active metric serie to export data from.", "Export data", MessageDialogDefaultButtons.Close);

                return;
            }

            try
            {
                await ImportExportHandler.ExportDataOfCurrentMetricSerieToFile(metricSerie);
            }
            catch (Exception ex)
            {
                // Failures are shown in a message box and do not reach the command.
                WpfMessageBox.Show(ex);
            }
        }

        private AsyncCommand importDataToCurrentMetricSerieFromFileCommand;

        public override AsyncCommand ImportDataToCurrentMetricSerieFromFileCommand => importDataToCurrentMetricSerieFromFileCommand ??= new AsyncCommand(
            ImportDataToCurrentMetricSerieFromFile,
            () => EntityType == typeof(MetricSerie) && CurrentEntityViewModel != null);

        private async Task ImportDataToCurrentMetricSerieFromFile()
        {
            // Same check as the export: without a current MetricSerie, a message is shown and no
            // import happens.
            if (CurrentEntityViewModel?.AbstractEntity is not MetricSerie metricSerie)
            {
                await Dialogs.ShowMessageAsync("There is no current active metric serie to import data to.", "Import data", MessageDialogDefaultButtons.Close);

                return;
            }

            try
            {
                await ImportExportHandler.ImportDataToCurrentMetricSerieFromFile(metricSerie);
            }
            catch (Exception ex)
            {
                WpfMessageBox.Show(ex);
            }
        }

        private AsyncCommand importFromClipboardCommand;

        /// <summary>
        /// The clipboard is read and parsed each time the command's can-execute state is evaluated.
        /// </summary>
        public override AsyncCommand ImportFromClipboardCommand => importFromClipboardCommand ??= new AsyncCommand(
            ImportFromClipboard,
            () => ClipboardContainsJsonWithConfigEntities());

        private async Task ImportFromClipboard()
        {
            // The grid itself is passed, so the handler works against this instance.
            await ImportExportHandler.ImportFromClipboardToGrid(this);
        }

        private AsyncCommand importFromFileCommand;

        public override AsyncCommand ImportFromFileCommand => importFromFileCommand ??= new AsyncCommand(ImportFromFile);

        private async Task ImportFromFile()
        {
            // The selected or current items are narrowed to the base view model type that the
            // handler expects.
            var selectedEntityViewModels = GetSelectedOrCurrentEntityViewModels().OfType<ConfigurationEntityViewModel>().ToList();

            await ImportExportHandler.ImportConfigFromFileAndUpdateGrid(this, selectedEntityViewModels);
        }


        private AsyncCommand duplicateSelectedCommand;

        public override AsyncCommand DuplicateSelectedCommand => duplicateSelectedCommand ??= new AsyncCommand(
            DuplicateSelected,
            () => IsAnySelectedOrCurrentEntityViewModel);

        private async Task DuplicateSelected()
        {
            var selectedEntityViewModels = GetSelectedOrCurrentEntityViewModels().OfType<ConfigurationEntityViewModel>().ToList();

            await ImportExportHandler.DuplicateEntities(selectedEntityViewModels, this);
        }

        private Command addNewCommand;

        public Command AddNewCommand => addNewCommand ??= new Command(
            () =>
            {
                // The new item goes through the collection, so CollectionChanged wires its events
                // like any loaded item.
                ConfigurationEntityViewModels.Add(CreateNewEntityViewModel());
            }
        );

        private TConfigurationEntityViewModel CreateNewEntityViewModel()
        {
            // The direct cast throws InvalidCastException if the view model created for the new
            // entity is not TConfigurationEntityViewModel.
            return (TConfigurationEntityViewModel) ConfigurationEntityViewModel.GetConfigurationEntityViewModel((ConfigurationEntity) Repository.CreateNew());
        }

    }
}
