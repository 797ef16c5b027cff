/*
 * Drives the job server's client protocol from both ends over loopback TCP. The session test
 * starts a real JobServerService on a free port, backed by a DI container whose IContext points at
 * a SQL Server that cannot be reached. It plays the client through SendAndReceive_cls and reads
 * CapturingLoggerProvider's entries to see where the session stopped. The packet and receive tests
 * bypass the server: ConnectedPair links two raw TcpClients, and each end is wrapped in
 * SendAndReceive_cls. JobServerCollection places all these tests in the service tests' xUnit
 * collection, so they never run in parallel with those.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Service;
using Valsalor.InfoSys;
using VALSALOR.PlmJobManager.JobServer.ClientCommunication;

namespace PLMPerformanceAnalytics.Tests.JobServer;

/// <summary>
/// The job server's TCP side with the test playing the job client through the protocol library. Shares the
/// service tests' collection: the job server and the application paths are process-wide.
/// </summary>
[Collection(JobServerCollection.Name)]
public sealed class JobClientSessionTests
{
    /// <summary>
    /// Upper bound for every receive, so a stalled protocol fails the test instead of hanging it;
    /// the timeout test also uses it as the outer limit for its receive task.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// JobServerService accepts the client and runs JobClientConnectionHandler: it asks for the host info, asks
    /// again after an error packet, and on the host info goes to register the client in the database. The database
    /// is unreachable here (closed local port), so the session ends there: logged, connection closed.
    /// </summary>
    [Fact]
    public async Task Session_AsksForHostInfo_AgainAfterAnErrorPacket_AndEndsWhenTheDatabaseIsUnreachable()
    {
        // The port is only probed here and released again; the server binds it itself from the
        // configuration built next.
        var port = GetFreePort();
        // Only the listener's bind address and port are configured, so the server listens on
        // loopback at the probed port.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection([new("PLMPerformanceAnalytics:Network:JobClientServerBindToIpAddress", "127.0.0.1"),
            new("PLMPerformanceAnalytics:Network:JobClientServerPort", port.ToString())]).Build();
        // Together with SetMinimumLevel(Trace) below, every entry the server logs is kept,
        // whatever its level, for the assertions at the end.
        var log = new CapturingLoggerProvider();
        // The same VirtualInfoSys instance goes into the container as IInfoSys and is passed to
        // the server directly.
        var infoSys = new VirtualInfoSys(new VirtualInfoSysControl()) { NLogOutputIsEnabled = false };
        // As Program.cs registers them; the database connection gets a short connect timeout.
        var connectionString = Session.BuildConnectionStringFor(new DatabaseConnectionOptions { DatabaseServer = "127.0.0.1,1", DatabaseName = "PPA", UserId = "ppa", Password = "x" });
        // Both application services are scoped, so each scope built from this provider gets its
        // own instances. Each Context is built over a new SqlConnection to the closed port, with a
        // one-second connect timeout and no connect retries, so the host-info registration fails
        // quickly with a SqlException.
        using var services = new ServiceCollection()
            .AddLogging(x => x.AddProvider(log).SetMinimumLevel(LogLevel.Trace))
            .AddSingleton<IInfoSys>(infoSys)
            .AddScoped<IServerProvidedResources, ServerProvidedResources>()
            .AddScoped<IContext, Context>(_ => new Context(new SqlConnection(connectionString + ";Connect Timeout=1;Connect Retry Count=0")))
            .BuildServiceProvider();
        // StopAsync in the finally block runs even when an assertion fails, so a failed run does
        // not leave the listener up for the next test in the collection.
        var jobServer = new JobServerService(configuration, services, services.GetRequiredService<ILogger<JobServerService>>(), infoSys);
        await jobServer.StartAsync(CancellationToken.None);
        try
        {
            var client = new TcpClient();
            // StartAsync may return before the listener accepts, so the connect is retried up to
            // 100 times, 100 ms apart (about 10 s). On the 100th failure the exception filter is
            // false and the SocketException escapes. Each retry disposes the failed TcpClient and
            // uses a fresh one.
            for (var attempt = 1; !client.Connected; attempt++)
            {
                try { await client.ConnectAsync(IPAddress.Loopback, port); }
                catch (SocketException) when (attempt < 100) { client.Dispose(); client = new TcpClient(); await Task.Delay(100); } // listener not up yet
            }

            // client is reassigned inside the loop, so it cannot be a using declaration; this
            // takes ownership of whichever instance finally connected.
            using var _ = client;
            // Declared after the client, so it is disposed before it, in reverse order.
            using var link = new SendAndReceive_cls(client, client.GetStream());

            // The server speaks first: its opening packet must be a host info request.
            Assert.Equal(Command.CMD_HostInfoRequest, (await link.ReceiveAsync(Wait, "host info request", CancellationToken.None)).Command);
            // An Error packet in place of host info; the server must log it and ask again rather
            // than drop the connection.
            await link.SendAsync(new TransportPaket_cls(PaketTyp.Error) { ErrorInformation = new() { ErrorMessage = "busy" } }, "error", CancellationToken.None);
            Assert.Equal(Command.CMD_HostInfoRequest, (await link.ReceiveAsync(Wait, "host info request", CancellationToken.None)).Command);

            // These names reappear in the "HostInfo: jc-test (jc-test.local)" log line asserted
            // below.
            var hostInfo = new HostInfo_cls { HostName = "jc-test", HostDnsName = "jc-test.local", JobClientTimeZoneSerialized = TimeZoneInfo.Utc.ToSerializedString() };
            await link.SendAsync(new TransportPaket_cls(PaketTyp.HostInfo) { HostInfo = hostInfo }, "host info", CancellationToken.None);
            // After host info the server tries to register the client, fails on the database and
            // closes the connection. The next receive therefore ends in an IOException, not a
            // packet or a timeout; ThrowsAnyAsync also accepts IOException subclasses.
            await Assert.ThrowsAnyAsync<IOException>(() => link.ReceiveAsync(Wait, "after host info", CancellationToken.None));

            // The socket closes with the stream, before the server logs why.
            for (var i = 0; i < 100 && !log.Entries.Any(x => x.Message.Contains("Closing connection")); i++)
                await Task.Delay(50);
            // The loop above waits up to 100 × 50 ms = 5 s for the closing message. Single
            // requires "Got no HostInfo" exactly once, for the one error packet sent.
            Assert.Single(log.Entries, x => x.Message.Contains("Got no HostInfo"));
            Assert.Contains(log.Entries, x => x.Message.Contains("HostInfo: jc-test (jc-test.local)"));
            // The failure must be logged as a warning carrying the SqlException itself, not only
            // its text.
            Assert.Contains(log.Entries, x => x.Level == LogLevel.Warning && x.Exception is SqlException && x.Message.Contains("Handling connection from"));
            // Shows that registration never completed.
            Assert.DoesNotContain(log.Entries, x => x.Message.Contains("JobClient added or updated"));
        }
        finally
        {
            await jobServer.StopAsync(CancellationToken.None);
        }
    }

    /// <summary>
    /// Several packets in a row in both directions: a job with its package (read into the packet, the file may go),
    /// host info, a job result with its archive, an error.
    /// </summary>
    [Fact]
    public async Task Packets_RoundTrip_WithJobPackageHostInfoResultFilesAndErrors()
    {
        // No job server here: the two ends of one loopback connection stand in for server and
        // client.
        var (serverSide, clientSide) = await ConnectedPair();
        using (serverSide)
        using (clientSide)
        {
            using var server = new SendAndReceive_cls(serverSide, serverSide.GetStream());
            using var client = new SendAndReceive_cls(clientSide, clientSide.GetStream());
            // Holds the package and result files; the finally block deletes it recursively.
            var temp = Directory.CreateTempSubdirectory("ppa-paket-");
            try
            {
                var package = new FileInfo(Path.Combine(temp.FullName, "S1_Ping_0000042.7z"));
                // The bytes include 0 and 255, so any transfer that treats the content as text
                // would change them.
                byte[] packageBytes = [0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C, 0, 4, 255];
                File.WriteAllBytes(package.FullName, packageBytes);
                var job = new JobToExecute_cls("S1_Ping_0000042", 1, "RunJob.cmd", "\"u\" \"p\"") { JobIdentification = Guid.NewGuid().ToString(), SerialExecutionGroupName = "G1" };
                var jobPaket = new TransportPaket_cls(job, package);
                package.Delete();
                // Two packets are written before the client reads, so the receiver must split the
                // byte stream at packet boundaries.
                await server.SendAsync(jobPaket, "job", CancellationToken.None);
                await server.SendAsync(new TransportPaket_cls(Command.GetNextAvailableJobResult), "cmd", CancellationToken.None);

                var receivedJob = await client.ReceiveAsync(Wait, "job", CancellationToken.None);
                // Comparing tuples checks all six fields in one assertion and shows every mismatch
                // at once.
                Assert.Equal((PaketTyp.Job, "S1_Ping_0000042", "RunJob.cmd", "\"u\" \"p\"", job.JobIdentification, "G1"),
                    (receivedJob.PaketType, receivedJob.JobToExecute!.JobPaketName, receivedJob.JobToExecute.JobScript_NE, receivedJob.JobToExecute.StartParameters, receivedJob.JobToExecute.JobIdentification, receivedJob.JobToExecute.SerialExecutionGroupName));
                // The packet carries exactly one file: the package, typed JobPackage, under its
                // file name, with identical bytes.
                var jobFile = Assert.Single(receivedJob.GetAllFiles());
                Assert.Equal((FileType.JobPackage, package.Name), (jobFile.FileType, jobFile.File_NE));
                Assert.Equal(packageBytes, jobFile.FileContent);
                Assert.Equal(Command.GetNextAvailableJobResult, (await client.ReceiveAsync(Wait, "cmd", CancellationToken.None)).Command);

                // A zone as a Windows client sends it: one rule for all years.
                var berlin = TimeZoneInfo.CreateCustomTimeZone("W. Europe Standard Time", TimeSpan.FromHours(1), "W. Europe", "W. Europe Standard Time", "W. Europe Daylight Time",
                    [TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(DateTime.MinValue.Date, DateTime.MaxValue.Date, TimeSpan.FromHours(1),
                        TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 3, 5, DayOfWeek.Sunday),
                        TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 3, 0, 0), 10, 5, DayOfWeek.Sunday))]);
                // Sent as the client's resources version and compared by value after the round
                // trip.
                var resourcesVersion = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);
                // The client now sends three packets in a row (host info, result, error), and the
                // server must read them back in that order.
                await client.SendAsync(new TransportPaket_cls(PaketTyp.HostInfo)
                {
                    HostInfo = new HostInfo_cls
                    {
                        HostName = "jc1", JobClientMode = HostInfo_cls.ClientMode.IsDiag, JobClientTimeZoneSerialized = berlin.ToSerializedString(),
                        ServerProvidedResourcesCurrentVersionTimestamp = resourcesVersion,
                        ExecutingJobsCurrent = [new ExecutingJobInfo_cls { JobIdentification = job.JobIdentification, SerialExecutionGroupName = "G1" }],
                    }
                }, "host info", CancellationToken.None);
                var resultArchive = new FileInfo(Path.Combine(temp.FullName, "S1_Ping_0000042_Result.7z"));
                File.WriteAllBytes(resultArchive.FullName, [1, 2, 3]);
                var start = new DateTime(2026, 3, 1, 10, 5, 0, DateTimeKind.Utc);
                // End time is start plus 30 s; only StartTimeUTC and its Kind are checked on
                // arrival.
                var result = new TransportPaket_cls(PaketTyp.JobResult) { ExecutedJobInfo = new ExecutingJobInfo_cls { Name = job.JobName, JobIdentification = job.JobIdentification, StartTimeUTC = start, EndTimeUTC = start.AddSeconds(30) } };
                // The archive is attached as MeasureResult, the type the server looks up below.
                result.AddFile(FileType.MeasureResult, resultArchive);
                await client.SendAsync(result, "result", CancellationToken.None);
                await client.SendAsync(new TransportPaket_cls(PaketTyp.Error) { ErrorInformation = new() { ErrorMessage = "Job failed", ErrorException = new InvalidOperationException("disk full") } }, "error", CancellationToken.None);

                var hostInfo = (await server.ReceiveAsync(Wait, "host info", CancellationToken.None)).HostInfo!;
                // JobClientTimeZoneId is taken from the serialized zone and must equal the custom
                // zone's id.
                Assert.Equal(("jc1", HostInfo_cls.ClientMode.IsDiag, "W. Europe Standard Time", resourcesVersion), (hostInfo.HostName, hostInfo.JobClientMode, hostInfo.JobClientTimeZoneId, hostInfo.ServerProvidedResourcesCurrentVersionTimestamp));
                // Worked check: the base offset is +1 h and the daylight delta is +1 h, so a July
                // instant gives +2 h. July lies between the last Sunday of March and the last
                // Sunday of October (week 5 of months 3 and 10), so the adjustment rule survived
                // serialization, not just the id.
                Assert.Equal(TimeSpan.FromHours(2), hostInfo.JobClientTimeZoneInfo.GetUtcOffset(new DateTime(2026, 7, 1, 0, 0, 0, DateTimeKind.Utc)));
                // WaitingForExecutionJobsCurrent was never set, yet it arrives as an empty array
                // (length 0), not null.
                Assert.Equal((1, 0, "G1"), (hostInfo.ExecutingJobsCurrent.Length, hostInfo.WaitingForExecutionJobsCurrent.Length, hostInfo.ExecutingJobsCurrent[0].SerialExecutionGroupName));

                var receivedResult = await server.ReceiveAsync(Wait, "result", CancellationToken.None);
                // StartTimeUTC must keep DateTimeKind.Utc after deserialization, not only its
                // ticks.
                Assert.Equal((PaketTyp.JobResult, job.JobIdentification, start, DateTimeKind.Utc), (receivedResult.PaketType, receivedResult.ExecutedJobInfo!.JobIdentification, receivedResult.ExecutedJobInfo.StartTimeUTC, receivedResult.ExecutedJobInfo.StartTimeUTC.Kind));
                FileInformation_cls? resultFile = null;
                // TryGetFile returns false for a type the packet lacks and true for MeasureResult,
                // passing the match back through the ref argument.
                Assert.False(receivedResult.TryGetFile(FileType.ServerProvidedResourcesArchive, ref resultFile));
                Assert.True(receivedResult.TryGetFile(FileType.MeasureResult, ref resultFile));
                Assert.Equal(resultArchive.Name, resultFile!.File_NE);
                Assert.Equal([1, 2, 3], resultFile.FileContent);

                var error = await server.ReceiveAsync(Wait, "error", CancellationToken.None);
                // The exception's message travels with the error packet, so the server can read
                // "disk full".
                Assert.Equal((PaketTyp.Error, "Job failed", "disk full"), (error.PaketType, error.ErrorInformation!.ErrorMessage, error.ErrorInformation.ErrorException.Message));
            }
            finally
            {
                temp.Delete(true);
            }
        }
    }

    /// <summary>
    /// Chooses which of the two limits ends the receive in the theory below.
    /// </summary>
    public enum ReceiveEnd { Timeout, Cancellation }

    [Theory]
    [InlineData(ReceiveEnd.Timeout)]
    [InlineData(ReceiveEnd.Cancellation)]
    public async Task Receive_EndsByTimeoutOrCancellation_WithItsOwnException(ReceiveEnd end)
    {
        var (serverSide, clientSide) = await ConnectedPair();
        using (serverSide)
        using (clientSide)
        {
            using var server = new SendAndReceive_cls(serverSide, serverSide.GetStream());
            using var cancellation = new CancellationTokenSource();
            // Half a packet: the length announces more than ever arrives.
            await clientSide.GetStream().WriteAsync(new byte[] { 0, 0, 0, 100, (byte)'{' });
            switch (end)
            {
                // Only the Cancellation case arms the token, at 200 ms; in the Timeout case the
                // token never fires.
                case ReceiveEnd.Cancellation: cancellation.CancelAfter(200); break;
            }

            // Timeout case: a 300 ms receive timeout with a live token. Cancellation case: a 10 s
            // timeout, so the token at 200 ms ends the receive first. Either way, the five bytes
            // written above never complete a packet.
            var receive = server.ReceiveAsync(end == ReceiveEnd.Timeout ? TimeSpan.FromMilliseconds(300) : Wait, "test", cancellation.Token);
            // Record.ExceptionAsync returns the thrown exception instead of failing, and WaitAsync
            // bounds the whole wait by Wait.
            var exception = await Record.ExceptionAsync(() => receive.WaitAsync(Wait));
            // With exactMatch false, derived types pass too, such as TaskCanceledException for
            // OperationCanceledException.
            Assert.IsType(end switch
            {
                ReceiveEnd.Timeout => typeof(TimeoutException),
                _ => typeof(OperationCanceledException),
            }, exception, exactMatch: false);
        }
    }

    /// <summary>
    /// Port 0 lets the OS choose; disposing the listener on return frees the port for the caller.
    /// </summary>
    private static int GetFreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>
    /// The accept is started before the connect and awaited after it, so the connect has a pending
    /// accept to complete. The result holds the accepted server-side client first, then the
    /// connecting client.
    /// </summary>
    private static async Task<(TcpClient Server, TcpClient Client)> ConnectedPair()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new TcpClient();
        var accept = listener.AcceptTcpClientAsync();
        await client.ConnectAsync(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        return (await accept, client);
    }
}

/// <summary>
/// The service tests' own (default) collection, joined by the job server tests, so that the process-wide
/// JobServerService.Instance and ApplicationPaths.Current are not changed under either.
/// </summary>
internal static class JobServerCollection
{
    /// <summary>
    /// xUnit names a class's default collection "Test collection for " plus the full class name, so
    /// this string joins the service tests' collection; renaming that class breaks the link.
    /// </summary>
    public const string Name = "Test collection for PLMPerformanceAnalytics.Tests.Service.ServiceTests";
}

/// <summary>
/// Keeps every entry logged through the container, so tests can check messages, levels and
/// exceptions afterwards.
/// </summary>
internal sealed class CapturingLoggerProvider : ILoggerProvider
{
    /// <summary>
    /// A ConcurrentQueue, because the server logs from its own threads while the test reads the
    /// entries.
    /// </summary>
    public ConcurrentQueue<(LogLevel Level, string Message, Exception? Exception)> Entries { get; } = new();

    /// <summary>
    /// Every category gets a logger over the same queue, and the category name is dropped.
    /// </summary>
    public ILogger CreateLogger(string categoryName) => new Logger(Entries);

    public void Dispose()
    {
    }

    private sealed class Logger(ConcurrentQueue<(LogLevel, string, Exception?)> entries) : ILogger
    {
        /// <summary>
        /// Scopes are not recorded; null is returned.
        /// </summary>
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        /// <summary>
        /// Every level is enabled here; filtering is left to the minimum level set in the logging
        /// builder.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => true;

        /// <summary>
        /// The formatter runs at log time, so each entry holds its final message text and the
        /// exception separately.
        /// </summary>
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
            entries.Enqueue((logLevel, formatter(state, exception), exception));
    }
}
