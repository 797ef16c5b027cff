/*
 * Holds one configured metric series as an entity. Five foreign references (measurement profile,
 * result value specification, job client, measurement definition and site definition) are each
 * held in a ForeignEntityReference. The Id side of each reference is a mapped column, and the
 * entity side is not. A few scalars are plain columns. Most settings are [SerializedProperty]
 * properties, which a shared static handler packs into and unpacks from the single
 * SerializedProperties string. Each scalar setter returns early on an unchanged value and
 * otherwise calls OnPropertyChanged. Loading goes through the long constructor, which fills
 * references, columns and the serialized string before it creates the data status as Unchanged.
 */
using PLMPerformanceAnalytics.Model.EntityDataStatus;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Text.Json.Serialization;
using VALSALOR.Tools;

namespace PLMPerformanceAnalytics.Model.Configuration
{
    /// <summary>
    /// MetricSerie is something that defines a Profile, with a Result Value Spec and SiteDefinition, MeasurementDefinition etc.. is Profile + Site + Location + Custom.
    /// 
    /// ---- The Kind of MetricSerieDataFactory its acting on influences what this MetricSerie is. ----
    ///
    /// ---- MetricKind is explicitly User-defined (no longer derived from data file contents). ----
    /// </summary>
    [Table("MetricSeries", Schema = "Configuration")]
    public class MetricSerie : ConfigurationEntity, IDataStatusEntity, IMeasurementJobUsernameAndPassword
    {
        /// <summary>
        /// Gives a deserializer a parameterless entry point. It delegates to the Guid constructor
        /// with a new sequential id, so the references and a fresh data status are still built.
        /// </summary>
        [JsonConstructor]   // I tried to get Z.Blazor.Diagrams to deserialize the MetricSerie containing a MeasurementProfile with a MeasurementDefinition, and added this constructor to silence a "could not locate constructor into which to deserialize" error
        private MetricSerie() : this(IdGenerator.NewSequentialId())
        { }

        /// <summary>
        /// Builds a blank series with empty display name and notes. Unlike the loading constructor,
        /// the data status gets only its owner, with no generation or Unchanged status.
        /// </summary>
        public MetricSerie(Guid id) : base("", "", id)
        {
            (measurementProfileReference, resultValueSpecificationReference, measureByJobClientReference, measurementDefinitionReference, siteDefinitionReference) = ConstructEntityReferences();

            entityDataStatus = new EntityDataStatus<MetricSerie>(this);
        }

        /// <summary>
        /// Rebuilds a stored series from its column values and serialized settings string.
        /// </summary>
        public MetricSerie(long generation, Guid? measurementProfileId, Guid? resultValueSpecificationId, string metricKindName, bool measurementIsEnabled, Guid? measureByJobClientId, Guid? measurementDefinitionId, Guid? siteDefinitionId, string serializedProperties, string displayName, string notes, Guid id) :
            base(displayName, notes, id)
        {
            (measurementProfileReference, resultValueSpecificationReference, measureByJobClientReference, measurementDefinitionReference, siteDefinitionReference) = ConstructEntityReferences();

            // Only the Id side of each reference is set from the stored columns; no related entity
            // is loaded here.
            measurementProfileReference.Id = measurementProfileId;
            resultValueSpecificationReference.Id = resultValueSpecificationId;
            measureByJobClientReference.Id = measureByJobClientId;
            measurementDefinitionReference.Id = measurementDefinitionId;
            siteDefinitionReference.Id = siteDefinitionId;

            // Goes through the MetricKindName setter, so the stored code is mapped back to the
            // MetricKind enum; any unknown code becomes None.
            MetricKindName = metricKindName;
            MeasurementIsEnabled = measurementIsEnabled;

            // Feeding the stored string through the setter restores the [SerializedProperty]
            // values via the shared handler.
            SerializedProperties = serializedProperties;
            // Created last, with the stored generation and Unchanged, after every loaded value is
            // already in place.
            entityDataStatus = new EntityDataStatus<MetricSerie>(this, generation, EntityStatus.Unchanged);
        }

