/*
 * Abstract base that sits between DisplayNameEntity and the configuration entities, forwarding
 * both constructor forms unchanged.
 */
namespace PLMPerformanceAnalytics.Model.Configuration;

public abstract class ConfigurationEntity : DisplayNameEntity
{
    protected ConfigurationEntity(Guid id) : base(id) { }

    protected ConfigurationEntity(string displayName, string notes, Guid id) : base(displayName, notes, id) { }
}
