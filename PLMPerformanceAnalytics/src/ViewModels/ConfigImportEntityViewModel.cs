/*
 * Wraps one configuration entity awaiting import, paired with a Guid, as a bindable row in a
 * selection list. Every setter compares the new value with the current one and raises
 * PropertyChanged only on a real change. Replacing Item also re-announces the four typed views,
 * DisplayName and TooltipText, because all of them are computed from it. A rename is written
 * straight into the wrapped entity. DisplayNameChanged is then raised with the old and new names,
 * before the property notifications, so a listener can fix other entities that still carry the old
 * name. TooltipText decides between update and add by looking the name up in the shared collection
 * of existing entities.
 */
using System;
using System.Collections.Generic;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model;
using System.ComponentModel;
using System.Linq;

namespace PLMPerformanceAnalytics.ViewModels
{
    public class ConfigImportEntityViewModel:INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by the DisplayName setter after the entity already holds the new name, so the
        /// arguments carry both names; the old one can no longer be read from the entity.
        /// </summary>
        public event EventHandler<DisplayNameChangedEventArgs> DisplayNameChanged;

        /// <summary>
        /// Tuple of the entity and its Guid. The Guid is not read here and goes back unchanged when
        /// the tuple is returned as a selected item.
        /// </summary>
        public (ConfigurationEntity, Guid) Item
        {
            get { return configEntityWithSourcId; }
            set
            {
                // Both tuple parts are compared with their default equality, so assigning an equal
                // tuple raises nothing.
                if (EqualityComparer<(ConfigurationEntity, Guid)>.Default.Equals(this.Item, value))
                {
                    return;
                }

                this.configEntityWithSourcId = value;
                // The typed accessors and the name-based texts are all computed from Item, so each
                // must be re-announced when Item is replaced.
                OnPropertyChanged("MetricSerie");
                OnPropertyChanged("MeasurementProfile");
                OnPropertyChanged("MeasurementDefinition");
                OnPropertyChanged("JobClient");

                OnPropertyChanged("DisplayName");
                OnPropertyChanged("TooltipText");
                OnPropertyChanged("Item");
            }
        }
        private (ConfigurationEntity, Guid) configEntityWithSourcId;

        /// <summary>
        /// Each typed accessor is an as-cast and returns null when the wrapped entity is of another
        /// type. The selection view model relies on MetricSerie being null to skip rows that are
        /// not metric series.
        /// </summary>
        public MetricSerie MetricSerie => Item.Item1 as MetricSerie;
        public MeasurementProfile MeasurementProfile => Item.Item1 as MeasurementProfile;
        public MeasurementDefinition MeasurementDefinition => Item.Item1 as MeasurementDefinition;
        public JobClient JobClient => Item.Item1 as JobClient;

