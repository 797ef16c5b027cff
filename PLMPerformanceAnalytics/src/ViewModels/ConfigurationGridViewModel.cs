/*
 * Abstract base for view models that edit one kind of configuration entity in a data grid. The
 * static factory maps an entity type to its entity view model type and builds the matching closed
 * ConfigurationGridViewModel<> by reflection, then binds it to a parent window. The grid selection
 * is kept as a raw object array, with a typed view derived from it, and changes raise
 * PropertyChanged for both. Storing goes through the abstract Repository, either synchronously or
 * asynchronously. Deleting runs every removal inside one repository transaction, deleting a metric
 * series' metrics before the series itself. Each instance gets its own data context when
 * constructed and disposes it in Dispose.
 */
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using PLMPerformanceAnalytics.Behaviors;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.EntityDataStatus;
using PLMPerformanceAnalytics.ViewModels.ConfigurationViewModels;
using Catel.MVVM;
using System.Diagnostics;
using System.Linq;
using Valsalor.Library.Extensions.Wpf.Commanding;
using Selnerix.TouchControls;
using Nito.AsyncEx;
using Nito.AsyncEx.Synchronous;

namespace PLMPerformanceAnalytics.ViewModels
{
    
    /// <summary>
    /// Gives the generic DataContextProxyBehavior a concrete, non-generic type over
    /// ConfigurationGridViewModel; it adds no members of its own.
    /// </summary>
    public class ConfigurationGridViewModelDataContextProxy : DataContextProxyBehavior<ConfigurationGridViewModel>
    {
    }

    /// <summary>
    /// Base class for ViewModel objects to edit configuration by using DataGrids
    /// </summary>
    public abstract class ConfigurationGridViewModel : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Public field that Dispose sets to true; nothing in this class resets it.
        /// </summary>
        public bool WasDisposed;

        private System.Windows.Window? _parentWindow;
        /// <summary>
        /// Its value is added to the Data of any exception caught in TryStoreImpl, under the key
        /// "DisposedFromStackTrace".
        /// </summary>
        private System.Diagnostics.StackTrace? disposedFromStackTrace;
        
        /// <summary>
        /// The type of the <see cref="ConfigurationEntity"/> which is handled by this viewmodel
        /// </summary>
        public abstract Type EntityType { get; }
        
        /// <summary>
        /// The type of the <see cref="ConfigurationEntityViewModel"/> which is used in this view model
        /// </summary>
        public abstract Type ConfigurationEntityViewModelType { get; }
        
        /// <summary>
        /// The type of the <see cref="Repository"/> which is used in this view model
        /// </summary>
        public abstract Type RepositoryType { get; }
        
        /// <summary>
        /// The <see cref="Repository"/> of type <see cref="RepositoryType"/> which is used in this view model
        /// </summary>
        public abstract IRepository Repository { get; }

        /// <summary>
        /// The <see cref="ICollectionView"/> for the collection of all <see cref="ConfigurationEntityViewModel"/>s this view model handles 
        /// </summary>
        public abstract System.ComponentModel.ICollectionView ConfigurationEntityViewModelsCollectionView { get; }

        /// <summary>
        /// Append a record
        /// </summary>
        protected abstract void AppendConfigurationEntityViewModel(ConfigurationEntityViewModel configurationEntityViewModel);

        /// <summary>
        /// If the entity for <paramref name="configurationEntityViewModel"/> already exists in the <see cref="ConfigurationEntityViewModelsCollectionView"/>, 
        /// the existing entity is updated by the changes made in the <paramref name="configurationEntityViewModel"/>.
        /// If the entity does not exist, it is added to the <see cref="ConfigurationEntityViewModelsCollectionView"/>.
        /// </summary>
        public abstract void AddOrReplaceConfigurationEntityViewModel(
            ConfigurationEntityViewModel configurationEntityViewModel, Guid? existingEntityIdToReplace = null);
        
        /// <summary>
        /// Command which exports the selected <see cref="ConfigurationEntityViewModels"/> to the clipboard.
        /// </summary>
        public abstract Command ExportSelectedToClipboardCommand { get; }
        
        /// <summary>
        /// Command which exports the selected <see cref="ConfigurationEntityViewModels"/> to a file specified by the user.
        /// </summary>
        public abstract Command ExportSelectedToFileCommand { get; }
        
        /// <summary>
        /// Command which exports the data of the current metric serie to a file.
        /// </summary>
        public abstract AsyncCommand ExportDataOfCurrentMetricSerieToFileCommand { get; }

        public abstract AsyncCommand ImportDataToCurrentMetricSerieFromFileCommand { get; }

        public abstract AsyncCommand ImportFromClipboardCommand { get; }

