/*
 * Holds the connection settings of one site and tracks its change state. Nearly every property
 * reads and writes through the contained SiteDef object, which acts as the single store for those
 * values. ScriptParameters is the exception and keeps its own field. SiteId and IsEnabled are
 * plain mapped values, and the display name comes from the base entity. The remaining settings are
 * marked not mapped and travel in the SerializedProperties string through a handler shared by the
 * whole type. Setters return early on unchanged values and otherwise raise a change notification,
 * and the password stays encrypted on both read and write.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using VALSALOR.Tools;
using PLMPerformanceAnalytics.Model.EntityDataStatus;

namespace PLMPerformanceAnalytics.Model.Configuration;

[Table("SiteDefinitions", Schema = "Configuration")]
public class SiteDefinition : ConfigurationEntity, IDataStatusEntity
{
    /// <summary>
    /// Shared by the whole type; SerializedProperties hands it this instance in both directions.
    /// </summary>
    private static readonly SerializedPropertiesHandler<SiteDefinition> SerializedPropertiesHandler = new();
    private readonly IEntityDataStatus entityDataStatus;
    /// <summary>
    /// Starts empty, unlike the values that live in SiteDef.
    /// </summary>
    private string scriptParameters = "";

    /// <summary>
    /// Parameterless route for JSON deserialization; each call takes a new sequential id from
    /// IdGenerator.
    /// </summary>
    [JsonConstructor]
    private SiteDefinition()
        : this(IdGenerator.NewSequentialId())
    {
    }

    /// <summary>
    /// Backing store for most properties below. It is neither mapped nor written to JSON, so its
    /// values are persisted only through those properties.
    /// </summary>
    [NotMapped]
    [JsonIgnore]
    public SiteDef_cls SiteDef { get; } = new();

    /// <summary>
    /// Blank site; unlike the storage constructor, this one does not copy the base display name
    /// into SiteDef.
    /// </summary>
    public SiteDefinition(Guid id)
        : base("", "", id)
    {
        entityDataStatus = new EntityDataStatus<SiteDefinition>(this);
    }

    /// <summary>
    /// Rebuilds a stored site. The base display name is copied into SiteDef.pName because the
    /// DisplayName override reads only from there. The serialized string is applied before the
    /// status object is created with the stored generation and Unchanged.
    /// </summary>
    public SiteDefinition(long generation, string siteId, bool isEnabled, string displayName, string serializedProperties, string notes, Guid id)
        : base(displayName, notes, id)
    {
        SiteId = siteId;
        IsEnabled = isEnabled;
        SiteDef.pName = base.DisplayName;
        SerializedProperties = serializedProperties;
        entityDataStatus = new EntityDataStatus<SiteDefinition>(this, generation, EntityStatus.Unchanged);
    }

    public long Generation => entityDataStatus.Generation;

    IEntityDataStatus IDataStatusEntity.GetDataStatus()
    {
        return entityDataStatus;
    }

    /// <summary>
    /// Site short name.
    /// </summary>
    [StringLength(50)]
    [Required(AllowEmptyStrings = true)]
    public string SiteId
    {
        // The setter compares against this getter, which turns null into empty. Assigning "" to a
        // site whose SiteID is null therefore changes nothing and raises no notification.
        get => SiteDef.SiteID ?? "";
        set
        {
            if (string.Equals(SiteId, value, StringComparison.Ordinal))
            {
                return;
            }

            SiteDef.SiteID = value ?? "";
            OnPropertyChanged(nameof(SiteId));
        }
    }

    /// <summary>
    /// Is this site enabled?
    /// </summary>
    public bool IsEnabled
    {
        get => SiteDef.SiteAktive_bol;
        set
        {
            if (IsEnabled == value)
            {
                return;
            }

            SiteDef.SiteAktive_bol = value;
            OnPropertyChanged(nameof(IsEnabled));
        }
    }

    /// <summary>
    /// Display name of the site
    /// </summary>
    [StringLength(255)]
    [Required(AllowEmptyStrings = true)]
    public override string DisplayName => SiteDef.pName ?? "";

    /// <summary>
    /// Teamcenter architecture
    /// </summary>
    [NotMapped]
    [SerializedProperty]
    public TCArchitecture_enum TCArchitecture
    {
        get => SiteDef.TCArchitecture_enum;
        set
        {
            if (TCArchitecture == value)
            {
                return;
            }

            SiteDef.TCArchitecture_enum = value;
            OnPropertyChanged(nameof(TCArchitecture));
        }
    }

    /// <summary>
    /// Database provider
    /// </summary>
    [NotMapped]
    [SerializedProperty]
    public DBProvider_enum DbProvider
    {
        get => SiteDef.DBProvider_enum;
        set
        {
            if (DbProvider == value)
            {
                return;
            }

            SiteDef.DBProvider_enum = value;
            OnPropertyChanged(nameof(DbProvider));
        }
    }

    /// <summary>
    /// Teamcenter database user name
    /// </summary>
    [NotMapped]
    [Required(AllowEmptyStrings = true)]
    [SerializedProperty]
    public string DbUserName
    {
        get => SiteDef.UserName ?? "";
        set
        {
            if (string.Equals(DbUserName, value, StringComparison.Ordinal))
            {
                return;
            }

            SiteDef.UserName = value ?? "";
            OnPropertyChanged(nameof(DbUserName));
        }
    }

    /// <summary>
    /// Encrypted database password
    /// </summary>
    [NotMapped]
    [Required(AllowEmptyStrings = true)]
    [SerializedProperty]
    public string DbPasswordEncrypted
    {
        // Runs the stored value through EncryptIfPlaintext, so a non-empty value is returned
        // encrypted even if SiteDef holds plaintext; null and empty pass through as they are.
        get => EncryptIfPlaintext(SiteDef.Password);
        set
        {
            // Compared against the encrypted getter value. Writing back an encrypted value read
            // earlier is a no-op, while a plaintext value differs and is encrypted before it
            // reaches SiteDef.Password.
            if (string.Equals(DbPasswordEncrypted, value, StringComparison.Ordinal))
            {
                return;
            }

            SiteDef.Password = EncryptIfPlaintext(value);
            OnPropertyChanged(nameof(DbPasswordEncrypted));
        }
    }

    /// <summary>
    /// Encrypts plaintext values so we never store passwords unencrypted to the repository.
    /// Encrypted values will stay as they are. The encrypting/decrypting is done in the JFTools.
    /// </summary>
    /// <param name="text">Password to encypt</param>
    private string EncryptIfPlaintext(string text)
    {
        // Null, empty, and text that JF_Encryption already reports as encrypted are returned
        // unchanged; only other text is encrypted, so repeated calls do not encrypt twice.
        if (!string.IsNullOrEmpty(text) && !JF_Encryption.IsEncrypted(text))
        {
            return JF_Encryption.Encrypt(text);
        }

        return text;
    }

    /// <summary>
    /// Oracle TNS_ADMIN (location of tnsnames.ora file)
    /// </summary>
    [NotMapped]
    [Required(AllowEmptyStrings = true)]
    [SerializedProperty]
    public string OracleTnsNamesOraPath
    {
        // Kept in SiteDef.Tns_Admin. Like the other string settings below, null is read and stored
        // as empty.
        get => SiteDef.Tns_Admin ?? "";
        set
        {
            if (string.Equals(OracleTnsNamesOraPath, value, StringComparison.Ordinal))
            {
                return;
            }

            SiteDef.Tns_Admin = value ?? "";
            OnPropertyChanged(nameof(OracleTnsNamesOraPath));
        }
    }

    /// <summary>
    /// Oracle TNS network alias for this DB in tnsnames.ora to connect to DB
    /// </summary>
    [NotMapped]
    [Required(AllowEmptyStrings = true)]
    [SerializedProperty]
    public string OracleTnsAlias
    {
        get => SiteDef.DBNetworkAlias ?? "";
        set
        {
            if (string.Equals(OracleTnsAlias, value, StringComparison.Ordinal))
            {
                return;
            }

            SiteDef.DBNetworkAlias = value ?? "";
            OnPropertyChanged(nameof(OracleTnsAlias));
        }
    }

    /// <summary>
    /// Path to Oracle software binaries in this DB (often it is the same as OracleHomeDir)
    /// </summary>
    [NotMapped]
    [Required(AllowEmptyStrings = true)]
    [SerializedProperty]
    public string OracleBinDir
    {
        get => SiteDef.OracleBin ?? "";
        set
        {
            if (string.Equals(OracleBinDir, value, StringComparison.Ordinal))
            {
                return;
            }

            SiteDef.OracleBin = value ?? "";
            OnPropertyChanged(nameof(OracleBinDir));
        }
    }

    /// <summary>
    /// Path to Oracle software home in this DB
    /// </summary>
    [NotMapped]
    [Required(AllowEmptyStrings = true)]
    [SerializedProperty]
    public string OracleHomeDir
    {
        get => SiteDef.OracleHome ?? "";
        set
        {
            if (string.Equals(OracleHomeDir, value, StringComparison.Ordinal))
            {
                return;
            }

            SiteDef.OracleHome = value ?? "";
            OnPropertyChanged(nameof(OracleHomeDir));
        }
    }

    /// <summary>
    /// name of the database schema on the DB that has Transcenter dabatabase objects (normally infodba, but sometimes something like custdba)
    /// </summary>
    [NotMapped]
    [Required(AllowEmptyStrings = true)]
    [SerializedProperty]
    public string OracleInfodbaSchemaReplacement
    {
        get => SiteDef.OracleTblNameInfodbaReplace ?? "";
        set
        {
            if (string.Equals(OracleInfodbaSchemaReplacement, value, StringComparison.Ordinal))
            {
                return;
            }

            SiteDef.OracleTblNameInfodbaReplace = value ?? "";
            OnPropertyChanged(nameof(OracleInfodbaSchemaReplacement));
        }
    }
    /// <summary>
    /// MSSQL server DB name including instance
    /// </summary>
    [NotMapped]
    [Required(AllowEmptyStrings = true)]
    [SerializedProperty]
    public string MsSqlServerName
    {
        get => SiteDef.DbServerName ?? "";
        set
        {
            if (string.Equals(MsSqlServerName, value, StringComparison.Ordinal))
            {
                return;
            }

            SiteDef.DbServerName = value ?? "";
            OnPropertyChanged(nameof(MsSqlServerName));
        }
    }

    /// <summary>
    /// MSSQL DB name
    /// </summary>
    [NotMapped]
    [Required(AllowEmptyStrings = true)]
    [SerializedProperty]
    public string MsSqlDatabaseName
    {
        get => SiteDef.DbInstanceName ?? "";
        set
        {
            if (string.Equals(MsSqlDatabaseName, value, StringComparison.Ordinal))
            {
                return;
            }

            SiteDef.DbInstanceName = value ?? "";
            OnPropertyChanged(nameof(MsSqlDatabaseName));
        }
    }

    /// <summary>
    /// Replacement connection string for SQL server if integrated security should NOT be used
    /// </summary>
    [NotMapped]
    [Required(AllowEmptyStrings = true)]
    [SerializedProperty]
    public string MsSqlAlternativeConnectionString
    {
        get => SiteDef.DBConnectionString ?? "";
        set
        {
            if (string.Equals(MsSqlAlternativeConnectionString, value, StringComparison.Ordinal))
            {
                return;
            }

            SiteDef.DBConnectionString = value ?? "";
            OnPropertyChanged(nameof(MsSqlAlternativeConnectionString));
        }
    }

    /// <summary>
    /// Parameters to be applied on the measurement
    /// </summary>
    [NotMapped]
    [SerializedProperty]
    public string ScriptParameters
    {
        // Held in a private field rather than in SiteDef, so anything reading SiteDef directly
        // does not get this value.
        get => scriptParameters ?? "";
        set
        {
            if (string.Equals(scriptParameters, value, StringComparison.Ordinal))
            {
                return;
            }

            scriptParameters = value ?? "";
            OnPropertyChanged(nameof(ScriptParameters));
        }
    }

    [JsonIgnore]
    public string SerializedProperties
    {
        // Excluded from JSON; reading asks the shared handler to serialize this instance, writing
        // asks it to deserialize the string into this instance.
        get => SerializedPropertiesHandler.SerializeData(this);
        set => SerializedPropertiesHandler.DeserializeData(this, value);
    }

}
