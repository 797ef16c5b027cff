using PLMPerformanceAnalytics.Data;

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
