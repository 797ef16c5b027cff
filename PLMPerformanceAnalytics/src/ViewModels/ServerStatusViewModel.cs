using Grpc.Net.Client;
using Valsalor.InfoSys;
using PLMPerformanceAnalytics.Rpc.ServerStatusService;

namespace PLMPerformanceAnalytics.ViewModels;

/// <summary>
/// Holds the gRPC channel of one server status view: <see cref="InitializeAsync"/> opens it to the service of
/// the current application configuration and hands out the status client, <see cref="UnloadAsync"/> closes it.
/// </summary>
public class ServerStatusViewModel
{
    private GrpcChannel? channel;

    public async Task<(ServerStatus.ServerStatusClient client, string remoteUrl)> InitializeAsync(IInfoSys infoSys)
    {
        await UnloadAsync();
        // Creating the channel may probe the local service over the named pipe, which blocks.
        (GrpcChannel newChannel, string remoteUrl) = await Task.Run(() =>
        {
            GrpcChannel created = GrpcConnectionFactory.CreateGrpcChannel(ApplicationConfiguration.Instance, out string url);
            return (created, url);
        });
        channel = newChannel;
        return (new ServerStatus.ServerStatusClient(channel), remoteUrl);
    }

    public async Task UnloadAsync()
    {
        if (channel is null)
            return;
        await channel.ShutdownAsync();
        channel.Dispose();
        channel = null;
    }
}