        /// <summary>
        /// Both constructors call this, so each reference is tied to this owner together with the
        /// names of its Id and navigation properties in this class. Keep those strings equal to the
        /// property names if either is renamed.
        /// </summary>
        private (ForeignEntityReference<MeasurementProfile> measurementProfileReference, ForeignEntityReference<ResultValueSpecification> resultValueSpecificationReference, ForeignEntityReference<JobClient> measureByJobClientReference, ForeignEntityReference<MeasurementDefinition> measurementDefinitionReference, ForeignEntityReference<SiteDefinition> siteDefinitionReference) ConstructEntityReferences()
        {
            return (new ForeignEntityReference<MeasurementProfile>(this, "MeasurementProfileId", "MeasurementProfile"), new ForeignEntityReference<ResultValueSpecification>(this, "ResultValueSpecificationId", "ResultValueSpecification"), new ForeignEntityReference<JobClient>(this, "MeasureByJobClientId", "MeasureByJobClient"), new ForeignEntityReference<MeasurementDefinition>(this, "MeasurementDefinitionId", "MeasurementDefinition"), new ForeignEntityReference<SiteDefinition>(this, "SiteDefinitionId", "SiteDefinition"));
        }

        /// <summary>
        /// Read from the data status object, so it reports whatever generation that object
        /// currently holds.
        /// </summary>
        public long Generation => entityDataStatus.Generation;

        /// <summary>
        /// Explicit implementation, so the status object is reachable only through
        /// IDataStatusEntity and not as a public member.
        /// </summary>
        IEntityDataStatus IDataStatusEntity.GetDataStatus() => entityDataStatus;

        private readonly IEntityDataStatus entityDataStatus;

        /// <summary>
        /// Sort order for results displayed using this MetricSerie.
        /// </summary>
        [SerializedProperty]
        [NotMapped]
        public int PrimarySortOrder
        {
            get => primarySortOrder;
            set
            {
                // Returning on an equal value suppresses the change notification; every scalar
                // setter below uses the same guard.
                if (this.primarySortOrder == value)
                    return;

                this.primarySortOrder = value;

                OnPropertyChanged(nameof(PrimarySortOrder));
            }
        }
        private int primarySortOrder;

        /// <summary>
        /// Mapped column that passes straight through to the reference's Id, so the Id and the
        /// loaded entity are managed by one object.
        /// </summary>
        public Guid? MeasurementProfileId
        {
            get
            {
                return measurementProfileReference.Id;
            }

            set
            {
                measurementProfileReference.Id = value;
            }
        }

        /// <summary>
        /// Not a column and excluded from data status tracking. It reads and writes the same
        /// reference as MeasurementProfileId.
        /// </summary>
        [NotMapped]
        [DoesNotAffectEntityDataStatus]
        public MeasurementProfile MeasurementProfile
        {
            get => measurementProfileReference.Entity;
            set => measurementProfileReference.Entity = value;
        }

        /// <summary>
        /// Same Id-and-entity pairing as MeasurementProfileId, through the result value
        /// specification reference.
        /// </summary>
        public Guid? ResultValueSpecificationId
        {
            get
            {
                return resultValueSpecificationReference.Id;
            }

            set
            {
                resultValueSpecificationReference.Id = value;
            }
        }

        [NotMapped]
        [DoesNotAffectEntityDataStatus]
        public ResultValueSpecification ResultValueSpecification
        {
            get => resultValueSpecificationReference.Entity;
            set => resultValueSpecificationReference.Entity = value;
        }

        /// <summary>
        /// The Id of a MetricSerie from which to start parsing data for this one (to harvest things like job identification information, call for diagnostics as necessary). 
        /// </summary>
        [SerializedProperty]
        [NotMapped]
        public Guid? RelatedToMetricSerieId
        {
            get => relatedToMetricSerieId;
            set
            {
                // Compared through the property getter, which returns the field unchanged, so
                // assigning null to a null value returns here.
                if (this.RelatedToMetricSerieId == value)
                    return;

                this.relatedToMetricSerieId = value;

                OnPropertyChanged(nameof(RelatedToMetricSerieId));
            }
        }
        private Guid? relatedToMetricSerieId;

        /// <summary>
        /// Not a column itself; the database column named MetricKind is filled through
        /// MetricKindName.
        /// </summary>
        [NotMapped]
        public MetricKind MetricKind
        {
            get
            {
                return this.metricKind;
            }

            set
            {
                if (this.metricKind == value)
                    return;

                this.metricKind = value;

                // Both names are raised because MetricKindName is computed from the enum and
                // changes whenever the enum does.
                this.OnPropertyChanged(nameof(MetricKindName));
                this.OnPropertyChanged(nameof(MetricKind));
            }
        }
        private MetricKind metricKind;

