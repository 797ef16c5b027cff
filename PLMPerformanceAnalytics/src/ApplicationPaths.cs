using Grpc.Core;

using Valsalor.Library.Extensions.Core;

using Newtonsoft.Json;

using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Rpc.ServerConfigurationService;

using Rpc = PLMPerformanceAnalytics.Rpc.ServerConfigurationService;

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;

namespace PLMPerformanceAnalytics;

/// <summary>
/// Paths for one root directory and profile. One instance can be set as current, either from local
/// arguments or as reported by the service.
/// </summary>
public class ApplicationPaths : ApplicationPathsBase<ApplicationPaths>
{
    #region Public properties

    /// <inheritdoc/>
    public override string ApplicationName => Constants.ApplicationName;
    

    #endregion Public properties

    #region Public methods

    #region Overrides

    /// <summary>
    /// The initial settings point ApplicationServiceHost at this machine's fully qualified name or
    /// primary IP address. If neither can be found, the default value stays.
    /// </summary>
    protected override string CreateNewConfigurationFileJson()
    {
        var config = new ServiceConfiguration();
        if (HostInformation.TryGetFullQualifiedHostNameOrPrimaryIpAddress(out string node))
        {
            config.ApplicationServiceHost = node;
        }

        return config.ToJson();
    }

    #endregion Overrides of ApplicationPathsBase

    #region Static methods

    /// <summary>
    /// Gets the ApplicationPaths instance.
    /// </summary>
    /// <exception cref="InvalidOperationException">Instance is not initialized and could not be requested from the Service.</exception>
    public static ApplicationPaths Current
    {
        // On first access the paths are fetched from the service and cached as current; later
        // calls reuse the cached instance.
        get
        {
            if (ApplicationPathsBase<ApplicationPaths>.TryGetCurrent(out ApplicationPaths? applicationPaths))
            {
                return applicationPaths;
            }

            if (!TryGetApplicationPaths(out applicationPaths))
            {
                throw new InvalidOperationException($"Current ApplicationPaths are not available. Request to get them from the Service failed.");
            }

            SetAsCurrent(applicationPaths);
            return applicationPaths;
        }
    }


    /// <summary>
    /// Same as Current but returns false instead of throwing; on failure the current instance stays
    /// unset.
    /// </summary>
    public static bool TryGetCurrent([MaybeNullWhen(false)] out ApplicationPaths applicationPaths)
    {
        // if there is already one, use it
        if (ApplicationPathsBase<ApplicationPaths>.TryGetCurrent(out applicationPaths))
        {
            return true;
        }

        if (!TryGetApplicationPaths(out applicationPaths))
        {
            return false;
        }

        SetAsCurrent(applicationPaths);
        return true;
    }


    /// <summary>
    /// Any failure, RPC or not, gives (false, null), and nothing is cached.
    /// </summary>
    public static async Task<(bool Success, ApplicationPaths? ApplicationPaths)> TryGetCurrentAsync()
    {
        // if there is already one, use it
        if (ApplicationPathsBase<ApplicationPaths>.TryGetCurrent(out ApplicationPaths? applicationPaths))
        {
            return (true, applicationPaths);
        }

        try
        {
            applicationPaths = await GetApplicationPathsAsync(false);
        }
        catch (Exception)
        {
            return (false, null);
        }

        SetAsCurrent(applicationPaths);
        return (true, applicationPaths);
    }


    /// <summary>
    /// If the root directory is missing or the profile name is empty, this does nothing and the
    /// current instance stays as it was.
    /// </summary>
    public static void InitializeForLocalMode(DirectoryInfo plmPerfRootDir, string profileName)
    {
        if (!TryGetFor(plmPerfRootDir, profileName, out ApplicationPaths? applicationPaths))
        {
            return;
        }

        SetAsCurrent(applicationPaths);
    }


    public static void InitializeForServiceMode()
    {
        if (!TryGetApplicationPaths(out ApplicationPaths? applicationPaths))
        {
            // nothing to do, current is not set and new cannot be created.
            return;
        }

        SetAsCurrent(applicationPaths);
    }


    /// <summary>
    /// Only the root directory must exist; the profile directory may still be missing, and the
    /// caller handles that case.
    /// </summary>
    public static bool TryGetFor(DirectoryInfo plmPerfRootDir, string profileName, [MaybeNullWhen(false)] out ApplicationPaths applicationPaths)
    {
        if (plmPerfRootDir?.Exists != true)
        {
            applicationPaths = null;
            return false;
        }

        // an empty profile name is not valid
        if (string.IsNullOrEmpty(profileName))
        {
            applicationPaths = null;
            return false;
        }

        applicationPaths = GetInitializedInstance(plmPerfRootDir.FullName, profileName);
        return true;
    }

    #region GetApplicationPaths

