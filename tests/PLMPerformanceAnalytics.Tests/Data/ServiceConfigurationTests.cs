/*
 * Checks ServiceConfiguration's JSON round trip, the encryption of passwords when a configuration
 * is loaded for saving, and the connection options it yields, reading the results back from the
 * connection strings Session builds. Sample gives the service an empty login and password and the
 * client a SQL login, and these two cases lead to the two authentication methods.
 */
using Microsoft.Data.SqlClient;

using PLMPerformanceAnalytics.Data;

using VALSALOR.Tools;

namespace PLMPerformanceAnalytics.Tests.Data;

public class ServiceConfigurationTests
{
    private static ServiceConfiguration Sample() => new()
    {
        ApplicationServiceHost = "perfserver.example.local", ApplicationServicePort = 14003,
        DatabaseServer = "127.0.0.1,1433", DatabaseName = "PPA",
        ServiceDbLogin = "", ServiceDbPassword = "",
        ClientDbLogin = "ppa_reader", ClientDbPassword = "s3cret",
    };

    [Fact]
    public void AConfigurationSurvivesAJsonRoundTripAndSavesPasswordsEncrypted()
    {
        string json = Sample().ToJson();

        // With saveToSettingsIfLoaded false the JSON is taken as it is: serialising it again gives
        // the same text, and the client password stays plain.
        ServiceConfiguration asIs = ServiceConfiguration.FromJson(json, saveToSettingsIfLoaded: false);
        Assert.Equal(json, asIs.ToJson());
        Assert.Equal(("perfserver.example.local", 14003, "s3cret"), (asIs.ApplicationServiceHost, asIs.ApplicationServicePort, asIs.ClientDbPassword));

        // Loaded for saving, the client password comes back encrypted and the empty service
        // password stays empty; loading the saved JSON again gives the same ciphertext, so an
        // encrypted password is not encrypted a second time.
        ServiceConfiguration loaded = ServiceConfiguration.FromJson(json, saveToSettingsIfLoaded: true);
        Assert.True(JF_Encryption.IsEncrypted(loaded.ClientDbPassword));
        Assert.Equal("", loaded.ServiceDbPassword);
        Assert.Equal(loaded.ClientDbPassword, ServiceConfiguration.FromJson(loaded.ToJson(), saveToSettingsIfLoaded: true).ClientDbPassword);

        // The session decrypts the stored password when it builds the connection string.
        var connectionString = new SqlConnectionStringBuilder(Session.BuildConnectionStringFor(loaded.ToClientDatabaseConnectionOptions()));
        Assert.Equal(("127.0.0.1,1433", "PPA", "ppa_reader", "s3cret"), (connectionString.DataSource, connectionString.InitialCatalog, connectionString.UserID, connectionString.Password));
    }

    [Fact]
    public void AnEmptyLoginConnectsWithWindowsAuthentication()
    {
        ServiceConfiguration configuration = Sample();

        DatabaseConnectionOptions service = configuration.ToApplicationServiceDatabaseConnectionOptions().Clone();
        DatabaseConnectionOptions client = configuration.ToClientDatabaseConnectionOptions().Clone();

        // The empty service login selects Windows authentication, seen as IntegratedSecurity in
        // the built string; the client login selects SQL Server authentication with integrated
        // security off.
        Assert.Equal(DatabaseAuthenticationMethod.WindowsAuthentication, service.AuthenticationMethod);
        Assert.True(new SqlConnectionStringBuilder(Session.BuildConnectionStringFor(service)).IntegratedSecurity);
        Assert.Equal((DatabaseAuthenticationMethod.SqlServerAuthentication, "ppa_reader", "127.0.0.1,1433", "PPA"), (client.AuthenticationMethod, client.UserId, client.DatabaseServer, client.DatabaseName));
        Assert.False(new SqlConnectionStringBuilder(Session.BuildConnectionStringFor(client)).IntegratedSecurity);
    }
}
