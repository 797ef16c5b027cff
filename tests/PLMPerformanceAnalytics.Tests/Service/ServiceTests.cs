/*
 * Drives the service from outside. RunMain invokes the non-public static Program.Main by
 * reflection, and InitializePaths parses a root and profile and sets ApplicationPaths.Current. The
 * configuration service is also called directly, with a TestCallContext whose peer address each
 * test chooses. The end-to-end test starts Main on free loopback ports, calls the gRPC services
 * through a raw CallInvoker using method descriptors read from the generated classes, and connects
 * a TcpClient in place of a job client. Each test gets a fresh temporary root.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using PLMPerformanceAnalytics.Rpc.JobLogsService;
using PLMPerformanceAnalytics.Rpc.ServerConfigurationService;
using PLMPerformanceAnalytics.Rpc.ServerStatusService;
using PLMPerformanceAnalytics.Service;
using VALSALOR.PlmJobManager.JobServer.ClientCommunication;
using Status = PLMPerformanceAnalytics.Rpc.ServerStatusService.Status;

namespace PLMPerformanceAnalytics.Tests.Service;

/// <summary>
/// The service as Program.Main joins it: arguments, paths, execute-on-start, and its three gRPC services.
/// The tests share ApplicationPaths.Current and the environment, so they run one after another in this class.
/// </summary>
public sealed class ServiceTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own root, which Dispose
    /// deletes.
    /// </summary>
    private readonly DirectoryInfo root = Directory.CreateTempSubdirectory("ppa-service-");

    /// <summary>
    /// Clearing the variable means Main and the path setup see a root only when the arguments give
    /// one; the ExecuteOnStart test relies on this to reach the missing-root error.
    /// </summary>
    public ServiceTests() => Environment.SetEnvironmentVariable("PLMPerf_Root_DP", null);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("PLMPerf_Root_DP", null);
        root.Delete(true);
    }

    /// <summary>
    /// Main's failures reach the caller through the returned Task, which is how ThrowsAsync in the
    /// ExecuteOnStart test sees the plain Exception.
    /// </summary>
    private static Task RunMain(params string[] args) =>
        (Task)typeof(ServerStatusService).Assembly.GetType("PLMPerformanceAnalytics.Service.Program")!
            .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [args])!;

    private ApplicationPaths InitializePaths(string profile)
    {
        // The parse errors become the assertion message; Initialize then sets the
        // ApplicationPaths.Current that the services read.
        Assert.True(CommandlineArguments.TryParse(["--PLMPerf_Root_DP", root.FullName, "-p", profile], out var arguments, out var errors), errors);
        ApplicationPaths.Initialize(arguments);
        return ApplicationPaths.Current;
    }

    [Fact]
    public async Task HelpFileRequest_WritesUsageAndReturnsWithoutOtherArguments()
    {
        var helpFile = Path.Combine(root.FullName, "help.txt");
        // Only the help file is requested; Main writes it and returns without needing a root or
        // profile.
        await RunMain("--WriteHelpFile", helpFile);
        var help = File.ReadAllText(helpFile);
        Assert.Contains("--PLMPerf_Root_DP", help);
        Assert.Contains("--ExecuteOnStartArguments", help);
        Assert.Contains("ExecuteOnStartArguments requires ExecuteOnStart", help);
    }

    [Theory]
    [InlineData("echo started > marker.txt", true)]
    public async Task ExecuteOnStart_RunsTheProgramAndStartupGoesOn(string script, bool writesMarker)
    {
        // The shell writes marker.txt into the current directory; it is deleted first so a
        // leftover file cannot make the test pass.
        var marker = Path.Combine(Environment.CurrentDirectory, "marker.txt");
        File.Delete(marker);
        // Without a root directory the start stops right after the command, with the root error.
        var error = await Assert.ThrowsAsync<Exception>(() => RunMain("-p", "P", "--ExecuteOnStart", "/bin/sh", "--ExecuteOnStartArguments", $"-c \"{script}\""));
        Assert.Contains("PLMPerf_Root_DP was not specified", error.Message);
        Assert.Equal(writesMarker, File.Exists(marker));
        File.Delete(marker);
    }

    [Fact]
    public async Task Configuration_MissingFileIsCreated_GetFillsTheHost_UpdateWritesTheProfileFile()
    {
        var paths = InitializePaths("Cfg");
        // The service is created directly, with no host around it, and reads the paths set just
        // above.
        var service = new ServerConfigurationService(NullLogger<WindowsService>.Instance);
        // A loopback peer, so the service treats the caller as local.
        var context = new TestCallContext("ipv4:127.0.0.1:1");

        var json = JsonNode.Parse((await service.GetConfiguration(new Empty(), context)).ServiceConfigurationJson)!;
        Assert.True(File.Exists(paths.ConfigurationFile_DPNE));
        // The newly created file keeps an empty ApplicationServiceHost, while the reply below has
        // it filled: the host is added to the reply only.
        Assert.Equal("", (string?)JsonNode.Parse(File.ReadAllText(paths.ConfigurationFile_DPNE))!["ApplicationServiceHost"]);
        Assert.False(string.IsNullOrEmpty((string?)json["ApplicationServiceHost"]));

        // Only DatabaseServer is sent; the assertions show it written to the profile's file and
        // returned by the next Get.
        await service.UpdateConfiguration(new SerializedConfiguration { ServiceConfigurationJson = """{ "DatabaseServer": "db-sent" }""" }, context);
        Assert.Equal("db-sent", (string?)JsonNode.Parse(File.ReadAllText(paths.ConfigurationFile_DPNE))!["DatabaseServer"]);
        json = JsonNode.Parse((await service.GetConfiguration(new Empty(), context)).ServiceConfigurationJson)!;
        Assert.Equal("db-sent", (string?)json["DatabaseServer"]);
    }

    [Fact]
    public async Task ToolActionsXml_IsTheProfilesFile_InvalidWhileItIsMissing()
    {
        var paths = InitializePaths("Tools");
        var service = new ServerConfigurationService(NullLogger<WindowsService>.Instance);
        var context = new TestCallContext("ipv4:127.0.0.1:1");

        // Neither the profile directory nor the XML file exists yet.
        var missing = await service.GetJobManagerCmdToolsActionsXml(new Empty(), context);
        // WriteAllText does not create directories, so the profile directory has to exist before
        // the file is written into it.
        Directory.CreateDirectory(paths.CustomProfile_DP);
        File.WriteAllText(paths.GetJobManagerCmdToolsActionsXmlPath(), "<Actions />");
        var present = await service.GetJobManagerCmdToolsActionsXml(new Empty(), context);

        // One tuple compares both replies: invalid with empty XML while the file is missing, then
        // valid with the file's text.
        Assert.Equal((false, "", true, "<Actions />"), (missing.IsValid, missing.Xml, present.IsValid, present.Xml));
    }

    [Theory]
    [InlineData("ipv4:127.0.0.1:50000", false)]
    [InlineData("ipv4:192.0.2.10:50000", true)]
    public async Task ApplicationPaths_AreUncPathsForRemotePeers(string peer, bool remote)
    {
        var paths = InitializePaths("Paths");
        // The UNC form of the root comes only from configuration, here from an in-memory key.
        paths.InitializeFromConfiguration(new ConfigurationBuilder()
            .AddInMemoryCollection([new("PLMPerformanceAnalytics:Paths:PLMPerf_Root_DP_UNC", @"\\server\ppa")]).Build());
        var service = new ServerConfigurationService(NullLogger<WindowsService>.Instance);

        var response = await service.GetApplicationPaths(new ApplicationPathsRequest(), new TestCallContext(peer));

        // A remote peer gets the UNC root with a separator appended; a loopback peer gets the
        // local root.
        Assert.Equal(remote ? @"\\server\ppa" + Path.DirectorySeparatorChar : paths.PLMPerf_Root_DP, response.PlmPerfRootDirectoryPath);
        Assert.Equal("Paths", response.ProfileName);
    }

    /// <summary>
    /// Starts Program.Main with a root and profile (the profile file moves the endpoints to free ports) and
    /// talks to it over 127.0.0.1: status with pause and resume, the InfoSys stream, configuration, job log, shutdown.
    /// </summary>
    [Fact]
    public async Task RunningService_ServesStatusInfoSysConfigurationAndJobLogs_UntilShutdown()
    {
        // Port 0 lets the system pick each port; the listener is closed again before the service
        // binds to it.
        int grpcPort = GetFreePort(), jobServerPort = GetFreePort();
        var profileDir = Directory.CreateDirectory(Path.Combine(root.FullName, "02-Profiles", "Run"));
        // ApplicationServiceHost is empty in the file, which the later GetConfiguration reply
        // fills in.
        File.WriteAllText(Path.Combine(profileDir.FullName, "ServiceConfiguration.json"), $$"""
            {
              "ApplicationServiceHost": "",
              "Kestrel": { "Endpoints": { "Grpc": { "Url": "http://127.0.0.1:{{grpcPort}}" } } },
              "PLMPerformanceAnalytics": { "Network": { "JobClientServerBindToIpAddress": "127.0.0.1", "JobClientServerPort": {{jobServerPort}} } }
            }
            """);
        // Main is not awaited here; it keeps running until the Shutdown call near the end.
        var main = RunMain("--PLMPerf_Root_DP", root.FullName, "-p", "Run");

        using var channel = GrpcChannel.ForAddress($"http://127.0.0.1:{grpcPort}");
        var invoker = channel.CreateCallInvoker();
        // The done check always returns true, so this returns the first reply once the server
        // accepts calls.
        GetStatusResponse status = await WaitFor(() => Call<GetStatusRequest, GetStatusResponse>(invoker, typeof(ServerStatus), "GetStatus", new()), _ => true);
        Assert.Equal(Status.ReceiveAndSend, status.CurrentStatus);

        // The stream stays open until the service shuts down; its first message is a text set.
        using var stream = invoker.AsyncServerStreamingCall(GetMethod<StreamInfoSysRequest, InfoSysUpdate>(typeof(ServerStatus), "StreamInfoSys"), null, new CallOptions(), new StreamInfoSysRequest());
        Assert.True(await stream.ResponseStream.MoveNext(CancellationToken.None));
        Assert.Equal(InfoSysUpdateType.UpdateTypeTextSet, stream.ResponseStream.Current.UpdateType);

        // Pause is requested, but GetStatus is expected to report Stop.
        await Call<SetStatusRequest, SetStatusResponse>(invoker, typeof(ServerStatus), "SetStatus", new() { NewStatus = Status.Pause });
        await WaitFor(() => Call<GetStatusRequest, GetStatusResponse>(invoker, typeof(ServerStatus), "GetStatus", new()), x => x.CurrentStatus == Status.Stop);
        // Each MoveNext gets its own 10 s token, so the stream is read until the mode change shows
        // up in the text.
        while (!stream.ResponseStream.Current.Text.Contains("new mode = Stop"))
        {
            Assert.True(await stream.ResponseStream.MoveNext(new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token));
        }
        await Call<SetStatusRequest, SetStatusResponse>(invoker, typeof(ServerStatus), "SetStatus", new() { NewStatus = Status.ReceiveAndSend });
        Assert.Equal(Status.ReceiveAndSend, (await Call<GetStatusRequest, GetStatusResponse>(invoker, typeof(ServerStatus), "GetStatus", new())).CurrentStatus);
        // Resumed: the job server accepts a job client again and opens the session by asking for its host info.
        using (var jobClient = new TcpClient())
        {
            // Retries because the job server may not be listening yet right after the resume.
            await WaitFor(async () => { try { await jobClient.ConnectAsync(IPAddress.Loopback, jobServerPort); return true; } catch (SocketException) { return false; } }, x => x);
            using var sendAndReceive = new SendAndReceive_cls(jobClient, jobClient.GetStream());
            // The first command the job server sends on a new connection is a host info request.
            Assert.Equal(Command.CMD_HostInfoRequest, (await sendAndReceive.ReceiveAsync(TimeSpan.FromSeconds(10), "test", CancellationToken.None)).Command);
        }

        var configuration = await Call<Empty, SerializedConfiguration>(invoker, typeof(ServerConfiguration), "GetConfiguration", new());
        Assert.False(string.IsNullOrEmpty((string?)JsonNode.Parse(configuration.ServiceConfigurationJson)!["ApplicationServiceHost"]));
        var paths = await Call<ApplicationPathsRequest, ApplicationPathsResponse>(invoker, typeof(ServerConfiguration), "GetApplicationPaths", new());
        // The test runs as a loopback peer, so it gets the local root, with a trailing separator.
        Assert.Equal((root.FullName + Path.DirectorySeparatorChar, "Run"), (paths.PlmPerfRootDirectoryPath, paths.ProfileName));

        // A random serie id has no log, and the failure reason names the 20-JobLogs directory.
        var jobLog = await Call<GetJobLogRequest, GetJobLogResponse>(invoker, typeof(JobLogs), "GetJobLog", new() { MetricSerieId = new() { Value = Guid.NewGuid().ToString() } });
        Assert.False(jobLog.Success);
        Assert.Contains("20-JobLogs", jobLog.FailReason);

        // The InfoSys stream is still open: it must end with the service, within less than the host's 30 s shutdown timeout.
        await Call<Empty, Empty>(invoker, typeof(ServerStatus), "Shutdown", new());
        // WaitAsync throws a TimeoutException if Main has not ended within 20 s, which fails the
        // test.
        await main.WaitAsync(TimeSpan.FromSeconds(20));
    }

    private static int GetFreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    private static async Task<T> WaitFor<T>(Func<Task<T>> action, Func<T, bool> done)
    {
        // Tries every 200 ms for up to 60 s.
        for (var deadline = DateTime.UtcNow.AddSeconds(60); ; await Task.Delay(200))
        {
            try
            {
                var result = await action();
                // Past the deadline the last result is returned even if not done, and an
                // RpcException is no longer caught, so the caller sees the failure.
                if (done(result) || DateTime.UtcNow > deadline)
                    return result;
            }
            catch (RpcException) when (DateTime.UtcNow < deadline)
            {
            }
        }
    }

    /// <summary>The method descriptions the generated service base holds.</summary>
    private static Method<TRequest, TResponse> GetMethod<TRequest, TResponse>(System.Type service, string name) where TRequest : class where TResponse : class =>
        (Method<TRequest, TResponse>)service.GetField("__Method_" + name, BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;

    /// <summary>
    /// Each call has a 10 s deadline, so a hung service fails the call rather than the whole run.
    /// </summary>
    private static async Task<TResponse> Call<TRequest, TResponse>(CallInvoker invoker, System.Type service, string name, TRequest request) where TRequest : class where TResponse : class =>
        await invoker.AsyncUnaryCall(GetMethod<TRequest, TResponse>(service, name), null, new CallOptions(deadline: DateTime.UtcNow.AddSeconds(10)), request);

    /// <summary>
    /// Only the peer address varies between tests; the other members return fixed values.
    /// </summary>
    private sealed class TestCallContext(string peer) : ServerCallContext
    {
        protected override string MethodCore => "test";
        protected override string HostCore => "localhost";
        protected override string PeerCore => peer;
        protected override DateTime DeadlineCore => DateTime.MaxValue;
        protected override Metadata RequestHeadersCore { get; } = [];
        protected override CancellationToken CancellationTokenCore => CancellationToken.None;
        protected override Metadata ResponseTrailersCore { get; } = [];
        protected override Grpc.Core.Status StatusCore { get; set; }
        protected override WriteOptions? WriteOptionsCore { get; set; }
        protected override AuthContext AuthContextCore => new(null, []);
        /// <summary>
        /// A service method that tried to propagate this context would fail with
        /// NotSupportedException in these tests.
        /// </summary>
        protected override ContextPropagationToken CreatePropagationTokenCore(ContextPropagationOptions? options) => throw new NotSupportedException();
        protected override Task WriteResponseHeadersAsyncCore(Metadata responseHeaders) => Task.CompletedTask;
    }
}
