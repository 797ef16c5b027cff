/*
 * Holds one measurement definition and tracks its change state. Only CmdToolsParametersXml is its
 * own mapped column. IsEnabled, Method, ScriptPath and ScriptParameters carry [SerializedProperty]
 * and travel together in the SerializedProperties string, which a static handler builds and
 * applies. Setters skip unchanged values and call OnPropertyChanged otherwise. The loading
 * constructor assigns values before it creates the Unchanged status object.
 */
using System.Text.Json.Serialization;

using PLMPerformanceAnalytics.Model.EntityDataStatus;

namespace PLMPerformanceAnalytics.Model.Configuration;

[Table("MeasurementDefinitions", Schema = "Configuration")]
public class MeasurementDefinition : ConfigurationEntity, IDataStatusEntity
{
    [JsonConstructor]
    // ReSharper disable once UnusedMember.Local
    private MeasurementDefinition() : this(IdGenerator.NewSequentialId()) { }

    /// <summary>
    /// Unlike JobClient, this passes an empty display name and empty notes to the base explicitly.
    /// </summary>
    public MeasurementDefinition(Guid id) : base("", "", id)
    {
        entityDataStatus = new EntityDataStatus<MeasurementDefinition>(this);
    }

    /// <summary>
    /// Assigns CmdToolsParametersXml first, then SerializedProperties through the handler. The
    /// status object is created last, at the given generation and Unchanged.
    /// </summary>
    public MeasurementDefinition(long generation, string cmdToolsParametersXml, string? serializedProperties, string displayName, string notes, Guid id) : base(displayName, notes, id)
    {
        CmdToolsParametersXml = cmdToolsParametersXml;
        SerializedProperties = serializedProperties;

        entityDataStatus = new EntityDataStatus<MeasurementDefinition>(this, generation, EntityStatus.Unchanged);
    }

    #region IDataStatusEntity

    private readonly IEntityDataStatus entityDataStatus;

    public long Generation => entityDataStatus.Generation;
    
    IEntityDataStatus IDataStatusEntity.GetDataStatus() { return entityDataStatus; }

    #endregion

    /// <summary>
    /// Starts as true, so a new definition is enabled until it is set otherwise or stored
    /// properties are deserialized over it.
    /// </summary>
    private bool isEnabled = true;

    [NotMapped]
    [SerializedProperty]
    public bool IsEnabled
    {
        get => isEnabled;
        set
        {
            if (isEnabled == value) { return; }

            isEnabled = value;
            OnPropertyChanged("IsEnabled");
        }
    }

    private MeasurementMethod method;

    [NotMapped]
    [SerializedProperty]
    public MeasurementMethod Method
    {
        get => method;
        set
        {
            if (method == value) { return; }

            method = value;
            OnPropertyChanged("Method");
        }
    }

    private string scriptPath = "";

    [NotMapped]
    [SerializedProperty]
    public string ScriptPath
    {
        get => scriptPath ?? "";
        set
        {
            if (string.Equals(scriptPath, value, StringComparison.Ordinal)) { return; }

            scriptPath = value ?? "";
            OnPropertyChanged("ScriptPath");
        }
    }
    
    private string scriptParameters = "";

    [NotMapped]
    [SerializedProperty]
    public string ScriptParameters
    {
        get => scriptParameters ?? "";
        set
        {
            if (string.Equals(scriptParameters, value, StringComparison.Ordinal)) { return; }

            scriptParameters = value ?? "";
            OnPropertyChanged("ScriptParameters");
        }
    }

    private string cmdToolsParametersXml = "";

    /// <summary>
    /// This property has no [NotMapped] attribute, so it is stored as its own column and not inside
    /// SerializedProperties.
    /// </summary>
    public string CmdToolsParametersXml
    {
        get => cmdToolsParametersXml ?? "";
        set
        {
            if (string.Equals(cmdToolsParametersXml, value, StringComparison.Ordinal)) { return; }

            cmdToolsParametersXml = value ?? "";
            OnPropertyChanged("CmdToolsParametersXml");
        }
    }

    #region SerializedProperties

    /// <summary>
    /// One handler instance, shared by every MeasurementDefinition.
    /// </summary>
    private static readonly SerializedPropertiesHandler<MeasurementDefinition> SerializedPropertiesHandler = new();

    [JsonIgnore]
    public string? SerializedProperties
    {
        get => SerializedPropertiesHandler.SerializeData(this);
        set => SerializedPropertiesHandler.DeserializeData(this, value);
    }

    #endregion
}
