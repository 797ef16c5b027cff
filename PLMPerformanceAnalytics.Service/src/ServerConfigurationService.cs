using System.Net;
using System.Text.RegularExpressions;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Rpc.ServerConfigurationService;

namespace PLMPerformanceAnalytics.Service;

public class ServerConfigurationService : ServerConfiguration.ServerConfigurationBase
{
    private readonly ILogger<WindowsService> logger;

    #region Construction and Destruction

    public ServerConfigurationService(ILogger<WindowsService> logger)
    {
        this.logger = logger;
    }

    #endregion

    #region Public methods

    public override Task<SerializedConfiguration> GetConfiguration(Empty request, ServerCallContext context)
    {
        var json = File.ReadAllText(ApplicationPaths.Current.ConfigurationFile);
        var configuration = ServiceConfiguration.FromJson(json, false);

        if (string.IsNullOrEmpty(configuration.ApplicationServiceHost) &&
            HostInformation.TryGetFullQualifiedHostNameOrPrimaryIpAddress(out var foundHost))
        {
            configuration.ApplicationServiceHost = foundHost;
        }


        json = configuration.ToJson();

        var result = new SerializedConfiguration { ServiceConfigurationJson = json };

        return Task.FromResult(result);
    }

    public override Task<Empty> UpdateConfiguration(SerializedConfiguration request, ServerCallContext context)
    {
        try
        {
            var configuration = ServiceConfiguration.FromJson(request.ServiceConfigurationJson, false);

            if (string.IsNullOrEmpty(configuration.ApplicationServiceHost) &&
                HostInformation.TryGetFullQualifiedHostNameOrPrimaryIpAddress(out var foundHost))
            {
                configuration.ApplicationServiceHost = foundHost;
            }

            var json = configuration.ToJson();

            File.WriteAllText(ApplicationPaths.Current.ConfigurationFile, json);

            logger.LogDebug("Updated the configuration file with data sent from client.");
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to update the configuration.");
            throw new RpcException(new Status(StatusCode.Internal, "Failed to update the configuration."));
        }


        return Task.FromResult(new Empty());
    }


    public override async Task<JobManagerCmdToolsActions> GetJobManagerCmdToolsActionsXml(Empty request,
        ServerCallContext context)
    {
        var jobManagerCmdToolsActionsXml = "";

        var xmlPath = ApplicationPaths.Current.GetJobManagerCmdToolsActionsXmlPath();

        if (File.Exists(xmlPath))
        {
            jobManagerCmdToolsActionsXml = await File.ReadAllTextAsync(xmlPath);
        }


        return new JobManagerCmdToolsActions
             { IsValid = !string.IsNullOrEmpty(jobManagerCmdToolsActionsXml), Xml = jobManagerCmdToolsActionsXml };
    }

    /// <remarks>
    /// The client may be on a different machine than this service is running, so that the server can't reach the shared content from the client's
    /// point of view. When this is the case, then the client sends a request with <see cref="ApplicationPathsRequest.ForceUncPaths"/> set to <c>true</c>. But
    /// even on localhost, not all shared content is accessible. E.g. the 7z.exe is running under the Virtual Service account, which has no user profile,
    /// just in case the the client is being executed under a separate account and profile.<br/><br/>
    /// For this reason we force ourselfes to use UNC paths.
    /// </remarks>
    public override Task<ApplicationPathsResponse> GetApplicationPaths(ApplicationPathsRequest request, ServerCallContext context)
    {
        var forceUncPaths = request.ForceUncPaths;

        if (!forceUncPaths && !string.IsNullOrEmpty(context.Peer))
        {
            // The context.Peer may look like: ipv4:127.0.0.1:55036. We try to get the IP-address from that string:
            var match = Regex.Match(context.Peer, @"\d+\.\d+\.\d+\.\d+");
            if (match.Success && IPAddress.TryParse(match.Value, out var peerIpAddress))
            {
                forceUncPaths = HostInformation.GetAllLocalIpv4Addresses().All(x => !x.Equals(peerIpAddress));
            }
        }


        Func<string, string> makePathMethod = forceUncPaths
            ? MakeUncPath
            : (string x) => x;


        var result = new ApplicationPathsResponse
             {
                 PlmPerfRootDirectoryPath = makePathMethod(ApplicationPaths.Current.PLMPerf_Root_DP),
                 ProfileName = ApplicationPaths.Current.ProfileName
             };

        return Task.FromResult(result);
    }

    #endregion

    #region Private helper methods

    private string MakeUncPath(string path)
    {
        if (path.StartsWith(@"\\"))
        {
            return path;
        }


        var source = Path.TrimEndingDirectorySeparator(ApplicationPaths.Current.PLMPerf_Root_DP);
        var uncSource = Path.TrimEndingDirectorySeparator(ApplicationPaths.Current.PLMPerf_Root_DP_UNC);

        return path.Replace(source, uncSource);
    }

    #endregion
}
