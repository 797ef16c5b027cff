using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model;

namespace PLMPerformanceAnalytics.Service;

/// <summary>
/// The service's paths: the shared root/profile layout plus the job server's folders
/// <code>
/// &lt;PLMPerf_Root_DP&gt;/30-ServerProvidedResources/        CommonServerProvidedResources_DP (+ .zip: its archive)
/// &lt;CustomProfile_DP&gt;/30-ServerProvidedResources/       CustomServerProvidedResources_DP (+ .zip: its archive)
/// &lt;temp&gt;/PLMPerformanceAnalytics.Service/&lt;ProfileName&gt;/  TempDir
/// </code>
/// </summary>
public class ApplicationPaths : ApplicationPathsBase<ApplicationPaths>
{
    public const string ServerProvidedResourcesFolderName = "30-ServerProvidedResources";

    public override string ApplicationName => GetApplicationName();

    /// <summary>
    /// The UNC form of the root, given to clients on other machines: configuration key
    /// PLMPerformanceAnalytics:Paths:PLMPerf_Root_DP_UNC, else the environment variable PLMPerf_Root_DP_UNC,
    /// else the root itself.
    /// </summary>
    public string PLMPerf_Root_DP_UNC { get; private set; } = "";

    public string TempDir => EnsureDirectory(Path.Combine(Path.GetTempPath(), ApplicationName, ProfileName));

    public string CommonServerProvidedResources_DP => WithSeparator(Path.Combine(PLMPerf_Root_DP, ServerProvidedResourcesFolderName));
    public string CommonServerProvidedResources_Deploy_DPNE => Path.TrimEndingDirectorySeparator(CommonServerProvidedResources_DP) + ".zip";
    public string CustomServerProvidedResources_DP => WithSeparator(Path.Combine(CustomProfile_DP, ServerProvidedResourcesFolderName));
    public string CustomServerProvidedResources_Deploy_DPNE => Path.TrimEndingDirectorySeparator(CustomServerProvidedResources_DP) + ".zip";

    public static ApplicationPaths Current =>
        TryGetCurrent(out var applicationPaths) ? applicationPaths : throw new InvalidOperationException("ApplicationPaths are not initialized.");

    public static string GetApplicationName() => "PLMPerformanceAnalytics.Service";

    public static void Initialize(CommandlineArguments arguments)
    {
        var applicationPaths = GetInitializedInstance(arguments.PlmPerfRootDir!.FullName, arguments.ProfileName!);
        applicationPaths.PLMPerf_Root_DP_UNC = Environment.GetEnvironmentVariable("PLMPerf_Root_DP_UNC") ?? applicationPaths.PLMPerf_Root_DP;
        SetAsCurrent(applicationPaths);
    }

    public void InitializeFromConfiguration(IConfiguration configuration)
    {
        var rootUnc = configuration["PLMPerformanceAnalytics:Paths:PLMPerf_Root_DP_UNC"];
        if (!string.IsNullOrEmpty(rootUnc))
        {
            PLMPerf_Root_DP_UNC = rootUnc;
        }
    }

    protected override string CreateNewConfigurationFileJson() => new ServiceConfiguration().ToJson();
}
