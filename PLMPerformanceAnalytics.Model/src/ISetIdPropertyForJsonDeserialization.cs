using System;

namespace PLMPerformanceAnalytics.Model;

/// <summary>
/// Used to update the private Id property of the target entity since it is a defined only with a private setter.
/// </summary>
public interface ISetIdPropertyForJsonDeserialization
{
    /// <summary>
    /// Replaces the id of an entity after deserialization; callers must give it the stored id.
    /// </summary>
    void SetId(Guid newId);
}
