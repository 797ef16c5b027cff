/*
 * Three configuration sources: command line arguments, a config file, or an application service.
 */
namespace PLMPerformanceAnalytics
{
    public enum ServiceConfigurationSource
    {
        CommandlineArguments,
        ConfigFile,
        ApplicationService
    }
}
