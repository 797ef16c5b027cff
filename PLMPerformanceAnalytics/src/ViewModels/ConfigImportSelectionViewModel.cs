/*
 * Builds the import selection screen. Each incoming entity is wrapped in a
 * ConfigImportEntityViewModel and sorted into one of six observable collections by the simple name
 * of its runtime type, and the parent subscribes to each row's PropertyChanged and
 * DisplayNameChanged. A change to a row's selection is pushed to every metric series row that
 * references an entity of the same type and display name, by setting that series' per-type flag. A
 * rename is pushed into those referenced entities themselves. Select-all flags set IsSelected on
 * every row of one collection, which runs the same propagation row by row, and
 * GetSelectedConfigEntities gathers the ticked tuples.
 */
using PLMPerformanceAnalytics.Model.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace PLMPerformanceAnalytics.ViewModels
{
    public class ConfigImportSelectionViewModel:ViewModelBase
    {
        /// <summary>
        /// Each collection starts as an empty instance from its field initializer and is filled by
        /// the constructor. A setter replaces the whole instance, compared by reference.
        /// </summary>
        public ObservableCollection<ConfigImportEntityViewModel> ResValueSpecifications
        {
            get => resValueSpecifications;
            set
            {
                if (resValueSpecifications != value)
                {
                    resValueSpecifications = value;
                    OnPropertyChanged(nameof(ResValueSpecifications));
                }
            }
        }

        public ObservableCollection<ConfigImportEntityViewModel> Sites
        {
            get => sites;
            set
            {
                if (sites != value)
                {
                    sites = value;
                    OnPropertyChanged(nameof(Sites));
                }
            }
        }

        public ObservableCollection<ConfigImportEntityViewModel> JobClients
        {
            get => jobClients;
            set
            {
                if (jobClients != value)
                {
                    jobClients = value;
                    OnPropertyChanged(nameof(JobClients));
                }
            }
        }

        public ObservableCollection<ConfigImportEntityViewModel> MeasurementDefinitions
        {
            get => measurementDefinitions;
            set
            {
                if (measurementDefinitions != value)
                {
                    measurementDefinitions = value;
                    OnPropertyChanged(nameof(measurementDefinitions));
                }
                // This notification sits outside the check, so it is raised on every assignment,
                // including one that assigns the same instance.
                OnPropertyChanged(nameof(MeasurementDefinitions));
            }
        }

        public ObservableCollection<ConfigImportEntityViewModel> MeasurementProfiles
        {
            get => measurementProfiles;
            set
            {
                if (measurementProfiles != value)
                {
                    measurementProfiles = value;
                    OnPropertyChanged(nameof(measurementProfiles));
                }
                OnPropertyChanged(nameof(MeasurementProfiles));
            }
        }

        public ObservableCollection<ConfigImportEntityViewModel> MetricSeries
        {
            get => metricSeries;
            set
            {
                if (metricSeries != value)
                {
                    metricSeries = value;
                    OnPropertyChanged(nameof(metricSeries));
                }
                OnPropertyChanged(nameof(MetricSeries));
            }
        }

        /// <summary>
        /// Only a real change of the flag does anything. Each row's IsSelected setter then raises
        /// PropertyChanged, so the parent's handler carries every row's new state into the metric
        /// series rows. Toggling single rows leaves this flag as it is.
        /// </summary>
        public bool AllResValueSpecsSelected
        {
            get => this.allResValueSpecsSelected;
            set
            {
                if (allResValueSpecsSelected != value)
                {
                    allResValueSpecsSelected = value;
                    OnPropertyChanged(nameof(AllResValueSpecsSelected));
                    // Guards against a collection that was set to null through the public setter.
                    if (ResValueSpecifications != null)
                    {
                        foreach (var item in ResValueSpecifications)
                        {
                            item.IsSelected = value;
                        }
                    }
                }
            }
        }

        public bool AllSitesSelected
        {
            get => this.allSitesSelected;
            set
            {
                if (allSitesSelected != value)
                {
                    allSitesSelected = value;
                    OnPropertyChanged(nameof(AllSitesSelected));
                    if (Sites != null)
                    {
                        foreach (var item in Sites)
                        {
                            item.IsSelected = value;
                        }
                    }
                }
            }
        }

        public bool AllJobClientsSelected
        {
            get => this.allJobClientsSelected;
            set
            {
                if (allJobClientsSelected != value)
                {
                    allJobClientsSelected = value;
                    OnPropertyChanged(nameof(AllJobClientsSelected));
                    if (JobClients != null)
                    {
                        foreach (var item in JobClients)
                        {
                            item.IsSelected = value;
                        }
                    }
                }
            }
        }

        public bool AllMeasurementDefinitionsSelected
        {
            get => this.allMeasurementDefinitionsSelected;
            set
            {
                if (allMeasurementDefinitionsSelected != value)
                {
                    allMeasurementDefinitionsSelected = value;
                    OnPropertyChanged(nameof(AllMeasurementDefinitionsSelected));
                    if (MeasurementDefinitions != null)
                    {
                        foreach (var item in MeasurementDefinitions)
                        {
                            item.IsSelected = value;
                        }
                    }
                }
            }
        }

        public bool AllMeasurementProfilesSelected
        {
            get => this.allMeasurementProfilesSelected;
            set
            {
                if (allMeasurementProfilesSelected != value)
                {
                    allMeasurementProfilesSelected = value;
                    OnPropertyChanged(nameof(AllMeasurementProfilesSelected));
                    if (MeasurementProfiles != null)
                    {
                        foreach (var item in MeasurementProfiles)
                        {
                            item.IsSelected = value;
                        }
                    }
                }
            }
        }

        public bool AllMetricSeriesSelected
        {
            get => this.allMetricSeriesSelected;
            set
            {
                if (allMetricSeriesSelected != value)
                {
                    allMetricSeriesSelected = value;
                    OnPropertyChanged(nameof(AllMetricSeriesSelected));
                    if (MetricSeries != null)
                    {
                        foreach (var item in MetricSeries)
                        {
                            item.IsSelected = value;
                        }
                    }
                }
            }
        }

        private bool allResValueSpecsSelected;
        private bool allSitesSelected;
        private bool allJobClientsSelected;
        private bool allMeasurementDefinitionsSelected;
        private bool allMeasurementProfilesSelected;
        private bool allMetricSeriesSelected;

        private ObservableCollection<ConfigImportEntityViewModel> resValueSpecifications= new ObservableCollection<ConfigImportEntityViewModel>();
        private ObservableCollection<ConfigImportEntityViewModel> sites = new ObservableCollection<ConfigImportEntityViewModel>();
        private ObservableCollection<ConfigImportEntityViewModel> jobClients = new ObservableCollection<ConfigImportEntityViewModel>();
        private ObservableCollection<ConfigImportEntityViewModel> measurementDefinitions = new ObservableCollection<ConfigImportEntityViewModel>();
        private ObservableCollection<ConfigImportEntityViewModel> measurementProfiles = new ObservableCollection<ConfigImportEntityViewModel>();
        private ObservableCollection<ConfigImportEntityViewModel> metricSeries = new ObservableCollection<ConfigImportEntityViewModel>();

        public ConfigImportSelectionViewModel(ICollection<(ConfigurationEntity, Guid)> configEntitiesForImport, ICollection<ConfigurationEntity> existingConfigEntities)
        {
            foreach (var managedConfigurationItem in configEntitiesForImport)
            {
                // Routing uses the simple name of the runtime type. An entity whose exact type
                // matches none of the six cases is still wrapped and subscribed, but it is added
                // to no collection and so is never returned as selected.
                string typename = managedConfigurationItem.Item1.GetType().Name;

                // Every row shares the same existing-entities collection, which its tooltip reads.
                var selectableConfigItem = new ConfigImportEntityViewModel(managedConfigurationItem, existingConfigEntities);
                // Handlers are attached after the row is built, so setting Item and the initial
                // selection in the row's constructor does not trigger propagation.
                selectableConfigItem.PropertyChanged += OnSelectableConfigItem_PropertyChanged;
                selectableConfigItem.DisplayNameChanged += OnSelectableConfigItem_DisplayNameChanged;

                switch (typename)
                {
                    case nameof(JobClient):
                        JobClients.Add(selectableConfigItem);
                        break;
                    case nameof(MeasurementDefinition):
                        MeasurementDefinitions.Add(selectableConfigItem);
                        break;
                    case nameof(MeasurementProfile):
                        MeasurementProfiles.Add(selectableConfigItem);
                        break;
                    case nameof(MetricSerie):
                        MetricSeries.Add(selectableConfigItem);
                        break;
                    case nameof(ResultValueSpecification):
                        ResValueSpecifications.Add(selectableConfigItem);
                        break;
                    case nameof(SiteDefinition):
                        Sites.Add(selectableConfigItem);
                        break;
                }
            }

            // Do not preselect selectable Config entities
            AllJobClientsSelected = false;
            AllSitesSelected = false;
            AllMeasurementProfilesSelected = false;
            AllMeasurementDefinitionsSelected = false;
            AllMeasurementProfilesSelected = false;
            AllMetricSeriesSelected = false;
        }

        /// <summary>
        /// Rows are taken one collection at a time in a fixed order: profiles, result value
        /// specifications, sites, job clients, definitions, then metric series. The result is
        /// therefore grouped by type in that order, keeping collection order within each group. It
        /// is an empty list when nothing is ticked.
        /// </summary>
        public List<(ConfigurationEntity, Guid)> GetSelectedConfigEntities()
        {
            List<(ConfigurationEntity, Guid)> result = new List<(ConfigurationEntity, Guid)>();
            result.AddRange(GetSelectedItems(MeasurementProfiles));
            result.AddRange(GetSelectedItems(ResValueSpecifications));
            result.AddRange(GetSelectedItems(Sites));
            result.AddRange(GetSelectedItems(JobClients));
            result.AddRange(GetSelectedItems(MeasurementDefinitions));
            result.AddRange(GetSelectedItems(MetricSeries));
            return result;
        }

        /// <summary>
        /// Returns each ticked row's original tuple, Guid included. The query is lazy and runs when
        /// AddRange consumes it.
        /// </summary>
        private static IEnumerable<(ConfigurationEntity, Guid)> GetSelectedItems(IEnumerable<ConfigImportEntityViewModel> items)
        {
            return items.Where(x => x.IsSelected).Select(x => x.Item);
        }

        /// <summary>
        /// Senders that are not rows are ignored, and of a row's notifications only IsSelected
        /// leads to propagation. The entity's runtime type and current display name identify what
        /// the series rows reference.
        /// </summary>
        private void OnSelectableConfigItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var configImportItemViewModel = sender as ConfigImportEntityViewModel;
            if (configImportItemViewModel == null)
            {
                return;
            }


            if (e.PropertyName == "IsSelected")
            {
                    // Example: ticking JobClient row 'A' sets IsJobClientSelectedForImport to true
                    // on every metric series row whose MeasureByJobClient is a JobClient named
                    // 'A'.
                    UpdateSelectedOfAssociatedEntities(configImportItemViewModel.Item.Item1.GetType(),
                    configImportItemViewModel.DisplayName, configImportItemViewModel.IsSelected);
            }
        }

        private void OnSelectableConfigItem_DisplayNameChanged(object sender, ConfigImportEntityViewModel.DisplayNameChangedEventArgs e)
        {
            var configImportItemViewModel = e.ConfigImportEntityViewModel;
            // When this runs, the row's entity already carries the new name, so references are
            // found by the old name taken from the event arguments.
            UpdateDisplayNamesOfAssociatedEntities(configImportItemViewModel.Item.Item1.GetType(),
            e.OldDisplayName, e.NewDisplayName);
        }

        /// <summary>
        /// If names of base entities are changed for import, all entities referenced by metric series under the old name are renamed as well.
        /// </summary>
        private void UpdateDisplayNamesOfAssociatedEntities(Type confEntityType, string displayNameOld, string displayNameNew)
        {
            // The list is built in full before the loop. That matters because renaming changes the
            // very name the filter tests.
            var entitiesMatchingFromMetricSerires = GetMatchingConfigEntitiesForMetricSeries(confEntityType, displayNameOld);

            foreach (var matchingEntity in entitiesMatchingFromMetricSerires)
            {
                    // Assigns to the entity directly rather than through a row's DisplayName
                    // setter, so no DisplayNameChanged is raised and the rename does not cascade
                    // further.
                    matchingEntity.DisplayName = displayNameNew;
            }                    
        }

        private void UpdateSelectedOfAssociatedEntities(Type confEntityType, string displayName, bool selected)
        {
            var entitiesMatchingFromMetricSerires = GetMatchingSelectableConfigItemsForMetricSeries(confEntityType, displayName);
            foreach (var matchingEntity in entitiesMatchingFromMetricSerires)
            {
                // The type name decides which flag on the series row is set. A MetricSerie row has
                // no case, so ticking a series sets no flags. Setting a flag to the value it
                // already has raises nothing.
                switch (confEntityType.Name)
                {
                    case nameof(JobClient):
                        matchingEntity.IsJobClientSelectedForImport = selected;
                        break;
                    case nameof(MeasurementDefinition):
                        matchingEntity.IsMeasurementDefinitionSelected = selected;
                        break;
                    case nameof(MeasurementProfile):
                        matchingEntity.IsMeasurementProfileSelected = selected;
                        break;
                    case nameof(ResultValueSpecification):
                        matchingEntity.IsResultValueSpecificationSelected = selected;
                        break;
                    case nameof(SiteDefinition):
                        matchingEntity.IsSiteDefinitionSelected = selected;
                        break;
                }

            }
        }

        /// <summary>
        /// Collects the referenced entities of the given type and name across all five reference
        /// properties. Each series can contribute at most one entity per property, and the same
        /// entity object appears more than once if several series reference it.
        /// </summary>
        private List<ConfigurationEntity> GetMatchingConfigEntitiesForMetricSeries(Type confEntityType, string displayName)
        {
            List<ConfigurationEntity> matchingEntities = new List<ConfigurationEntity>();

            matchingEntities.AddRange(GetEntitiesMatchingFromMetricSeries(confEntityType, displayName, ms => ms.MeasureByJobClient));
            matchingEntities.AddRange(GetEntitiesMatchingFromMetricSeries(confEntityType, displayName, ms => ms.MeasurementDefinition));
            matchingEntities.AddRange(GetEntitiesMatchingFromMetricSeries(confEntityType, displayName, ms => ms.MeasurementProfile));
            matchingEntities.AddRange(GetEntitiesMatchingFromMetricSeries(confEntityType, displayName, ms => ms.SiteDefinition));
            matchingEntities.AddRange(GetEntitiesMatchingFromMetricSeries(confEntityType, displayName, ms => ms.ResultValueSpecification));

            return matchingEntities;
        }

        /// <summary>
        /// Runs the same five-property scan as above but returns the series rows. A row appears
        /// once for each property that matches, so its flag may be set more than once, which the
        /// flag setters absorb.
        /// </summary>
        private List<ConfigImportEntityViewModel> GetMatchingSelectableConfigItemsForMetricSeries(Type confEntityType, string displayName)
        {
            List<ConfigImportEntityViewModel> matchingEntities = new List<ConfigImportEntityViewModel>();

            matchingEntities.AddRange(GetSelectableConfigItemsFromMetricSeries(confEntityType, displayName, ms => ms.MeasureByJobClient));
            matchingEntities.AddRange(GetSelectableConfigItemsFromMetricSeries(confEntityType, displayName, ms => ms.MeasurementDefinition));
            matchingEntities.AddRange(GetSelectableConfigItemsFromMetricSeries(confEntityType, displayName, ms => ms.MeasurementProfile));
            matchingEntities.AddRange(GetSelectableConfigItemsFromMetricSeries(confEntityType, displayName, ms => ms.SiteDefinition));
            matchingEntities.AddRange(GetSelectableConfigItemsFromMetricSeries(confEntityType, displayName, ms => ms.ResultValueSpecification));

            return matchingEntities;
        }


        /// <summary>
        /// Filters with the selector, then applies it again to map each matching series row to the
        /// referenced entity itself.
        /// </summary>
        private IEnumerable<ConfigurationEntity> GetEntitiesMatchingFromMetricSeries(Type confEntityType, string displayName, Func<MetricSerie, ConfigurationEntity> entitySelector)
        {
            return GetSelectableConfigItemsFromMetricSeries(confEntityType, displayName, entitySelector).Select(item => entitySelector(item.MetricSerie));
        }

        private IEnumerable<ConfigImportEntityViewModel> GetSelectableConfigItemsFromMetricSeries(Type confEntityType, string displayName, Func<MetricSerie, ConfigurationEntity> entitySelector)
        {
            // Skips rows whose entity is not a MetricSerie and series whose selected reference is
            // null. The type must match exactly, so a subclass does not count, and names are
            // compared with ordinal string equality. The query is lazy and reads the current names
            // when enumerated.
            return MetricSeries.Where(item =>
               item.MetricSerie != null &&
               entitySelector(item.MetricSerie) != null &&
               entitySelector(item.MetricSerie).GetType() == confEntityType &&
               entitySelector(item.MetricSerie).DisplayName == displayName
           );
        }
    }
}
