using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Infragistics.Windows.DataPresenter;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.ViewModels.ConfigurationViewModels;

namespace PLMPerformanceAnalytics.ViewModels;

/// <summary>
/// Row view model of a configuration grid, wrapping one configuration entity. The static members map entity
/// types to their view-model types (every non-abstract subclass of
/// <see cref="ConfigurationEntityViewModel{TEntity,TSelf}"/> in this assembly) and build the grid fields of a
/// view-model type.
/// </summary>
public abstract class ConfigurationEntityViewModel : INotifyPropertyChanged
{
    private static readonly ConcurrentDictionary<Type, Type> ViewModelTypesByEntityType = new();

    public abstract ConfigurationEntity AbstractEntity { get; }

    [Category("")]
    [DisplayName("Name")]
    [Description("The name which is displayed for this item.")]
    public string DisplayName
    {
        get => AbstractEntity.DisplayName;
        set
        {
            if (string.Equals(DisplayName, value, StringComparison.Ordinal)) return;
            AbstractEntity.DisplayName = value;
            OnPropertyChanged(nameof(DisplayName));
        }
    }

    [Category("")]
    [DisplayName("Notes")]
    [Description("Free notes about this item.")]
    public string Notes
    {
        get => AbstractEntity.Notes;
        set
        {
            if (string.Equals(Notes, value, StringComparison.Ordinal)) return;
            AbstractEntity.Notes = value;
            OnPropertyChanged(nameof(Notes));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Asks the grid to mark this row as changed, for changes made from code rather than by a cell edit.
    /// </summary>
    public event EventHandler<RequestDataGridSetIsDataChangedEventArgs>? RequestDataGridSetIsDataChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected void OnRequestDataGridSetIsDataChanged()
    {
        RequestDataGridSetIsDataChanged?.Invoke(this, new RequestDataGridSetIsDataChangedEventArgs(this));
    }

    public override string ToString() => DisplayName;

    #region Entity to view model registry

    /// <summary>
    /// The view-model type that edits entities of <paramref name="entityType"/>; throws when there is none.
    /// </summary>
    public static Type GetConfigurationEntityViewModelType(Type entityType)
    {
        return ViewModelTypesByEntityType.GetOrAdd(entityType, type =>
            typeof(ConfigurationEntityViewModel).Assembly.GetTypes()
                .Where(x => !x.IsAbstract && typeof(ConfigurationEntityViewModel).IsAssignableFrom(x))
                .FirstOrDefault(x => TryGetEntityType(x, out Type? supported) && supported == type)
            ?? throw new NotSupportedException($"There is no configuration view model for entities of type {type.Name}."));
    }

    public static Type GetSupportedEntityType<TConfigurationEntityViewModel>() where TConfigurationEntityViewModel : ConfigurationEntityViewModel
        => GetSupportedEntityType(typeof(TConfigurationEntityViewModel));

    /// <summary>
    /// The entity type the view-model type <paramref name="viewModelType"/> edits; for a
    /// <see cref="ConfigurationGridViewModel{TConfigurationEntityViewModel}"/> type, the entity type of its rows.
    /// </summary>
    public static Type GetSupportedEntityType(Type viewModelType)
    {
        return TryGetEntityType(viewModelType, out Type? entityType)
            ? entityType
            : throw new ArgumentException($"{viewModelType.Name} is no configuration entity view model.", nameof(viewModelType));
    }

    private static bool TryGetEntityType(Type viewModelType, [System.Diagnostics.CodeAnalysis.NotNullWhen(true)] out Type? entityType)
    {
        for (Type? type = viewModelType; type != null; type = type.BaseType)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ConfigurationEntityViewModel<,>))
            {
                entityType = type.GetGenericArguments()[0];
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ConfigurationGridViewModel<>))
                return TryGetEntityType(type.GetGenericArguments()[0], out entityType);
        }
        entityType = null;
        return false;
    }

    /// <summary>
    /// A new view model of the matching type around <paramref name="entity"/>.
    /// </summary>
    public static ConfigurationEntityViewModel GetConfigurationEntityViewModel(ConfigurationEntity entity)
    {
        Type viewModelType = GetConfigurationEntityViewModelType(entity.GetType());
        return (ConfigurationEntityViewModel)Activator.CreateInstance(viewModelType, entity)!;
    }

    #endregion

    #region Grid fields

    /// <summary>
    /// The grid fields of <paramref name="configurationEntityViewModelType"/>: the name, then the fields its own
    /// static GetDataGridFields yields (if it declares one), then the notes. Fields of one category are put
    /// into one field group, at the place of the category's first field.
    /// </summary>
    public static IEnumerable<FieldItem> GetDataGridFields(Type configurationEntityViewModelType)
    {
        var fields = new List<(Field field, string category)> { CreateField(typeof(ConfigurationEntityViewModel).GetProperty(nameof(DisplayName))!) };

        MethodInfo? ownFields = configurationEntityViewModelType.GetMethod("GetDataGridFields",
            BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
        if (ownFields?.Invoke(null, null) is System.Collections.IEnumerable declaredFields)
        {
            foreach (object item in declaredFields)
            {
                if (item is ITuple { Length: 2 } tuple && tuple[0] is Field field)
                    fields.Add((field, tuple[1] as string ?? ""));
            }
        }

        fields.Add(CreateField(typeof(ConfigurationEntityViewModel).GetProperty(nameof(Notes))!));

        var groups = new Dictionary<string, FieldGroup>();
        foreach (var (field, category) in fields)
        {
            if (string.IsNullOrEmpty(category))
            {
                yield return field;
                continue;
            }
            if (!groups.TryGetValue(category, out FieldGroup? group))
            {
                group = new FieldGroup { Label = category };
                groups.Add(category, group);
                yield return group;
            }
            group.Children.Add(field);
        }
    }

    private static (Field field, string category) CreateField(PropertyInfo propertyInfo) => new DataGridFieldBuilder(propertyInfo).Create();

    #endregion
}

