using System;

namespace PLMPerformanceAnalytics.Model;

/// <summary>
/// Generic posibility to receive the referenced entity or the id of the referenced entity from a different one.
/// </summary>
public interface IForeignEntityReference
{
    /// <summary>
    /// The Id of the referenced entity.
    /// It has to be a Guid when we want to access the id directly and not by the reference value source.
    /// Usually used for deserialization only since the source should have the possibility to receive the value of the id over the reference value.
    /// </summary>
    Guid? Id { get; }

    /// <summary>
    /// The referenced entity.
    /// </summary>
    Entity Entity { get; }

    /// <summary>
    /// The type of the referenced entity.
    /// </summary>
    Type EntityType { get; }
}
