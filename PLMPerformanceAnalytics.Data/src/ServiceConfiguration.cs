using System.ComponentModel;
using System.Text.Json;

using VALSALOR.Tools;

namespace PLMPerformanceAnalytics.Data;

/// <summary>
/// The profile configuration file (JSON) shared by the application service and the client: where the
/// service is reached and which database both use. Logins left empty mean Windows authentication; passwords
/// may be stored encrypted (<see cref="JF_Encryption"/>), the session decrypts them.
/// </summary>
public class ServiceConfiguration
{
    private static readonly JsonSerializerOptions SerializerOptions = new() { WriteIndented = true };

    [Category("Application service")]
    [Description("Host name or IP address of the PLM Performance Analytics service.")]
    public string ApplicationServiceHost { get; set; } = "";

    [Category("Application service")]
    [Description("TCP port of the PLM Performance Analytics service.")]
    public int ApplicationServicePort { get; set; } = 13003;

    [Category("Database")]
    [Description("SQL Server instance, e.g. host\\instance or host,port.")]
    public string DatabaseServer { get; set; } = "";

    [Category("Database")]
    [Description("Name of the PPA database.")]
    public string DatabaseName { get; set; } = "";

    [Category("Database")]
    [Description("SQL Server login of the application service; empty uses Windows authentication.")]
    public string ServiceDbLogin { get; set; } = "";

    [Category("Database")]
    [Description("Password of the service's SQL Server login.")]
    public string ServiceDbPassword { get; set; } = "";

    [Category("Database")]
    [Description("SQL Server login of the client application; empty uses Windows authentication.")]
    public string ClientDbLogin { get; set; } = "";

    [Category("Database")]
    [Description("Password of the client's SQL Server login.")]
    public string ClientDbPassword { get; set; } = "";

    /// <summary>
    /// Reads a configuration. With <paramref name="saveToSettingsIfLoaded"/>, passwords loaded as plain text are
    /// encrypted in the result, so the settings saved from it (<see cref="ToJson"/>) keep them encrypted.
    /// </summary>
    public static ServiceConfiguration FromJson(string json, bool saveToSettingsIfLoaded)
    {
        ServiceConfiguration configuration = JsonSerializer.Deserialize<ServiceConfiguration>(json, SerializerOptions)
                                             ?? throw new JsonException("The service configuration is empty.");

        if (saveToSettingsIfLoaded)
        {
            configuration.ServiceDbPassword = EncryptIfPlaintext(configuration.ServiceDbPassword);
            configuration.ClientDbPassword = EncryptIfPlaintext(configuration.ClientDbPassword);
        }

        return configuration;
    }

    public string ToJson() => JsonSerializer.Serialize(this, SerializerOptions);

    public DatabaseConnectionOptions ToApplicationServiceDatabaseConnectionOptions() => ToDatabaseConnectionOptions(ServiceDbLogin, ServiceDbPassword);

    public DatabaseConnectionOptions ToClientDatabaseConnectionOptions() => ToDatabaseConnectionOptions(ClientDbLogin, ClientDbPassword);

    private DatabaseConnectionOptions ToDatabaseConnectionOptions(string login, string password) => new()
    {
        DatabaseServer = DatabaseServer,
        DatabaseName = DatabaseName,
        AuthenticationMethod = string.IsNullOrEmpty(login) ? DatabaseAuthenticationMethod.WindowsAuthentication : DatabaseAuthenticationMethod.SqlServerAuthentication,
        UserId = login,
        Password = password,
    };

    private static string EncryptIfPlaintext(string? text) =>
        string.IsNullOrEmpty(text) || JF_Encryption.IsEncrypted(text) ? text ?? "" : JF_Encryption.Encrypt(text, null);
}
