/*
 * Configuration entity that adds no fields of its own beyond the display name, notes and id. It
 * carries an IEntityDataStatus whose generation is exposed and which the explicit interface method
 * returns.
 */
using System.Text.Json.Serialization;

using PLMPerformanceAnalytics.Model.EntityDataStatus;

namespace PLMPerformanceAnalytics.Model.Configuration;

[Table("MeasurementProfiles", Schema = "Configuration")]
public class MeasurementProfile : ConfigurationEntity, IDataStatusEntity
{
    [JsonConstructor]
    // ReSharper disable once UnusedMember.Local
    private MeasurementProfile() : this(IdGenerator.NewSequentialId()) { }

    public MeasurementProfile(Guid id) : base(id)
    {
        entityDataStatus = new EntityDataStatus<MeasurementProfile>(this);
    }

    /// <summary>
    /// Loading constructor: the record starts as Unchanged at the stored generation.
    /// </summary>
    public MeasurementProfile(long generation, string displayName, string notes, Guid id) : base(displayName, notes, id)
    {
        entityDataStatus = new EntityDataStatus<MeasurementProfile>(this, generation, EntityStatus.Unchanged);
    }

    #region IDataStatusEntity

    private readonly IEntityDataStatus entityDataStatus;

    public long Generation => entityDataStatus.Generation;

    IEntityDataStatus IDataStatusEntity.GetDataStatus() { return entityDataStatus; }

    #endregion
}