        // "HIDING" field for EF
        [Required]
        [StringLength(4)]
        [Column(nameof(MetricKind))]
        [EditorBrowsable(EditorBrowsableState.Never)]   // do not want this shown on all visualisation screens!
        [Entity.IgnoreOnCopy]
        public string MetricKindName
        {
            get
            {
                // Maps the enum to its stored code, and any value not listed, None included, gives
                // "NONE". Every code is at most four characters, which fits the StringLength(4)
                // above.
                return MetricKind switch
                {
                    MetricKind.Performance => "PERF",
                    MetricKind.UserCount => "UC",
                    MetricKind.Ping => "PING",
                    _ => "NONE",
                };
            }

            set
            {
                // Ordinal comparison with the current code; for example, assigning "PING" while
                // MetricKind is Ping returns here. A null value never compares equal, so it falls
                // through.
                if (MetricKindName.Equals(value, StringComparison.Ordinal))
                    return;

                // Unknown and null codes map to None. For example, "XYZ" sets None, and the getter
                // then returns "NONE", not "XYZ".
                MetricKind = value switch
                {
                    "PERF" => MetricKind.Performance,
                    "UC" => MetricKind.UserCount,
                    "PING" => MetricKind.Ping,
                    _ => MetricKind.None,
                };

                // Raised here in addition to any notifications from the MetricKind setter.
                OnPropertyChanged(nameof(MetricKindName));
            }
        }

        // DO NOT persist Showing to database, Showing handled through SerializedProperties /w 'SerializedProperty' attribute. This makes it easy change if later are able to have MULTIPLE properly defined Tags on a Metric Serie's individual MetricSerieStep (Tags: propertyFormulaName, stepKey). 
        [NotMapped]
        [SerializedProperty]
        public bool MetricIsEnabledToView
        {
            get
            {
                return enabledToView;
            }

            set
            {
                if (this.enabledToView == value)
                    return;

                this.enabledToView = value;

                this.OnPropertyChanged(nameof(MetricIsEnabledToView));
            }
        }
        /// <summary>
        /// Starts true, so a new series counts as enabled to view until something sets it false.
        /// </summary>
        private bool enabledToView = true;


        // These following properties do not need the AllowEmptyStrings / Required validation DataAnnotations to function in or out of db; add one when wants explicit db constraints to be created

        [NotMapped]
        [StringLength(25)]
        [Required(AllowEmptyStrings = true)]
        [SerializedProperty(DeserializeToFieldName = nameof(color))]
        public string Color
        {
            get
            {
                return color ?? "";
            }

            set
            {
                if (string.Equals(color, value, StringComparison.Ordinal))
                    return;

                // A null value is stored as "", so this setter never leaves the field null.
                color = value ?? "";

                OnPropertyChanged(nameof(Color));
            }
        }
        /// <summary>
        /// Default for a new series. The SerializedProperty attribute above names this field,
        /// rather than the property, as the deserialization target.
        /// </summary>
        private string color = "Black";

        [SerializedProperty]
        [NotMapped]
        public float? KeyPerformanceIndex_WRN
        {
            get
            {
                return this.kpi_WRN;
            }

            set
            {
                // Nullable.Equals treats two nulls as equal and null against any number as
                // different, so clearing an unset threshold returns here.
                if (Nullable.Equals(this.KeyPerformanceIndex_WRN, value))
                    return;

                this.kpi_WRN = value;

                OnPropertyChanged(nameof(KeyPerformanceIndex_WRN));
            }
        }
        private float? kpi_WRN;

        [SerializedProperty]
        [NotMapped]
        public float? KeyPerformanceIndex_ERR
        {
            get
            {
                return this.kpi_ERR;
            }

            set
            {
                if (Nullable.Equals(this.KeyPerformanceIndex_ERR, value))
                    return;

                this.kpi_ERR = value;

                OnPropertyChanged(nameof(KeyPerformanceIndex_ERR));
            }
        }

        private float? kpi_ERR;

