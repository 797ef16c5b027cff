namespace PLMPerformanceAnalytics.Model;

/// <summary>
/// Holds a reference to another entity as its id and, once loaded, the entity itself, and keeps the
/// two in step: setting the entity takes over its id, setting an id that the held entity does not
/// have drops the entity. With an owner, each actual change is raised as the owner's PropertyChanged
/// under the id property name and the entity property name given.
/// </summary>
public class ForeignEntityReference<T> : IForeignEntityReference where T : Entity
{
    private readonly NotifyPropertyChangedEntity.ICanRaiseOnPropertyChanged? owner;
    private readonly string? idPropertyName;
    private readonly string? entityPropertyName;
    private readonly bool keepIdInStep;
    private Guid? id;
    private T? entity;

    public ForeignEntityReference(Entity owner, string idPropertyName, string entityPropertyName)
    {
        this.owner = owner as NotifyPropertyChangedEntity.ICanRaiseOnPropertyChanged;
        this.idPropertyName = idPropertyName;
        this.entityPropertyName = entityPropertyName;
        keepIdInStep = true;
    }

    /// <summary>
    /// A reference without owner; with keepIdInStep false, id and entity are held independently.
    /// </summary>
    public ForeignEntityReference(T? entity, bool keepIdInStep)
    {
        this.keepIdInStep = keepIdInStep;
        this.entity = entity;
        id = entity?.Id;
    }

    public ForeignEntityReference(Guid? id, bool keepIdInStep)
    {
        this.keepIdInStep = keepIdInStep;
        this.id = id;
    }

    public Guid? Id
    {
        get => id;
        set
        {
            if (id == value)
                return;

            id = value;
            var entityDropped = keepIdInStep && entity != null && entity.Id != value;
            if (entityDropped)
                entity = null;

            // Both fields are in step before anyone is told.
            RaiseOwnerPropertyChanged(idPropertyName);
            if (entityDropped)
                RaiseOwnerPropertyChanged(entityPropertyName);
        }
    }

    public T? Entity
    {
        get => entity;
        set
        {
            if (ReferenceEquals(entity, value))
                return;

            entity = value;
            var idChanged = keepIdInStep && id != value?.Id;
            if (idChanged)
                id = value?.Id;

            RaiseOwnerPropertyChanged(entityPropertyName);
            if (idChanged)
                RaiseOwnerPropertyChanged(idPropertyName);
        }
    }

    Entity IForeignEntityReference.Entity => entity;

    public Type EntityType => typeof(T);

    private void RaiseOwnerPropertyChanged(string? propertyName)
    {
        if (propertyName != null)
            owner?.OnPropertyChanged(propertyName);
    }
}
