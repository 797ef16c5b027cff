/*
 * Describes how one kind of result value is labelled, checked and drawn on a chart axis, and
 * tracks its change state. Only the valid minimum and maximum are plain properties. The unit, sort
 * order, default flag and axis settings are marked not mapped, and the SerializedProperties string
 * carries them through a handler shared by the whole type. Each instance builds its own entity
 * data status object in its constructor, and Generation reads from that object. Every setter
 * returns early when the value is unchanged and otherwise raises a property change notification.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using PLMPerformanceAnalytics.Model.EntityDataStatus;

namespace PLMPerformanceAnalytics.Model.Configuration;

[Table("ResultValueSpecifications", Schema = "Configuration")]
public class ResultValueSpecification : ConfigurationEntity, IDataStatusEntity
{
    /// <summary>
    /// One handler for the whole type; SerializedProperties passes it this instance in both
    /// directions.
    /// </summary>
    private static readonly SerializedPropertiesHandler<ResultValueSpecification> SerializedPropertiesHandler = new ();
    /// <summary>
    /// Created on the first read of Empty and then shared by every caller.
    /// </summary>
    private static ResultValueSpecification empty;

    private readonly IEntityDataStatus entityDataStatus;
    private string unitName;
    private string unitShortName;
    private string unitSymbol;
    private int sortOrder;
    private bool isDefault;
    private string axisLabel;
    private AxisLocation axisLocation;
    /// <summary>
    /// The axis minimum and the valid minimum start at 0; the other limits start null.
    /// </summary>
    private float? axisMinValue = 0;
    private float? axisMaxValue;
    private float? axisValueIncrement;
    private float? validMinResultValue = 0;
    private float? validMaxResultValue;

    /// <summary>
    /// Parameterless route for JSON deserialization; each call takes a new sequential id from
    /// IdGenerator.
    /// </summary>
    [JsonConstructor]
    private ResultValueSpecification()
        : this(IdGenerator.NewSequentialId())
    {
    }

    /// <summary>
    /// Blank specification; the status object gets only the entity, so its starting state and
    /// generation come from EntityDataStatus.
    /// </summary>
    public ResultValueSpecification(Guid id)
        : base("", "", id)
    {
        entityDataStatus = new EntityDataStatus<ResultValueSpecification>(this);
    }

    /// <summary>
    /// Rebuilds a stored specification: the two valid limits arrive as their own values and
    /// everything else through the serialized string. The status object is created last, with the
    /// stored generation and Unchanged.
    /// </summary>
    public ResultValueSpecification(long generation, float? validMinResultValue, float? validMaxResultValue, string serializedProperties, string displayName, string notes, Guid id)
        : base(displayName, notes, id)
    {
        ValidMinResultValue = validMinResultValue;
        ValidMaxResultValue = validMaxResultValue;
        SerializedProperties = serializedProperties;
        entityDataStatus = new EntityDataStatus<ResultValueSpecification>(this, generation, EntityStatus.Unchanged);
    }

    /// <summary>
    /// Fallback with placeholder labels ("Data", "Unknown", "n/a", "?"); the same instance is
    /// returned on every read, so a change made to it is seen by every caller.
    /// </summary>
    public static ResultValueSpecification Empty
    {
        get
        {
            if (empty == null)
            {
                empty = new ResultValueSpecification(Guid.Empty);
                empty.AxisLabel = "Data";
                empty.UnitName = "Unknown";
                empty.UnitShortName = "n/a";
                empty.UnitSymbol = "?";
            }

            return empty;
        }
    }

    /// <summary>
    /// Read from the status object; the storage constructor seeds it with the stored generation.
    /// </summary>
    public long Generation => entityDataStatus.Generation;

    /// <summary>
    /// Explicit implementation, so the status object is reachable only through an IDataStatusEntity
    /// reference.
    /// </summary>
    IEntityDataStatus IDataStatusEntity.GetDataStatus()
    {
        return entityDataStatus;
    }

    /// <summary>
    /// Not a column but part of SerializedProperties; DeserializeToFieldName names the backing
    /// field for the handler. Assigning null stores an empty string, and the getter also maps a
    /// null field to empty.
    /// </summary>
    [NotMapped]
    [StringLength(50)]
    [Required(AllowEmptyStrings = true)]
    [SerializedProperty(DeserializeToFieldName = nameof(unitName))]
    public string UnitName
    {
        get => unitName ?? "";
        set
        {
            if (string.Equals(unitName, value, StringComparison.Ordinal))
            {
                return;
            }

            unitName = value ?? "";
            OnPropertyChanged(nameof(UnitName));
        }
    }

    [NotMapped]
    [StringLength(15)]
    [Required(AllowEmptyStrings = true)]
    [SerializedProperty(DeserializeToFieldName = nameof(unitShortName))]
    public string UnitShortName
    {
        get => unitShortName ?? "";
        set
        {
            if (string.Equals(unitShortName, value, StringComparison.Ordinal))
            {
                return;
            }

            unitShortName = value ?? "";
            OnPropertyChanged(nameof(UnitShortName));
        }
    }

    [NotMapped]
    [StringLength(10)]
    [Required(AllowEmptyStrings = true)]
    [SerializedProperty(DeserializeToFieldName = nameof(unitSymbol))]
    public string UnitSymbol
    {
        get => unitSymbol ?? "";
        set
        {
            if (string.Equals(unitSymbol, value, StringComparison.Ordinal))
            {
                return;
            }

            unitSymbol = value ?? "";
            OnPropertyChanged(nameof(UnitSymbol));
        }
    }

    /// <summary>
    /// ResultValueSpecificationComparer orders specifications by this value before any other key.
    /// </summary>
    [SerializedProperty]
    [NotMapped]
    public int SortOrder
    {
        get => sortOrder;
        set
        {
            if (sortOrder == value)
            {
                return;
            }

            sortOrder = value;
            OnPropertyChanged(nameof(SortOrder));
        }
    }

    [SerializedProperty]
    [NotMapped]
    public bool IsDefault
    {
        get => isDefault;
        set
        {
            if (isDefault == value)
            {
                return;
            }

            isDefault = value;
            OnPropertyChanged(nameof(IsDefault));
        }
    }

    [NotMapped]
    [StringLength(255)]
    [Required(AllowEmptyStrings = true)]
    [SerializedProperty(DeserializeToFieldName = nameof(axisLabel))]
    public string AxisLabel
    {
        get => axisLabel ?? "";
        set
        {
            if (string.Equals(axisLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            axisLabel = value ?? "";
            OnPropertyChanged(nameof(AxisLabel));
        }
    }

    [NotMapped]
    [SerializedProperty]
    public AxisLocation AxisLocation
    {
        get => axisLocation;
        set
        {
            if (axisLocation == value)
            {
                return;
            }

            axisLocation = value;
            OnPropertyChanged(nameof(AxisLocation));
        }
    }

    /// <summary>
    /// Nullable.Equals treats two nulls as equal but null and 0 as different, so clearing the
    /// default 0 to null raises a change notification.
    /// </summary>
    [NotMapped]
    [SerializedProperty]
    public float? AxisMinValue
    {
        get => axisMinValue;
        set
        {
            if (Nullable.Equals(AxisMinValue, value))
            {
                return;
            }

            axisMinValue = value;
            OnPropertyChanged(nameof(AxisMinValue));
        }
    }

    [NotMapped]
    [SerializedProperty]
    public float? AxisMaxValue
    {
        get => axisMaxValue;
        set
        {
            if (Nullable.Equals(AxisMaxValue, value))
            {
                return;
            }

            axisMaxValue = value;
            OnPropertyChanged(nameof(AxisMaxValue));
        }
    }

    [NotMapped]
    [SerializedProperty]
    public float? AxisValueIncrement
    {
        get => axisValueIncrement;
        set
        {
            if (Nullable.Equals(AxisValueIncrement, value))
            {
                return;
            }

            axisValueIncrement = value;
            OnPropertyChanged(nameof(AxisValueIncrement));
        }
    }

    /// <summary>
    /// Carries neither NotMapped nor SerializedProperty, so unlike the axis settings it stays out
    /// of the serialized string and the storage constructor takes it directly.
    /// </summary>
    public float? ValidMinResultValue
    {
        get => validMinResultValue;
        set
        {
            if (Nullable.Equals(ValidMinResultValue, value))
            {
                return;
            }

            validMinResultValue = value;
            OnPropertyChanged(nameof(ValidMinResultValue));
        }
    }

    public float? ValidMaxResultValue
    {
        get => validMaxResultValue;
        set
        {
            if (Nullable.Equals(ValidMaxResultValue, value))
            {
                return;
            }

            validMaxResultValue = value;
            OnPropertyChanged(nameof(ValidMaxResultValue));
        }
    }

    /// <summary>
    /// Excluded from JSON; reading asks the shared handler to serialize this instance, writing asks
    /// it to deserialize the string into this instance.
    /// </summary>
    [JsonIgnore]
    public string SerializedProperties
    {
        get => SerializedPropertiesHandler.SerializeData(this);
        set => SerializedPropertiesHandler.DeserializeData(this, value);
    }
}
