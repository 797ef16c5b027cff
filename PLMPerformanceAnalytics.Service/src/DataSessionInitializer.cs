/*
 * Initializes the data session from the service configuration file at start-up, and again whenever
 * the application's configuration reports a reload. The file is read directly from its application
 * path; IConfiguration only supplies the reload signal.
 */
using PLMPerformanceAnalytics.Data;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;

namespace PLMPerformanceAnalytics.Service
{
    public class DataSessionInitializer
    {
        public static void Run(WebApplication app)
        {
            var dataSessionInitializer = app.Services.CreateInstance<DataSessionInitializer>();

            dataSessionInitializer.TryInitializeDataSession();

            // OnChange asks for a fresh token after each change, so re-initialization repeats for
            // every reload, not just the first.
            ChangeToken.OnChange(
                dataSessionInitializer.configuration.GetReloadToken,
                dataSessionInitializer.TryInitializeDataSession);
        }

        private readonly IConfiguration configuration;
        private readonly ILogger<DataSessionInitializer> logger;

        public DataSessionInitializer(IConfiguration configuration, ILogger<DataSessionInitializer> logger)
        {
            this.configuration = configuration;
            this.logger = logger;
        }

        private void TryInitializeDataSession()
        {
            var configurationFileContent = File.ReadAllText(ApplicationPaths.Current.ConfigurationFile);
            var serviceConfiguration = ServiceConfiguration.FromJson(configurationFileContent, saveToSettingsIfLoaded: false);

            var dbOptions = serviceConfiguration.ToApplicationServiceDatabaseConnectionOptions();

            // Only Session.Initialize failures are caught and logged; errors reading or parsing
            // the file propagate to Run or to the change callback.
            try
            {
                Session.Initialize(dbOptions);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, ex.Message);
            }
        }
    }
}
