/*
 * Holds one job client's settings and tracks its change state. Only IsEnabled, HostName and
 * HostDnsName are mapped columns. The other settings carry [SerializedProperty] and are read and
 * written as one string through the SerializedProperties property and a static handler. Setters
 * return early when the value is unchanged and otherwise call OnPropertyChanged. The time zone
 * exists in two linked forms: a serialized string and a lazily parsed TimeZoneInfo cache that each
 * setter keeps in step. The loading constructor fills every value first and creates the status
 * object last.
 */
using System.Text.Json.Serialization;

using PLMPerformanceAnalytics.Model.EntityDataStatus;

namespace PLMPerformanceAnalytics.Model.Configuration;

[Table("JobClients", Schema = "Configuration")]
public class JobClient : ConfigurationEntity, IDataStatusEntity
{
    /// <summary>
    /// System.Text.Json calls this parameterless constructor and then sets the properties. It
    /// chains to the Guid constructor with a new sequential id.
    /// </summary>
    [JsonConstructor]
    // ReSharper disable once UnusedMember.Local
    private JobClient() : this(IdGenerator.NewSequentialId()) { }

    /// <summary>
    /// Builds the status object from the entity alone. The loading constructor below also passes a
    /// generation and Unchanged.
    /// </summary>
    public JobClient(Guid id) : base(id)
    {
        entityDataStatus = new EntityDataStatus<JobClient>(this);
    }

    /// <summary>
    /// Sets hostName and hostDnsName on the fields directly, so those two values raise no change
    /// notification. A null argument stays null in the field until a getter maps it to "".
    /// </summary>
    public JobClient(long generation, bool isEnabled, string hostName, string hostDnsName, string? serializedProperties, string displayName, string notes, Guid id) : base(displayName, notes, id)
    {
        IsEnabled = isEnabled;
        this.hostName = hostName;
        this.hostDnsName = hostDnsName;
        SerializedProperties = serializedProperties;

        // This is created only after every value above is assigned, so the record starts as
        // Unchanged at the stored generation.
        entityDataStatus = new EntityDataStatus<JobClient>(this, generation, EntityStatus.Unchanged);
    }

    #region IDataStatusEntity

    private readonly IEntityDataStatus entityDataStatus;

    public long Generation => entityDataStatus.Generation;

    IEntityDataStatus IDataStatusEntity.GetDataStatus() { return entityDataStatus; }

    #endregion

    private bool isEnabled;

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

    private string hostName = string.Empty;

    [StringLength(255)]
    [Required(AllowEmptyStrings = true)]
    public string HostName
    {
        get => hostName ?? "";
        set
        {
            // The ordinal comparison counts a change of case as a change. With the field at "" and
            // a null value, Equals("", null) is false, so "" is stored again and the notification
            // still fires.
            if (string.Equals(hostName, value, StringComparison.Ordinal)) { return; }

            hostName = value ?? "";
            OnPropertyChanged("HostName");
        }
    }

    private string hostDnsName = string.Empty;

    [StringLength(255)]
    [Required(AllowEmptyStrings = true)]
    public string HostDnsName
    {
        get => hostDnsName ?? "";
        set
        {
            if (string.Equals(hostDnsName, value, StringComparison.Ordinal)) { return; }

            hostDnsName = value ?? "";
            OnPropertyChanged("HostDnsName");
        }
    }

    private string timeZoneInfoSerialized = "";

    [NotMapped]
    [SerializedProperty]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [JsonIgnore]
    public string TimeZoneInfoSerialized
    {
        get => timeZoneInfoSerialized ?? "";
        set
        {
            if (string.Equals(timeZoneInfoSerialized, value, StringComparison.Ordinal)) { return; }

            // The value is stored as given, even null, and the getter reads null back as "". Both
            // notifications fire because the parsed form changes too.
            timeZoneInfoSerialized = value;
            OnPropertyChanged("TimeZoneInfo");
            OnPropertyChanged("TimeZoneInfoSerialized");

            // Clearing the cache makes the next TimeZoneInfo read parse the new string.
            timeZoneInfo = null;
        }
    }

    [NotMapped]
    private TimeZoneInfo? timeZoneInfo;

    [NotMapped]
    [JsonIgnore]
    public TimeZoneInfo? TimeZoneInfo
    {
        get
        {
            // Parsing happens only on read. If FromSerializedString throws, the cache stays null,
            // so each later read tries to parse again.
            if (timeZoneInfo == null && !string.IsNullOrEmpty(TimeZoneInfoSerialized))
            {
                try
                {
                    timeZoneInfo = TimeZoneInfo.FromSerializedString(TimeZoneInfoSerialized);
                }
                catch (Exception)
                {
                    timeZoneInfo = null;
                }
            }
            return timeZoneInfo;
        }
        set
        {
            // The comparison is against the cache, which is null until the first read. A set made
            // before any read therefore always goes through.
            if (Equals(timeZoneInfo, value)) { return; }

            timeZoneInfo = value;
            OnPropertyChanged("TimeZoneInfoSerialized");
            OnPropertyChanged("TimeZoneInfo");
            // Writes the field rather than the property, so the cache just assigned is not
            // cleared. A null value stores "".
            timeZoneInfoSerialized = value?.ToSerializedString() ?? "";
        }
    }

    /// <summary>
    /// Default schedule text, kept until a setter or deserialized properties replace it.
    /// </summary>
    private string jobClientTimeSchedule = "[TRW=20] [TWW=30]\r\n[WD=1-7 TS=00:00-00:00]\r\n[WD=1-7 xReBoot=05:30-05:32]";

    [NotMapped]
    [SerializedProperty]
    public string JobClientTimeSchedule
    {
        get => jobClientTimeSchedule ?? "";
        set
        {
            if (string.Equals(jobClientTimeSchedule, value, StringComparison.Ordinal)) { return; }

            jobClientTimeSchedule = value ?? "";
            OnPropertyChanged("JobClientTimeSchedule");
        }
    }

    private bool rebootImmediately;

    [NotMapped]
    [SerializedProperty]
    public bool RebootImmediately
    {
        get => rebootImmediately;
        set
        {
            if (rebootImmediately == value) { return; }

            rebootImmediately = value;
            OnPropertyChanged("RebootImmediately");
        }
    }

    private bool rebootOnPending;

    [NotMapped]
    [SerializedProperty]
    public bool RebootOnPending
    {
        get => rebootOnPending;
        set
        {
            if (rebootOnPending == value) { return; }

            rebootOnPending = value;
            OnPropertyChanged("RebootOnPending");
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

    #region SerializedProperties

    /// <summary>
    /// One handler instance, shared by every JobClient.
    /// </summary>
    private static readonly SerializedPropertiesHandler<JobClient> SerializedPropertiesHandler = new();

    /// <summary>
    /// The getter asks the handler to build the string from this instance on every read, so nothing
    /// is cached here. The setter passes the string to the handler to apply to this instance.
    /// </summary>
    [JsonIgnore]
    public string? SerializedProperties
    {
        get => SerializedPropertiesHandler.SerializeData(this);
        set => SerializedPropertiesHandler.DeserializeData(this, value);
    }

    #endregion
}