        /// <summary>
        /// Command which imports ConfigurationEntityViewModels from a file specified by the user.
        /// </summary>
        public abstract AsyncCommand ImportFromFileCommand { get; }
        
        public abstract AsyncCommand DuplicateSelectedCommand { get; }

        /// <summary>
        /// Try to create a <see cref="ConfigurationGridViewModel"/> for the specified <paramref name="entityType"/> and store it in <paramref name="configurationGridViewModel"/>.
        /// Returns <c>true</c> on success, otherwise <c>false</c>.
        /// </summary>
        public static bool TryGetFor(System.Type entityType, [MaybeNullWhen(false)] out ConfigurationGridViewModel configurationGridViewModel, System.Windows.Window parentWindow)
        {
            // The grid view model is generic over the entity view model type, not over the entity
            // type, so the entity type is translated first.
            Type configurationEntityViewModelType =
                ConfigurationEntityViewModel.GetConfigurationEntityViewModelType(entityType);

            // ReSharper disable once NotDisposedResource --> ConfigurationGridViewModel<> is disposed by the GUI element
            if (Activator.CreateInstance(typeof(ConfigurationGridViewModel<>)
                    .MakeGenericType(configurationEntityViewModelType)) is not ConfigurationGridViewModel
                viewModel)
            {
                // Reached when the created instance is null or does not derive from
                // ConfigurationGridViewModel; the out parameter must still be assigned before
                // returning false.
                configurationGridViewModel = null;
                return false;
            }

            // ParentWindow has a private setter, so this factory is the only place in the class
            // that sets it; setting it raises PropertyChanged for ParentWindow.
            viewModel.ParentWindow = parentWindow;
            configurationGridViewModel = viewModel;
            return true;
        }