        [NotMapped]
        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        [SerializedProperty(DeserializeToFieldName = nameof(groupByTargetSite))]
        public string GroupByTargetSite
        {
            get
            {
                return groupByTargetSite ?? "";
            }

            set
            {
                // The field starts null, so the first assignment of "" still counts as a change:
                // it stores "" and notifies, while later assignments of "" return here.
                if (string.Equals(groupByTargetSite, value, StringComparison.Ordinal))
                    return;

                groupByTargetSite = value ?? "";

                OnPropertyChanged(nameof(GroupByTargetSite));
            }
        }
        private string groupByTargetSite;

        /// <summary>
        /// GroupByLocation1 to 5 and GroupByCustom1 to 3 repeat the GroupByTargetSite pattern
        /// exactly, each with its own field, a 50-character limit and its own deserialization field
        /// name.
        /// </summary>
        [NotMapped]
        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        [SerializedProperty(DeserializeToFieldName = nameof(groupByLocation1))]
        public string GroupByLocation1
        {
            get
            {
                return groupByLocation1 ?? "";
            }

            set
            {
                if (string.Equals(groupByLocation1, value, StringComparison.Ordinal))
                    return;

                groupByLocation1 = value ?? "";

                OnPropertyChanged(nameof(GroupByLocation1));
            }
        }
        private string groupByLocation1;

        [NotMapped]
        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        [SerializedProperty(DeserializeToFieldName = nameof(groupByLocation2))]
        public string GroupByLocation2
        {
            get
            {
                return groupByLocation2 ?? "";
            }

            set
            {
                if (string.Equals(groupByLocation2, value, StringComparison.Ordinal))
                    return;

                groupByLocation2 = value ?? "";

                OnPropertyChanged(nameof(GroupByLocation2));
            }
        }
        private string groupByLocation2;

        [NotMapped]
        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        [SerializedProperty(DeserializeToFieldName = nameof(groupByLocation3))]
        public string GroupByLocation3
        {
            get
            {
                return groupByLocation3 ?? "";
            }

            set
            {
                if (string.Equals(groupByLocation3, value, StringComparison.Ordinal))
                    return;

                groupByLocation3 = value ?? "";

                OnPropertyChanged(nameof(GroupByLocation3));
            }
        }
        private string groupByLocation3;

        [NotMapped]
        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        [SerializedProperty(DeserializeToFieldName = nameof(groupByLocation4))]
        public string GroupByLocation4
        {
            get
            {
                return groupByLocation4 ?? "";
            }

            set
            {
                if (string.Equals(groupByLocation4, value, StringComparison.Ordinal))
                    return;

                groupByLocation4 = value ?? "";

                OnPropertyChanged(nameof(GroupByLocation4));
            }
        }
        private string groupByLocation4;

        [NotMapped]
        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        [SerializedProperty(DeserializeToFieldName = nameof(groupByLocation5))]
        public string GroupByLocation5
        {
            get
            {
                return groupByLocation5 ?? "";
            }

            set
            {
                if (string.Equals(groupByLocation5, value, StringComparison.Ordinal))
                    return;

                groupByLocation5 = value ?? "";

                OnPropertyChanged(nameof(GroupByLocation5));
            }
        }
        private string groupByLocation5;

        [NotMapped]
        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        [SerializedProperty(DeserializeToFieldName = nameof(groupByCustom1))]
        public string GroupByCustom1
        {
            get
            {
                return groupByCustom1 ?? "";
            }

            set
            {
                if (string.Equals(groupByCustom1, value, StringComparison.Ordinal))
                    return;

                groupByCustom1 = value ?? "";

                OnPropertyChanged(nameof(GroupByCustom1));
            }
        }
        private string groupByCustom1;

        [NotMapped]
        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        [SerializedProperty(DeserializeToFieldName = nameof(groupByCustom2))]
        public string GroupByCustom2
        {
            get
            {
                return groupByCustom2 ?? "";
            }

            set
            {
                if (string.Equals(groupByCustom2, value, StringComparison.Ordinal))
                    return;

                groupByCustom2 = value ?? "";

                OnPropertyChanged(nameof(GroupByCustom2));
            }
        }
        private string groupByCustom2;

        [NotMapped]
        [StringLength(50)]
        [Required(AllowEmptyStrings = true)]
        [SerializedProperty(DeserializeToFieldName = nameof(groupByCustom3))]
        public string GroupByCustom3
        {
            get
            {
                return groupByCustom3 ?? "";
            }

            set
            {
                if (string.Equals(groupByCustom3, value, StringComparison.Ordinal))
                    return;

                groupByCustom3 = value ?? "";

                OnPropertyChanged(nameof(GroupByCustom3));
            }
        }
        private string groupByCustom3;


