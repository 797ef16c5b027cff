/*
 * Serves one job-client connection over a request/response packet channel. It asks the client for
 * its host info, then records or updates the matching JobClient in the database. It then pushes a
 * newer server-provided resources archive when the client's copy is older, and streams generated
 * jobs to the client. After each acknowledged job it pulls every job result the client has ready
 * and hands each one to a JobResultHandler. Each round ends with a notification and an END
 * command, after which the outer loop starts again with a fresh host info request, all through the
 * one shared send/receive channel.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using VALSALOR.PlmJobManager.JobServer.ClientCommunication;
using VALSALOR.Tools;
using JobManagerContract.MeasureJobResults;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using NLog;
using NLog.Web;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Data;
using PLMPerformanceAnalytics.Rpc;
using  PLMPerformanceAnalytics.Rpc.ServerStatusService;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System.Runtime.InteropServices;

namespace PLMPerformanceAnalytics.Service;

internal class JobClientConnectionHandler
{
    /// <summary>
    /// The one channel for every exchange with the client. Each method here pairs a send with a
    /// receive and the calls run one after another, so every reply is read in the order its request
    /// was sent.
    /// </summary>
    private readonly VALSALOR.PlmJobManager.JobServer.ClientCommunication.SendAndReceive_cls sendAndReceive;
    private readonly System.Net.EndPoint jobClientRemoteEndPoint;
    private readonly ConnectionContext connectionContext;
    private readonly PLMPerformanceAnalytics.Data.IContext context;
    private readonly System.IServiceProvider serviceProvider;
    private readonly Microsoft.Extensions.Logging.ILogger<JobClientConnectionHandler> logger;
    private readonly Valsalor.InfoSys.IInfoSys infoSys;
    private readonly IServerProvidedResources serverProvidedResources;
    /// <summary>
    /// Backing cache for MessagePrefix; it stays null until the property is first read.
    /// </summary>
    private string messagePrefix;

    public JobClientConnectionHandler(VALSALOR.PlmJobManager.JobServer.ClientCommunication.SendAndReceive_cls sendAndReceive, System.Net.EndPoint jobClientRemoteEndPoint, ConnectionContext connectionContext, PLMPerformanceAnalytics.Data.IContext context, System.IServiceProvider serviceProvider, Microsoft.Extensions.Logging.ILogger<JobClientConnectionHandler> logger, Valsalor.InfoSys.IInfoSys infoSys, IServerProvidedResources serverProvidedResources)
    {
        this.sendAndReceive = sendAndReceive;
        this.jobClientRemoteEndPoint = jobClientRemoteEndPoint;
        this.connectionContext = connectionContext;
        this.context = context;
        this.serviceProvider = serviceProvider;
        this.logger = logger;
        this.infoSys = infoSys;
        this.serverProvidedResources = serverProvidedResources;
    }

    /// <summary>
    /// Computed once from the connection context on first access, then reused for every later log
    /// line of this connection.
    /// </summary>
    private string MessagePrefix => this.messagePrefix ?? (this.messagePrefix = this.connectionContext.GetMessagePrefix(1));

    /// <summary>
    /// The outer loop has no break or return, so it ends only when an exception propagates out of
    /// one of the awaited calls. Each pass runs host info, client record, resources check, jobs
    /// with result fetching, and connection end, in that order.
    /// </summary>
    public async System.Threading.Tasks.Task HandleConnection(PLMPerformanceAnalytics.Rpc.ServerStatusService.Status status, System.Threading.CancellationToken cancellationToken)
    {
        this.logger.LogInformation("{MessagePrefix}Create Database context", this.MessagePrefix);
        #region
        while (true)
        {
            // Get HostInfo

            var (hostInfoAvailable, hostInfo) = await this.TryGetHostInfo(cancellationToken);

            // If the client answers the host info request with any other packet type, this round
            // is skipped and the next pass sends a new host info request.
            if (!hostInfoAvailable || hostInfo == null)
            {
                this.logger.LogInformation("{MessagePrefix}Got no HostInfo -> cont.", this.MessagePrefix);
                continue;
            }

            this.logger.LogInformation("{MessagePrefix}HostInfo: {TransportHostInfo}", this.MessagePrefix, hostInfo);
            // The client record must exist before UpdateHostInfos and job generation run, because
            // both are given this JobClient instance.
            var jobClient = await this.GetOrCreateJobClient(hostInfo);
            JobServerService.UpdateHostInfos(jobClient, hostInfo);
            this.logger.LogInformation("{MessagePrefix}JobClient added or updated.", this.MessagePrefix);

            // Runs before any job is sent, so jobs go to a client whose resources have already
            // been checked and, where needed, updated.
            await this.UpdateServerProvidedResourcesIfRequired(hostInfo, cancellationToken);
            this.logger.LogInformation("{MessagePrefix}Server provided resources check and eventual update completed.", this.MessagePrefix);

            // Leaving this await foreach early through the break below disposes the generator's
            // enumerator, and with it the DI scope opened in GenerateJobs.
            await foreach (var jobPaket in this.GenerateJobs(jobClient, hostInfo, cancellationToken))
            {
                // A job the client does not acknowledge with OK is only logged. Enumeration goes
                // on with the next job, and no results are fetched for the rejected one.
                var success = await this.SendJobToJobClient(jobPaket, cancellationToken);

                if (success)
                {
                    // The fetch drains every result the client currently has ready, not only the
                    // result of the job just sent.
                    var (fetchSuccessful, receivedPackets, lastPacketReceived) = await this.TryFetchAndProcessJobResults(jobClient, cancellationToken);
                    // A failed fetch still lets the loop go on to the next job when the causing
                    // packet was a JobResult; any other packet type, including the null causing
                    // packet returned on cancellation, ends job sending. The null case is handled
                    // before the PaketType read.
                    if (!fetchSuccessful && lastPacketReceived?.PaketType != PaketTyp.JobResult)
                    {
                        this.logger.LogInformation("{MessagePrefix}FetchNextJobResultFromJobClient failed, breaking off...", this.MessagePrefix);
                        break;
                    }
                }
                else
                {
                    this.logger.LogInformation("{MessagePrefix}Job Could not be sent!", this.MessagePrefix);
                }
            }

            // Reached both when job generation runs out and when a failed fetch breaks out, so the
            // client gets the notification and END in either case.
            await this.SendNotificationMessageAndRequestConnectionEnd("Everything up to date.", cancellationToken);

            this.logger.LogInformation("{MessagePrefix}Connection processing complete, ending connection.", this.MessagePrefix);
        }
        #endregion
    }

    /// <summary>
    /// Looks the client up by host name and takes the first match when several records share it. A
    /// new record uses the host name as its display name. A record is stored only when it is new or
    /// when its serialized time zone differs from the one the client reported.
    /// </summary>
    private async System.Threading.Tasks.Task<PLMPerformanceAnalytics.Model.Configuration.JobClient> GetOrCreateJobClient(VALSALOR.PlmJobManager.JobServer.ClientCommunication.HostInfo_cls hostInfo)
    {
        var jobClients = await this.context.JobClients.GetByHostName(hostInfo.HostName);
        var jobClient = jobClients.FirstOrDefault();
        var saveChanges = false;

        if (jobClient == null)
        {
            jobClient = PLMPerformanceAnalytics.Data.Repository<PLMPerformanceAnalytics.Model.Configuration.JobClient>.CreateNew();
            saveChanges = true;
            jobClient.DisplayName = hostInfo.HostName;
            jobClient.HostName = hostInfo.HostName;
            jobClient.HostDnsName = hostInfo.HostDnsName;
        }

        // Example: an existing record holds time zone "A" and the client reports "B", so the
        // record is stored and the aggregated metrics are updated. If the record also holds "B",
        // nothing is stored and the record is returned as loaded.
        if (jobClient.TimeZoneInfoSerialized != hostInfo.JobClientTimeZoneSerialized)
        {
            jobClient.TimeZoneInfoSerialized = hostInfo.JobClientTimeZoneSerialized;
            saveChanges = true;
        }

        if (saveChanges)
        {
            await this.context.JobClients.Store(jobClient);

            // A newly created record also passes through here whenever its TimeZoneInfo is
            // non-null, so a first contact triggers the full aggregated-metrics update too.
            if (jobClient.TimeZoneInfo != null)
            {
                await this.context.TimeZones.StoreConfiguredTimeZone(jobClient.TimeZoneInfo);

                this.logger.LogInformation("{MessagePrefix}Updating aggregated metrics because JobClient reported new TimeZone \"{TimeZoneId}\"...", this.MessagePrefix, jobClient.TimeZoneInfo.Id);
                // The call takes no client argument and is awaited inline, so this connection
                // waits until every aggregated metric has been recalculated.
                await PLMPerformanceAnalytics.Data.MetricAggregation.UpdateAllAggregatedMetrics();
                this.logger.LogInformation("{MessagePrefix}Aggregated metrics update completed.", this.MessagePrefix);
            }
        }

        return jobClient;
    }

    /// <summary>
    /// The scope is disposed when the enumeration completes or when the caller leaves its await
    /// foreach early. Services resolved for the generator therefore live exactly as long as job
    /// enumeration. The EnumeratorCancellation attribute lets a token supplied through
    /// WithCancellation reach the generator as well.
    /// </summary>
    private async IAsyncEnumerable<VALSALOR.PlmJobManager.JobServer.ClientCommunication.TransportPaket_cls> GenerateJobs(PLMPerformanceAnalytics.Model.Configuration.JobClient jobClient, VALSALOR.PlmJobManager.JobServer.ClientCommunication.HostInfo_cls jobClientHostInfo, [System.Runtime.CompilerServices.EnumeratorCancellation] System.Threading.CancellationToken cancellationToken)
    {
        // create scope so DI can inject DbContext's into JobGenerator
        using var serviceScope = this.serviceProvider.CreateScope();

        var generator = serviceScope.ServiceProvider.CreateInstance<JobGenerator>(jobClient, jobClientHostInfo, this.jobClientRemoteEndPoint, this.connectionContext);

        await foreach (var jobPaket in generator.GenerateJobs(cancellationToken))
        {
            yield return jobPaket;
        }
    }

    /// <summary>
    /// Cancellation is checked first, so a cancelled token throws even for a null packet; otherwise
    /// a null packet passes without error. An Error packet is logged, then raised as a new
    /// Exception that keeps the client's exception as its inner exception.
    /// </summary>
    private void ThrowIfPackageIsErrorOrIsCancellationRequested(TransportPaket_cls transportPaket, CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested)
        {
            throw new OperationCanceledException();
        }

        if (transportPaket == null)
        {
            return;
        }

        if (transportPaket.PaketType == PaketTyp.Error)
        {
            PrintAndLogErrorInformation(transportPaket.ErrorInformation);
            throw new Exception("Forwarded exception from JC: " + transportPaket.ErrorInformation.ErrorException.Message, transportPaket.ErrorInformation.ErrorException);
        }
    }

    /// <summary>
    /// Null error information is ignored silently. The level defaults to Error, while the resources
    /// update passes Warning because a failed update does not stop the connection.
    /// </summary>
    private void PrintAndLogErrorInformation(VALSALOR.PlmJobManager.JobServer.ClientCommunication.ErrorInformation_cls errorInformation, Microsoft.Extensions.Logging.LogLevel logLevel = Microsoft.Extensions.Logging.LogLevel.Error)
    {
        if (errorInformation == null)
        {
            return;
        }

        this.logger.Log(logLevel, errorInformation.ErrorException, "{MessagePrefix}Received ErrorInformation from JC: {ErrorMessage}", this.MessagePrefix, errorInformation.ErrorMessage);
    }

    /// <summary>
    /// Four steps run in a fixed order: notification, wait, END, wait. Each reply is awaited for up
    /// to 5 seconds, but its content is never inspected, so any reply lets the next step proceed.
    /// </summary>
    private async System.Threading.Tasks.Task SendNotificationMessageAndRequestConnectionEnd(string notificationMessage, System.Threading.CancellationToken cancellationToken)
    {
        await this.sendAndReceive.SendAsync(new VALSALOR.PlmJobManager.JobServer.ClientCommunication.TransportPaket_cls(notificationMessage), "ServicePausedMessage", cancellationToken);
        await this.sendAndReceive.ReceiveAsync(System.TimeSpan.FromSeconds(5), "Awaiting OK for message.", cancellationToken);
        // announce end of job enqing
        await this.sendAndReceive.SendAsync(new VALSALOR.PlmJobManager.JobServer.ClientCommunication.TransportPaket_cls(VALSALOR.PlmJobManager.JobServer.ClientCommunication.Command.END), "Sending END cmd", cancellationToken);
        await this.sendAndReceive.ReceiveAsync(System.TimeSpan.FromSeconds(5), "Awaiting OK for command.", cancellationToken);
    }

    /// <summary>
    /// Returns (true, HostInfo) only when the reply is a HostInfo packet. Any other packet type
    /// gives (false, null), which HandleConnection treats as a reason to retry.
    /// </summary>
    private async System.Threading.Tasks.Task<(bool, VALSALOR.PlmJobManager.JobServer.ClientCommunication.HostInfo_cls)> TryGetHostInfo(System.Threading.CancellationToken cancellationToken)
    {
        await this.sendAndReceive.SendAsync(new VALSALOR.PlmJobManager.JobServer.ClientCommunication.TransportPaket_cls(VALSALOR.PlmJobManager.JobServer.ClientCommunication.Command.CMD_HostInfoRequest), "CMD_HostInfoRequest", cancellationToken);

        VALSALOR.PlmJobManager.JobServer.ClientCommunication.TransportPaket_cls transportPacketWithHostInfo;

        // receive HostInfo with timeout, should always happen more or less directly
        transportPacketWithHostInfo = await this.sendAndReceive.ReceiveAsync(System.TimeSpan.FromSeconds(10), "GET_HostInfo", cancellationToken);

        if (transportPacketWithHostInfo.PaketType != VALSALOR.PlmJobManager.JobServer.ClientCommunication.PaketTyp.HostInfo)
        {
            // probably canceled
            return (false, null);
        }

        return (true, transportPacketWithHostInfo.HostInfo);
    }

    private async System.Threading.Tasks.Task UpdateServerProvidedResourcesIfRequired(VALSALOR.PlmJobManager.JobServer.ClientCommunication.HostInfo_cls hostInfo, System.Threading.CancellationToken cancellationToken)
    {
        // Log arguments are evaluated even when trace logging is off, so the remote endpoint is
        // cast to IPEndPoint on every call; this requires the connection to have an IP endpoint.
        this.logger.LogTrace("{MessagePrefix}TID={ManagedThreadId}, RemotePort={Port}, calling serverProvidedResources.Get()", this.MessagePrefix, Environment.CurrentManagedThreadId, ((System.Net.IPEndPoint)this.jobClientRemoteEndPoint).Port);
        var (successfullyRetrieved, archiveFile, currentServerVersion) = await this.serverProvidedResources.Get(this.MessagePrefix);
        this.logger.LogTrace("{MessagePrefix}TID={ManagedThreadId}, RemotePort={Port}, serverProvidedResources.Get() returned.", this.MessagePrefix, Environment.CurrentManagedThreadId, ((System.Net.IPEndPoint)this.jobClientRemoteEndPoint).Port);

        if (!successfullyRetrieved)
        {
            this.logger.LogDebug("{MessagePrefix}No server provided resources available for sending to the client.", this.MessagePrefix);
            return;
        }

        var serverVersionTimestamp = currentServerVersion;
        // The client's reported timestamp is converted by the same resources provider, so both
        // versions are compared in the same form.
        var currentClientResourcesVersion = this.serverProvidedResources.GetVersionTimestamp(hostInfo.ServerProvidedResourcesCurrentVersionTimestamp);

        // The comparison is strictly greater-than. Example: server T2 is later than client T1, so
        // an update is sent; if both are T1, the method returns without sending anything.
        var isUpdateRequired = currentServerVersion > currentClientResourcesVersion;

        this.logger.LogDebug("{MessagePrefix}UpdateServerProvidedResourcesIfRequired: isUpdateRequired={isUpdateRequired} (currentServerVersion={serverVersionTimestamp}, currentClientVersion={currentClientResourcesVersion})", this.MessagePrefix, isUpdateRequired, serverVersionTimestamp, currentClientResourcesVersion);

        if (!isUpdateRequired)
        {
            return;
        }

        // A null archive is treated the same as a file missing on disk: a warning is logged and
        // nothing is sent.
        if (!(archiveFile?.Exists ?? false))
        {
            this.logger.LogWarning("{MessagePrefix}Cannot send new server provided resources to the JobClient, the archive file does not exist: {ArchiveFilePath}", this.MessagePrefix, archiveFile?.FullName ?? "n/a");
            return;
        }

        this.logger.LogInformation("{MessagePrefix}Sending new server provided resources to the JobClient... ", this.MessagePrefix);

        var transportPacket = new TransportPaket_cls(VALSALOR.PlmJobManager.JobServer.ClientCommunication.PaketTyp.ServerProvidedResourcesUpdate);
        transportPacket.AddFile(VALSALOR.PlmJobManager.JobServer.ClientCommunication.FileType.ServerProvidedResourcesArchive, archiveFile);

        await this.sendAndReceive.SendAsync(transportPacket, "ServerProvidedResourcesUpdate", cancellationToken);

        // Wait up to 90s for download and deployment completion
        var response = await this.sendAndReceive.ReceiveAsync(System.TimeSpan.FromSeconds(90), "ServerProvidedResourcesUpdate", cancellationToken);

        // Success requires both PaketType OK and Command OK. Every outcome is only printed and
        // logged, with no exception, so HandleConnection goes on to job generation either way.
        switch (response.PaketType)
        {
            case PaketTyp.OK when response.Command == Command.OK:
                this.infoSys.Ex.Print(this.MessagePrefix + "DONE.", waitOn: false);
                this.logger.LogDebug("{MessagePrefix}JobClient response: {response}", this.MessagePrefix, response);
                break;
            case PaketTyp.Error:
                this.infoSys.Ex.Print(this.MessagePrefix + "FAILED!", waitOn: false);
                this.PrintAndLogErrorInformation(response.ErrorInformation, Microsoft.Extensions.Logging.LogLevel.Warning);
                break;
            default:
                this.infoSys.Ex.Print(this.MessagePrefix + "FAILED!", waitOn: false);
                this.logger.LogWarning("{MessagePrefix}JobClient response: {response}", this.MessagePrefix, response);
                break;
        }
    }

    /// <summary>
    /// If an exception occurs while cancellation is requested, returns (false, empty, null) instead
    /// of throwing. Any other exception is logged and rethrown, which ends HandleConnection.
    /// </summary>
    private async System.Threading.Tasks.Task<(bool FetchSuccessful, IReadOnlyCollection<VALSALOR.PlmJobManager.JobServer.ClientCommunication.TransportPaket_cls> ReceivedPackets, VALSALOR.PlmJobManager.JobServer.ClientCommunication.TransportPaket_cls CausingPacket)> TryFetchAndProcessJobResults(PLMPerformanceAnalytics.Model.Configuration.JobClient jobClient, System.Threading.CancellationToken cancellationToken)
    {
        try
        {
            return await this.FetchAndProcessJobResults(jobClient, cancellationToken);

        }
        catch (Exception e)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return (false, Array.Empty<VALSALOR.PlmJobManager.JobServer.ClientCommunication.TransportPaket_cls>(), null);
            }

            this.logger.LogWarning(e, "Failed to fetch and process the job results: {message}", e.Message);
            throw;
        }
    }

    /// <summary>
    /// Each pass sends GetNextAvailableJobResult and reads the reply. An OK packet with
    /// JobResultsNotAvailable returns true, any other packet that is not a JobResult returns false,
    /// and a JobResult is processed before the loop asks again. Example: two ready results give
    /// three requests and the return (true, [r1, r2], the not-available packet).
    /// </summary>
    private async System.Threading.Tasks.Task<(bool FetchSuccessful, IReadOnlyCollection<VALSALOR.PlmJobManager.JobServer.ClientCommunication.TransportPaket_cls> ReceivedPackets, VALSALOR.PlmJobManager.JobServer.ClientCommunication.TransportPaket_cls CausingPacket)> FetchAndProcessJobResults(PLMPerformanceAnalytics.Model.Configuration.JobClient jobClient, System.Threading.CancellationToken cancellationToken)
    {
        VALSALOR.PlmJobManager.JobServer.ClientCommunication.TransportPaket_cls packetReceived;

        var processedPackets = new List<VALSALOR.PlmJobManager.JobServer.ClientCommunication.TransportPaket_cls>();

        // query next available JobLogArchive
        while (true)
        {
            this.logger.LogDebug("{MessagePrefix}JobServer Requesting next available JobLogArchiv from JobClient", this.MessagePrefix);
            await this.sendAndReceive.SendAsync(new VALSALOR.PlmJobManager.JobServer.ClientCommunication.TransportPaket_cls(VALSALOR.PlmJobManager.JobServer.ClientCommunication.Command.GetNextAvailableJobResult), "JobServer requesting next available JobLogArchiv from JobClient", cancellationToken);
            while (true)
            {
                // Each receive gets its own 10-second timeout, so after every KeepAlive the next
                // receive waits a fresh 10 seconds.
                packetReceived = await this.sendAndReceive.ReceiveAsync(System.TimeSpan.FromSeconds(10), "JobServer Requesting next available JobLogArchiv from JobClient", cancellationToken);

                // we may receive dummy paket if applicable, just consume and await the next packet
                if (packetReceived.PaketType != PaketTyp.KeepAliveMessage)
                {
                    break;
                }

                this.logger.LogDebug("{MessagePrefix}JC sent a KeepAlive paket. Proceed with receive mode.", this.MessagePrefix);
            }

            // check branch: nothing available
            if (packetReceived != null && packetReceived.PaketType == VALSALOR.PlmJobManager.JobServer.ClientCommunication.PaketTyp.OK && packetReceived.Command == VALSALOR.PlmJobManager.JobServer.ClientCommunication.Command.JobResultsNotAvailable)
            {
                this.logger.LogDebug("{MessagePrefix}Received -> JC returns no JobResult's", this.MessagePrefix);
                return (true, processedPackets.AsReadOnly(), packetReceived);
            }

            if (packetReceived.PaketType != VALSALOR.PlmJobManager.JobServer.ClientCommunication.PaketTyp.JobResult)
            {
                this.logger.LogDebug("{MessagePrefix}Received unexpected packet type {PacketType} while receiving job results -> returning false.", this.MessagePrefix, packetReceived.PaketType);
                return (false, processedPackets.AsReadOnly(), packetReceived);
            }

            // process job result here...
            this.logger.LogInformation("{MessagePrefix}Processing received job result: {ExecutedJobInfoName}", this.MessagePrefix, packetReceived.ExecutedJobInfo?.Name);

            // Unlike the job generator, the handler is created from the connection's provider
            // without a new scope. Its processing is awaited before the next request is sent, so
            // results are handled one at a time in the order they arrive.
            var handler = this.serviceProvider.CreateInstance<JobResultHandler>(jobClient, packetReceived, this.connectionContext);
            await handler.ProcessJobResultPackage(cancellationToken);

            // A packet is recorded only after its processing completes. An exception from the
            // handler leaves the packet out and propagates to TryFetchAndProcessJobResults.
            processedPackets.Add(packetReceived);
        }
    }

    /// <summary>
    /// Success depends only on the reply's Command being OK, awaited for up to 10 seconds; the
    /// reply's packet type is not checked.
    /// </summary>
    private async System.Threading.Tasks.Task<bool> SendJobToJobClient(VALSALOR.PlmJobManager.JobServer.ClientCommunication.TransportPaket_cls jobPaket, System.Threading.CancellationToken cancellationToken)
    {
        // Every packet passed in must carry JobToExecute, because its name is read here before the
        // send.
        this.logger.LogInformation("{MessagePrefix}Sending generated job to client: {JobToExecutePaketName}", this.MessagePrefix, jobPaket.JobToExecute.JobPaketName);

        await this.sendAndReceive.SendAsync(jobPaket, "Sending job", cancellationToken: cancellationToken);

        VALSALOR.PlmJobManager.JobServer.ClientCommunication.TransportPaket_cls transportPaket;
        transportPaket = await this.sendAndReceive.ReceiveAsync(System.TimeSpan.FromSeconds(10), "Waiting for OK", cancellationToken: cancellationToken);
        if (transportPaket.Command != Command.OK)
        {
            this.logger.LogWarning("{MessagePrefix}OK awaited but got {command} instead.", this.MessagePrefix, transportPaket.Command);
            return false;
        }

        return true;
    }

    private async System.Threading.Tasks.Task DbAccessExample()
    {
        // Opens its own context from Session, separate from the context field, and the using
        // declaration disposes it when the method returns.
        using var ctx = PLMPerformanceAnalytics.Data.Session.GetContext();

        var jobClients = await ctx.JobClients.GetAll();

        var jobClient = jobClients.FirstOrDefault(x => x.HostDnsName == "fqdn");

        var jobLogEntity = new JobLog(Guid.Empty, DateTime.Now);
        await ctx.JobLogs.Store(jobLogEntity);


        var jobClientTimezoneName = TimeZoneInfo.Local.Id;
        var jobClientTimeZone = TimeZoneInfo.FindSystemTimeZoneById("tzid");
    }
}