        /// <summary>
        /// The window which hosts this view model
        /// </summary>
        protected System.Windows.Window? ParentWindow
        {
            get => _parentWindow;
            private set
            {
                // Skips the assignment and the notification when the same window is set again.
                if (Equals(_parentWindow, value))
                {
                    return;
                }

                _parentWindow = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as an empty array rather than null; the setter itself does not reject null.
        /// </summary>
        private object[] _selectedConfigurationEntityViewModelObjects = Array.Empty<object>();

        /// <summary>
        /// The selected <see cref="ConfigurationEntityViewModel"/> in the grid.
        /// </summary>
        public object[] SelectedConfigurationEntityViewModelObjects
        {
            get => _selectedConfigurationEntityViewModelObjects;
            set
            {
                // Equals on arrays compares references, so assigning a new array with the same
                // items still counts as a change and raises notifications.
                if (Equals(SelectedConfigurationEntityViewModelObjects, value))
                {
                    return;
                }

                // The previous array is captured before the field is overwritten so the hook below
                // receives both the old and the new value.
                var previous = SelectedConfigurationEntityViewModelObjects;
                _selectedConfigurationEntityViewModelObjects = value;
                // SelectedConfigurationEntityViewModelBases is computed from this field, so its
                // notification is raised only after the field holds the new array.
                OnPropertyChanged(nameof(SelectedConfigurationEntityViewModelBases));

                var current = SelectedConfigurationEntityViewModelObjects;
                OnSelectedConfigurationEntityViewModelObjectsChanged(previous, current);

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Hook for derived classes; it runs after the field is updated and the Bases notification
        /// is raised, but before PropertyChanged for this property.
        /// </summary>
        protected virtual void OnSelectedConfigurationEntityViewModelObjectsChanged(object? oldValue, object? newValue)
        {
        }
        
        public ConfigurationEntityViewModel[] SelectedConfigurationEntityViewModelBases
        {
            // Keeps only elements that are ConfigurationEntityViewModel and builds a new array on
            // every read; for example, [vmA, "x", vmB] gives [vmA, vmB], and a null selection
            // gives an empty array.
            get => SelectedConfigurationEntityViewModelObjects?.OfType<ConfigurationEntityViewModel>().ToArray() ?? Array.Empty<ConfigurationEntityViewModel>();
            set
            {
                if (Equals(SelectedConfigurationEntityViewModelBases, value))
                {
                    return;
                }

                // Assigning through the object setter raises PropertyChanged for both selection
                // properties and calls the change hook; the line after it then raises a second
                // notification for this property.
                SelectedConfigurationEntityViewModelObjects =
                    value.Cast<object>().ToArray();

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Lets derived classes raise RequestDataGridSetIsDataChanged with this instance as the
        /// sender.
        /// </summary>
        protected void OnRequestDataGridSetIsDataChanged(RequestDataGridSetIsDataChangedEventArgs args)
            => RequestDataGridSetIsDataChanged?.Invoke(this, args);

        public event EventHandler<RequestDataGridSetIsDataChangedEventArgs>? RequestDataGridSetIsDataChanged;

        /// <summary>
        /// Blocking wrapper: builds synchronous access options that include the optional
        /// transaction and waits on TryStoreImpl; failures come back in the tuple instead of being
        /// thrown, because TryStoreImpl catches them.
        /// </summary>
        public (bool Success, Exception? Exception) TryStore(ConfigurationEntityViewModel entityViewModel, bool ignoreGeneration = false,
            IDbTransaction? transaction = null)
        {
            return TryStoreImpl(entityViewModel, ignoreGeneration, DatabaseAccessOptions.Synchronously().With(transaction))
                .WaitAndUnwrapException();
        }

        public Task<(bool Success, Exception? Exception)> TryStoreAsync(ConfigurationEntityViewModel entityViewModel,
            bool ignoreGeneration = false,
            IDbTransaction? transaction = null)
        {
            // Same as TryStore, but with asynchronous access options, and it returns the task
            // without waiting on it.
            return TryStoreImpl(entityViewModel, ignoreGeneration, DatabaseAccessOptions.Async().With(transaction));
        }

        private async Task<(bool Success, Exception? Exception)> TryStoreImpl(ConfigurationEntityViewModel entityViewModel, bool ignoreGeneration,
            DatabaseAccessOptions databaseAccessOptions)
        {
            try
            {
                // In async mode the store is awaited, so a caught exception is the original one;
                // in synchronous mode Task.Wait wraps faults in an AggregateException, and that
                // wrapper is what the tuple returns.
                if (databaseAccessOptions.SpecifiesAsyncExecutionMode())
                {
                    await Repository.Store(entityViewModel.AbstractEntity, ignoreGeneration, databaseAccessOptions);
                }
                else
                {
                    Repository.Store(entityViewModel.AbstractEntity, ignoreGeneration, databaseAccessOptions).Wait();
                }

                // A successful store returns (true, null); any exception yields (false, exception)
                // instead of propagating.
                return (true, null);
            }
            catch (Exception e)
            {
                e.Data.Add("DisposedFromStackTrace", disposedFromStackTrace);
                return (false, e);
            }
        }

        private void Dbg(string msg)
        {
        }

        public TryDeleteResult TryDeleteRecords(
            System.Windows.Window ownerWindow,
            ICollection<ConfigurationEntityViewModel> toDeleteCollection)
        {
            // An empty collection shows a message and returns a cancelled result without opening a
            // transaction.
            if (toDeleteCollection.Count < 1)
            {
                Dialogs.ShowMessage(
                    $"No {EntityType.Name} selected for deletion.",
                    "Delete not possible",
                    MessageDialogDefaultButtons.Ok,
                    MessageDialogDefaultButton.Button1);
                return TryDeleteResult.Cancel(this);
            }

            // Metric series get an extra confirmation, because deleting a series also deletes its
            // metrics; the dialog's default is Button3, and any result other than Button1 cancels.
            if (EntityType == typeof(MetricSerie))
            {
                var confirmResult = Dialogs.ShowMessage(
                    $"You are about to delete {toDeleteCollection.Count} Analyse Graphs.\r\nThis will also delete all associated metrics (measurement results) of these graphs.",
                    "Delete Analyse Graphs",
                    MessageDialogDefaultButtons.Cancel | MessageDialogDefaultButtons.Ok,
                    MessageDialogDefaultButton.Button3,
                    true);

                if (confirmResult != MessageDialogDefaultButton.Button1)
                {
                    return TryDeleteResult.Cancel(this);
                }
            }

            // All deletions share this one transaction; the using declaration disposes it after
            // the commit or rollback below.
            using var transaction = Repository.BeginTransaction();
            
            // For fast deletion of many objects
            var deleteOptions = new DatabaseAccessOptions(transaction, ExecutionMode.Synchronously)
            {
                KeepEntityDataStatusOnDelete = true,
                KeepEntityInCacheOnDelete = true,
            };

            // Deleted entities are collected so their data status and cache updates happen only
            // after every delete in the loop succeeds, which matches the options above keeping
            // both on delete.
            var deletedConfigurationEntities = new List<ConfigurationEntity>();
            // This has the actual ViewModel which throws an exception during deletion
            ConfigurationEntityViewModel? exceptionCausingViewModel = null;

            try
            {
                // Delete associated entities first
                foreach (var viewModelToDelete in toDeleteCollection)
                {
                    // Set before each item's work and cleared after it succeeds, so in the catch
                    // block it names the item that failed; if the failure happens after the loop,
                    // it is null and the dialog title shows no name.
                    exceptionCausingViewModel = viewModelToDelete;
                    var metricSerie = viewModelToDelete.AbstractEntity as MetricSerie;

                    // A series' metrics are deleted before the series entity itself.
                    if (metricSerie is not null)
                    {
                        DeleteAssociatedMetrics(metricSerie, deleteOptions);
                    }

                    Repository.Delete(viewModelToDelete.AbstractEntity, true, deleteOptions);
                    deletedConfigurationEntities.Add(viewModelToDelete.AbstractEntity);
                    exceptionCausingViewModel = null;
                }
                // Runs only when every delete above succeeded: each entity that tracks data status
                // is marked deleted, and each is then removed from the repository cache.
                foreach (var deletedConfigurationEntity in deletedConfigurationEntities)
                {
                    if (deletedConfigurationEntity is IDataStatusEntity dataStatusEntity)
                    {
                        dataStatusEntity.GetDataStatus().SetToDeleted();
                    }
                    
                    Repository.RemoveFromCache(deletedConfigurationEntity);
                }
                
                // Commits all deletions together and returns a Success result that has no failed
                // view models.
                transaction.Commit();
                return TryDeleteResult.Success(this);
            }
            catch (Exception ex)
            {
                // On the first failure, the error is shown, the transaction is rolled back so
                // earlier deletes in the loop are undone in the database, and a cancelled result
                // is returned.
                Dialogs.ShowMessage(
                    $"{ex.Message}",
                    $"Failed to delete {EntityType.Name} {exceptionCausingViewModel?.DisplayName}",
                    MessageDialogDefaultButtons.Ok, 
                    MessageDialogDefaultButton.Button1,
                    true);
                transaction.Rollback();
                return TryDeleteResult.Cancel(this);
            }
        }
        
        
        /// <summary>
        /// Wraps any failure with the series' display name and keeps the original as the inner
        /// exception, so the message shown by TryDeleteRecords identifies the series.
        /// </summary>
        private void DeleteAssociatedMetrics(MetricSerie metricSerie, DatabaseAccessOptions databaseAccessOptions)
        {
            try
            {
                Context.Metrics.DeleteAllOf(metricSerie, databaseAccessOptions);
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to delete the metrics of {metricSerie.DisplayName}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Outcome of TryDeleteRecords. Its private constructor means instances come only from
        /// Cancel or Success: a cancelled result may carry reloaded view models, while a successful
        /// one may carry view models that failed to delete.
        /// </summary>
        public class TryDeleteResult
        {
            private readonly ConfigurationGridViewModel configurationGridViewModel;

            private TryDeleteResult(ConfigurationGridViewModel configurationGridViewModel)
            {
                this.configurationGridViewModel = configurationGridViewModel;
            }

            public static TryDeleteResult Cancel(ConfigurationGridViewModel configurationGridViewModel,
                ICollection<ConfigurationEntityViewModel>? reloadedViewModels = null)
            {
                return new TryDeleteResult(configurationGridViewModel)
                {
                    Cancelled = true,
                    ReloadedViewModels = reloadedViewModels ?? EmptyCollection,
                    FailedToDeleteViewModels = EmptyCollection
                };
            }
            
            public static TryDeleteResult Success(ConfigurationGridViewModel configurationGridViewModel,
                ICollection<ConfigurationEntityViewModel>? failedToDeleteViewModels = null)
            {
                return new TryDeleteResult(configurationGridViewModel)
                {
                    Cancelled = false,
                    ReloadedViewModels = EmptyCollection,
                    FailedToDeleteViewModels = failedToDeleteViewModels ?? EmptyCollection
                };
            }

            /// <summary>
            /// Shared read-only empty array, so the collection properties are never null when a
            /// caller passes null.
            /// </summary>
            private static readonly ICollection<ConfigurationEntityViewModel> EmptyCollection = Array.Empty<ConfigurationEntityViewModel>();

            public bool Cancelled { get; private init; }

            public ICollection<ConfigurationEntityViewModel> ReloadedViewModels { get; private init; }
            
            /// <summary>
            /// Private, because it is read only by ReAttachFailedToDeleteViewModels.
            /// </summary>
            private ICollection<ConfigurationEntityViewModel> FailedToDeleteViewModels { get; init; }

            /// <summary>
            /// Gives each failed view model back to the owning grid through its abstract Append
            /// method; for cancelled results, or successes created without a list, it does nothing.
            /// </summary>
            public void ReAttachFailedToDeleteViewModels()
            {
                foreach (var viewModel in FailedToDeleteViewModels)
                {
                    configurationGridViewModel.AppendConfigurationEntityViewModel(viewModel);
                }
            }
        }

        /// <summary>
        /// Fetched once, when the instance is constructed; DeleteAssociatedMetrics uses it, and
        /// Dispose disposes it.
        /// </summary>
        protected Data.Context Context { get; } = Session.GetContext();

        /// <summary>
        /// Disposes the context obtained at construction, then sets WasDisposed.
        /// </summary>
        public void Dispose()
        {
            Context.Dispose();
            WasDisposed = true;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