        [SerializedProperty]
        [NotMapped]
        public string MeasurementJobName
        {
            get
            {
                return measurementJobName ?? "";
            }

            set
            {
                if (string.Equals(measurementJobName, value, StringComparison.Ordinal))
                    return;

                measurementJobName = value ?? "";

                OnPropertyChanged(nameof(MeasurementJobName));
            }
        }
        /// <summary>
        /// Initialized to "", so, unlike the group-by fields, assigning "" on a new series returns
        /// early without a notification.
        /// </summary>
        private string measurementJobName = "";

        /// <summary>
        /// A mapped column and a loading-constructor parameter, unlike the measurement settings
        /// below, which travel only inside SerializedProperties.
        /// </summary>
        public bool MeasurementIsEnabled
        {
            get
            {
                return measurementIsEnabled;
            }

            set
            {
                if (this.measurementIsEnabled == value)
                    return;

                this.measurementIsEnabled = value;

                OnPropertyChanged(nameof(MeasurementIsEnabled));
            }
        }
        private bool measurementIsEnabled;  // false => show as disabled colour

        [NotMapped]
        [SerializedProperty]
        public MeasurementExecutionMode MeasurementExecutionMode
        {
            get
            {
                return measurementExecutionMode;
            }
            set
            {
                if (measurementExecutionMode == value)
                    return;

                measurementExecutionMode = value;
                OnPropertyChanged(nameof(MeasurementExecutionMode));
            }
        }
        /// <summary>
        /// Starts at the enum's zero value until set or deserialized.
        /// </summary>
        private MeasurementExecutionMode measurementExecutionMode;


        [NotMapped]
        [SerializedProperty]
        public string MeasurementJobSchedule
        {
            get
            {
                // The schedule text is kept exactly as given; nothing here parses or checks it.
                return measureJobSchedule ?? "";
            }

            set
            {
                if (string.Equals(measureJobSchedule, value, StringComparison.Ordinal))
                    return;

                measureJobSchedule = value ?? "";

                OnPropertyChanged(nameof(MeasurementJobSchedule));
            }
        }
        private string measureJobSchedule = "";

        [NotMapped]
        [SerializedProperty]
        public string MeasurementSerialExecutionGroup
        {
            get
            {
                return measurementSerialExecutionGroup ?? "";
            }
            set
            {
                if (string.Equals(measurementSerialExecutionGroup, value, StringComparison.Ordinal))
                    return;

                measurementSerialExecutionGroup = value ?? "";

                OnPropertyChanged(nameof(MeasurementSerialExecutionGroup));
            }
        }
        private string measurementSerialExecutionGroup = "";

        [NotMapped]
        [SerializedProperty]
        public int MeasurementSerialExecutionOrder
        {
            get
            {
                return measurementSerialExecutionOrder;
            }
            set
            {
                // Any int is accepted, negatives included, and 0 is the default for a new series.
                if (measurementSerialExecutionOrder == value)
                    return;

                measurementSerialExecutionOrder = value;

                OnPropertyChanged(nameof(MeasurementSerialExecutionOrder));
            }
        }
        private int measurementSerialExecutionOrder;

        [NotMapped]
        [SerializedProperty]
        public string MeasurementScriptParameters
        {
            get
            {
                return measurementScriptParameters ?? "";
            }
            set
            {
                if (string.Equals(measurementScriptParameters, value, StringComparison.Ordinal))
                    return;

                // Stored verbatim apart from null becoming "".
                measurementScriptParameters = value ?? "";

                OnPropertyChanged(nameof(MeasurementScriptParameters));
            }
        }
        private string measurementScriptParameters = "";

        // An (optional) 'default' username and password which can be performed tasks with
        [NotMapped]
        [SerializedProperty]
        public string MeasurementJobUsername
        {
            get
            {
                return measurementJobUsername ?? "";
            }

            set
            {
                if (string.Equals(measurementJobUsername, value, StringComparison.Ordinal))
                    return;

                measurementJobUsername = value ?? "";

                OnPropertyChanged(nameof(MeasurementJobUsername));
            }
        }
        /// <summary>
        /// Starts null; the getter still reports "" for it.
        /// </summary>
        private string measurementJobUsername;

