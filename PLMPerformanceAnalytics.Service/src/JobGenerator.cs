/*
 * Produces the job packets for one connected job client. It loads the metric series assigned to
 * that client, groups them by trimmed serial execution group name, and streams one
 * TransportPaket_cls for each series that passes the enablement, client, mode, running-job and
 * schedule checks. A group's schedule is evaluated once, from the primary series' schedule string
 * and last start timestamp, and the cached result decides for the group's later series. Each
 * accepted job gets a unique name from a per-site, per-job counter that is kept in a static
 * dictionary and persisted in settings. Its files are packed into a 7z archive on a worker thread,
 * while GenerateDemoJobs skips all of this and wraps copies of a fixed demo zip.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Valsalor.InfoSys;
using Valsalor.Library.Extensions.Core;
using Valsalor.Library.Tools;
using VALSALOR.PlmJobManager.JobServer.ClientCommunication;
using VALSALOR.Tools;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx.Synchronous;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model.Configuration;
using SevenZip;

namespace PLMPerformanceAnalytics.Service;

/// <summary>
/// One instance serves one client connection. The hostInfo it receives supplies the client's mode,
/// time zone and current executing and waiting jobs, which all of the checks below read.
/// </summary>
internal class JobGenerator
{
  private readonly IContext _context;
  private readonly ILogger<JobClientConnectionHandler> _logger;
  private readonly VALSALOR.PlmJobManager.JobServer.ClientCommunication.HostInfo_cls _hostInfo;
  private readonly Model.Configuration.JobClient _jobClient;
  private readonly EndPoint _jobClientRemoteEndpoint;
  private readonly ConnectionContext _connectionContext;
  /// <summary>
  /// Filled on first use by MessagePrefix, so GetMessagePrefix(1) runs once per instance.
  /// </summary>
  private string? messagePrefix;
  /// <summary>
  /// Static, so demo job set numbers keep rising across all generator instances and connections.
  /// </summary>
  private static int jobSetNumber;

  public JobGenerator(
      IContext context,
      IServiceProvider serviceProvider,
      ILogger<JobClientConnectionHandler> logger,
      IInfoSys infoSys,
      VALSALOR.PlmJobManager.JobServer.ClientCommunication.HostInfo_cls hostInfo,
      Model.Configuration.JobClient jobClient,
      EndPoint jobClientRemoteEndpoint,
      ConnectionContext connectionContext
      )
  {
    _context = context;
    _logger = logger;
    _hostInfo = hostInfo;
    _jobClient = jobClient;
    _jobClientRemoteEndpoint = jobClientRemoteEndpoint;
    _connectionContext = connectionContext;
  }

  private string MessagePrefix => messagePrefix ??= _connectionContext.GetMessagePrefix(1);

  /// <summary>
  /// Describes one group of series that share a trimmed execution group name. For the empty name it
  /// holds all ungrouped series, and each of those is then handled on its own.
  /// </summary>
  private class SerialExecutionGroupInfo
  {
    public string? GroupName { get; }

    [MemberNotNullWhen(true, nameof(GroupName))]
    public bool IsSerialExecutionGroup => !string.IsNullOrWhiteSpace(GroupName);
    /// <summary>
    /// True only for a named group with at least two series. A named group of one behaves like an
    /// ungrouped series in the running-job checks.
    /// </summary>
    [MemberNotNullWhen(true, nameof(GroupName))]
    public bool GroupHasSecondaryMetricSeries => IsSerialExecutionGroup && MetricSeriesCount > 1;
    public int MetricSeriesCount { get; }
    public MetricSerie[] AllMetricSeriesInExecutionOrder { get; }
    public MetricSerie PrimaryMetricSerie { get; }
    /// <summary>
    /// Null until the first series of the group reaches the schedule check in TryGenerateJob. That
    /// series stores the result, and later series of the same instance reuse it instead of
    /// evaluating the schedule again.
    /// </summary>
    public bool? ExecutionGroupIsValidBySchedule { get; set; } = null;
    public int[] DuplicateExecutionOrders { get; }

    public bool IsPrimaryMetricSerie(MetricSerie metricSerie)
    {
      return metricSerie.Id == this.PrimaryMetricSerie.Id;
    }

    /// <summary>
    /// A series counts as secondary only if it belongs to this group and is not first in execution
    /// order.
    /// </summary>
    public bool IsSecondaryMetricSerie(MetricSerie metricSerie)
    {
      return !IsPrimaryMetricSerie(metricSerie) && this.AllMetricSeriesInExecutionOrder.Any(x => x.Id == metricSerie.Id);
    }

    public SerialExecutionGroupInfo(IGrouping<string, MetricSerie> metricSeriesGroup)
    {

      GroupName = metricSeriesGroup.Key;
      // Sorts by execution order. On ties, series with an empty schedule come first (true sorts
      // before false when descending), then PrimarySortOrder decides. The first element becomes
      // the primary, whose schedule drives the whole group.
      AllMetricSeriesInExecutionOrder = metricSeriesGroup
          .OrderBy(x => x.MeasurementSerialExecutionOrder)
          .ThenByDescending(x => x.MeasurementJobSchedule.Length == 0)
          .ThenBy(x => x.PrimarySortOrder)
          .ToArray();

      MetricSeriesCount = AllMetricSeriesInExecutionOrder.Length;
      PrimaryMetricSerie = AllMetricSeriesInExecutionOrder.First();

      // Lists each execution order value used more than once, in ascending order; for example,
      // orders 1,1,2,3,3 give [1,3]. These values are only logged, and the sort above still fixes
      // the order.
      DuplicateExecutionOrders = AllMetricSeriesInExecutionOrder
          .GroupBy(x => x.MeasurementSerialExecutionOrder)
          .Where(x => x.Count() > 1)
          .Select(x => x.Key)
          .OrderBy(x => x)
          .ToArray();
    }
  }

  private record ScheduleDebug(DateTime TP_C, DateTime TP_P, bool ScheduleIsValid, string Schedule);

  /// <summary>
  /// Lazy: nothing is queried until the caller starts enumerating, and groups are processed only as
  /// far as the caller pulls packets.
  /// </summary>
  public async IAsyncEnumerable<TransportPaket_cls> GenerateJobs([EnumeratorCancellation] CancellationToken cancellationToken)
  {
    _logger.LogInformation("{MessagePrefix}Generating new jobs for client {HostName}", MessagePrefix, _jobClient.HostName);

    var metricSeries = await this._context.MetricSeries.GetByJobClient(_jobClient);

    // Group measure series by serial execution group name
    var serialExecutionGroups = metricSeries
        .GroupBy(x => x.MeasurementSerialExecutionGroup.Trim())
        .ToList();

    foreach (var metricSeriesGroup in serialExecutionGroups)
    {
      var serialExecutionGroupInfo = new SerialExecutionGroupInfo(metricSeriesGroup);

      // Ungrouped series (empty name) skip the duplicate check and the busy-group check.
      if (serialExecutionGroupInfo.IsSerialExecutionGroup)
      {
        // Check for duplicate execution order values in the group
        foreach (var duplicateExecutionOrder in serialExecutionGroupInfo.DuplicateExecutionOrders)
        {
          _logger.LogWarning("{MessagePrefix}Duplicate execution order value {duplicateExecutionOrder} detected on group of [{PrimaryMetricSerieDisplayName}]",
              MessagePrefix,
              duplicateExecutionOrder,
              serialExecutionGroupInfo.PrimaryMetricSerie.DisplayName
              );
        }

        // Skip job generation if one of the jobs of the serial execution group is currently running or waiting
        if (serialExecutionGroupInfo.GroupHasSecondaryMetricSeries)
        {
          // For groups with secondaries, the whole group is held back while any of its jobs is
          // executing or waiting on the client, with names compared ignoring case. This keeps a
          // new round of the group from being queued while the previous one is still present.
          var executingAndWaitingJobs = _hostInfo.ExecutingJobsCurrent.Concat(_hostInfo.WaitingForExecutionJobsCurrent);
          var executingAndWaitingJobsOfThisGroupCount = executingAndWaitingJobs
              .Count(x => string.Equals(x.SerialExecutionGroupName, serialExecutionGroupInfo!.GroupName, StringComparison.OrdinalIgnoreCase));

          if (executingAndWaitingJobsOfThisGroupCount > 0)
          {
            _logger.LogDebug("{MessagePrefix}Skipping job generation for serial execution group [{serialExecutionGroupName}]. There are currently [{executingAndWaitingJobsOfThisGroupCount}] jobs of this group running or waiting on the client.",
                MessagePrefix,
                serialExecutionGroupInfo.GroupName,
                executingAndWaitingJobsOfThisGroupCount);
            // Skips every series of this group for this round.
            continue;
          }
        }
      }

      await foreach (var transportPaket in this.GenerateJobs(serialExecutionGroupInfo, cancellationToken))
      {
        yield return transportPaket;
      }
    }
  }

  /// <summary>
  /// Tries each series in execution order and yields only those for which TryGenerateJob returns a
  /// packet; a skipped series does not stop the rest.
  /// </summary>
  private async IAsyncEnumerable<TransportPaket_cls> GenerateJobs(SerialExecutionGroupInfo serialExecutionGroupInfo, [EnumeratorCancellation] CancellationToken cancellationToken)
  {
    // Execute jobs in order
    foreach (var metricSerie in serialExecutionGroupInfo.AllMetricSeriesInExecutionOrder)
    {
      var job = await this.TryGenerateJob(serialExecutionGroupInfo, metricSerie, cancellationToken);

      if (job == null)
      {
        // skip job for metric serie. a new job was not generated
        continue;
      }

      yield return job;
    }
  }

  /// <summary>
  /// Returns null when the series must be skipped, after logging the reason. The schedule check
  /// comes after all the cheaper checks because it writes the last start timestamp.
  /// </summary>
  private async Task<TransportPaket_cls?> TryGenerateJob(SerialExecutionGroupInfo serialExecutionGroupInfo, MetricSerie metricSerie, CancellationToken cancellationToken)
  {
    var skipPrefix = $"Skipping job generation for MetricSerie {metricSerie.DisplayName}";

    // Jump back, if we should not generate a job
    if (!metricSerie.MeasurementIsEnabled)
    {
      _logger.LogDebug("{MessagePrefix}{skipPrefix}: Measurement is not enabled.", MessagePrefix, skipPrefix);
      return null;
    }
    if (metricSerie.SiteDefinition != null && !metricSerie.SiteDefinition.IsEnabled)
    {
      _logger.LogDebug("{MessagePrefix}{skipPrefix}: Site {siteDisplayName} is not enabled.", MessagePrefix, skipPrefix, metricSerie.SiteDefinition.DisplayName);
      return null;
    }
    if (metricSerie.MeasurementDefinition == null)
    {
      _logger.LogWarning("{MessagePrefix}{skipPrefix}: No measurement definition is assigned.", MessagePrefix, skipPrefix);
      return null;
    }
    if (!metricSerie.MeasurementDefinition.IsEnabled)
    {
      _logger.LogDebug("{MessagePrefix}{skipPrefix}: Measurement definition {measurementDefinitionDisplayName} is not enabled.", MessagePrefix, skipPrefix, metricSerie.MeasurementDefinition.DisplayName);
      return null;
    }
    // A series with no assigned client compares null with the Id, so it is skipped too.
    if ((metricSerie.MeasureByJobClient?.Id) != _jobClient.Id)
    {
      _logger.LogWarning("{MessagePrefix}{skipPrefix}: Requested job client [{ConnectedJobClientHostName}] does not match the assigned job client [{MetricSerieJobClientHostName}].",
          MessagePrefix,
          skipPrefix,
          _jobClient.HostName,
          metricSerie.MeasureByJobClient?.HostName ?? "null");
      return null;
    }
    if (!IsExecutionModeValid(metricSerie.MeasurementExecutionMode))
    {
      _logger.LogDebug("{MessagePrefix}{skipPrefix}: JobClient is in Mode '{JobClientMode}' Measurement is in execution mode '{MeasurementExecutionMode}'.", MessagePrefix, skipPrefix, _hostInfo.JobClientMode, metricSerie.MeasurementExecutionMode);
      return null;
    }
    // Groups with secondaries were already filtered at group level. Here an ungrouped series or a
    // single-series group is skipped only if a job with this series' Id is executing; waiting jobs
    // are not counted.
    if (!serialExecutionGroupInfo.GroupHasSecondaryMetricSeries)
    {
      var runningJobs = _hostInfo.ExecutingJobsCurrent.Count(x => x.JobIdentification == metricSerie.Id.ToString());
      if (runningJobs > 0)
      {
        _logger.LogDebug("{MessagePrefix}{skipPrefix}: The job is currently executing on the job client.", MessagePrefix, skipPrefix);
        return null;
      }
    }

    var measurementDefinition = metricSerie.MeasurementDefinition;
    var jobScriptDPNE = measurementDefinition.ScriptPath;
    // Relative script paths are resolved under the custom job scripts root; absolute paths are
    // used as they are.
    if (!Path.IsPathRooted(jobScriptDPNE))
    {
      jobScriptDPNE = Path.Combine(ApplicationPaths.Current.CustomJobScripts_Root_DP, measurementDefinition.ScriptPath);
    }
    if (!File.Exists(jobScriptDPNE))
    {
      _logger.LogWarning("{MessagePrefix}{skipPrefix}: JobScript not found: {jobScriptDPNE}", MessagePrefix, skipPrefix, jobScriptDPNE);
      return null;
    }

    // Inside a named group, the schedule and its timestamp setting belong to the primary series,
    // so all members share one settings instance name.
    var primaryMetricSerie = serialExecutionGroupInfo.IsSerialExecutionGroup ? serialExecutionGroupInfo.PrimaryMetricSerie : metricSerie;
    var settingsOptions = PLMPerformanceAnalytics.Data.SettingsOptions.Async()
        .WithInstanceName($"MetricSerieId={primaryMetricSerie.Id}");

    // Falls back to JF_DateReset when no timestamp has been stored for this instance yet.
    var lastJobExecutionStartTimestamp = await this._context.Settings.Get(
        "LastJobExecutionStartTimestamp",
        settingsOptions,
        defaultResult: VALSALOR.Tools.JF_ToolsFile.JF_DateReset
        );

    // This only logs a warning; secondaries always follow the primary's schedule through the
    // cached group result.
    if (serialExecutionGroupInfo.IsSerialExecutionGroup && serialExecutionGroupInfo.IsSecondaryMetricSerie(metricSerie) && !string.IsNullOrWhiteSpace(metricSerie.MeasurementJobSchedule))
    {
      _logger.LogWarning("{MessagePrefix}The metric serie is not the primary within the execution group, but has a schedule defined. The schedule will be ignored. [{MetricSerieDisplayName}]",
          MessagePrefix,
          metricSerie.DisplayName);
    }

    // Compute, if job execution matches schedule (for all secondary jobs of a exection group, they will be used from the TimeStamp of the primary job)
    if (!serialExecutionGroupInfo.IsSerialExecutionGroup || serialExecutionGroupInfo.ExecutionGroupIsValidBySchedule == null)
    {
      _logger.LogDebug("");

      // The current time is converted to the client's time zone, to match the client-local
      // timestamps saved below.
      var jobClientLocalDateTimeNow = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, _hostInfo.JobClientTimeZoneInfo);

      var timeScheduler = new TimeScheduler_cls("PPA_JobGenerator");
      var timeScheduleIsValid = timeScheduler.ScheduleString_Valid_by_Time(
          tp_C: jobClientLocalDateTimeNow,
          tp_P: lastJobExecutionStartTimestamp,
          ScheduleString: primaryMetricSerie.MeasurementJobSchedule,
          T1_Offset: TimeSpan.FromMinutes(10),
          Nr_L1_Loops: 30,
          Nr_L2_Loops: 60);

      // Cached before the mode override below, so the group's later series follow the raw schedule
      // result.
      serialExecutionGroupInfo.ExecutionGroupIsValidBySchedule = timeScheduleIsValid;

      _logger.LogDebug("{MessagePrefix}Computing schedule for job [{metricSerieDisplayName}] based on schedule string from [{mainMetricSerieDisplayName}]", MessagePrefix, metricSerie.DisplayName, primaryMetricSerie.DisplayName);
      _logger.LogDebug("{MessagePrefix} - Job Client Time: {JobClientLocalDateTimeNow:dd.MM.yyyy HH:mm:ss} (TZ={JobClientTimeZoneId})", MessagePrefix, jobClientLocalDateTimeNow, _hostInfo.JobClientTimeZoneId);
      _logger.LogDebug("{MessagePrefix} - Last job start:  {LastJobExecutionStartTimestamp:dd.MM.yyyy HH:mm:ss} (TZ={JobClientTimeZoneId})", MessagePrefix, lastJobExecutionStartTimestamp, _hostInfo.JobClientTimeZoneId);
      _logger.LogDebug("{MessagePrefix} - Schedule rules:  {MeasurementJobSchedule}", MessagePrefix, primaryMetricSerie.MeasurementJobSchedule);
      _logger.LogDebug("{MessagePrefix} - Result:          {ScheduleResult}", MessagePrefix, timeScheduleIsValid ? "OK - Schedule matches. Job will be generated." : "NO - Schedule does not match. Job generation will be skipped.");

      // In any of these three modes the job is generated regardless of the schedule result.
      if ((_hostInfo.JobClientMode == HostInfo_cls.ClientMode.LOCAL_TEST | _hostInfo.JobClientMode == HostInfo_cls.ClientMode.RANDOM_WAIT) | _hostInfo.JobClientMode == HostInfo_cls.ClientMode.DEMO)
      {
        // In test modes, we always generate the job (even if the schedule does not match)
        _logger.LogInformation("{MessagePrefix}OK - Schedule matching check skipped, because JobClient mode is '{JobClientMode}'. Job [{metricSerieDisplayName}] will be generated.", MessagePrefix, _hostInfo.JobClientMode, metricSerie.DisplayName);
      }
      else if (timeScheduleIsValid)
      {
        // Generate job
        _logger.LogInformation("{MessagePrefix}OK - Schedule matches. Job [{metricSerieDisplayName}] will be generated.", MessagePrefix, metricSerie.DisplayName);
      }
      else
      {
        // Skip job generation
        _logger.LogInformation("{MessagePrefix}{skipPrefix}: Schedule does not match. Job [{metricSerieDisplayName}] generation will be skipped.", MessagePrefix, skipPrefix, metricSerie.DisplayName);
        return null;
      }

      // Reached only when a job will be built. The start time is saved before packing, so a later
      // packing failure still leaves the new timestamp stored.
      await this._context.Settings.Save(
          "LastJobExecutionStartTimestamp",
          jobClientLocalDateTimeNow,
          settingsOptions);
    }
    else
    {
      // Later series of a group reuse the cached decision and do not save a new timestamp.
      if (serialExecutionGroupInfo.ExecutionGroupIsValidBySchedule.Value)
      {
        _logger.LogInformation("{MessagePrefix}OK - Schedule matches (job is secondary in execution group). Job [{metricSerieDisplayName}] will be generated.", MessagePrefix, metricSerie.DisplayName);
      }
      else
      {
        _logger.LogInformation("{MessagePrefix}{skipPrefix}: Schedule does not match (job is secondary in execution group). Job [{metricSerieDisplayName}] generation will be skipped.", MessagePrefix, skipPrefix, metricSerie.DisplayName);
        return null;
      }
    }

    // compute new job number unique job name
    var siteId = metricSerie.SiteDefinition?.SiteId ?? "NoSiteId";
    var jobName = metricSerie.MeasurementJobName.IfNullOrEmpty(metricSerie.Id.ToString());
    var nextJobNumber = await this.GetNextJobNumber(siteId, jobName);
    // Numbers count per site and job name, zero-padded to seven digits; for example, site S1, name
    // Ping and number 42 give S1_Ping_0000042. Series without a site definition use NoSiteId.
    var jobNameUnique = $"{siteId}_{jobName}_{nextJobNumber:0000000}";

    // Create job
    var jobScriptNE = VALSALOR.Tools.JF_ToolsFile.ParsePath_NE(jobScriptDPNE);
    var jobSourceDP = VALSALOR.Tools.JF_ToolsFile.ParsePath_DP(jobScriptDPNE);

    // setup variable replacer
    var replacerValues = new GitterVariableReplacerValues()
    {
      JobName = jobName,
      JobNameUnique = jobNameUnique,
      JobIdentification = metricSerie.Id.ToString(),
      AdditionalTextFileWildcards = [],
      IsLocalJobClientConnection = HostInformation.IsLocalEndpoint(_jobClientRemoteEndpoint),
    };
    var variableReplacer = new GitterVariableReplacer(_context, this._hostInfo, _jobClient, metricSerie, replacerValues);

    #region Encrypt credentials
    // The username is encrypted here, while the password is already stored encrypted. Each is
    // wrapped in double quotes so the script receives them as two start arguments.
    var usernameForJobEncrypted = VALSALOR.Tools.JF_Encryption.EncryptAuto(metricSerie.MeasurementJobUsername!);

    var jobStartParameters =
        "\"" +
        usernameForJobEncrypted +
        "\" \"" +
        metricSerie.MeasurementJobPasswordEncrypted +
        "\"";
    #endregion

    // JobIdentification carries the series Id, which the running-job check in TryGenerateJob
    // matches. The group name lets GenerateJobs recognise the group's jobs on the client.
    var jobToExecute = new JobToExecute_cls(jobNameUnique, 1, jobScriptNE, jobStartParameters)
    {
      JobIdentification = metricSerie.Id.ToString(),
      SerialExecutionGroupName = metricSerie.MeasurementSerialExecutionGroup
    };

    var jobPackageZipTempFile = await this.PackJobZipAsync(jobToExecute, metricSerie!, jobSourceDP!, jobScriptNE, variableReplacer, cancellationToken);
    var jobPackage = new TransportPaket_cls(jobToExecute, jobPackageZipTempFile);
    // The temporary archive is deleted right after the packet is built, so the packet cannot read
    // from that path later.
    jobPackageZipTempFile.Delete();

    return jobPackage;
  }

  /// <summary>
  /// LIVE accepts only RealMeasurement. LOCAL_TEST, DEMO and RANDOM_WAIT accept RealMeasurement
  /// plus LocalTest, Demo or TimeJitter respectively. TEST_WAIT, and any mode not listed here,
  /// accepts every execution mode.
  /// </summary>
  private bool IsExecutionModeValid(MeasurementExecutionMode measurementExecutionMode)
  {
    var isValid = true;
    switch (_hostInfo.JobClientMode)
    {
      case HostInfo_cls.ClientMode.LIVE:
        if (measurementExecutionMode != MeasurementExecutionMode.RealMeasurement)
        {
          isValid = false;
        }
        break;
      case HostInfo_cls.ClientMode.LOCAL_TEST:
        if (!(measurementExecutionMode == MeasurementExecutionMode.LocalTest || measurementExecutionMode == MeasurementExecutionMode.RealMeasurement))
        {
          isValid = false;
        }
        break;
      case HostInfo_cls.ClientMode.DEMO:
        if (!(measurementExecutionMode == MeasurementExecutionMode.Demo || measurementExecutionMode == MeasurementExecutionMode.RealMeasurement))
        {
          isValid = false;
        }
        break;
      case HostInfo_cls.ClientMode.RANDOM_WAIT:
        if (!(measurementExecutionMode == MeasurementExecutionMode.TimeJitter || measurementExecutionMode == MeasurementExecutionMode.RealMeasurement))
        {
          isValid = false;
        }
        break;
      case HostInfo_cls.ClientMode.TEST_WAIT:
        break;
    }
    return isValid;
  }

  /// <summary>
  /// Static cache of the last issued number per site/job key, shared by all instances and loaded
  /// from settings once; null means it has not been loaded yet.
  /// </summary>
  private static ConcurrentDictionary<string, int>? nextJobNumbers = null;
  /// <summary>
  /// Guards only the one-time load; increments rely on the atomic AddOrUpdate of the concurrent
  /// dictionary.
  /// </summary>
  private static readonly object NextJobNumbersLock = new();
  private async Task<int> GetNextJobNumber(string siteId, string jobName)
  {
    var siteIdJsonEncoded = JsonEncodedText.Encode(siteId);
    var jobNameJsonEncoded = JsonEncodedText.Encode(jobName);
    // The key is a small JSON object built from encoded values, so quotes or backslashes in names
    // cannot break its form; for example, site S1 and job Ping give { "Site": "S1", "Job": "Ping"
    // }.
    var instanceName = $"{{ \"Site\": \"{siteIdJsonEncoded}\", \"Job\": \"{jobNameJsonEncoded}\" }}";
    lock (NextJobNumbersLock)
    {
      if (nextJobNumbers == null)
      {
        // Waits synchronously because await is not allowed inside a lock block.
        var storedJobNumberTexts = _context.Settings.GetAllInstances("LastJobNumber", SettingsOptions.Synchronously()).WaitAndUnwrapException();

        // Stored values that do not parse as integers are dropped, so such a key restarts at 1.
        var storedJobNumbers = storedJobNumberTexts
            .Where(x => int.TryParse(x.Value, out var _))
            .Select(x => new KeyValuePair<string, int>(x.Key, int.Parse(x.Value)));

        nextJobNumbers = new(storedJobNumbers);
      }
    }

    // New keys start at 1 and existing keys are incremented; for example, a stored 41 yields 42.
    int nextJobNumber = nextJobNumbers.AddOrUpdate(instanceName, _ => 1, (k, v) => v + 1);

    // The number just issued is saved per key, so numbering resumes from it after a restart.
    await _context.Settings.Save("LastJobNumber", nextJobNumber.ToString(), PLMPerformanceAnalytics.Data.SettingsOptions.Async().WithInstanceName(instanceName));

    return nextJobNumber;
  }

  private async Task<FileInfo> PackJobZipAsync(JobToExecute_cls jobToExecute, MetricSerie metricSerie, string jobSourceDP, string jobScriptNE, GitterVariableReplacer variableReplacer, CancellationToken cancellationToken)
  {
    // Runs the synchronous compression on the thread pool. Passing the token to Task.Run only
    // prevents the work from starting if cancellation was already requested.
    return await Task.Run(() => PackJobZip(
        jobToExecute,
        metricSerie,
        jobSourceDP,
        jobScriptNE,
        variableReplacer,
        cancellationToken), cancellationToken);
  }

  private FileInfo PackJobZip(JobToExecute_cls jobToExecute, MetricSerie metricSerie, string jobSourceDP, string jobScriptNE, GitterVariableReplacer variableReplacer, CancellationToken cancellationToken)
  {
    var compressor = Valsalor.Library.Tools.SevenZipFacade.GetCompressor();
    compressor.ArchiveFormat = OutArchiveFormat.SevenZip;
    compressor.CompressionMethod = SevenZip.CompressionMethod.Lzma;
    compressor.CompressionLevel = CompressionLevel.Normal;
    compressor.CompressionMode = CompressionMode.Create;

    // The archive is named after the unique job name in the temp folder. An existing file with
    // that name is removed first, so Create mode starts from an empty archive.
    var archiveFileDPNE = System.IO.Path.Combine(ApplicationPaths.Current.TempDir, variableReplacer.Configuration.JobNameUnique + ".7z");

    if (System.IO.File.Exists(archiveFileDPNE))
    {
      System.IO.File.Delete(archiveFileDPNE);
    }

    string jobScriptDPNE = Path.Combine(jobSourceDP, jobScriptNE);
    // The script text is read so that GetJobZipContent can scan it for include directives.
    var jobScriptContent = System.IO.File.ReadAllText(jobScriptDPNE);

    // Disposed when this method returns, after the archive has been written from the stream
    // dictionary.
    using var jobZipContent = this.GetJobZipContent(jobToExecute, metricSerie, jobSourceDP, jobScriptContent, variableReplacer);
    var streamsDictionary = jobZipContent.ToStreamsDictionary();
    compressor.CompressStreamDictionary(streamsDictionary, archiveFileDPNE, "");

    return new FileInfo(archiveFileDPNE);
  }

  /// <summary>
  /// Collects the archive entries: the whole job source folder, the serialized job description, the
  /// site definition when one exists, and every file or folder named by an include directive in the
  /// script. The caller owns and disposes the returned content.
  /// </summary>
  private JobZipContent GetJobZipContent(JobToExecute_cls jobToExecute, MetricSerie metricSerie, string jobSourceRootDP, string jobScriptContent, GitterVariableReplacer variableReplacer)
  {
    VALSALOR.Tools.JF_ObjectSerialization_cls jF_ObjectSerialization_Cls = new VALSALOR.Tools.JF_ObjectSerialization_cls();
    var jobZipContent = new JobZipContent(variableReplacer);

    // add the job source folder
    jobZipContent.AddFolder(jobSourceRootDP, false, null, true);

    // add the serialized JobToExecute 
    // rename jobToExecute.xml to zzJobToExecute.xml, so it is packed at the end
    // this is safer, because power failure will then not leave the xml file on the client, but will also remove the job script file (which is packed first)
    var jobToExecuteStream = new System.IO.MemoryStream();
    jF_ObjectSerialization_Cls.WriteToXML_Stream(jobToExecute, jobToExecuteStream);
    jobZipContent.AddStream(jobToExecuteStream, $"zzJobToExecute.xml", true);

    var siteDef = metricSerie.SiteDefinition?.SiteDef;
    if (siteDef != null)
    {
      var siteDefStream = new System.IO.MemoryStream();
      // The site definition XML is written with code page 1252 rather than the default encoding.
      jF_ObjectSerialization_Cls.WriteToXML_Stream(siteDef, siteDefStream, Encoding.GetEncoding(1252));
      jobZipContent.AddStream(siteDefStream, $"SiteDef.xml", true);
    }

    // add all include job scripts into the custom jobscripts folder
    var jobScriptContentWithUnixNewlines = jobScriptContent
        .Replace("\r\n", "\n")
        .Replace('\r', '\n');

    // Newlines were normalised first, so a trailing carriage return cannot end up in an unquoted
    // value. The pattern matches PLMPerf_10-JobScriptsInc or JobMgr_10-JobScriptsInc followed by
    // an equals sign. It then captures either the quoted text, up to the last quote on the line,
    // or the rest of the line; for example, JobMgr_10-JobScriptsInc1 = "Common\Lib" gives
    // Common\Lib.
    var jobScriptRegexMatches = Regex.Matches(
        jobScriptContentWithUnixNewlines,
        @"(PLMPerf|JobMgr)_10-JobScriptsInc.*?=\s*(""(?<inc>.*)""|(?<inc>.*))",
        RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture
        );
    var jobScriptInclude = jobScriptRegexMatches
        .Where(x => x.Success)
        .Select(x => x.Groups["inc"].Value);

    foreach (var jobScriptIncludeDPNE in jobScriptInclude)
    {
      // Includes resolve under the custom job scripts root; Path.Combine returns a rooted include
      // unchanged.
      string filePath = Path.Combine(ApplicationPaths.Current.CustomJobScripts_Root_DP, jobScriptIncludeDPNE.Trim());

      // An include may be a file, added flat under its own name, or a folder, added like the job
      // source. A path that is neither is silently ignored.
      if (File.Exists(filePath))
      {
        var fileName = Path.GetFileName(filePath);
        jobZipContent.AddFile(filePath, fileName, false);
      }

      if (Directory.Exists(filePath))
      {
        jobZipContent.AddFolder(filePath, false, null, true);
      }
    }

    return jobZipContent;
  }

  /// <summary>
  /// Parses cmd tools parameters into named xml documents, which can be added as zipfile entries
  /// </summary>
  private IEnumerable<(string filename, XDocument xml)> ParseCmdToolsParametersXml(string cmdToolsParametersXml)
  {
    // Lazy iterator: the input is parsed only when enumerated, and empty or unparsable text yields
    // nothing.
    if (string.IsNullOrEmpty(cmdToolsParametersXml))
    {
      yield break;
    }

    var xml = TryParseXDocument(cmdToolsParametersXml);

    if (xml?.Root == null)
    {
      yield break;
    }

    var subActionSettings = new List<XElement>();

    if (xml.Root.Name.LocalName == "SubActionSettings_cls")
    {
      // Case 1: It is a single SubActionSettings_cls
      subActionSettings.Add(xml.Root);
    }
    else
    {
      // Case 2: It is a list of SubActionSettings_cls
      subActionSettings.AddRange(xml.Root.Elements("SubActionSettings_cls"));
    }

    foreach (var element in subActionSettings)
    {
      // Missing child elements become empty parts. The entry name is name_#action_#subaction.xml,
      // with each part first passed through FileNameRemoveForbiddenChars.
      var name = element.Element("Name")?.Value ?? "";
      var action = element.Element("Action")?.Value ?? "";
      var subaction = element.Element("Subaction")?.Value ?? "";
      var filename = new StringBuilder()
          .Append(VALSALOR.Tools.JF_ToolsFile.FileNameRemoveForbiddenChars(name, "_"))
          .Append("_#")
          .Append(VALSALOR.Tools.JF_ToolsFile.FileNameRemoveForbiddenChars(action, "_"))
          .Append("_#")
          .Append(VALSALOR.Tools.JF_ToolsFile.FileNameRemoveForbiddenChars(subaction, "_"))
          .Append(".xml")
          .ToString();

      // The element is copied so that each new document owns its own tree, separate from the
      // parsed source document.
      var newElement = new XElement(element);
      var newDocument = new XDocument(newElement);

      yield return (filename, newDocument);
    }
  }

  /// <summary>
  /// Returns null instead of throwing on malformed XML, and logs the rejected text with the
  /// exception.
  /// </summary>
  private XDocument? TryParseXDocument(string xml)
  {
    try
    {
      return XDocument.Parse(xml);
    }
    catch (Exception ex)
    {
      _logger.LogWarning(ex, "Failed to parse XML: {xml}", xml);
      return null;
    }
  }

  /// <summary>
  /// Yields seven packets per call: two without a group, two in Group_1 and three in Group_2. All
  /// of them carry the same set number; for example, PingJob_3.2.1 is the first Group_2 job of set
  /// 3.
  /// </summary>
  public async IAsyncEnumerable<TransportPaket_cls> GenerateDemoJobs([EnumeratorCancellation] CancellationToken cancellationToken)
  {
    _logger.LogInformation("{MessagePrefix}Generating DEMO jobs for {jobClientHostDnsName}", MessagePrefix, _jobClient.HostDnsName);

    // increase the number of the demo job set
    Interlocked.Increment(ref jobSetNumber);

    // jobs without execution group
    var jobPaket = await this.GenerateDemoJob("", $"PingJob_{jobSetNumber}.0.1_no_group", cancellationToken);
    yield return jobPaket;
    jobPaket = await this.GenerateDemoJob("", $"PingJob_{jobSetNumber}.0.2_no_group", cancellationToken);
    yield return jobPaket;

    // two jobs in execution group 1
    jobPaket = await this.GenerateDemoJob("Group_1", $"PingJob_{jobSetNumber}.1.1", cancellationToken);
    yield return jobPaket;
    jobPaket = await this.GenerateDemoJob("Group_1", $"PingJob_{jobSetNumber}.1.2", cancellationToken);
    yield return jobPaket;

    // three jobs in execution group 2
    jobPaket = await this.GenerateDemoJob("Group_2", $"PingJob_{jobSetNumber}.2.1", cancellationToken);
    yield return jobPaket;
    jobPaket = await this.GenerateDemoJob("Group_2", $"PingJob_{jobSetNumber}.2.2", cancellationToken);
    yield return jobPaket;
    jobPaket = await this.GenerateDemoJob("Group_2", $"PingJob_{jobSetNumber}.2.3", cancellationToken);
    yield return jobPaket;
  }

  /// <summary>
  /// Builds a demo packet from a copy of the fixed demo zip, renamed after the job, with RunJob.cmd
  /// as the script and the given group name.
  /// </summary>
  private async Task<TransportPaket_cls> GenerateDemoJob(string serialExecutionGroupName, string jobName, CancellationToken cancellationToken)
  {
    var jobToExecute = new JobToExecute_cls(jobName, 1, "RunJob.cmd")
    {
      SerialExecutionGroupName = serialExecutionGroupName
    };

    // load demo job zip
    var demoJobZip1 = new FileInfo(@"V:\JobManager\ProgEntw\Ver03\02-VB.NET\PLMPerformanceAnalytics\TestJobs\PingJob\PingJob.zip");
    // FileInfo.CopyTo with overwrite replaces a file with this job name if it already exists.
    var jobPackageZipTempFile = demoJobZip1.CopyTo(@"V:\JobManager\ProgEntw\Ver03\02-VB.NET\PLMPerformanceAnalytics\TestJobs\PingJob\" + jobName + ".zip", true);

    var jobPaket = new TransportPaket_cls(jobToExecute, jobPackageZipTempFile);
    await Task.Delay(10);
    return jobPaket;
  }
}
