/*
 * Wraps a MetricSerie entity for editing in a configuration data grid. Most properties read
 * straight from Entity and, when the new value differs, write it back and raise PropertyChanged.
 * The attributes sort these properties into named categories and give each a display name and help
 * text. RelatedToMetricSerie works differently: the entity keeps only the referenced id, so its
 * getter loads the serie from the database with a blocking call. The password getter returns a
 * fixed mask instead of the stored value. The static GetDataGridFields iterator builds one grid
 * field per property, attaches the selectable items from All to reference-typed properties, and
 * passes values from the statistics grid preferences to the KPI and grouping fields.
 */
using Infragistics.Windows.DataPresenter;

using Nito.AsyncEx.Synchronous;

using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Views;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;

namespace PLMPerformanceAnalytics.ViewModels.ConfigurationViewModels
{
    public class MetricSerieConfigurationViewModel
        : ConfigurationEntityViewModel<MetricSerie, MetricSerieConfigurationViewModel>
    {
        /// <summary>
        /// Category names used by the Category attributes below; editing one of these strings moves
        /// every property tagged with it into the renamed group at once.
        /// </summary>
        private const string ActivationPropertiesCategory = "Activation";
        private const string BasicPropertiesCategory = "Basic properties";
        private const string ViewPropertiesCategory = "View properties";
        private const string MeasurementJobSchedulingCategory = "Scheduling";
        private const string MeasurementJobParametersCategory = "Job Parameters";

        /// <summary>
        /// Builds the view model around a fresh entity from
        /// Repository&lt;MetricSerie&gt;.CreateNew(), so a new serie can be filled in through the
        /// same properties as an existing one.
        /// </summary>
        public MetricSerieConfigurationViewModel()
            : base(Repository<MetricSerie>.CreateNew())
        { }

        /// <summary>
        /// Wraps an entity supplied by the caller, which the base exposes as Entity for the
        /// properties below to read and write.
        /// </summary>
        public MetricSerieConfigurationViewModel(MetricSerie entity) : base(entity)
        { }

        [Category("")]
        [DisplayName("Database Id")]
        [Description("The id of this metric serie in the database. Prefer this value for the TargetMetricSerieIdentifier property of the MeasureJobResults type.")]
        public Guid Id
        {
            // Read straight from the entity; GetDataGridFields builds this column but collapses
            // it, so the id travels with the row without being shown.
            get => Entity.Id;
            set
            {
                if (Id == value) return;

                OnPropertyChanged(nameof(Id));
            }
        }

        [Category("")]
        [DisplayName("Primary sort order")]
        [Description("Defines the primary sort order the metric series are displayed in when no manual field sorting is active.")]
        public int PrimarySortOrder
        {
            get => Entity.PrimarySortOrder;
            set
            {
                // Returning early when the value is unchanged stops an assignment of the current
                // value from raising PropertyChanged. The other setters use the same guard, so
                // bound views are notified only of real edits.
                if (PrimarySortOrder == value) return;

                // The value is written to the entity before notifying, so handlers reacting to
                // PropertyChanged read the new value through the getter.
                Entity.PrimarySortOrder = value;
                OnPropertyChanged(nameof(PrimarySortOrder));
            }
        }

        [Category(ActivationPropertiesCategory)]
        [DisplayName("Enabled to view")]
        [Description("If true, this metric is available to be displayed in the analytics app.")]
        public bool MetricIsEnabledToView
        {
            get => Entity.MetricIsEnabledToView;
            set
            {
                if (MetricIsEnabledToView == value) return;

                Entity.MetricIsEnabledToView = value;
                OnPropertyChanged(nameof(MetricIsEnabledToView));
            }
        }

        [Category(ActivationPropertiesCategory)]
        [DisplayName("Enabled to measure")]
        [Description("Activates or deactivates the measurement job scheduling")]
        public bool MeasurementIsEnabled
        {
            get => Entity.MeasurementIsEnabled;
            set
            {
                if (MeasurementIsEnabled == value) return;

                Entity.MeasurementIsEnabled = value;
                OnPropertyChanged(nameof(MeasurementIsEnabled));
            }
        }

        [Category(ActivationPropertiesCategory)]
        [DisplayName("Execution Mode")]
        [Description("Defines the Execution Mode \n"
                    +"RealMeasurement -> job will be executed when JobClient is in any Mode \n"
                    +"LocalTest       -> job will be executed when JobClient is in 'LOCAL_TEST' Mode \n"
                    +"Demo            -> job will be executed when JobClient is in 'DEMO' Mode \n"
                    +"TimeJitter      -> job will be executed when JobClient is in 'RANDOM_WAIT' Mode ")]
        public MeasurementExecutionMode MeasurementExecutionMode
        {
            get => Entity.MeasurementExecutionMode;
            set
            {
                if (MeasurementExecutionMode == value) return;

                Entity.MeasurementExecutionMode = value;
                OnPropertyChanged(nameof(MeasurementExecutionMode));
            }
        }

        [Category(BasicPropertiesCategory)]
        [DisplayName("Profile")]
        [Description("The measurement profile where this metric serie is member of.")]
        public MeasurementProfile MeasurementProfile
        {
            get => Entity.MeasurementProfile;
            set
            {
                // Static object.Equals copes with null on either side, so setting a profile where
                // none was set, or clearing one to null, both count as changes; two non-null
                // profiles are compared by their own Equals.
                if (Equals(MeasurementProfile, value))
                    return;

                Entity.MeasurementProfile = value;
                OnPropertyChanged(nameof(MeasurementProfile));
            }
        }

        [Category(BasicPropertiesCategory)]
        [DisplayName("Metric kind")]
        [Description("Specifies the measurement method for this serie.")]
        public MetricKind MetricKind
        {
            get => Entity.MetricKind;
            set
            {
                if (MetricKind == value) return;

                Entity.MetricKind = value;
                OnPropertyChanged(nameof(MetricKind));
            }
        }

        [Category(BasicPropertiesCategory)]
        [DisplayName("Result value spec.")]
        [Description("Specifies the kind of the measured value.")]
        public ResultValueSpecification ResultValueSpecification
        {
            get => Entity.ResultValueSpecification;
            set
            {
                // As with the profile, the static Equals makes this comparison null-safe, so a
                // null specification on either side compares without throwing.
                if (Equals(ResultValueSpecification, value))
                    return;

                Entity.ResultValueSpecification = value;
                OnPropertyChanged(nameof(ResultValueSpecification));
            }
        }

        [Category(BasicPropertiesCategory)]
        [DisplayName("Related to metric serie")]
        [Description("Reference to another MetricSerie which will be used to calculate relative measure results to.")]
        public MetricSerie RelatedToMetricSerie
        {
            get
            {
                // Only RelatedToMetricSerieId is stored on the entity; with no id there is nothing
                // to look up, and the getter returns null without opening a context.
                if (!Entity.RelatedToMetricSerieId.HasValue) return null;
                using Context dbContext = Session.GetContext();
                // WaitAndUnwrapException blocks the calling thread until GetById completes and
                // rethrows a failure as its original exception rather than wrapped in an
                // AggregateException.
                return dbContext.MetricSeries.GetById(Entity.RelatedToMetricSerieId.Value, DatabaseAccessOptions.Synchronously()).WaitAndUnwrapException();
            }

            set
            {
                // Comparing against RelatedToMetricSerie runs the getter, so the setter first
                // loads the currently linked serie from the database before deciding whether
                // anything changed.
                if (Equals(RelatedToMetricSerie, value)) return;

                // Only the id of the chosen serie is kept; assigning null clears the link because
                // value?.Id then yields a null id.
                Entity.RelatedToMetricSerieId = value?.Id;
                OnPropertyChanged(nameof(RelatedToMetricSerie));
            }
        }

        [Category(ViewPropertiesCategory)]
        [DisplayName("Color")]
        [Description("Specifies the color which is used to render the data for this metric serie.")]
        public string Color
        {
            get => Entity.Color;
            set
            {
                // Ordinal comparison is case-sensitive and culture-independent, so a value that
                // differs only in letter case is treated as a change and written through.
                if (string.Equals(Color, value, StringComparison.Ordinal)) return;

                Entity.Color = value;
                OnPropertyChanged(nameof(Color));
            }
        }

        [Category(ViewPropertiesCategory)]
        [DisplayName("KPI_WRN")]
        [Description("Threshold for values which will be treated as a warning.\n"
                     + "Lower values are considered better when KPI_ERR is greater than KPI_WRN.\n" 
                     + "Higher values are considered better when KPI_ERR is lower than KPI_WRN.")]
        public float? KeyPerformanceIndex_WRN
        {
            get => Entity.KeyPerformanceIndex_WRN;
            set
            {
                // Nullable.Equals counts two nulls as equal but null and a number as different, so
                // changing a threshold from 0 to null is stored and notified, while setting null
                // again on a null threshold does nothing.
                if (Nullable.Equals(KeyPerformanceIndex_WRN, value)) return;

                Entity.KeyPerformanceIndex_WRN = value;
                OnPropertyChanged(nameof(KeyPerformanceIndex_WRN));
            }
        }

        [Category(ViewPropertiesCategory)]
        [DisplayName("KPI_ERR")]
        [Description("Threshold for values which will be treated as an error.\n"
                     + "Lower values are considered better when KPI_ERR is greater than KPI_WRN.\n"
                     + "Higher values are considered better when KPI_ERR is lower than KPI_WRN.")]
        public float? KeyPerformanceIndex_ERR
        {
            get => Entity.KeyPerformanceIndex_ERR;
            set
            {
                if (Nullable.Equals(KeyPerformanceIndex_ERR, value)) return;

                Entity.KeyPerformanceIndex_ERR = value;
                OnPropertyChanged(nameof(KeyPerformanceIndex_ERR));
            }
        }

        [Category(MeasurementJobSchedulingCategory)]
        [DisplayName("Job Name")]
        [Description("Defines the name used for jobs executed by the JobClient to measure the metrics for this MetricSerie.\n"
                     + "If not set, the internal id of the MetricSerie is used instead.\n"
                     + "Variable: #JobRule.JobName#")]
        public string MeasurementJobName
        {
            get => Entity.MeasurementJobName;
            set
            {
                if (string.Equals(MeasurementJobName, value, StringComparison.Ordinal)) return;

                Entity.MeasurementJobName = value;
                OnPropertyChanged(nameof(MeasurementJobName));
            }
        }

        /// <summary>
        /// With no argument, MaxLength marks the property as taking the longest length the store
        /// permits instead of a fixed limit.
        /// </summary>
        [MaxLength]
        [Category(MeasurementJobSchedulingCategory)]
        [DisplayName("Job Schedule")]
        [Description("A TaskScheduler definition string")]
        public string MeasurementJobSchedule
        {
            get => Entity.MeasurementJobSchedule;
            set
            {
                if (string.Equals(MeasurementJobSchedule, value, StringComparison.Ordinal)) return;

                Entity.MeasurementJobSchedule = value;
                OnPropertyChanged(nameof(MeasurementJobSchedule));
            }
        }

        [Category(MeasurementJobSchedulingCategory)]
        [DisplayName("Serial Execution Group")]
        [Description("A group name for serial execution of this job on the JobClient")]
        public string MeasurementSerialExecutionGroup
        {
            get => Entity.MeasurementSerialExecutionGroup;
            set
            {
                if (string.Equals(MeasurementSerialExecutionGroup, value, StringComparison.Ordinal)) return;

                Entity.MeasurementSerialExecutionGroup = value;
                OnPropertyChanged(nameof(MeasurementSerialExecutionGroup));
            }
        }

        [Category(MeasurementJobSchedulingCategory)]
        [DisplayName("Serial Execution Order")]
        [Description("The process order within the Execution Group")]
        public int MeasurementSerialExecutionOrder
        {
            get => Entity.MeasurementSerialExecutionOrder;
            set
            {
                if (MeasurementSerialExecutionOrder == value) return;

                Entity.MeasurementSerialExecutionOrder = value;
                OnPropertyChanged(nameof(MeasurementSerialExecutionOrder));
            }
        }

        [Category(MeasurementJobParametersCategory)]
        [DisplayName("Job.Script/Param Definitions")]
        [Description("Specifies how the job has to measure the metrics")]
        public MeasurementDefinition MeasurementDefinition
        {
            get => Entity.MeasurementDefinition;
            set
            {
                // Compared with the null-safe static Equals like the other reference-typed
                // properties, so assigning a definition equal to the current one raises no change.
                if (Equals(MeasurementDefinition, value)) return;

                Entity.MeasurementDefinition = value;
                OnPropertyChanged(nameof(MeasurementDefinition));
            }
        }

        [MaxLength]
        [Category(MeasurementJobParametersCategory)]
        [DisplayName("Job.Script/Params")]
        [Description("Parameters as script part (e.g. set var=value).\nPriority 4, insert in resulting script at position 1.\nVariable: #JobScriptParametersExtended#")]
        public string MeasurementScriptParameters
        {
            get => Entity.MeasurementScriptParameters;
            set
            {
                if (string.Equals(MeasurementScriptParameters, value, StringComparison.Ordinal)) return;

                Entity.MeasurementScriptParameters = value;
                OnPropertyChanged(nameof(MeasurementScriptParameters));
            }
        }

        [Category(MeasurementJobParametersCategory)]
        [DisplayName("Job.Client")]
        [Description("Specifies the job client which will execute the measurement")]
        public JobClient MeasureByJobClient
        {
            get => Entity.MeasureByJobClient;
            set
            {
                // Like the profile, the job client is compared with the static Equals, so a null
                // on either side is handled and only a different client is written.
                if (Equals(MeasureByJobClient, value)) return;

                Entity.MeasureByJobClient = value;
                OnPropertyChanged(nameof(MeasureByJobClient));
            }
        }

        [Category(MeasurementJobParametersCategory)]
        [DisplayName("Site")]
        [Description("Specifies the site for the job")]
        public SiteDefinition SiteDefinition
        {
            get => Entity.SiteDefinition;
            set
            {
                if (Equals(SiteDefinition, value)) return;

                Entity.SiteDefinition = value;
                OnPropertyChanged(nameof(SiteDefinition));
            }
        }

        [Category(MeasurementJobParametersCategory)]
        [DisplayName("PLM Username")]
        [Description("A login name for the job")]
        public string MeasurementJobUsername
        {
            get => Entity.MeasurementJobUsername;
            set
            {
                if (string.Equals(MeasurementJobUsername, value, StringComparison.Ordinal)) return;

                Entity.MeasurementJobUsername = value;
                OnPropertyChanged(nameof(MeasurementJobUsername));
            }
        }

        [Category(MeasurementJobParametersCategory)]
        [DisplayName("PLM Password")]
        [Description("A password for the job")]
        public string MeasurementJobPassword
        {
            // Always returns the same ten-asterisk mask, so neither the grid nor any other reader
            // of this property sees the stored password.
            get => "**********";
            set
            {
                // Because the getter always yields the mask, this guard skips a write only when
                // the incoming text is the mask itself, as when the displayed asterisks are sent
                // back unedited. Any other text, even the same password typed again, replaces
                // MeasurementJobPasswordEncrypted and raises a change.
                if (string.Equals(MeasurementJobPassword, value, StringComparison.Ordinal)) return;

                Entity.MeasurementJobPasswordEncrypted = value;
                OnPropertyChanged(nameof(MeasurementJobPassword));
            }
        }

        // Grouping
        
        public string GroupByTargetSite
        {
            // None of the grouping properties carry Category, DisplayName or Description
            // attributes; GetDataGridFields supplies their category from the preferences instead.
            get => Entity.GroupByTargetSite;
            set
            {
                if (string.Equals(GroupByTargetSite, value, StringComparison.Ordinal)) return;

                Entity.GroupByTargetSite = value;
                OnPropertyChanged(nameof(GroupByTargetSite));
            }
        }

        public string GroupByLocation1
        {
            get => Entity.GroupByLocation1;
            set
            {
                if(string.Equals(GroupByLocation1, value, StringComparison.Ordinal)) return;

                Entity.GroupByLocation1 = value;
                OnPropertyChanged(nameof(GroupByLocation1));
            }
        }

        public string GroupByLocation2
        {
            get => Entity.GroupByLocation2;
            set
            {
                if(string.Equals(GroupByLocation2, value, StringComparison.Ordinal)) return;

                Entity.GroupByLocation2 = value;
                OnPropertyChanged(nameof(GroupByLocation2));
            }
        }

        public string GroupByLocation3
        {
            get => Entity.GroupByLocation3;
            set
            {
                if(string.Equals(GroupByLocation3, value, StringComparison.Ordinal)) return;

                Entity.GroupByLocation3 = value;
                OnPropertyChanged(nameof(GroupByLocation3));
            }
        }

        public string GroupByLocation4
        {
            get => Entity.GroupByLocation4;
            set
            {
                if(string.Equals(GroupByLocation4, value, StringComparison.Ordinal)) return;

                Entity.GroupByLocation4 = value;
                OnPropertyChanged(nameof(GroupByLocation4));
            }
        }

        public string GroupByLocation5
        {
            get => Entity.GroupByLocation5;
            set
            {
                if(string.Equals(GroupByLocation5, value, StringComparison.Ordinal)) return;

                Entity.GroupByLocation5 = value;
                OnPropertyChanged(nameof(GroupByLocation5));
            }
        }

        public string GroupByCustom1
        {
            get => Entity.GroupByCustom1;
            set
            {
                if(string.Equals(GroupByCustom1, value, StringComparison.Ordinal)) return;

                Entity.GroupByCustom1 = value;
                OnPropertyChanged(nameof(GroupByCustom1));
            }
        }

        public string GroupByCustom2
        {
            get => Entity.GroupByCustom2;
            set
            {
                if(string.Equals(GroupByCustom2, value, StringComparison.Ordinal)) return;

                Entity.GroupByCustom2 = value;
                OnPropertyChanged(nameof(GroupByCustom2));
            }
        }

        public string GroupByCustom3
        {
            get => Entity.GroupByCustom3;
            set
            {
                if(string.Equals(GroupByCustom3, value, StringComparison.Ordinal)) return;

                Entity.GroupByCustom3 = value;
                OnPropertyChanged(nameof(GroupByCustom3));
            }
        }

        /// <summary>
        /// Declared static with new, this hides the base's GetDataGridFields rather than overriding
        /// it. Which version runs depends on the type named in the call, so calling it through the
        /// base type never reaches this list.
        /// </summary>
        protected new static IEnumerable<(Field field, string category)> GetDataGridFields()
        {
            // As an iterator, the method body runs only when enumeration starts. The preferences
            // instance is fetched at that point, and again on each new enumeration, not when
            // GetDataGridFields is called.
            MetricStatisticsGridPreferences preferences = MetricStatisticsGridPreferencesProvider.Get.Instance;
            
            (Field field, string category) fieldTuple;

            // The Id field is built and then set to Collapsed before it is yielded, so the grid
            // has the column available while keeping it out of view.
            fieldTuple = CreateDataGridFieldForProperty(p => p.Id);
            fieldTuple.field.Visibility = Visibility.Collapsed;
            yield return fieldTuple;

            // Fields are produced in the order of these yields; moving a line changes the order in
            // which the caller receives them.
            yield return CreateDataGridFieldForProperty(p => p.PrimarySortOrder);
            yield return CreateDataGridFieldForProperty(p => p.MetricIsEnabledToView);
            yield return CreateDataGridFieldForProperty(p => p.MeasurementIsEnabled);
            yield return CreateDataGridFieldForProperty(p => p.MeasurementExecutionMode);
            // Fields for reference-typed properties get their choices from the matching All
            // collection through WithAllItemsBinding before Create builds them. The remaining
            // properties use a plain CreateDataGridFieldForProperty call.
            yield return BuildDataGridFieldForProperty(p => p.MeasurementProfile)
                .WithAllItemsBinding(All.MeasurementProfiles, false)
                .Create();
            // Enum-typed properties such as MetricKind and MeasurementExecutionMode use the plain
            // helper, with no item list attached.
            yield return CreateDataGridFieldForProperty(p => p.MetricKind);
            yield return BuildDataGridFieldForProperty(p => p.ResultValueSpecification)
                .WithAllItemsBinding(All.ResultValueSpecifications, false)
                .Create();
            yield return BuildDataGridFieldForProperty(p => p.RelatedToMetricSerie)
                .WithAllItemsBinding(All.MetricSeries, false)
                .BindToMetricSerieColor("RelatedToMetricSerie.Color")
                .Create();
            // Create<ColorSelectField>() names the field class to build, unlike the parameterless
            // Create() calls used for the lookup fields.
            yield return BuildDataGridFieldForProperty(p => p.Color).Create<ColorSelectField>();

            // Unlike the fields above, the two KPI fields also receive the same-named entry from
            // the preferences as a second argument.
            yield return CreateDataGridFieldForProperty(p => p.KeyPerformanceIndex_WRN, preferences.KeyPerformanceIndex_WRN);
            yield return CreateDataGridFieldForProperty(p => p.KeyPerformanceIndex_ERR, preferences.KeyPerformanceIndex_ERR);
            yield return CreateDataGridFieldForProperty(p => p.MeasurementJobName);
            yield return CreateDataGridFieldForProperty(p => p.MeasurementJobSchedule);
            yield return CreateDataGridFieldForProperty(p => p.MeasurementSerialExecutionGroup);
            yield return CreateDataGridFieldForProperty(p => p.MeasurementSerialExecutionOrder);
            yield return BuildDataGridFieldForProperty(p => p.MeasurementDefinition)
                .WithAllItemsBinding(All.MeasurementDefinitions, false)
                .Create();
            yield return CreateDataGridFieldForProperty(p => p.MeasurementScriptParameters);
            yield return BuildDataGridFieldForProperty(p => p.MeasureByJobClient)
                .WithAllItemsBinding(All.JobClients, false)
                .Create();
            yield return BuildDataGridFieldForProperty(p => p.SiteDefinition)
                .WithAllItemsBinding(All.SiteDefinitions, false)
                .Create();
            yield return CreateDataGridFieldForProperty(p => p.MeasurementJobUsername);
            // This field binds to the masked getter, so the grid only ever shows asterisks while
            // edits still pass through the setter.
            yield return CreateDataGridFieldForProperty(p => p.MeasurementJobPassword);

            // The grouping fields share one category taken from the preferences label, and each
            // also gets its same-named preference entry, since these properties carry no Category
            // attribute of their own.
            string category = preferences.MetricSeriesGroupingCategoriesFieldGroupLabel;
            yield return CreateDataGridFieldForProperty(p => p.GroupByTargetSite, preferences.GroupByTargetSite, category);
            yield return CreateDataGridFieldForProperty(p => p.GroupByLocation1, preferences.GroupByLocation1, category);
            yield return CreateDataGridFieldForProperty(p => p.GroupByLocation2, preferences.GroupByLocation2, category);
            yield return CreateDataGridFieldForProperty(p => p.GroupByLocation3, preferences.GroupByLocation3, category);
            yield return CreateDataGridFieldForProperty(p => p.GroupByLocation4, preferences.GroupByLocation4, category);
            yield return CreateDataGridFieldForProperty(p => p.GroupByLocation5, preferences.GroupByLocation5, category);
            yield return CreateDataGridFieldForProperty(p => p.GroupByCustom1, preferences.GroupByCustom1, category);
            yield return CreateDataGridFieldForProperty(p => p.GroupByCustom2, preferences.GroupByCustom2, category);
            yield return CreateDataGridFieldForProperty(p => p.GroupByCustom3, preferences.GroupByCustom3, category);
        }
    }
}