        [NotMapped]
        [SerializedProperty]
        public string MeasurementJobPasswordEncrypted
        {
            get
            {
                // null checking assumed in the EncryptIfPlaintext() function
                return EncryptIfPlaintext(measurementJobPasswordEncrypted ?? "");
            }

            set
            {
                // The incoming value is compared with the stored text before any encryption, so
                // only an exact match of the stored text returns early.
                if (string.Equals(measurementJobPasswordEncrypted, value, StringComparison.Ordinal))
                    return;

                // An already-encrypted value is kept as given, and null or "" is stored unchanged.
                measurementJobPasswordEncrypted = EncryptIfPlaintext(value);

                OnPropertyChanged(nameof(MeasurementJobPasswordEncrypted));
            }
        }
        private string measurementJobPasswordEncrypted;

        // Helper applies "if plaintext then encrypt incoming text (in all other cases return 'text' as-is)"
        private string EncryptIfPlaintext(string text)
        {
            // Null and empty text skip both the encryption check and the encryption.
            if (!string.IsNullOrEmpty(text))
            {
                // If not already encrypted, encrypt - an external binary could have already encrypted the text
                if (!JF_Encryption.IsEncrypted(text))
#pragma warning disable CS8604 // Possible null reference argument.
                    return JF_Encryption.Encrypt(text, null);
#pragma warning restore CS8604 // Possible null reference argument.
            }

            // Reached for null, empty, or text already recognised as encrypted.
            return text;
        }

        // -- Assumed as the req. machine to run on remotely, a JobClient
        public Guid? MeasureByJobClientId
        {
            // Backed by the job client reference, in the same way as the other Id properties.
            get
            {
                return this.measureByJobClientReference.Id;
            }
            set
            {
                this.measureByJobClientReference.Id = value;
            }
        }

        [NotMapped]
        [DoesNotAffectEntityDataStatus]
        public JobClient MeasureByJobClient
        {
            get
            {
                return this.measureByJobClientReference.Entity;
            }
            set
            {
                this.measureByJobClientReference.Entity = value;
            }
        }

        public Guid? MeasurementDefinitionId
        {
            get
            {
                return this.measurementDefinitionReference.Id;
            }
            set
            {
                this.measurementDefinitionReference.Id = value;
            }
        }

        [NotMapped]
        [DoesNotAffectEntityDataStatus]
        public MeasurementDefinition MeasurementDefinition
        {
            get
            {
                return this.measurementDefinitionReference.Entity;
            }
            set
            {
                this.measurementDefinitionReference.Entity = value;
            }
        }

        public Guid? SiteDefinitionId
        {
            get
            {
                return this.siteDefinitionReference.Id;
            }
            set
            {
                this.siteDefinitionReference.Id = value;
            }
        }

        [NotMapped]
        [DoesNotAffectEntityDataStatus]
        public SiteDefinition SiteDefinition
        {
            get
            {
                return this.siteDefinitionReference.Entity;
            }
            set
            {
                this.siteDefinitionReference.Entity = value;
            }
        }


        /// <summary>
        /// Each reference is created once by ConstructEntityReferences in the constructors and
        /// never replaced.
        /// </summary>
        private readonly ForeignEntityReference<MeasurementProfile> measurementProfileReference;
        private readonly ForeignEntityReference<ResultValueSpecification> resultValueSpecificationReference;
        private readonly ForeignEntityReference<JobClient> measureByJobClientReference;
        private readonly ForeignEntityReference<MeasurementDefinition> measurementDefinitionReference;
        private readonly ForeignEntityReference<SiteDefinition> siteDefinitionReference;

        #region --- SerializedProperties implementation ---

        /// <summary>
        /// Excluded from JSON. The getter rebuilds the string from the current [SerializedProperty]
        /// values on every read, and the setter pushes a string back into them.
        /// </summary>
        [JsonIgnore]
        public string SerializedProperties
        {
            get => SerializedPropertiesHandler.SerializeData(this);
            set => SerializedPropertiesHandler.DeserializeData(this, value);
        }

        /// <summary>
        /// One handler shared by all MetricSerie instances. Static initialization finishes before
        /// any constructor runs, so the loading constructor can use it.
        /// </summary>
        static readonly SerializedPropertiesHandler<MetricSerie> SerializedPropertiesHandler = new();

        #endregion
    }
}