        public string DisplayName
        {
            get => Item.Item1.DisplayName;
            set
            {
                // The comparison is ordinal, so changing only the letter case counts as a rename
                // and raises the event.
                if (string.Equals(this.DisplayName, value, StringComparison.Ordinal))
                {
                    return;
                }

                // The old name must be read before the write below, because afterwards the entity
                // reports only the new one.
                string displayNameOld = Item.Item1.DisplayName;
                // The entity is a reference type, so this changes the entity object itself, not a
                // copy held inside the tuple.
                Item.Item1.DisplayName = value;
                DisplayNameChanged?.Invoke(this, new DisplayNameChangedEventArgs(this, displayNameOld, value));
                // TooltipText is built from the name, so it is refreshed along with it.
                OnPropertyChanged("TooltipText");
                OnPropertyChanged("DisplayName");
            }
        }

        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    OnPropertyChanged("IsSelected");                 
                }
            }
        }
        private bool isSelected;

        /// <summary>
        /// The setter is private, so the collection is supplied only through the constructor. The
        /// reference check below means passing the same instance again raises nothing.
        /// </summary>
        public ICollection<ConfigurationEntity> ExistingConfigEntities
        {
            get => existingConfigEntities;
            private set
            {
                if (object.Equals(ExistingConfigEntities, value))
                {
                    return;
                }

                this.existingConfigEntities = value;
                OnPropertyChanged("TooltipText");
                OnPropertyChanged("ExistingConfigEntities");
            }
        }


        public string TooltipText
        {
            get
            {
                // Matches by display name only, with ordinal string equality and no regard to
                // entity type. For example, a new JobClient named 'X' is reported as an update if
                // any existing entity of any type is named 'X'.
                if (ExistingConfigEntities.Select(x => x.DisplayName).Contains(DisplayName))
                {
                    return $"'{DisplayName}' already exists and will be updated on import";
                }
                else
                {
                    return $"'{DisplayName}' does not exist and will be added on import";
                }
                    
            }
        }

        /// <summary>
        /// This flag and the four below only store their value and notify. The selection view model
        /// sets them on metric series rows whose referenced entity of that type has been ticked or
        /// unticked.
        /// </summary>
        public bool IsJobClientSelectedForImport
        {
            get { return isJobClientSelected; }
            set
            {
                if (this.isJobClientSelected == value)
                {
                    return;
                }

                this.isJobClientSelected = value;
                OnPropertyChanged("IsJobClientSelectedForImport");
            }
        }
        private bool isJobClientSelected = false;

        public bool IsMeasurementDefinitionSelected
        {
            get { return isMeasurementDefinitionSelected; }
            set
            {
                if (this.isMeasurementDefinitionSelected == value)
                {
                    return;
                }

                this.isMeasurementDefinitionSelected = value;
                OnPropertyChanged("IsMeasurementDefinitionSelected");
            }
        }
        private bool isMeasurementDefinitionSelected = false;



        public bool IsMeasurementProfileSelected
        {
            get { return isMeasurementProfileSelected; }
            set
            {
                if (this.isMeasurementProfileSelected == value)
                {
                    return;
                }

                this.isMeasurementProfileSelected = value;
                OnPropertyChanged("IsMeasurementProfileSelected");
            }
        }
        private bool isMeasurementProfileSelected = false;


        public bool IsResultValueSpecificationSelected
        {
            get { return isResultValueSpecificationSelected; }
            set
            {
                if (this.isResultValueSpecificationSelected == value)
                {
                    return;
                }

                this.isResultValueSpecificationSelected = value;
                OnPropertyChanged("IsResultValueSpecificationSelected");
            }
        }
        private bool isResultValueSpecificationSelected = false;


        public bool IsSiteDefinitionSelected
        {
            get { return isSiteDefinitionSelected; }
            set
            {
                if (this.isSiteDefinitionSelected == value)
                {
                    return;
                }

                this.isSiteDefinitionSelected = value;
                OnPropertyChanged("IsSiteDefinitionSelected");
            }
        }
        private bool isSiteDefinitionSelected = false;
        private ICollection<ConfigurationEntity> existingConfigEntities = new List<ConfigurationEntity>();

        /// <summary>
        /// isSelected is written to the field directly, and the parent attaches its handlers only
        /// after construction, so a preselected row raises no selection change here.
        /// </summary>
        public ConfigImportEntityViewModel((ConfigurationEntity, Guid) item, ICollection<ConfigurationEntity> existingConfigEntities, bool isSelected = false)
        {
            this.Item = item;
            this.isSelected = isSelected;
            this.ExistingConfigEntities = existingConfigEntities;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Carries the renamed row itself, so a handler can read the entity type, plus the old name
        /// used to find references that still carry it.
        /// </summary>
        public class DisplayNameChangedEventArgs:EventArgs
        {
            public ConfigImportEntityViewModel ConfigImportEntityViewModel { get;}
            public string OldDisplayName { get; }
            public string NewDisplayName { get; }

            public DisplayNameChangedEventArgs(ConfigImportEntityViewModel configImportEntityViewModel, string oldDisplayName, string newDisplayName)
            {
                ConfigImportEntityViewModel = configImportEntityViewModel;
                OldDisplayName = oldDisplayName;
                NewDisplayName = newDisplayName;
            }
        }
    }
}
