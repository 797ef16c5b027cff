/*
 * Runs a hosted TCP listener that accepts job client connections and hands each one to a
 * JobClientConnectionHandler built in its own DI scope. The constructor stores itself in the
 * static Instance, and the static GetStatus, SetStatus and UpdateHostInfos use it to read and
 * change the running service. ExecuteAsync loops around ListenAsync. The shared
 * cancellationTokenSource ends the current listen on a Stop request, on host shutdown, or when a
 * configuration reload changes the endpoint. After each listen the loop uses RequestedStatus and
 * newEndpoint to decide whether to idle, rebind or restart. Host info reported by each client is
 * kept with its timestamp for status queries.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Valsalor.InfoSys;
using VALSALOR.PlmJobManager.JobServer.ClientCommunication;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Rpc;
using Status = PLMPerformanceAnalytics.Rpc.ServerStatusService.Status;

namespace PLMPerformanceAnalytics.Service;

internal class JobServerService : BackgroundService
{
	private readonly IServiceProvider serviceProvider;
	private readonly ILogger logger;
	private readonly IInfoSys infoSys;
	/// <summary>
	/// The endpoint the listener binds to; only ExecuteAsync replaces it, and only after the listen
	/// on the old endpoint has returned.
	/// </summary>
	private IPEndPoint currentEndpoint;
	/// <summary>
	/// Set by the configuration reload callback when the endpoint differs; non-null means a rebind
	/// is pending, and ExecuteAsync clears it once it swaps the value in.
	/// </summary>
	private IPEndPoint? newEndpoint;

	public static JobServerService? Instance { get; private set; }
	/// <summary>
	/// RequestedStatus is what SetStatus last asked for, while CurrentStatus is what the loop acts
	/// on and what new connections receive; the two differ only between a Stop request and the loop
	/// applying it.
	/// </summary>
	private Status RequestedStatus { get; set; }
	private Status CurrentStatus { get; set; }
	/// <summary>
	/// Cancelling it ends the current listen and every connection started under its token; once
	/// cancelled it is replaced by a new source linked to the host's stopping token.
	/// </summary>
	private CancellationTokenSource cancellationTokenSource = new();

	/// <summary>
	/// Keyed by client Id; each report replaces the whole entry, so the timestamp is that of the
	/// latest report, and clients that stop reporting stay in the dictionary and count as stale.
	/// </summary>
	private ConcurrentDictionary<Guid, (DateTime tstamp, JobClient jobClient, HostInfo_cls hostInfo)> LatestJobClientHostInfos { get; } = new();

	public JobServerService(IConfiguration configuration, IServiceProvider serviceProvider, ILogger<JobServerService> logger, IInfoSys infoSys)
	{
		// The static members act on the last constructed instance; before one exists they return a
		// Stop status or do nothing.
		Instance = this;
		this.serviceProvider = serviceProvider;
		this.logger = logger;
		this.infoSys = infoSys;
		RequestedStatus = Status.ReceiveAndSend;
		CurrentStatus = RequestedStatus;
		currentEndpoint = GetEndpoint(configuration);
		// OnChange subscribes again to each new reload token, so every reload reruns this check,
		// but only an actual endpoint change cancels the listen and leaves ExecuteAsync to rebind.
		ChangeToken.OnChange(() => configuration.GetReloadToken(), () =>
		{
			var newEndpoint = GetEndpoint(configuration);
			if (!Equals(newEndpoint, currentEndpoint))
			{
				this.newEndpoint = newEndpoint;
				cancellationTokenSource.Cancel();
			}
		});
	}

	public static Rpc.ServerStatusService.GetStatusResponse GetStatus()
	{
		if (Instance == null)
		{
			return new Rpc.ServerStatusService.GetStatusResponse
			{
				CurrentStatus = Status.Stop
			};
		}

		// Clients whose last report is within 30 minutes count as active and the rest as stale.
		// Example: A reported 10 minutes ago with 2 executing and 1 waiting, B 45 minutes ago with
		// 3 executing; the result is 1 active, 1 stale, 2 running, 1 waiting and 3 stale jobs.
		var clientInfos = Instance.LatestJobClientHostInfos.Values;
		var activeJobClientHostInfos = clientInfos.Where(x => x.tstamp > DateTime.Now.Subtract(TimeSpan.FromMinutes(30))).ToList();
		var activeClientIds = activeJobClientHostInfos.Select(x => x.jobClient.Id).ToList();
		// The dictionary is keyed by the same Id, so each entry lands in exactly one of the two
		// lists.
		var staleJobClientHostInfos = clientInfos.Where(x => !activeClientIds.Contains(x.jobClient.Id)).ToList();

		var runningJobsCount = activeJobClientHostInfos.Sum(x => x.hostInfo.ExecutingJobsCurrent.Length);
		var waitingJobsCount = activeJobClientHostInfos.Sum(x => x.hostInfo.WaitingForExecutionJobsCurrent.Length);
		var staleJobsCount = staleJobClientHostInfos.Sum(x => x.hostInfo.ExecutingJobsCurrent.Length + x.hostInfo.WaitingForExecutionJobsCurrent.Length);

		return new Rpc.ServerStatusService.GetStatusResponse
		{
			RequestedStatus = Instance.RequestedStatus,
			CurrentStatus = Instance.CurrentStatus,
			ActiveJobClientsCount = activeJobClientHostInfos.Count,
			StaleJobClientsCount = staleJobClientHostInfos.Count,
			RunningJobsCount = runningJobsCount,
			WaitingForExecutionJobsCount = waitingJobsCount,
			StaleJobsCount = staleJobsCount
		};
	}

	public static void SetStatus(Status newStatus)
	{
		if (Instance == null)
		{
			return;
		}

		// The client's Pause stops the listener like Stop; ReceiveAndSend resumes it.
		if (newStatus == Status.Pause) newStatus = Status.Stop;
		// For Stop only RequestedStatus changes here; ExecuteAsync sets CurrentStatus to Stop once
		// the cancelled listen has returned.
		Instance.RequestedStatus = newStatus;
		Instance.logger.LogInformation("Service is switching to {newStatus} mode... ", newStatus);
		switch (newStatus)
		{
			case Status.Stop:
				Instance.cancellationTokenSource.Cancel();
				break;
			case Status.ReceiveAndSend:
			case Status.Send:
			case Status.Receive:
				// Resuming needs no cancellation, because the idle loop polls CurrentStatus every
				// second. Switching between running modes keeps the listener open, and only
				// connections accepted afterwards get the new mode.
				Instance.CurrentStatus = newStatus;
				break;
			default:
				throw new ArgumentOutOfRangeException(nameof(newStatus), newStatus, null);
		}
		Instance.infoSys.Ex.Print($"OK, new mode = {newStatus}.", false);
		Instance.logger.LogDebug("Service switched to new status {newStatus}.", newStatus);
	}

	public static void UpdateHostInfos(JobClient jobClient, HostInfo_cls hostInfo)
	{
		// Both value factories return the passed tuple, so an existing entry is overwritten with a
		// fresh timestamp.
		Instance?.LatestJobClientHostInfos.AddOrUpdate(jobClient.Id, (k, arg) => arg, (k, v, arg) => arg, (tstamp: DateTime.Now, jobClient, hostInfo));
	}

	private IPEndPoint GetEndpoint(IConfiguration configuration)
	{
		if (!configuration.TryGetValue("PLMPerformanceAnalytics:Network:JobClientServerBindToIpAddress", out string? bindToIpAddress, logger))
		{
			bindToIpAddress = "0.0.0.0";
		}
		var ipAddress = IPAddress.TryParse(bindToIpAddress, out var ip) ? ip : IPAddress.Any;

		if (!configuration.TryGetValue("PLMPerformanceAnalytics:Network:JobClientServerPort", out int port, logger))
		{
			port = 13002;
		}

		return new IPEndPoint(ipAddress, port);
	}

	protected override async Task ExecuteAsync(CancellationToken stoppingToken)
	{
		// The callback captures the source that exists at registration; later sources are created
		// linked to stoppingToken, so host shutdown cancels them as well.
		stoppingToken.Register(static state =>
		{
			var (cts, logger) = (ValueTuple<CancellationTokenSource, ILogger>)state!;
			logger.LogInformation("stoppingToken signalled cancellation. Requesting cancellation for listener.");
			cts.Cancel();
		}, (cancellationTokenSource, logger), true);

		while (true)
		{
			// While stopped no listener is open; the one-second poll is how a resume from
			// SetStatus takes effect.
			if (CurrentStatus == Status.Stop)
			{
				await Task.Delay(TimeSpan.FromSeconds(1), stoppingToken);
				if (stoppingToken.IsCancellationRequested)
				{
					break;
				}
				continue;
			}

			// A Stop while already stopped cancels the source made for the resume: renew it. A pending
			// endpoint change keeps its cancelled source, so the branch below swaps the endpoint.
			if (cancellationTokenSource.IsCancellationRequested && newEndpoint == null)
			{
				cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
			}
			// Returns after a cancellation or after a failure that ListenAsync has already logged;
			// the checks below tell these cases apart.
			await ListenAsync(currentEndpoint, cancellationTokenSource.Token);

			if (stoppingToken.IsCancellationRequested)
			{
				logger.LogInformation("Stop Service was requested by stoppingToken. Exit execution loop.");
				break;
			}

			// Stop is checked before a pending endpoint, so a stop request wins; the fresh source
			// lets a later resume listen without being cancelled at once.
			if (RequestedStatus == Status.Stop)
			{
				CurrentStatus = Status.Stop;
				cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
			}
			else if (newEndpoint != null)
			{
				logger.LogInformation("Listen endpoint changing from {currentEndpoint} to {newEndpoint}. Restarting listener...", currentEndpoint, newEndpoint);
				cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
				currentEndpoint = newEndpoint;
				newEndpoint = null;
			}
			else if (cancellationTokenSource.IsCancellationRequested)
			{
				// A cancelled source left over from an earlier Stop request must be replaced
				// before listening again.
				cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
			}
			else
			{
				// Reached when the listen ended without any cancellation, such as a failed bind;
				// the delay keeps a lasting failure from retrying in a tight loop.
				logger.LogWarning("ListenAsync exited for unknown reason. Restarting listener in 60 seconds...");
				await Task.Delay(TimeSpan.FromSeconds(60), stoppingToken);
			}
		}
	}

	/// <summary>
	/// Failures are logged and swallowed so that ExecuteAsync decides what happens next; disposing
	/// the listener in finally frees the port before any rebind.
	/// </summary>
	private async Task ListenAsync(IPEndPoint endpoint, CancellationToken cancellationToken)
	{
		TcpListener? tcpListener = null;
		try
		{
			logger.LogInformation("JobServerService will listen to tcp://{endpoint}",  endpoint);

			tcpListener = new TcpListener(endpoint);

			logger.LogDebug("Starting async listen loop for incoming connections.");
			await ListenAsync(tcpListener, cancellationToken);
			logger.LogDebug("Listen loop for incoming connections exited.");
		}
		catch (Exception e)
		{
			logger.LogError(e, "Failed to start JobServerService");
		}
		finally
		{
			tcpListener?.Dispose();
		}
	}

	/// <summary>
	/// A cancellation while waiting for a client surfaces as OperationCanceledException and ends
	/// the loop normally; any other exception reaches the caller, which logs it.
	/// </summary>
	protected async Task ListenAsync(TcpListener tcpListener, CancellationToken cancellationToken)
	{
		try
		{
			tcpListener.Start();

			while (!cancellationToken.IsCancellationRequested)
			{
				var tcpClient = await tcpListener.AcceptTcpClientAsync(cancellationToken).ConfigureAwait(false);
				// Connections are not awaited, so the next client can be accepted at once;
				// HandleConnectionAsync catches its own exceptions, and the shared token cancels
				// open connections together with the listener.
				_ = HandleConnectionAsync(tcpClient, cancellationToken);
			}
		}
		catch (OperationCanceledException)
		{
			logger.LogDebug("OperationCanceledException raised while waiting for incoming connections.");
		}
		catch (Exception e)
		{
			logger.LogWarning(e, "Exception raised while waiting for incoming connections. Re-throwing exception.");
			throw;
		}
	}

	private async Task HandleConnectionAsync(TcpClient tcpClient, CancellationToken cancellationToken)
	{
		var remoteEndPoint = tcpClient.Client.RemoteEndPoint;
		var connectionContext = ConnectionContext.GetNext();
		var messagePrefix0 = connectionContext.GetMessagePrefix(0);
		var messagePrefix1 = connectionContext.GetMessagePrefix(1);

		var startTimestamp = DateTime.Now;
		try
		{
			logger.LogInformation("{messagePrefix0}{startTimestamp:dd.MM.yyyy HH:mm:ss} Handling incoming connection from IP address {tcpClientRemoteEndPoint}", messagePrefix0, startTimestamp, tcpClient.Client.RemoteEndPoint);

			var networkStream = tcpClient.GetStream();
			try
			{
				using var sendAndReceive = new SendAndReceive_cls(tcpClient, networkStream);
				// Each connection gets its own DI scope, so scoped services are not shared between
				// concurrent clients; the handler receives CurrentStatus as it stands at this
				// moment.
				using var scope = serviceProvider.CreateScope();
				var connectionHandler = scope.ServiceProvider.CreateInstance<JobClientConnectionHandler>(sendAndReceive, remoteEndPoint!, connectionContext);
				await connectionHandler.HandleConnection(CurrentStatus, cancellationToken);
			}
			finally
			{
				// The using declarations above have already disposed the send/receive wrapper and
				// the scope when the inner try block ended, before the stream is disposed here.
				if (networkStream != null)
				{
					await networkStream.DisposeAsync();
				}
			}
		}
		catch (OperationCanceledException)
		{
			logger.LogInformation("{messagePrefix1}Connection cancelled from {remoteEndPoint}", messagePrefix1, remoteEndPoint);
		}
		catch (Exception e)
		{
			logger.LogWarning(e, "{messagePrefix1}Handling connection from {remoteEndPoint} failed: {message}", messagePrefix1, remoteEndPoint, e.Message);
		}
		finally
		{
			// Runs for every outcome, so each connection logs its duration and its client is
			// closed; for example, a start at 10:00:00 and an end at 10:00:02.5 log 2.50sec.
			var endTimestamp = DateTime.Now;
			logger.LogInformation("{messagePrefix1}{endTimestamp:dd.MM.yyyy HH:mm:ss} ({TotalSeconds:0.00}sec) Closing connection with IP address {remoteEndPoint}", messagePrefix1, endTimestamp, endTimestamp.Subtract(startTimestamp).TotalSeconds, remoteEndPoint);
			logger.LogTrace(messagePrefix1 + "Disposing tcp connection");
			tcpClient.Close();
			tcpClient.Dispose();
		}
	}
}
