/*
 * Represents a user-recorded event over a UTC time span, optionally tied to a measurement profile
 * and a metric series. Visibility, recorder, color and the related ids are packed into and
 * unpacked from the SerializedProperties string by a shared handler, while the begin and end
 * timestamps are separate members. Property setters raise change notifications only when the value
 * really changes, and OnPropertyChanged keeps the profile and series links consistent. An
 * EntityDataStatus tracks the entity and supplies Generation.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.EntityDataStatus;

namespace PLMPerformanceAnalytics.Model.Data;

[Table("Events", Schema = nameof(Data))]
public class Event : ConfigurationEntity, IDataStatusEntity
{
	/// <summary>
	/// Creates a new event that covers the 15 minutes starting at the current UTC time as rounded
	/// by RoundToNearest15Minutes. It is recorded under the current OS user name, with color Blue
	/// replacing the field default Gray.
	/// </summary>
	public Event(Guid id)
		: base(string.Empty, string.Empty, id)
	{
		// The references are built before any setter runs, because setters call OnPropertyChanged,
		// which reads RelatedToMetricSerie through relatedToMetricSerieReference and would fail on
		// a null field.
		relatedToMeasurementProfileReference = new(this, nameof(RelatedToMeasurementProfileId), nameof(RelatedToMeasurementProfile));
		relatedToMetricSerieReference = new(this, nameof(RelatedToMetricSerieId), nameof(RelatedToMetricSerie));
		BeginTimestampUtc = DateTime.UtcNow.RoundToNearest15Minutes();
		EndTimestampUtc = BeginTimestampUtc.AddMinutes(15);
		recordedBy = Environment.UserName;
		color = "Blue";
		entityDataStatus = new EntityDataStatus<Event>(this);
	}

	/// <summary>
	/// Rebuilds a stored event: SerializedProperties is unpacked into the marked properties, and
	/// the status starts as Unchanged at the stored generation.
	/// </summary>
	public Event(
		long generation,
		DateTime beginTimestampUtc,
		DateTime endTimestampUtc,
		string serializedProperties,
		string? displayName,
		string? notes,
		Guid id)
		: base(displayName, notes, id)
	{
		relatedToMeasurementProfileReference = new(this, nameof(RelatedToMeasurementProfileId), nameof(RelatedToMeasurementProfile));
		relatedToMetricSerieReference = new(this, nameof(RelatedToMetricSerieId), nameof(RelatedToMetricSerie));
		BeginTimestampUtc = beginTimestampUtc;
		EndTimestampUtc = endTimestampUtc;
		SerializedProperties = serializedProperties;
		entityDataStatus = new EntityDataStatus<Event>(this, generation, EntityStatus.Unchanged);
	}

	/// <summary>
	/// The measurement profile getters return the series' profile whenever a series is set, so a
	/// series change is also reported as a profile change. If a series is set and the profile id or
	/// entity is then changed to one that differs from the series' profile, RelatedToMetricSerieId
	/// is set to null, because the two links could no longer agree.
	/// </summary>
	protected override void OnPropertyChanged(string? propertyName = null)
	{
		base.OnPropertyChanged(propertyName);

		if (propertyName == nameof(RelatedToMetricSerieId))
			base.OnPropertyChanged(nameof(RelatedToMeasurementProfileId));
		if (propertyName == nameof(RelatedToMetricSerie))
			base.OnPropertyChanged(nameof(RelatedToMeasurementProfile));

		if (RelatedToMetricSerie != null)
		{
			if (propertyName == nameof(RelatedToMeasurementProfileId))
			{
				if (RelatedToMetricSerie.MeasurementProfileId != relatedToMeasurementProfileReference.Id)
					RelatedToMetricSerieId = null;
			}
			if (propertyName == nameof(RelatedToMeasurementProfile))
			{
				if (RelatedToMetricSerie.MeasurementProfile != relatedToMeasurementProfileReference.Entity)
					RelatedToMetricSerieId = null;
			}
		}
	}

	public long Generation => entityDataStatus.Generation;

	IEntityDataStatus IDataStatusEntity.GetDataStatus() => entityDataStatus;

	[NotMapped]
	[SerializedProperty]
	[DefaultValue(true)]
	public bool IsVisible
	{
		get => isVisible;
		set
		{
			if (isVisible == value)
				return;

			isVisible = value;
			OnPropertyChanged();
		}
	}

	public DateTime BeginTimestampUtc
	{
		get => beginTimestampUtc;
		set
		{
			if (beginTimestampUtc.Equals(value))
				return;

			beginTimestampUtc = value;
			OnPropertyChanged();
		}
	}

	public DateTime EndTimestampUtc
	{
		get => endTimestampUtc;
		set
		{
			if (endTimestampUtc.Equals(value))
				return;

			endTimestampUtc = value;
			OnPropertyChanged();
		}
	}

	[NotMapped]
	[SerializedProperty(DeserializeToFieldName = nameof(recordedBy))]
	[StringLength(50)]
	[Required(AllowEmptyStrings = true)]
	public string RecordedBy
	{
		// Never returns null; assigning null stores an empty string.
		get => recordedBy ?? string.Empty;
		set
		{
			if (string.Equals(recordedBy, value, StringComparison.Ordinal))
				return;

			recordedBy = value ?? string.Empty;
			OnPropertyChanged();
		}
	}
	[NotMapped]
	[SerializedProperty(DeserializeToFieldName = nameof(color))]
	[StringLength(25)]
	[Required(AllowEmptyStrings = true)]
	public string Color
	{
		get => color ?? string.Empty;
		set
		{
			if (string.Equals(color, value, StringComparison.Ordinal))
				return;

			color = value ?? string.Empty;
			OnPropertyChanged();
		}
	}

	[SerializedProperty]
	[NotMapped]
	public Guid? RelatedToMeasurementProfileId
	{
		// When a series is attached, its profile takes precedence over the stored reference, so a
		// value set here only shows once no series is attached.
		get => RelatedToMetricSerie?.MeasurementProfileId ?? relatedToMeasurementProfileReference.Id;
		set => relatedToMeasurementProfileReference.Id = value;
	}

	[NotMapped]
	[DoesNotAffectEntityDataStatus]
	public MeasurementProfile? RelatedToMeasurementProfile
	{
		get => RelatedToMetricSerie?.MeasurementProfile ?? relatedToMeasurementProfileReference.Entity;
		set => relatedToMeasurementProfileReference.Entity = value;
	}

	[SerializedProperty]
	[NotMapped]
	public Guid? RelatedToMetricSerieId
	{
		get => relatedToMetricSerieReference.Id;
		set => relatedToMetricSerieReference.Id = value;
	}

	[NotMapped]
	[DoesNotAffectEntityDataStatus]
	public MetricSerie? RelatedToMetricSerie
	{
		get => relatedToMetricSerieReference.Entity;
		set => relatedToMetricSerieReference.Entity = value;
	}

	/// <summary>
	/// Reading serializes the current marked property values, and assigning parses a string and
	/// writes the values back, so the string is computed on each access rather than stored.
	/// </summary>
	public string SerializedProperties
	{
		get => SerializedPropertiesHandler.SerializeData(this);
		set => SerializedPropertiesHandler.DeserializeData(this, value);
	}
	static readonly SerializedPropertiesHandler<Event> SerializedPropertiesHandler = new();

	private readonly IEntityDataStatus entityDataStatus;
	private bool isVisible = true;
	private DateTime beginTimestampUtc;
	private DateTime endTimestampUtc;
	private string? recordedBy = "";
	private string? color = "Gray";
	private readonly ForeignEntityReference<MeasurementProfile> relatedToMeasurementProfileReference;
	private readonly ForeignEntityReference<MetricSerie> relatedToMetricSerieReference;
}