    /// <summary>
    /// Gets the PLMPerformanceAnalytics-Service's native <see cref="ApplicationPaths"/>.
    /// </summary>
    /// <exception cref="Exception">Non RPC-Exception occurred.</exception>
    /// <exception cref="RpcException">Could not connect to the Service.</exception>
    public static ApplicationPaths GetApplicationPaths(bool forceUncPaths = false)
    {
        // With useAsync false the task completes synchronously, so .Result does not wait on a
        // context; any failure arrives wrapped in AggregateException.
        return GetApplicationPathsAsync(forceUncPaths, false).Result;
    }

    /// <summary>
    /// Gets the PLMPerformanceAnalytics-Service's native <see cref="ApplicationPaths"/>.
    /// </summary>
    /// <exception cref="Exception">Non RPC-Exception occurred.</exception>
    /// <exception cref="RpcException">Could not connect to the Service.</exception>
    public static async Task<ApplicationPaths> GetApplicationPathsAsync(bool forceUncPaths = false, bool useAsync = true)
    {
        using Grpc.Net.Client.GrpcChannel channel = GrpcConnectionFactory.CreateGrpcChannel(out _);

        var client = new ServerConfiguration.ServerConfigurationClient(channel);
        var request = new ApplicationPathsRequest()
        {
            ForceUncPaths = forceUncPaths
        };

        ApplicationPathsResponse response = useAsync
            ? await client.GetApplicationPathsAsync(request, RpcExtensions.GetTimeoutCallOptions())
            : client.GetApplicationPaths(request, RpcExtensions.GetTimeoutCallOptions());

        // The root and profile are the service's own, so the paths are as seen from the service
        // process and may differ from the paths this client sees.
        return GetInitializedInstance(response.PlmPerfRootDirectoryPath, response.ProfileName);
    }


    /// <summary>
    /// Gets the PLMPerformanceAnalytics-Service's <see cref="ApplicationPaths"/> of the root directory of PLMPerformanceAnalytics, as seen from the service process.
    /// Returns true on success or false on failure as out parameter. If the request failed, the out parameter is an empty instance of <see cref="ApplicationPaths"/>.
    /// </summary>
    public static bool TryGetApplicationPaths(out ApplicationPaths applicationPaths, bool forceUncPaths = false)
    {
        try
        {
            applicationPaths = GetApplicationPaths(forceUncPaths);
            return true;
        }
        catch (Exception)
        {
            // On failure the out value is an empty instance, never null.
            applicationPaths = new ApplicationPaths();
            return false;
        }
    }


    /// <summary>
    /// Gets the PLMPerformanceAnalytics-Service's <see cref="ApplicationPaths"/> of the root directory of PLMPerformanceAnalytics, as seen from the service process.
    /// Returns true on success or false on failure as out parameter. If the request failed, the out parameter is an empty instance of <see cref="ApplicationPaths"/>.
    /// </summary>
    public static async Task<(bool Success, ApplicationPaths appPaths, Exception? Error)> TryGetApplicationPathsAsync(bool forceUncPaths = false)
    {
        try
        {
            ApplicationPaths appPaths = await GetApplicationPathsAsync(forceUncPaths);
            return (true, appPaths, null);
        }
        catch (Exception ex)
        {
            return (false, new ApplicationPaths(), ex);
        }
    }

    #endregion GetApplicationPaths

    public static bool TryGetBinPublicExePath(string exeFileNE, [MaybeNullWhen(false)] out string exeFilePath, [MaybeNullWhen(false)] out string searchRootDP)
    {
        (bool success, exeFilePath, searchRootDP) = TryGetBinPublicExePathAsync(exeFileNE, false).Result;
        return success && !string.IsNullOrEmpty(exeFilePath) && File.Exists(exeFilePath);
    }


    /// <summary>
    /// The first result only reports that the root could be resolved; callers must check
    /// exeFilePath themselves to see whether the file was found.
    /// </summary>
    public static async Task<(bool success, string? exeFilePath, string? searchRootDP)> TryGetBinPublicExePathAsync(string exeFileNE, bool useAsync = true)
    { 
        if (!TryGetCurrent(out ApplicationPaths? applicationPaths))
        {
            bool success;
            if (useAsync)
            {
                (success, applicationPaths, _) = await TryGetApplicationPathsAsync();
            }
            else
            {
                success = TryGetApplicationPaths(out applicationPaths);
            }

            if (!success)
            {
                return (false, null, null);
            }
        }

        // search recursively for the file in the 03-BinPublic subdirectory
        string searchRootDP = Path.Combine(applicationPaths!.PLMPerf_Root_DP, "03-BinPublic");
        string exeFilePath = VALSALOR.Tools.JF_ToolsFile.FileFindFirstFileInSubDir(searchRootDP, exeFileNE, SearchOption.AllDirectories);

        bool found = !string.IsNullOrEmpty(exeFilePath) && File.Exists(exeFilePath);
        return (true, exeFilePath, searchRootDP);
    }

    #endregion Start of Static methods

    #endregion Public methods
}
