/*
 * Serves a gRPC request for a job's log archive. It parses the metric series id and finds the
 * "20-JobLogs" directory under ApplicationPaths.Current.CustomProfile_DP, keeping it in a static
 * cache once found. It then looks up the job log record in the database by series id and measure
 * timestamp, and returns the archive file's bytes. Every failure in the implementation is thrown
 * as an exception, which the gRPC override turns into a response with Success false.
 */
using Grpc.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model.Data;
using PLMPerformanceAnalytics.Rpc.JobLogsService;

namespace PLMPerformanceAnalytics.Service;

public class JobLogsService : JobLogs.JobLogsBase
{
    #region ==================== Members ====================
    /// <summary>
    /// The fix path to the root of the jobs logs directory.
    /// `null` when the directory is not yet tested or has been proven incorrect.
    /// `string` when the directory exists and is correct.
    /// </summary>
    private static string? jobLogsRootDpCache = null;

    #endregion ====================================================


    #region ==================== Constructor ====================
    public JobLogsService(ILogger<WindowsService> logger)
    { }

    #endregion ====================================


    #region Overriden gRPC interface

    /// <summary>
    /// No gRPC error status reaches the client; any exception becomes a normal reply that echoes
    /// the request ids and carries the exception message as FailReason.
    /// </summary>
    public override async Task<GetJobLogResponse> GetJobLog(GetJobLogRequest request, ServerCallContext context)
    {
        try
        {
            return await this.GetJobLogImpl(request);
        }
        catch (Exception ex)
        {
            return new GetJobLogResponse()
                   {
                       MetricSerieId = new(request.MetricSerieId),
                       MeasureTimestampId = request.MeasureTimestampId,
                       Success = false,
                       FailReason = ex.Message
                   };
        }
    }

    #endregion Overriden gRPC interface



    #region ==================== Implementation ====================

    public async Task<GetJobLogResponse> GetJobLogImpl(GetJobLogRequest request)
    {
        // A series id that is not a Guid string throws here, before any disk or database access.
        if (!Guid.TryParse(request.MetricSerieId.Value, out Guid metricSerieId))
            throw new Exception($"Cannot parse MetricId from string \"{request.MetricSerieId.Value}\"");

        // The directory is resolved before a database context is opened, so a missing directory
        // fails without a query.
        var (success, jobLogsRootPath, failReason) = await this.TryGetJobLogsRootPath();
        if (!success || jobLogsRootPath is null) { throw new Exception(failReason!); }

        using Context dbContext = Session.GetContext();
        // A null from GetBy means no matching record; the message shows the timestamp as a UTC
        // DateTime.
        var jobLog = await dbContext.JobLogs.GetBy(metricSerieId, request.MeasureTimestampId) ?? throw new Exception($"No job log found for metric id {metricSerieId} and measure timestamp {request.MeasureTimestampId.ToDateTime(DateTimeKind.Utc)}.");

        // The stored archive name is joined to the root directory.
        var jobLogFilePath = Path.Combine(jobLogsRootPath, jobLog!.LogArchiveFilePNE);
        if (!File.Exists(jobLogFilePath)) { throw new Exception($"Cannot find the job log archive \"{jobLogFilePath}\""); }

        // FileShare.Read lets other readers open the file at the same time; FromStreamAsync then
        // loads the whole archive into memory.
        await using FileStream jobLogFile = File.Open(jobLogFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        var byteString = await Google.Protobuf.ByteString.FromStreamAsync(jobLogFile);

        return new GetJobLogResponse()
               {
                   MetricSerieId = new(request.MetricSerieId),
                   MeasureTimestampId = request.MeasureTimestampId,
                   JobLogArchiveFilePath = jobLogFilePath,
                   JobLogArchiveData = byteString,
                   Success = true,
                   FailReason = ""
               };
    }

    /// <summary>
    /// Reports failure through the tuple rather than by throwing, leaving the caller to decide
    /// whether to throw.
    /// </summary>
    private async Task<(bool Success, string? JobLogsRootPath, string? FailReason)> TryGetJobLogsRootPath()
    {
        // A cached path skips the Directory.Exists check.
        if (jobLogsRootDpCache is not null) { return (true, jobLogsRootDpCache!, null); }

        var jobLogsRootDp = Path.Combine(ApplicationPaths.Current.CustomProfile_DP, "20-JobLogs");
        // A missing directory is not cached, so the next call checks again.
        if (!Directory.Exists(jobLogsRootDp)) { return (false, null, $"Cannot access the job logs directory \"{jobLogsRootDp}\""); }

        // The assignment stores the path in the static cache and returns it in one step.
        return (true, jobLogsRootDpCache = jobLogsRootDp, null);
    }

    #endregion ====================================
}
