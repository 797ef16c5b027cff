namespace PLMPerformanceAnalytics.Model;

/// <summary>
/// Base of every stored record: a Guid key given at construction. The setter is private, so JSON
/// deserialization leaves the id of the parameterless constructor; SetId puts the stored one back.
/// </summary>
public abstract class Entity : ISetIdPropertyForJsonDeserialization
{
    protected Entity(Guid id)
    {
        Id = id;
    }

    [Key]
    public Guid Id { get; private set; }

    public void SetId(Guid newId)
    {
        Id = newId;
    }

    /// <summary>
    /// Marks a property that is not copied from one entity to another, e.g. a value derived from
    /// another property that is copied anyway.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreOnCopyAttribute : Attribute
    {
    }
}
