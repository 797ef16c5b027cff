/*
 * Turns a job result package received from a job client into stored measurement data. The entry
 * point reads the executed job info and resolves the metric series named by its job
 * identification. It then unpacks the measure results XML from the result archive and stores, in
 * this order, the metrics (plus ping details for ping series), one measure job result row per
 * affected series, and the archive as a job log file with log rows. Any InvalidJobResultException
 * raised on that path switches to a recovery path. That path searches the package archives for the
 * job as it was originally sent and records a "did not finish" result for its series instead. The
 * package, job client and data context are set once in the constructor, so an instance handles one
 * package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Valsalor.InfoSys;
using Valsalor.Library.Extensions.Core;
using JobManagerContract.MeasureJobResults;
using VALSALOR.PlmJobManager.JobServer.ClientCommunication;
using VALSALOR.Tools;
using Microsoft.Extensions.Logging;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Data;
using SevenZip;

namespace PLMPerformanceAnalytics.Service
{
    /// <summary>
    /// Handles exactly one received package; create a new instance per package, since the recovery
    /// path writes into the package's ExecutedJobInfo.
    /// </summary>
    internal class JobResultHandler
    {
        /// <summary>
        /// The client that delivered the package; its Id is written into every measure job result,
        /// and its time zone, if set, is used for stored metrics.
        /// </summary>
        private readonly JobClient jobClient;
        /// <summary>
        /// The package being processed; ProcessInvalidJobResultImpl may create or change its
        /// ExecutedJobInfo before storing the fallback result.
        /// </summary>
        private readonly TransportPaket_cls jobResultPackage;

        private readonly ConnectionContext connectionContext;
        /// <summary>
        /// Backing field for MessagePrefix, filled on first use.
        /// </summary>
        private string messagePrefix;

        private readonly ILogger<JobResultHandler> logger;
        private readonly IContext context;


        public JobResultHandler(JobClient jobClient, TransportPaket_cls jobResultPackage, ConnectionContext connectionContext, 
                                 ILogger<JobResultHandler> logger, IContext context, Valsalor.InfoSys.IInfoSys infoSys)
        {
            this.jobClient = jobClient;
            this.jobResultPackage = jobResultPackage;
            this.connectionContext = connectionContext;
            this.logger = logger;
            this.context = context;
        }


        /// <summary>
        /// Computed once from the connection context and reused for every log line of this package.
        /// </summary>
        private string MessagePrefix => messagePrefix ??= connectionContext.GetMessagePrefix();


        /// <summary>
        /// Only InvalidJobResultException is turned into a fallback result; every other exception
        /// propagates to the caller unchanged. StoreJobLogs can also raise it, so the fallback may
        /// run after metrics and the job result of the normal path were already stored.
        /// </summary>
        public async Task ProcessJobResultPackage(CancellationToken cancellationToken)
        {
            try
            {
                await ProcessJobResultPackageImpl(cancellationToken);
            }
            catch (InvalidJobResultException invalidJobResultException)
            {
                await ProcessInvalidJobResultImpl(invalidJobResultException, cancellationToken);
            }
        }


        /// <summary>
        /// Each validation step logs a warning and throws InvalidJobResultException, which sends
        /// processing to the fallback path instead of storing anything.
        /// </summary>
        private async Task ProcessJobResultPackageImpl(CancellationToken cancellationToken)
        {
            logger.LogInformation("{MessagePrefix}Processing job result: {ExecutedJobName}", MessagePrefix, jobResultPackage.ExecutedJobInfo?.Name);

            if (jobResultPackage.ExecutedJobInfo == null)
            {
                var msg = "Received result package does not have an ExecutedJobInfo and cannot be processed.";
                logger.LogWarning("{MessagePrefix}{message}", MessagePrefix, msg);
                throw new InvalidJobResultException(msg);
            }
            // The job identification must be the Guid of the default metric series; results
            // without an explicit target series are stored against it.
            var jobIdentificationString = jobResultPackage.ExecutedJobInfo.JobIdentification;
            if (!Guid.TryParse(jobIdentificationString, out var metricSerieId))
            {
                var msg = $"Received result package does not have a valid MetricSerie Id in the JobIdentification and cannot be processed. (JobIdentification={jobIdentificationString})";
                logger.LogWarning("{MessagePrefix}{message}", MessagePrefix, msg);
                throw new InvalidJobResultException(msg);
            }
            var defaultMetricSerie = await context.MetricSeries.GetById(metricSerieId);
            if (defaultMetricSerie is null)
            {
                var msg = $"Received result package does not have a valid default MetricSerie Id in the JobIdentification and cannot be processed. (JobIdentification={jobIdentificationString})";
                logger.LogWarning("{MessagePrefix}{message}", MessagePrefix, msg);
                throw new InvalidJobResultException(msg);
            }
            // A mismatch between the sending client and the configured measuring client is only
            // logged at information level; processing continues with the sending client.
            if (jobClient.Id != defaultMetricSerie.MeasureByJobClient?.Id)
            {
                logger.LogInformation("{MessagePrefix}The measure result was received from JobClient {jobClient}, but metric series is configured for JobClient {MeasureByJobClient}.",
                                      MessagePrefix, jobClient, defaultMetricSerie.MeasureByJobClient);
            }

            // Read measure results:
            FileInformation_cls resultsFileInformation = null;
            // Starts as an empty result so that a package without a measure result file still gets
            // a job result row for the default series. With no file, resultsFileInformation stays
            // null and StoreJobLogs writes nothing.
            var results = MeasureJobResults_cls.GetNoResult();
            if (jobResultPackage.TryGetFile(FileType.MeasureResult, ref resultsFileInformation))
            {
                // Every failure in here, including the missing-file case below, reaches the caller
                // as an InvalidJobResultException whose message starts with "Failed to parse the
                // MeasureJobResults".
                try
                {
                    // The archive is opened entirely in memory from the received bytes; nothing is
                    // written to disk at this stage.
                    using var zipStream = new MemoryStream(resultsFileInformation.FileContent);
                    using var unzipper = Valsalor.Library.Tools.SevenZipFacade.GetExtractor(zipStream);
                    using var targetStream = new MemoryStream();

                    const string measureResultsFileName = "MeasureJobResults.xml";
                    if (unzipper.ArchiveFileNames.Contains(measureResultsFileName))
                    {
                        unzipper.ExtractFile(measureResultsFileName, targetStream);

                        var content = targetStream.ToArray();
                        results = MeasureJobResults_cls.FromXmlBytes(content);
                    }
                    else
                    {
                        var msg = $"Job results archive does not contain measure results file {measureResultsFileName}";
                        logger.LogWarning("{MessagePrefix}{message}", MessagePrefix, msg);
                        throw new InvalidJobResultException(msg);
                    }
                }
                catch (Exception ex)
                {
                    var msg = $"Failed to parse the MeasureJobResults: {ex.Message}";
                    logger.LogWarning("{MessagePrefix}{message}", MessagePrefix, msg);
                    throw new InvalidJobResultException(msg);
                }
            }

            // StoreMetrics returns the results it actually stored with their resolved series; the
            // next two steps write their rows per pair, so skipped results get no job result and
            // no job log.
            var storedMetrics = await StoreMetrics(defaultMetricSerie, results);

            await StoreMeasureJobResult(defaultMetricSerie, resultsFileInformation, jobResultPackage.ExecutedJobInfo, results, storedMetrics);

            await StoreJobLogs(defaultMetricSerie, resultsFileInformation, storedMetrics);
        }


        /// <summary>
        /// Looks for the first .zip or .7z file in the package that contains the sent job
        /// description and stores a DNF result for its series from it. Each archive is tried in
        /// turn; a file that cannot be opened, parsed or resolved is logged at debug level and
        /// skipped. The method returns after the first archive that resolves to a series, even if
        /// storing then fails.
        /// </summary>
        private async Task ProcessInvalidJobResultImpl(InvalidJobResultException invalidJobResultException, CancellationToken cancellationToken)
        {
            logger.LogDebug("{MessagePrefix}Trying to find original JobToExecute information from job files...", MessagePrefix);
            foreach (var packageFile in jobResultPackage.GetAllFiles())
            {
                var endsWithZip = packageFile.File_NE.EndsWith(".zip", StringComparison.OrdinalIgnoreCase);
                var endsWith7Z = packageFile.File_NE.EndsWith(".7z", StringComparison.OrdinalIgnoreCase);
                if (!endsWithZip && !endsWith7Z)
                {
                    logger.LogTrace("{MessagePrefix}Skipping result file \"{fileNE}\" which is not an ZIP or 7-Zip archive.", MessagePrefix, packageFile.File_NE);
                    continue;
                }

                logger.LogTrace("{MessagePrefix}Trying to find original JobToExecute information in job result file \"{fileNE}\"...", MessagePrefix, packageFile.File_NE);
                try
                {
                    using var archiveStream = new MemoryStream(packageFile.FileContent);
                    using var extractor = Valsalor.Library.Tools.SevenZipFacade.GetExtractor(archiveStream);

                    const string jobToExecuteFileName = "zzJobToExecute.xml";
                    if (!extractor.ArchiveFileNames.Contains(jobToExecuteFileName))
                    {
                        continue;
                    }

                    using (var jobToExecuteStream = new MemoryStream())
                    {
                        extractor.ExtractFile(jobToExecuteFileName, jobToExecuteStream);
                        // Extraction leaves the stream position at its end; without rewinding, the
                        // reader would read an empty string.
                        jobToExecuteStream.Seek(0, SeekOrigin.Begin);

                        using (var reader = new StreamReader(jobToExecuteStream, Encoding.UTF8))
                        {
                            var jobToExecuteXml = await reader.ReadToEndAsync(cancellationToken);
                            // The deserialized JobToExecute carries the Guid of the series and the
                            // timestamps that identify the job.
                            var jobToExecute = new VALSALOR.Tools.JF_ObjectSerialization_cls().ReadFromXMLString<JobToExecute_cls>(jobToExecuteXml);

                            var jobIdentificationString = jobToExecute.JobIdentification;
                            // Same Guid rule as the normal path: the job identification must name
                            // an existing metric series, otherwise this archive is skipped.
                            if (!Guid.TryParse(jobIdentificationString, out var metricSerieId))
                            {
                                logger.LogDebug("{MessagePrefix}JobToExecute does not have a valid Guid in the JobIdentification and cannot be processed. (JobIdentification={jobIdentification})",
                                                MessagePrefix, jobIdentificationString);
                                continue;
                            }

                            var metricSerie = await context.MetricSeries.GetById(metricSerieId);
                            if (metricSerie is null)
                            {
                                logger.LogDebug("{MessagePrefix}JobToExecute does not have a valid MetricSerie Id in the JobIdentification and cannot be processed. (JobIdentification={metricSerieId})",
                                                MessagePrefix, metricSerieId);
                                continue;
                            }

                            // The generation timestamp from the original job is passed into the
                            // MeasureJobResult constructor. It replaces whatever the executed job
                            // info carried; a package without one gets one named after the sent job.
                            jobResultPackage.ExecutedJobInfo ??= new ExecutingJobInfo_cls { Name = jobToExecute.JobName };
                            jobResultPackage.ExecutedJobInfo.JobGenerationTimestampUtc = jobToExecute.JobGenerationTimestampUtc;
                            // Builds a result with code DNF, the exception message as its report,
                            // and one measure result at the sent time (or, if absent, the
                            // generation time) whose value is NaN. StoreMeasureJobResult stores
                            // that NaN as a null result value.
                            var results = MeasureJobResults_cls.GetNoResult();
                            results.JobResultCode = "DNF";
                            results.JobResultMessage = "Job did not finish error";
                            results.JobResultReport = invalidJobResultException?.Message;
                            results.AddNewMeasureResult(jobToExecute.JobSentToJobClientTimestampUtc ?? jobToExecute.JobGenerationTimestampUtc, double.NaN);

                            // Pairs the single DNF measure result with the resolved series,
                            // standing in for what StoreMetrics returns on the normal path; no
                            // metric is stored here.
                            var dummyResults = new[] { (results.MeasureResults[0], metricSerie) };
                            // The job result and the job logs are stored in separate try blocks,
                            // so a failure in one does not prevent the other. Failures are only
                            // logged at debug level and never reach the caller.
                            try
                            {
                                await StoreMeasureJobResult(metricSerie, packageFile, jobResultPackage.ExecutedJobInfo, results, dummyResults);
                            }
                            catch (Exception ex)
                            {
                                logger.LogDebug("{MessagePrefix}Failed to store the DNF measure result: {exceptionMessage})",
                                                MessagePrefix, ex.Message);
                            }

                            try
                            {
                                // The archive that held the job description is written as the job
                                // log file.
                                await StoreJobLogs(metricSerie, packageFile, dummyResults);
                            }
                            catch (Exception ex)
                            {
                                logger.LogDebug("{MessagePrefix}Failed to store the DNF job logs: {exceptionMessage})",
                                                MessagePrefix, ex.Message);
                            }

                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.LogDebug("{MessagePrefix}Failed to find original JobToExecute information in job result file \"{fileNE}\": {Message}",
                                    MessagePrefix, packageFile.File_NE, ex.Message);
                    continue;
                }
            }
            logger.LogDebug("{MessagePrefix}Did not find original JobToExecute information in any job result file.", MessagePrefix);
        }


        /// <summary>
        /// For each measure result, resolves its target series, stores a Metric and records the
        /// pair for the later steps. Results with an unresolvable target are logged and left out.
        /// For ping series, a PingResult is also stored, but only when the result carries a
        /// sent-count value under one of its accepted names.
        /// </summary>
        private async Task<IReadOnlyCollection<(MeasureResult_cls, MetricSerie)>> StoreMetrics(MetricSerie defaultMetricSerie, MeasureJobResults_cls measureJobResults)
        {
            var storedMetrics = new List<(MeasureResult_cls, MetricSerie)>();
            (string SourceAddress, string DestinationAddress, int PayloadSize, int HopCount, string Traceroute)? pingHeaderCache = null;
            foreach (var measureResult in measureJobResults.MeasureResults)
            {
                var (success, metricSerie, failReason) = await TryGetMetricSerie(defaultMetricSerie, measureResult.TargetMetricSerieIdentifier);
                if (!success)
                {
                    logger.LogWarning("{MessagePrefix}Measure result specifies an invalid target metric serie: {failReason}",
                                      MessagePrefix, failReason);
                    continue;
                }

                // Uses the job client's time zone and falls back to the server's local zone when
                // the client has none.
                var metric = new Metric(metricSerie, measureResult.MetricTimestampUTC, jobClient.TimeZoneInfo ?? TimeZoneInfo.Local, measureResult.MeasuredValue, jobClient);
                await context.Metrics.Store(metric);

                storedMetrics.Add((MeasureResult: measureResult, metricSerie));

                if (metricSerie.MetricKind == MetricKind.Ping)
                {
                    // The accepted value names are tried in order and the first one present wins,
                    // so "SentCount" takes precedence over "Count" when both exist.
                    var sentCountValueName = GetAdditionalDataValueName(measureResult, "SentCount", "Count", "PackageCount", "PingCount");
                    if (sentCountValueName != null)
                    {
                        if (pingHeaderCache == null)
                        {
                            var sourceIpAddressValueName = GetAdditionalDataValueName(measureJobResults, "SourceIpAddress", "SourceAddress");
                            var destinationIpAddressValueName = GetAdditionalDataValueName(measureJobResults, "DestinationIpAddress", "DestinationAddress", "TargetIpAddress", "TargetAddress");
                            var payloadSizeBytesValueName = GetAdditionalDataValueName(measureJobResults, "PayloadSizeBytes", "PacketSize", "BufferSize");
                            var hopCountValueName = GetAdditionalDataValueName(measureJobResults, "HopCount");
                            var routeValueName = GetAdditionalDataValueName(measureJobResults, "Route", "Traceroute", "tracert");
                            var sourceIpAddressString = measureJobResults.AdditionalData.GetString(sourceIpAddressValueName, "");
                            var destinationIpAddressString = measureJobResults.AdditionalData.GetString(destinationIpAddressValueName, "");
                            // Missing integer values default to -1, which the range checks below
                            // turn into null.
                            var payloadSizeBytes = measureJobResults.AdditionalData.GetInteger(payloadSizeBytesValueName, -1);
                            var hopCount = measureJobResults.AdditionalData.GetInteger(hopCountValueName, -1);
                            var route = measureJobResults.AdditionalData.GetString(routeValueName, "");
                            pingHeaderCache = (sourceIpAddressString, destinationIpAddressString, payloadSizeBytes, hopCount, route);
                        }

                        var additionalData = measureResult.AdditionalData;
                        var receivedCountValueName = GetAdditionalDataValueName(measureResult, "ReceivedCount");
                        var minRoundTripValueName = GetAdditionalDataValueName(measureResult, "MinLatency", "MinLatencyMilliseconds", "MinimumRoundTrip", "MinimumRoundTripMilliseconds");
                        var maxRoundTripValueName = GetAdditionalDataValueName(measureResult, "MaxLatency", "MaxLatencyMilliseconds", "MaximumRoundTrip", "MaximumRoundTripMilliseconds");
                        var avgRoundTripValueName = GetAdditionalDataValueName(measureResult, "AverageLatency", "AverageLatencyMilliseconds", "AverageRoundTrip", "AverageRoundTripMilliseconds");
                        var avgRoundTripStdevValueName = GetAdditionalDataValueName(measureResult, "AverageLatencyStdev", "AverageRoundTripStdev", "StandardDeviation", "Stdev");

                        var sentCount = additionalData.GetInteger(sentCountValueName, 0);
                        // When no received count is reported, all sent packets count as received;
                        // for example, SentCount 4 with no ReceivedCount stores 4 and 4.
                        var receivedCount = receivedCountValueName != null ? additionalData.GetInteger(receivedCountValueName, 0) : sentCount;

                        // Counts are clamped to 0..32767 before conversion to short, so 40000 is
                        // stored as 32767 and -3 as 0. Payload size is kept only within 0..65535
                        // and hop count only within 0..255; other values, including the -1
                        // defaults, become null.
                        var pingResult = new PingResult(metricSerie.Id, metric.MeasureTimestampId)
                        {
                            SentCount = Convert.ToInt16(sentCount.LimitedTo(0, Int16.MaxValue)),
                            ReceivedCount = Convert.ToInt16(receivedCount.LimitedTo(0, Int16.MaxValue)),
                            MinimumRoundTripMilliseconds = ExtractRoundTripMillisecondsFromAdditionalData(additionalData, minRoundTripValueName),
                            MaximumRoundTripMilliseconds = ExtractRoundTripMillisecondsFromAdditionalData(additionalData, maxRoundTripValueName),
                            AverageRoundTripMilliseconds = ExtractRoundTripAverageFromAdditionalData(additionalData, avgRoundTripValueName),
                            StandardDeviationMilliseconds = ExtractRoundTripAverageFromAdditionalData(additionalData, avgRoundTripStdevValueName),
                            SourceIpAddressString = pingHeaderCache.Value.SourceAddress,
                            DestinationIpAddressString = pingHeaderCache.Value.DestinationAddress,
                            PayloadSizeBytes = pingHeaderCache.Value.PayloadSize.IsBetween(0, UInt16.MaxValue, includeLimits: true) ? pingHeaderCache.Value.PayloadSize : null,
                            HopCount = pingHeaderCache.Value.HopCount.IsBetween(0, Byte.MaxValue, includeLimits: true) ? Convert.ToByte(pingHeaderCache.Value.HopCount) : (byte?)null,
                            Route = pingHeaderCache.Value.Traceroute ?? ""
                        };
                        await context.PingResults.Store(pingResult);
                    }
                }
            }
            return storedMetrics;
        }


        /// <summary>
        /// Resolves a result's target series: blank means the default series, and a Guid is looked
        /// up by id. Any other text is treated as a wildcard pattern matched against the display
        /// names of all series. On failure it returns success false with a readable reason instead
        /// of throwing.
        /// </summary>
        private async Task<(bool Success, MetricSerie MetricSerie, string FailReason)> TryGetMetricSerie(MetricSerie defaultMetricSerie, string targetMetricSerieIdentifier)
        {
            if (string.IsNullOrWhiteSpace(targetMetricSerieIdentifier))
            {
                return (true, defaultMetricSerie, "");
            }

            if (Guid.TryParse(targetMetricSerieIdentifier, out var metricSerieId))
            {
                var metricSerie = await context.MetricSeries.GetById(metricSerieId);
                var success = metricSerie != null;
                var failReason = success ? "" : $"No metric serie with specified id {metricSerieId} found.";
                return (success, metricSerie, failReason);
            }
            else
            {
                // Pattern matching runs over the in-memory collection of all metric series, not
                // through the data context.
                var metricSeries = All.MetricSeries.Entities
                                        .Where(x => x.DisplayName.IsLikeWildcard(targetMetricSerieIdentifier))
                                        .ToArray();
                // Exactly one match is required. For example, "Ping*" matching "Ping A" and "Ping
                // B" fails and lists both names.
                if (metricSeries.Length == 1)
                {
                    return (true, metricSeries[0], "");
                }
                else if (metricSeries.Length > 1)
                {
                    var metricSerieNamesString = string.Join(", ", metricSeries.Select(x => '"' + x.DisplayName + '"'));
                    return (false, null, $"Multiple metric series with specified display name pattern \"{targetMetricSerieIdentifier}\" found: {metricSerieNamesString}");
                }
                else
                {
                    return (false, null, $"No metric serie with specified display name pattern \"{targetMetricSerieIdentifier}\" found.");
                }
            }
        }


        /// <summary>
        /// Returns the first of the given names that exists in the measure result's additional
        /// data, or null if none does; callers use null to mean the value was not reported.
        /// </summary>
        private string GetAdditionalDataValueName(MeasureResult_cls measureResult, params string[] namesToCheck)
        {
            return namesToCheck.FirstOrDefault(oneNameToCheck => measureResult.AdditionalData.HasValue(oneNameToCheck));
        }


        /// <summary>
        /// Same lookup as the overload above, but against the additional data of the whole job
        /// rather than a single result.
        /// </summary>
        private string GetAdditionalDataValueName(MeasureJobResults_cls measureJobResults, params string[] namesToCheck)
        {
            return namesToCheck.FirstOrDefault(oneNameToCheck => measureJobResults.AdditionalData.HasValue(oneNameToCheck));
        }


        /// <summary>
        /// Writes one measure job result per metric series that received stored results, plus one
        /// for the default series, which is always present.
        /// </summary>
        private async Task StoreMeasureJobResult(MetricSerie defaultMetricSerie, FileInformation_cls resultsFileInformation, ExecutingJobInfo_cls jobInfo, MeasureJobResults_cls measureJobResults, IEnumerable<(MeasureResult_cls measureResult, MetricSerie metricSerie)> storedMetrics)
        {
            // Add fake data when no metrics were stored, because this is the MeasureJob top-level table.
            var cachedMeasureResults = storedMetrics.GroupBy(x => x.metricSerie.Id)
                                                    .Where(g => g.Any())
                                                    .Select(g => (g.Key, g.MaxBy(x => x.measureResult.MetricTimestampUTC).measureResult))
                                                    .ToDictionary(x => x.Key, x => x.measureResult);
            // Adds the default series with no measure result only if it received none, giving it a
            // row with null value and null measure timestamp.
            cachedMeasureResults.TryAdd(defaultMetricSerie.Id, null);

            foreach (var (metricSerieId, metricMeasureResult) in cachedMeasureResults)
            {
                // NaN measured values, as written by the DNF path, are stored as null.
                var resultValue = metricMeasureResult?.MeasuredValue;
                if (resultValue != null && Double.IsNaN(resultValue.Value))
                {
                    resultValue = null;
                }

                // Each row is keyed by series id, job generation timestamp and job client id. In
                // the DNF path the generation timestamp comes from the sent job description.
                var jobResult = new MeasureJobResult(metricSerieId, jobInfo.JobGenerationTimestampUtc, jobClient.Id)
                {
                    JobName = jobInfo.Name,
                    ResultValue = resultValue,
                    MeasureTimestampUtc = metricMeasureResult?.MetricTimestampUTC,
                    JobSentTimestampUtc = jobInfo.JobSentToJobClientTimestampUtc,
                    JobStartTimestampUtc = jobInfo.StartTimeUTC,
                    JobEndTimestampUtc = jobInfo.EndTimeUTC,
                    ResultReceivedTimestampUtc = jobInfo.JobInfoReceivedByJobServerTimestampUtc ?? UtcDateTime.Now,
                    ResultCode = measureJobResults.JobResultCode,
                    ResultMessage = measureJobResults.JobResultMessage,
                    ResultMessageExtended = measureJobResults.JobResultReport,
                    ResultArchiveFileName = resultsFileInformation?.File_NE ?? "",
                    ResultArchiveContent = resultsFileInformation?.FileContent ?? Array.Empty<byte>()
                };
                // A failed store is logged and rethrown, so the remaining series are not written
                // and StoreJobLogs is not reached on the normal path.
                try
                {
                    logger.LogInformation("{MessagePrefix}Storing {MeasureJobResultName}: {jobResult}", MessagePrefix, nameof(MeasureJobResult), jobResult);
                    await context.MeasureJobResults.Store(jobResult);
                }
                catch (Exception ex)
                {
                    logger.LogWarning("{MessagePrefix}{exceptionMessage}", MessagePrefix, ex.Message);
                    throw;
                }
            }
        }


        /// <summary>
        /// Saves the result archive under the local job log folder and stores one JobLog row per
        /// stored measure result, each pointing at the file's path relative to that folder. Nothing
        /// happens when there is no archive.
        /// </summary>
        private async Task StoreJobLogs(MetricSerie defaultMetricSerie, FileInformation_cls resultsFileInformation, IEnumerable<(MeasureResult_cls MeasureResult, MetricSerie MetricSerie)> storedMetrics)
        {
            if (resultsFileInformation == null)
            {
                return;
            }

            // The target path is <profile>/20-JobLogs/<MeasurementJobName>/<yyyy>/<MM-dd>/<archive
            // name>, using today's UTC date; jobLogPNE holds the same path without the base
            // folder.
            var logsLocalBasePath = Path.Combine(ApplicationPaths.Current.CustomProfile_DP, "20-JobLogs");
            var jobLogPPath = Path.Combine(defaultMetricSerie.MeasurementJobName, DateTime.UtcNow.ToString("yyyy"), DateTime.UtcNow.ToString("MM-dd"));
            var jobLogPNE = Path.Combine(jobLogPPath, resultsFileInformation.File_NE);
            var jobLogDPLocal = Path.Combine(logsLocalBasePath, jobLogPPath);
            var jobLogFNELocal = Path.Combine(jobLogDPLocal, resultsFileInformation.File_NE);

            // The archive name comes from the package, so a name that resolves outside the dated
            // folder, for example one containing "..", is rejected before anything is written.
            if (!IsInsideFolder(jobLogDPLocal, jobLogFNELocal))
            {
                var msg = $"Job result file name \"{resultsFileInformation.File_NE}\" does not denote a file inside the job log folder.";
                logger.LogWarning("{MessagePrefix}{message}", MessagePrefix, msg);
                throw new InvalidJobResultException(msg);
            }

            if (!Directory.Exists(jobLogDPLocal))
            {
                Directory.CreateDirectory(jobLogDPLocal);
            }

            var fileContent = resultsFileInformation.FileContent ?? Array.Empty<byte>();
            // An existing file with the same name in the same day's folder is overwritten.
            await File.WriteAllBytesAsync(jobLogFNELocal, fileContent, CancellationToken.None);

            foreach (var (metricResult, metricSerie) in storedMetrics)
            {
                // Every log row uses the default series' job name and path, even for results
                // stored against other series.
                var jobLog = new JobLog(metricSerie.Id, metricResult.MetricTimestampUTC, jobResultPackage.ExecutedJobInfo.EndTimeUTC, defaultMetricSerie.MeasurementJobName, jobLogPNE);
                await context.JobLogs.Store(jobLog);
            }
        }


        /// <summary>
        /// Resolves both paths to absolute form and checks that the file path starts with the
        /// folder path plus a trailing separator and is longer than it.
        /// </summary>
        private static bool IsInsideFolder(string folderPath, string filePath)
        {
            var fullFolder = Path.GetFullPath(folderPath);
            // The trailing separator stops a sibling such as "logs2/x" from matching folder
            // "logs", and the length check rejects the folder path itself.
            if (!fullFolder.EndsWith(Path.DirectorySeparatorChar))
            {
                fullFolder += Path.DirectorySeparatorChar;
            }
            var fullFile = Path.GetFullPath(filePath);
            return fullFile.Length > fullFolder.Length
                   && fullFile.StartsWith(fullFolder, StringComparison.Ordinal);
        }


        /// <summary>
        /// Returns null when the value was not reported. Otherwise it converts to float and returns
        /// null for NaN or infinity, including doubles too large for float.
        /// </summary>
        internal static float? ExtractRoundTripAverageFromAdditionalData(MeasureJobResultsAdditionalData_cls data, string valueName)
        {
            if (valueName == null)
            {
                return null;
            }

            var doubleValue = data.GetDouble(valueName, 0);
            var result = Convert.ToSingle(doubleValue);
            if (!Single.IsFinite(result))
                return null;

            return result;
        }


        /// <summary>
        /// Returns null when the value was not reported. Otherwise it rounds half away from zero,
        /// so 12.5 becomes 13 and -0.5 becomes -1, before converting to short.
        /// </summary>
        internal static short? ExtractRoundTripMillisecondsFromAdditionalData(MeasureJobResultsAdditionalData_cls data, string valueName)
        {
            if (valueName == null)
            {
                return null;
            }

            var doubleValue = data.GetDouble(valueName, 0);
            var rounded = Math.Round(doubleValue, MidpointRounding.AwayFromZero);
            // NaN, infinite and out-of-range values become null.
            if (Double.IsNaN(rounded) || rounded < Int16.MinValue || rounded > Int16.MaxValue)
                return null;
            return Convert.ToInt16(rounded);
        }


        /// <summary>
        /// Signals that a package cannot be processed on the normal path; ProcessJobResultPackage
        /// catches it and switches to the DNF fallback.
        /// </summary>
        private class InvalidJobResultException : Exception
        {
            public InvalidJobResultException()
            {
            }


            public InvalidJobResultException(string message, Exception innerException = null)
                : base(message, innerException)
            {
            }
        }
    }
}
