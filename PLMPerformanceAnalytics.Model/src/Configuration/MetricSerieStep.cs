/*
 * Holds one step of a metric series: a mapped reference to its parent MetricSerie, a mapped step
 * index and step key, and a colour kept only in the SerializedProperties string. The loading
 * constructor fills the parent Id, index, key and serialized string before creating the data
 * status as Unchanged at the stored generation, the same order MetricSerie uses.
 */
using PLMPerformanceAnalytics.Model.EntityDataStatus;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Text.Json.Serialization;

namespace PLMPerformanceAnalytics.Model.Configuration
{
    [Table("MetricSerieSteps", Schema = "Configuration")]
    public class MetricSerieStep : ConfigurationEntity, IDataStatusEntity
    {
        /// <summary>
        /// Parameterless entry point for deserializers. It delegates to the Guid constructor with a
        /// new sequential id, so the reference and the data status still exist.
        /// </summary>
        [JsonConstructor]   // I tried to get Z.Blazor.Diagrams to deserialize the MetricSerie containing a MeasurementProfile with a MeasurementDefinition, and added this constructor to silence a "could not locate constructor into which to deserialize" error
        private MetricSerieStep() : this(IdGenerator.NewSequentialId())
        { }

        public MetricSerieStep(Guid id) : base("", "", id)
        {
            (metricSerieReference, _) = ConstructEntityReferences();

            entityDataStatus = new EntityDataStatus<MetricSerieStep>(this);
        }

        public MetricSerieStep(long generation, Guid? metricSerieId, int stepIndex, string stepKey, string serializedProperties, string displayName, string notes, Guid id) :
            base(displayName, notes, id)
        {
            (metricSerieReference, _) = ConstructEntityReferences();

            // Only the parent's Id is set; the parent entity is not loaded here.
            metricSerieReference.Id = metricSerieId;

            // Goes through the setter; an index of 0 equals the field's default and returns early.
            StepIndex = stepIndex;
            // Written to the field rather than through StepKey, so loading raises no StepKey
            // notification. A null key stays null and reads back as "".
            this.stepKey = stepKey;

            SerializedProperties = serializedProperties;
            // Created last, after all loaded values are in place.
            entityDataStatus = new EntityDataStatus<MetricSerieStep>(this, generation, EntityStatus.Unchanged);
        }

        private (ForeignEntityReference<MetricSerie> metricSerieReference, object) ConstructEntityReferences()
        {
            // The second tuple slot is always null, and both constructors discard it; only the
            // parent reference exists.
            return (new ForeignEntityReference<MetricSerie>(this, "MetricSerieId", "MetricSerie"), null);
        }

        public long Generation => entityDataStatus.Generation;

        IEntityDataStatus IDataStatusEntity.GetDataStatus() => entityDataStatus;

        private readonly IEntityDataStatus entityDataStatus;



        public Guid? MetricSerieId
        {
            get
            {
                return metricSerieReference.Id;
            }

            set
            {
                metricSerieReference.Id = value;
            }
        }

        [NotMapped]
        [DoesNotAffectEntityDataStatus]
        public MetricSerie MetricSerie
        {
            get => metricSerieReference.Entity;
            set => metricSerieReference.Entity = value;
        }

        public int StepIndex
        {
            get
            {
                return stepIndex;
            }

            set
            {
                if (this.stepIndex == value)
                    return;

                this.stepIndex = value;

                OnPropertyChanged(nameof(StepIndex));
            }
        }
        private int stepIndex;
        
        // So far only ever set when trying to 'getOrInsert' a new MetricSerieStep with its stepKey property, to find it from a list already in memory.
        public string StepKey
        {
            get
            {
                return stepKey ?? "";
            }
            set
            {
                if (string.Equals(stepKey, value, StringComparison.Ordinal))
                    return;

                // Unlike Color, a null value is stored as null, while the getter still reports "".
                stepKey = value;

                // Following SQLite insert/update pattern, as presently stepKey has no meaning outside of identifying a relevant MetricSerieStep
                OnPropertyChanged(nameof(StepKey));
            }
        }
        private string stepKey;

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

                color = value ?? "";

                OnPropertyChanged(nameof(Color));
            }
        }
        /// <summary>
        /// No default, so a step reads Color as "" until one is set or deserialized.
        /// </summary>
        private string color;

        private readonly ForeignEntityReference<MetricSerie> metricSerieReference;

        #region --- SerializedProperties implementation ---

        [JsonIgnore]
        public string SerializedProperties
        {
            get => SerializedPropertiesHandler.SerializeData(this);
            set => SerializedPropertiesHandler.DeserializeData(this, value);
        }

        /// <summary>
        /// One handler shared by all steps, initialized before any constructor runs.
        /// </summary>
        static readonly SerializedPropertiesHandler<MetricSerieStep> SerializedPropertiesHandler = new();

        #endregion
    }
}