/// <summary>
/// Typed base of the row view models: <typeparamref name="TSelf"/> is the subclass itself, so its properties
/// can be named by expressions when building grid fields.
/// </summary>
public abstract class ConfigurationEntityViewModel<TEntity, TSelf> : ConfigurationEntityViewModel
    where TEntity : ConfigurationEntity
    where TSelf : ConfigurationEntityViewModel<TEntity, TSelf>
{
    protected ConfigurationEntityViewModel(TEntity entity)
    {
        Entity = entity;
    }

    public TEntity Entity { get; }

    public override ConfigurationEntity AbstractEntity => Entity;

    /// <summary>
    /// The fields of a view model that declares none of its own: only the name and notes, which
    /// <see cref="ConfigurationEntityViewModel.GetDataGridFields(Type)"/> adds to every grid.
    /// </summary>
    protected static IEnumerable<(Field field, string category)> GetDataGridFields() => [];

    protected static (Field field, string category) CreateDataGridFieldForProperty<TProperty>(Expression<Func<TSelf, TProperty>> property,
        GridFieldPreferences? gridFieldPreferences = null, string? category = null)
    {
        return BuildDataGridFieldForProperty(property).With(gridFieldPreferences).WithCategory(category).Create();
    }

    protected static DataGridFieldBuilder BuildDataGridFieldForProperty<TProperty>(Expression<Func<TSelf, TProperty>> property)
    {
        Expression body = property.Body is UnaryExpression { NodeType: ExpressionType.Convert } convert ? convert.Operand : property.Body;
        if (body is not MemberExpression { Member: PropertyInfo propertyInfo })
            throw new ArgumentException($"The expression {property} does not name a property.", nameof(property));
        return new DataGridFieldBuilder(propertyInfo);
    }
}
