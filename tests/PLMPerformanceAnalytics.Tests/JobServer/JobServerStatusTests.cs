/*
 * Starts a JobServerService on a loopback port and drives its listener with the static SetStatus,
 * as the gRPC service does, polling GetStatus and probing the port with Accepts. The test checks
 * two sequences: pausing twice before resuming, and resuming right after a pause. After either one
 * the port must accept connections again.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PLMPerformanceAnalytics.Service;
using Valsalor.InfoSys;
using Status = PLMPerformanceAnalytics.Rpc.ServerStatusService.Status;

namespace PLMPerformanceAnalytics.Tests.JobServer;

/// <summary>The job server's listener under ServerStatus.SetStatus, as the gRPC service calls it.</summary>
[Collection(JobServerCollection.Name)]
public sealed class JobServerStatusTests
{
    [Fact]
    public async Task PausedTwiceOrResumedAtOnce_ListensAgain()
    {
        // Port 0 lets the OS choose a port; stopping the listener frees it for the server.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var configuration = new ConfigurationBuilder().AddInMemoryCollection([new("PLMPerformanceAnalytics:Network:JobClientServerBindToIpAddress", "127.0.0.1"),
            new("PLMPerformanceAnalytics:Network:JobClientServerPort", port.ToString())]).Build();
        var infoSys = new VirtualInfoSys(new VirtualInfoSysControl()) { NLogOutputIsEnabled = false };
        // Only logging and IInfoSys are registered: this test makes plain TCP connects and never
        // sends a protocol packet.
        using var services = new ServiceCollection().AddLogging().AddSingleton<IInfoSys>(infoSys).BuildServiceProvider();
        var jobServer = new JobServerService(configuration, services, services.GetRequiredService<ILogger<JobServerService>>(), infoSys);
        await jobServer.StartAsync(CancellationToken.None);
        try
        {
            // The listener must be up before the first pause.
            Assert.True(await Accepts(port));
            JobServerService.SetStatus(Status.Pause);
            // Waits up to 100 × 50 ms = 5 s for the pause to be reported as Stop.
            for (var i = 0; i < 100 && JobServerService.GetStatus().CurrentStatus != Status.Stop; i++)
                await Task.Delay(50);
            // A second pause while already stopped must not keep the following resume from
            // reopening the listener.
            JobServerService.SetStatus(Status.Pause);
            JobServerService.SetStatus(Status.ReceiveAndSend);
            Assert.True(await Accepts(port));

            // A resume right after a pause, while the listener is still closing.
            JobServerService.SetStatus(Status.Pause);
            JobServerService.SetStatus(Status.ReceiveAndSend);
            // The one-second wait gives the overlapping close and reopen time to finish before
            // probing.
            await Task.Delay(1000);
            Assert.True(await Accepts(port));
        }
        finally
        {
            await jobServer.StopAsync(CancellationToken.None);
        }
    }

    /// <summary>Whether a connection to the port is accepted within 5 s.</summary>
    private static async Task<bool> Accepts(int port)
    {
        // Up to 50 attempts, 100 ms apart, with a new TcpClient each time; a SocketException on
        // the 50th attempt returns false.
        for (var attempt = 1; ; attempt++)
        {
            using var client = new TcpClient();
            try
            {
                await client.ConnectAsync(IPAddress.Loopback, port);
                return true;
            }
            catch (SocketException) when (attempt < 50)
            {
                await Task.Delay(100);
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
