using System.Threading.Channels;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Valsalor.InfoSys;
using PLMPerformanceAnalytics.Rpc.ServerStatusService;

namespace PLMPerformanceAnalytics.Service;

/// <summary>
/// The job server's status, the service's InfoSys text as a stream, and the service's shutdown.
/// </summary>
public class ServerStatusService : ServerStatus.ServerStatusBase
{
    private readonly IHostApplicationLifetime hostApplicationLifetime;
    /// <summary>
    /// Entries are logged under the WindowsService category.
    /// </summary>
    private readonly ILogger<WindowsService> logger;

    public ServerStatusService(IHostApplicationLifetime hostApplicationLifetime, ILogger<WindowsService> logger)
    {
        this.hostApplicationLifetime = hostApplicationLifetime;
        this.logger = logger;
    }

    public override Task<GetStatusResponse> GetStatus(GetStatusRequest request, ServerCallContext context)
    {
        return Task.FromResult(JobServerService.GetStatus());
    }

    public override Task<SetStatusResponse> SetStatus(SetStatusRequest request, ServerCallContext context)
    {
        JobServerService.SetStatus(request.NewStatus);
        return Task.FromResult(new SetStatusResponse());
    }

    /// <summary>
    /// Starts with the whole current text (TextSet), then forwards every change of the InfoSys until the
    /// client cancels or the service stops.
    /// </summary>
    public override async Task StreamInfoSys(StreamInfoSysRequest request, IServerStreamWriter<InfoSysUpdate> responseStream, ServerCallContext context)
    {
        // Unbounded, so TryWrite in the event handler never blocks the InfoSys side; changes queue
        // while a slow client is being written to.
        var updates = Channel.CreateUnbounded<InfoSysUpdate>();
        EventHandler<VirtualInfoSys.TextChangedEventArgs> onTextChanged = (_, e) =>
            updates.Writer.TryWrite(new InfoSysUpdate { UpdateType = GetUpdateType(e.ChangeType), Text = e.Text ?? "" });

        // Linked, so the stream ends when the client cancels or the host starts stopping; without
        // the stopping token ReadAllAsync would wait on past shutdown.
        using var cancellation = CancellationTokenSource.CreateLinkedTokenSource(context.CancellationToken, hostApplicationLifetime.ApplicationStopping);
        var infoSys = InfoSysHandler.GetInfoSys();
        // Subscribed before the first text is sent, so changes made meanwhile are queued and
        // follow it.
        infoSys.TextChanged += onTextChanged;
        try
        {
            await responseStream.WriteAsync(new InfoSysUpdate { UpdateType = InfoSysUpdateType.UpdateTypeTextSet, Text = InfoSysHandler.GetControl().Text ?? "" });
            await foreach (var update in updates.Reader.ReadAllAsync(cancellation.Token))
            {
                await responseStream.WriteAsync(update);
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation is the normal end of the stream: it is logged at debug level and the
            // call completes without an error.
            logger.LogDebug("InfoSys stream to {peer} ended.", context.Peer);
        }
        finally
        {
            // Unsubscribed in finally, so a failing write does not leave the handler and its
            // channel attached to the InfoSys.
            infoSys.TextChanged -= onTextChanged;
        }
    }

    public override Task<Empty> Shutdown(Empty request, ServerCallContext context)
    {
        logger.LogInformation("Shutdown requested by {peer}.", context.Peer);
        // StopApplication only requests the stop, so the reply is still sent while the host shuts
        // down.
        hostApplicationLifetime.StopApplication();
        return Task.FromResult(new Empty());
    }

    /// <summary>
    /// Change kinds without a counterpart map to UpdateTypeNone.
    /// </summary>
    private static InfoSysUpdateType GetUpdateType(VirtualInfoSys.TextChangeType changeType) => changeType switch
    {
        VirtualInfoSys.TextChangeType.TextCleared => InfoSysUpdateType.UpdateTypeTextCleared,
        VirtualInfoSys.TextChangeType.TextSet => InfoSysUpdateType.UpdateTypeTextSet,
        VirtualInfoSys.TextChangeType.TextAppended => InfoSysUpdateType.UpdateTypeTextAppended,
        VirtualInfoSys.TextChangeType.StatusTextChanged => InfoSysUpdateType.UpdateTypeStatusTextChanged,
        VirtualInfoSys.TextChangeType.ProgressChanged => InfoSysUpdateType.UpdateTypeProgressChanged,
        _ => InfoSysUpdateType.UpdateTypeNone
    };
}
