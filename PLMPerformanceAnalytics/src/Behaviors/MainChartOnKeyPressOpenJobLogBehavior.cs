/*
 * Opens the archived job log behind the hovered, non-aggregated data point when L is pressed. It
 * first loads the stored job log record, then looks for the archive file under the job-logs folder
 * from the application paths. If that file cannot be used, it fetches the archive bytes from the
 * application service over gRPC. Results and failure reasons are kept in the data point's
 * JobLogCache, so repeat presses skip steps already tried. The root folder is cached statically
 * for all instances, and any failure ends in a warning message box rather than an exception.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using Grpc.Net.Client;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model.Data;
using PLMPerformanceAnalytics.Rpc.JobLogsService;
using PLMPerformanceAnalytics.ViewModels;

namespace PLMPerformanceAnalytics.Behaviors
{
    public class MainChartOnKeyPressOpenJobLogBehavior : MainChartOnKeyPressBehaviorBase
    {

        /// <summary>
        /// The default hotkey to open the job log of the hovered data point is L.
        /// </summary>
        protected override Key DefaultHotKey => Key.L;

        protected override ModifierKeys DefaultModifierKeys => ModifierKeys.None;

        protected override async Task<bool> OnKeyDownAction()
        {
            // Returning false leaves the key unhandled, both when nothing is hovered and when the
            // point is aggregated.
            if (CurrentHoveredDataPoint == null)
            {
                return false;
            }
            else if (CurrentHoveredDataPoint.IsAggregatedMetric)
            {
                return false;
            }
            else
            {
                await ShowJobLog(CurrentHoveredDataPoint);
                return true;
            }
        }

        public async Task ShowJobLog(DataPointViewModel dataPointViewModel)
        {
            try
            {
                var metricSerieId = dataPointViewModel.Metric.MetricSerie.Id;
                // The serie Id and the timestamp id together identify the job log, both in the
                // store query and in the service request.
                var measureTimestampId = dataPointViewModel.Metric.MeasureTimestampUtc.ToTimestampId();

                var cache = dataPointViewModel.JobLogCache;
                if (!cache.JobLog.Tried)
                {
                    // Marked as tried before the query, so a failed or empty lookup is not
                    // repeated for this data point.
                    cache.JobLog.Tried = true;
                    using (var context = Session.GetContext())
                    {
                        cache.JobLog.Value = await context.JobLogs.GetBy(metricSerieId, measureTimestampId);
                    }
                }

                if (!cache.JobLog.Success)
                {
                    // This exception and the ones below are caught at the end of the method, and
                    // their message becomes the message box text.
                    throw new InvalidOperationException("No stored job log found for this metric.");
                }

                if (!cache.JobLogDirectFilePath.Tried)
                {
                    cache.JobLogDirectFilePath.Tried = true;  // If it fails, no need to try a second time
                    // Only builds the path; whether the file exists is checked right after.
                    var (success, jobLogFilePath, failReason) = await TryGetJobLogPath(cache.JobLog.Value);
                    if (success)
                    {
                        if (!File.Exists(jobLogFilePath))
                        {
                            cache.JobLogDirectFilePath.FailedReason = $"Cannot find the job log file \"{jobLogFilePath}\".";
                        }
                        else
                        {
                            cache.JobLogDirectFilePath.Value = jobLogFilePath;
                        }
                    }
                    else
                    {
                        cache.JobLogDirectFilePath.FailedReason = failReason;
                    }
                }

                // Only a path found to exist is used; otherwise the service becomes the fallback
                // source.
                if (cache.JobLogDirectFilePath.TryGetValidValue(out var filePath))
                {
                    await ZipArchiveHandling.ShowArchive(filePath);
                    return;
                }

                if (!cache.JobLogServiceFileName.Success)
                {
                    cache.JobLogServiceFileName.Tried = true;  // If it fails, no need to try a second time
                    // The service's availability is checked before any request. If it is down, the
                    // message joins the direct-path failure reason with the connection error.
                    var (available, exception) = await GrpcConnectionFactory.IsApplicationServiceAvailableAsync();
                    if (!available)
                    {
                        throw new InvalidOperationException(
                            cache.JobLogDirectFilePath.FailedReason +
                            ".\r\n\r\nAlso, the application service to deliver the job log is currently not available: " +
                            $"\r\n{exception?.Message}");
                    }

                    var (success, fileName, data, failReason) = await GetJobLogFromService(metricSerieId, measureTimestampId);
                    // Name, reason and bytes are stored as returned; on failure the name and bytes
                    // are null and only the reason is set.
                    cache.JobLogServiceFileName.Value = fileName;
                    cache.JobLogServiceFileName.FailedReason = failReason;
                    cache.JobLogServiceFileData = data;
                }

                if (cache.JobLogServiceFileName.TryGetValidValue(out var fileName2))
                {
                    // The archive is shown from the bytes held in memory, not from a file on disk.
                    await ZipArchiveHandling.ShowArchive(fileName2, data: cache.JobLogServiceFileData ?? Array.Empty<byte>());
                    return;
                }

                // Both sources failed, so the message gives the direct-path reason first and the
                // service reason second.
                throw new InvalidOperationException(
                    cache.JobLogDirectFilePath.FailedReason +
                    ".\r\nAlso, fetching from the application failed: " + cache.JobLogServiceFileName.FailedReason);
            }
            catch (Exception ex)
            {
                // The message box is owned by the main window and shows only the exception
                // message.
                WpfMessageBox.Show(Dialogs.GetMainWindow(), ex.Message, "Failed to show job log", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private async Task<(bool Success, string FileName, byte[] Data, string FailReason)> GetJobLogFromService(Guid metricSerieId, long measureTimestampId)
        {
            // A new channel is opened for each request and disposed when the method returns.
            using var channel = GrpcConnectionFactory.CreateGrpcChannel();
            var client = new JobLogs.JobLogsClient(channel);
            var request = new GetJobLogRequest
            {
                MetricSerieId = new UUID { Value = metricSerieId.ToString() },
                MeasureTimestampId = measureTimestampId
            };
            var response = await client.GetJobLogAsync(request);
            if (!response.Success)
            {
                return (false, null, null, response.FailReason);
            }

            // GetFileName keeps only the last segment, so "logs\job.zip" gives "job.zip". An empty
            // result, such as from a path ending in a separator, counts as a failure.
            var fileName = Path.GetFileName(response.JobLogArchiveFilePath);
            if (string.IsNullOrEmpty(fileName))
            {
                return (false, null, null, "Archive filename is not available.");
            }

            var data = response.JobLogArchiveData.ToByteArray();
            // An empty archive also counts as a failure, so a successful result always has a name
            // and non-empty bytes.
            if (data.Length == 0)
            {
                return (false, null, null, $"The data for Archive \"{fileName}\" is empty.");
            }

            return (true, fileName, data, null);
        }

        private async Task<(bool Success, string JobLogPath, string FailReason)> TryGetJobLogPath(JobLog jobLog)
        {
            var (success, jobLogsRootPath, failReason) = await TryGetJobLogsRootPath();
            if (!success)
            {
                return (false, null, failReason);
            }

            // Path.Combine returns the second part on its own if that part is a rooted path.
            var path = Path.Combine(jobLogsRootPath, jobLog.LogArchiveFilePNE);
            return (true, path, null);
        }

        
        /// <summary>
        /// Static, so shared by all behavior instances for the life of the process. Once the folder
        /// has been found, or found missing, that outcome is returned without checking the disk
        /// again.
        /// </summary>
        private static string jobLogsRootDpCache = null;
        private static string jobLogsRootDpCacheFailReason = null;
        private async Task<(bool Success, string JobLogsRootPath, string FailReason)> TryGetJobLogsRootPath()
        {
            if (jobLogsRootDpCache != null)
            {
                return (true, jobLogsRootDpCache, null);
            }
            else if (jobLogsRootDpCacheFailReason != null)
            {
                return (false, null, jobLogsRootDpCacheFailReason);
            }

            var (success, appPaths) = await ApplicationPaths.TryGetCurrentAsync();
            if (success)
            {
                using (ApplicationPaths.SuppressDirectoryCreation())
                {
                    const string subfolder = "20-JobLogs";
                    var dir = Path.Combine(appPaths.CustomProfile_DP, subfolder);
                    if (Directory.Exists(dir))
                    {
                        jobLogsRootDpCache = dir;
                    }
                    else
                    {
                        jobLogsRootDpCacheFailReason = $"Cannot access the job logs directory \"{dir}\"";
                    }
                }
            }
            else
            {
                // Only this branch returns early; the other paths fall through to the tuple built
                // from the cache fields.
                jobLogsRootDpCacheFailReason = "The ApplicationPaths.Current instance is not available.";
                return (false, null, jobLogsRootDpCacheFailReason);
            }

            // Exactly one of the two cache fields is set by this point, so Success depends only on
            // whether the folder was found.
            return (
                        Success: jobLogsRootDpCache != null,
                        JobLogsRootPath: jobLogsRootDpCache,
                        FailReason: jobLogsRootDpCacheFailReason
                   );
        }
    }
}
