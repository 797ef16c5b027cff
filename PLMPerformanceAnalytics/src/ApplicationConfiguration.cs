using System.Diagnostics.CodeAnalysis;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.ViewModels;
using VALSALOR.Tools;

namespace PLMPerformanceAnalytics;

/// <summary>
/// The process-wide configuration the client runs with: the service configuration and where it came from.
/// Set once at start (<see cref="Instance"/>); gRPC channels, the setup window and the service console read it.
/// </summary>
public class ApplicationConfiguration
{
    static ApplicationConfiguration? instance;

    public ApplicationConfiguration(ServiceConfiguration serviceConfiguration, ServiceConfigurationSource serviceConfigurationSource, string? serviceConfigurationFilePath = null)
    {
        ServiceConfiguration = serviceConfiguration;
        ServiceConfigurationSource = serviceConfigurationSource;
        ServiceConfigurationFilePath = serviceConfigurationFilePath;
    }

    /// <summary>
    /// Throws while the start-up has not set a configuration yet.
    /// </summary>
    public static ApplicationConfiguration Instance
    {
        get => instance ?? throw new InvalidOperationException("The application configuration was not initialized so far.");
        set => instance = value;
    }

    /// <summary>
    /// The login dialog's choice, as <see cref="ApplicationConfigurationSource"/> builds it for the same
    /// arguments: the configuration of the local or remote application service, or the SQL server and database
    /// with Windows login (no login name) or SQL login. False with the service's fail reason when it gives none
    /// (the service look-ups catch their exceptions, so <paramref name="exception"/> stays null).
    /// </summary>
    [Obsolete("DO NOT USE", true)]
    public static bool TryGetFromLoginViewModel(LoginViewModel loginViewModel, [MaybeNullWhen(false)] out ApplicationConfiguration applicationConfiguration,
        [NotNullWhen(false)] out string? messageBox, out Exception? exception)
    {
        applicationConfiguration = null;
        exception = null;
        ServiceConfiguration? serviceConfiguration;
        if (loginViewModel.UseApplicationService)
        {
            if (loginViewModel.UseLocalApplicationServiceConnection
                    ? !ApplicationConfigurationSource.TryGetServiceConfigurationFromLocalApplicationService(out serviceConfiguration, out messageBox)
                    : !ApplicationConfigurationSource.TryGetServiceConfigurationFromRemoteApplicationService(
                        $"{loginViewModel.ApplicationServiceHost}:{loginViewModel.ApplicationServicePort}", out serviceConfiguration, out messageBox))
            {
                return false;
            }

            applicationConfiguration = new ApplicationConfiguration(serviceConfiguration!, ServiceConfigurationSource.ApplicationService) { AdminMode = loginViewModel.AdminMode };
            return true;
        }

        serviceConfiguration = new ServiceConfiguration
        {
            DatabaseServer = loginViewModel.SqlServer,
            DatabaseName = loginViewModel.DatabaseName,
            ClientDbLogin = loginViewModel.UseSqlLogon ? loginViewModel.SqlLoginName : "",
            ClientDbPassword = loginViewModel.UseSqlLogon ? JF_Encryption.EncryptAuto(loginViewModel.SqlLoginPassword) : "",
        };
        applicationConfiguration = new ApplicationConfiguration(serviceConfiguration, ServiceConfigurationSource.CommandlineArguments) { AdminMode = loginViewModel.AdminMode };
        messageBox = null;
        return true;
    }

    public ServiceConfiguration ServiceConfiguration { get; }

    public ServiceConfigurationSource ServiceConfigurationSource { get; }

    /// <summary>
    /// The settings file, when <see cref="ServiceConfigurationSource"/> is ConfigFile.
    /// </summary>
    public string? ServiceConfigurationFilePath { get; }

    public bool AdminMode { get; set; }

    /// <summary>
    /// Set while the service configuration is being edited: the database session is then not (re)initialized
    /// from it.
    /// </summary>
    public bool DisableAutomaticSessionInitialization { get; set; }

    /// <summary>
    /// Points the database session at the client database of <see cref="ServiceConfiguration"/>, unless
    /// <see cref="DisableAutomaticSessionInitialization"/> is set. May throw DatabaseSchemaVersionException.
    /// </summary>
    public void InitializeSession()
    {
        if (DisableAutomaticSessionInitialization)
            return;
        Session.Initialize(ServiceConfiguration.ToClientDatabaseConnectionOptions());
    }
}
