using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Valsalor.InfoSys;
using Valsalor.Library.Extensions.Core;
using Microsoft.Data.SqlClient;
using Microsoft.Win32;
using Selnerix.TouchControls;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Data.Export;
using static PLMPerformanceAnalytics.Data.Export.ExportTypes;
using PLMPerformanceAnalytics.Data.Repositories;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Data;
using PLMPerformanceAnalytics.ViewModels.ConfigurationViewModels;
using PLMPerformanceAnalytics.Views;
using static VALSALOR.Tools.JF_ToolsFile;

namespace PLMPerformanceAnalytics.ViewModels;

/// <summary>
/// Holds no state besides the two extension constants, so one instance can serve any grid, and
/// calls do not depend on each other's order.
/// </summary>
public class ConfigurationExportImportHandler
{
  /// <summary>
  /// Default extension for configuration files; GetFilePathByDialog maps it to the "settings" label
  /// and offers only a single-format filter for it.
  /// </summary>
  private const string PLMPerfSettings_E = ".PLMPerfSettings";
  /// <summary>
  /// Extension for metric data files; dialogs for it also offer the ".gz" variant, and a save
  /// dialog defaults to the compressed form.
  /// </summary>
  private const string PLMPerfData_E = ".PLMPerfData";

  #region Clipboard and File Operations

  /// <summary>
  /// Serializes the selected entities with GenerateJson, so the clipboard text has the same
  /// sectioned layout that ImportFromClipboardToGrid later reads back.
  /// </summary>
  public void ExportSelectedToClipboard<TConfigurationEntityViewModel>(
    IEnumerable<TConfigurationEntityViewModel> entityViewModels)
    where TConfigurationEntityViewModel : ConfigurationEntityViewModel, new()
  {
    Clipboard.SetText(GenerateJson(
      entityViewModels.Select(x => x.AbstractEntity).ToArray()));
  }

  /// <summary>
  /// Exports the selected entities to a settings file whose folder and default name depend on the
  /// entities' types and script locations.
  /// </summary>
  public void ExportSelectedToFile<TConfigurationEntityViewModel>(
    IEnumerable<TConfigurationEntityViewModel> entityViewModels)
    where TConfigurationEntityViewModel : ConfigurationEntityViewModel, new()
  {
    var configurationEntities = entityViewModels
      .Select(x => x.AbstractEntity).ToArray();

    // With a single type of measurement definitions or metric series whose scripts share one
    // directory, the dialog opens in a "PLMPerfApplConfig" folder beside those scripts; otherwise
    // it opens under the scripts root.
    var settingsDir = GetSettingsDir(configurationEntities);

    string json = GenerateJson(
      entityViewModels.Select(x => x.AbstractEntity).ToArray());
    // The generic view model type, not the runtime types of the entities, decides the type name
    // used in the file name.
    var entityType =
      ConfigurationEntityViewModel
        .GetSupportedEntityType<TConfigurationEntityViewModel>();
    // Example: a folder name "Site1" and type MetricSerie give "Site1_MetricSerie"; the dialog
    // then appends a timestamp.
    var fileBaseName = GetFileBaseName(settingsDir, entityType);

    SaveToFile(json, settingsDir, fileBaseName);
  }

  /// <summary>
  /// Exports every stored entity of the six types loaded by GetAllConfigEntities; since
  /// MetricSerieStep is not among them, that section stays empty in this file.
  /// </summary>
  public async Task ExportAllToFile()
  {
    var configEntities =  await GetAllConfigEntities();

    // An empty collection has no single type, so the default directory under the scripts root is
    // used.
    var settingsDir = GetSettingsDir([]);
    
    string json = GenerateJson(configEntities);
    
    SaveToFile(json, settingsDir, "PLMPerfConfigAll");
  }
  
  /// <summary>
  /// The selected view models only choose the folder the open dialog starts in; which entities get
  /// imported is decided in the selection window shown by ImportConfigFromFile.
  /// </summary>
  public async Task ImportConfigFromFileAndUpdateGrid(
    ConfigurationGridViewModel gridViewModel,
    ICollection<ConfigurationEntityViewModel> entityViewModelsSelected = null)
  {
    ICollection<ConfigurationEntity> configEntitiesToFilterAt = 
      new List<ConfigurationEntity>();
    if (entityViewModelsSelected != null)
    {
      configEntitiesToFilterAt = entityViewModelsSelected
        .Select(x => x.AbstractEntity).ToArray();
    }

    var baseDir = GetSettingsDir(configEntitiesToFilterAt);
    ICollection<(ConfigurationEntity, Guid)>
      importedConfigEntitiesAndIds = await ImportConfigFromFile(baseDir);

    // The grid is refreshed only when something was imported and a grid was passed;
    // UpdateConfigEntityToGridViewModels ignores entities of other types.
    if (importedConfigEntitiesAndIds.Count > 0 && gridViewModel != null)
    {
      UpdateConfigEntityToGridViewModels(
        importedConfigEntitiesAndIds
          .Select(x => x.Item1).ToArray(), gridViewModel);
    }
  }
  
  /// <summary>
  /// Writes all metrics of the serie, with their ping results, to a data file; returns the number
  /// of exported values, or -1 when the save dialog is cancelled, and throws when the serie has no
  /// metrics.
  /// </summary>
  public async Task<int> ExportDataOfCurrentMetricSerieToFile(
    MetricSerie metricSerie)
  {
    var settingsDir = GetSettingsDir([]);
    
    // The display name is made usable as a file name before it becomes the default base name.
    var fileBaseName = $"MetricData_{metricSerie.DisplayName.ToValidFileName()}";
    
    var fileSelectedForExport = GetFilePathByDialog(
      FileDialogType.Save, settingsDir, fileBaseName, out var saveToFilePath, 
      PLMPerfData_E);
    if (!fileSelectedForExport)
    {
      return -1;
    }

    // The context lives until the method returns and is disposed by the using declaration.
    using var context = Session.GetContext();
    IList<Metric> metrics;
    List<ExportTimeZone> exportTimeZones;
    List<ExportMetric> exportMetrics;
    UsedJobClients usedJobClients;
    UsedRoutes usedRoutes;

    // Both range filters are switched off so the export holds every metric of the serie, not just
    // the ones inside the graph's current value or axis window.
    var getMetricsOptions = new MetricsRepository.GetByMetricSerieOptions
    {
      IgnoreValidResultValueRange = true, // No filter options needed for export
      IgnoreAxisValueRange = true
    };
    var metricCollection = await context.Metrics
      .GetByMetricSerie(metricSerie, getMetricsOptions);
    metrics = metricCollection.ToList();

    if (metrics.Count == 0)
    {
      throw new Exception("There are no metrics available to be exported on the analyse graph.");
    }
    
    // Each distinct time zone index is written once with its system id, so an import can remap it
    // when the target uses another index. Example: metric indices 5, 2, 5 give entries (2, id) and
    // (5, id).
    exportTimeZones = metrics
      .Select(x => x.MeasureTimeZoneIndex)
      .Distinct()
      .OrderBy(x => x)
      .Select(x => new ExportTimeZone(
        x, TimeZoneInfoSource.TimeZoneInfosByIndex[x].Id)).ToList();

    // Job clients get compact indices, so each exported metric stores a small index instead of a
    // Guid.
    usedJobClients = new UsedJobClients(metrics);
    
    // The second result pairs each metric with its ping result; these pairs, not the plain metric
    // list, drive the exported values.
    var (pingResults, metricsWithPingResults) = 
      await context.PingResults.GetPingResults(metrics, true);
    
    // Routes are deduplicated by hash here, and each exported metric refers to its route by index.
    usedRoutes = new UsedRoutes(pingResults);
    
    // A metric without a job client gets a null job client entry, and a ping result whose route is
    // unknown gets route index -1 from the UsedRoutes indexer.
    var exportMetricValues = metricsWithPingResults
      .Select(x => 
        ExportMetric.FromMetricWithPingResult(x.Item1, x.Item2, 
          usedJobClients[x.Item1], usedRoutes[x.Item2]));
    
    exportMetrics = exportMetricValues.ToList();
    
    // Create export model
    var exportModel = new DataExportModel
    {
      ExportHeader =
      {
        MetricsCount = metrics.Count,
        FirstMetricTimestamp = metrics.Min(x => x.MeasureTimestampUtc),
        LastMetricTimestamp = metrics.Max(x => x.MeasureTimestampUtc)
      },
      OriginalMetricSerie = metricSerie,
      TimeZones = exportTimeZones,
      NetworkRoutes = usedRoutes.IndexedRoutes,
      JobClients = usedJobClients.IndexedJobClients,
      Metrics = exportMetrics
    };

    // Ensure asynchronous stream support for writing
    await using var fileStream = new FileStream(saveToFilePath,
      FileMode.Create, FileAccess.Write, FileShare.None, 
      bufferSize: 16348, FileOptions.Asynchronous);
    
    // Wrap with GZip compression if file extension is .gz
    await using var gzipStream = new GZipStream(fileStream, CompressionMode.Compress);
    
    // Compression is chosen from the file name alone; because the save dialog's default extension
    // for data files ends in ".gz", accepting the suggested name writes a compressed file.
    var outputStream = saveToFilePath.EndsWith(".gz")
      ? gzipStream 
      : (Stream)fileStream; // Use compressed or uncompressed output

    // The model writes its JSON to whichever stream was picked; the two streams are disposed in
    // reverse order when the method ends.
    await exportModel.WriteJson(outputStream);
    await fileStream.FlushAsync();
  
    await Dialogs.ShowMessageAsync(
      $"{exportMetrics.Count} metric values were exported to file:\n" +
      $"{saveToFilePath}.", "Export succeeded");
    
    // Returns the number of metric and ping pairs written, which is counted separately from the
    // MetricsCount stored in the header.
    return exportMetrics.Count;
  }

  /// <summary>
  /// Replaces the metric data of the serie from a data file; returns the number of imported values,
  /// -1 when the user cancels or the import fails before commit, and the count when only a step
  /// after commit fails.
  /// </summary>
  public async Task<int> ImportDataToCurrentMetricSerieFromFile(
    MetricSerie metricSerie)
  {
    string importFilePath;
    
    var settingsDir = GetSettingsDir([]);

    // The open dialog passes an empty base name, since only save dialogs use it for a default file
    // name.
    var filePathSelected = GetFilePathByDialog(
      FileDialogType.Open, settingsDir, "", out importFilePath, 
      PLMPerfData_E);
    if (!filePathSelected)
    {
      return -1;
    }

    // load data from file
    DataExportModel exportModel = null;
    // Reading failures of any kind (missing file, bad gzip data, invalid JSON) are caught below
    // and shown before the database is touched.
    try
    {
      await using var fileStream = new FileStream(importFilePath,
        FileMode.Open, FileAccess.Read, FileShare.Read, 
        bufferSize: 16348, FileOptions.Asynchronous);
      
      // Wrap with GZip compression if file extension is .gz
      await using var gzipStream = new GZipStream(fileStream, CompressionMode.Decompress);
      
      // As on export, the ".gz" ending alone decides whether the content is decompressed.
      var inputStream = importFilePath.EndsWith(".gz")
        ? gzipStream 
        : (Stream)fileStream;
      
      // A null model is turned into an exception so it reaches the same error box as parse
      // failures.
      exportModel = await DataExportModel.ReadJson(inputStream);
      if (exportModel is null)
      {
        throw new Exception("unknown reason.");
      }
    }
    catch (Exception e)
    {
      // The message box receives the exception itself in addition to its message; the method then
      // ends with -1.
      WpfMessageBox.Show(
        Dialogs.GetMainWindow(), 
        $"Failed to load import file '{importFilePath}'\n" +
        $"{e.Message}", $"Import metric data", MessageBoxButton.OK,
        MessageBoxImage.Error, exception: e);
      return -1;
    }

    // Check compatibility of data (prompt user if not compatible)
    if (metricSerie.MetricKind != exportModel.OriginalMetricSerie.MetricKind)
    {
      // Importing into a serie of another metric kind needs an explicit Yes; No is the default,
      // and any other answer aborts with -1.
      var messageBoxResult = await Dialogs.ShowMessageAsync(
        $"You are about to import metrics of kind {exportModel.OriginalMetricSerie.MetricKind} into an Analyse Graph of kind {metricSerie.MetricKind}.\r\n" +
        $"Do you really want to continue?", "Import metric data - metric kind mismatch", MessageDialogDefaultButtons.YesNo, MessageDialogDefaultButton.No, isCancelButtonVisible: true);
      
      if (messageBoxResult != MessageDialogDefaultButton.Yes)
      {
        return -1;
      }
    }

    // Prompt user what to do (continue / abort)
    var context = Session.GetContext();
    // The context is created without a using declaration, so the outer finally disposes it on
    // every path, including the early returns.
    try
    {
      // Only the second tuple item, the number of metrics already stored for the serie, is needed
      // here.
      var (_, numberOfExistingMetrics) = await context.Metrics
        .GetMinMaxMetricTimestamps([metricSerie]);

      // When metrics exist, the warning text is shown and Cancel becomes the default button, so
      // pressing Enter does not start the import.
      var containsExistingMetrics = numberOfExistingMetrics > 0;
      var exportHeader = exportModel.ExportHeader;
      var existingMetricsText = containsExistingMetrics
        ? $"WARNING: This operation will clear all {numberOfExistingMetrics} " +
          $"currently existing metrics from the Analyse Graph " +
          $"{metricSerie.DisplayName}"
        : $"Info: The target Analyse Graph currently has no metrics.";
      
      var messageBoxResult = await Dialogs.ShowMessageAsync(
        $"You are about to import {exportHeader.MetricsCount} metrics into the " +
        $"Analyse Graph {metricSerie.DisplayName}.\r\nThe range of metrics " +
        $"to be imported is from {exportHeader.FirstMetricTimestamp:dd.MM.yyyy} " +
        $"to {exportHeader.LastMetricTimestamp:dd.MM.yyyy}.\r\n\r\n" +
        $"{existingMetricsText}",
        "Import data to Analyse Graphs", MessageDialogDefaultButtons.OkCancel,
        containsExistingMetrics 
          ? MessageDialogDefaultButton.Cancel 
          : MessageDialogDefaultButton.Ok, 
        containsExistingMetrics);
      
      // Anything other than Ok stops the import before a transaction is begun.
      if (messageBoxResult != MessageDialogDefaultButton.Ok)
      {
        return -1;
      }

      // The transaction is started before it is awaited and then held by await using, so it is
      // disposed even when commit or rollback is never reached.
      var importTransaction = context.Database
        .BeginSqlTransactionAsync(CancellationToken.None);
      
      // Every database step of the import below runs in this one transaction.
      await using var transaction = await importTransaction;
      
      // Transaction, start
      var committed = false;
      try
      {
        // These options carry the transaction, so the route lookups and the batch insert join it.
        var dbAccessOptions = DatabaseAccessOptions.Async().With(transaction);
        // The time zone mapping runs inside the transaction because it can store new configured
        // time zones. Job clients, in contrast, are matched against the in-memory list
        // All.JobClients by Id, and exported indices whose Id is unknown stay out of that mapping.
        var timeZoneIndexMapping = await CreateImportTimeZoneIndexMapping(
          context, transaction, exportModel.TimeZones);

        // Handle JobClientIds in Export Handler (like TimeZone mapping)
        var importJobClientMapping = exportModel.JobClients
          .Select(x => (x.Index, JobClient: All.JobClients.Entities
            .FirstOrDefault(jc => jc.Id == x.Id)))
          .Where(x => x.JobClient != null)
          .ToFrozenDictionary(x => x.Index, x => x.JobClient);

        // Each exported route is looked up or added in the database, and all lookups run
        // concurrently through the same context and transaction; the result pairs the exported
        // index with the stored route.
        var networkRoutes = 
          await Task.WhenAll(exportModel.NetworkRoutes
            .Select(async x => (x.Index, await context.PingResults
                .GetOrAddNetworkRoute(x.Route, dbAccessOptions))));
        
        // Maps the route index stored in each exported metric to the route in this database.
        var importRoutesMapping = networkRoutes
          .ToFrozenDictionary(x => x.Index, x => x.Item2);
        
        // The batch insert receives the three index mappings, so the file's indices are translated
        // into this database's time zones, job clients and routes.
        await context.Metrics
          .BatchImportWithoutAggregation(metricSerie, exportModel.Metrics, 
            timeZoneIndexMapping, importJobClientMapping, importRoutesMapping, 
            dbAccessOptions, CancellationToken.None);
        
        // Commit happens before aggregation; once committed is true, a later failure no longer
        // rolls anything back.
        await transaction.CommitAsync();
        committed = true;

        // Aggregates are rebuilt only after commit, so a failure here leaves the raw metrics
        // stored and is reported through the catch block with the imported count.
        await MetricAggregation.UpdateAggregatedMetrics(
          metricSerie, null, CancellationToken.None);

        await Dialogs.ShowMessageAsync(
          $"{exportModel.Metrics.Count} metric values were imported " +
          $"into {metricSerie.DisplayName}.",
          "Import succeeded");

        return exportModel.Metrics.Count;
      }
      catch (Exception exception)
      {
        // Handle exceptions and rollback the transaction if it was not committed yet
        if (!committed)
        {
          // Rollback runs only for failures before commit, undoing the time zones, routes and
          // metrics added in this transaction.
          await transaction.RollbackAsync(CancellationToken.None);
        }
        
        // The wording depends on whether the failure came before or after commit, so the user
        // knows whether the data was kept.
        WpfMessageBox.Show(
          Dialogs.GetMainWindow(), 
          $"{(committed ? "Imported" : "Failed to import")} {exportModel.Metrics.Count} metric values into " +
          $"{metricSerie.DisplayName}.\r\n" +
          $"{exception.Message}\r\n\r\n" +
          (committed
            ? "The imported metric values were stored, but a later step failed."
            : "All database changes were rolled back."), 
          $"Import failed", MessageBoxButton.OK, MessageBoxImage.Warning,
          exception: exception);
        
        // After commit the count is returned even on failure, because the metrics are stored.
        return committed ? exportModel.Metrics.Count : -1;
      }
    }
    finally
    {
      // Disposes the context from every path through the method.
      context.Dispose();
    }
  }

  /// <summary>
  /// Maps each exported time zone index to an index valid in the target database. An index that is
  /// already configured maps to itself. Otherwise a zone at the same local index is taken as a
  /// candidate, and a zone found by the exported Id replaces it. A found zone is stored as
  /// configured and mapped; if neither lookup succeeds, the index maps to UTC. Example: exported
  /// (7, id) with 7 not configured and the id found at local index 12 stores zone 12 and maps 7 to
  /// 12.
  /// </summary>
  private async Task<Dictionary<short, short?>> CreateImportTimeZoneIndexMapping(
    Context context, IDbTransaction transaction, 
    IEnumerable<ExportTimeZone> importTimeZones)
  {
    // The configured zones are read within the caller's transaction, so zones stored earlier in
    // the same import are visible.
    var currentTimeZoneIndices = (await context.TimeZones
      .GetConfiguredTimeZones(transaction))
      .Select(TimeZoneInfoSource.FindTimeZoneIndex).ToList();
    
    // Add throws on a duplicate key; the export side writes each index once because it uses
    // Distinct.
    var timeZoneIndexMapping = new Dictionary<short, short?>();
    
    foreach (var timeZone in importTimeZones)
    {
      // An index that is already configured is trusted as is, without comparing the exported Id.
      if (currentTimeZoneIndices.Contains(timeZone.Index))
      {
        timeZoneIndexMapping.Add(timeZone.Index, timeZone.Index);
        continue;
      }
      
      TimeZoneInfo matchedTimezone = null;
      var matchedTimeZoneIndex = (short) -1;
      // The cast and range check keep a negative or too large exported index from indexing past
      // the local zone table.
      if (((int)timeZone.Index).IsBetween(
            0, TimeZoneInfoSource.TimeZoneInfosByIndex.Length - 1))
      {
        matchedTimezone = TimeZoneInfoSource.TimeZoneInfosByIndex[timeZone.Index];
        matchedTimeZoneIndex = timeZone.Index;
      }

      TimeZoneInfo foundTimezone = null;
      // A match by Id wins over the index match, because local and exported index tables can
      // differ.
      if (TimeZoneInfoSource.TryFindSystemTimeZoneById(timeZone.Id, out foundTimezone))
      {
        matchedTimezone = foundTimezone;
        matchedTimeZoneIndex = TimeZoneInfoSource.FindTimeZoneIndex(foundTimezone);
      }

      if (matchedTimezone != null)
      {
        // The matched zone is stored within the transaction, so a rollback also removes it.
        await context.TimeZones.StoreConfiguredTimeZone(
          matchedTimezone, transaction);
        timeZoneIndexMapping.Add(
          timeZone.Index, matchedTimeZoneIndex);
      }
      else
      {
        // Fall back to UTC for unknown time zones
        timeZoneIndexMapping.Add(
          timeZone.Index, TimeZoneInfoSource.UtcTimeZoneIndex);
      }
    }
    
    return timeZoneIndexMapping;
  }

  /// <summary>
  ///   The returned list contains the ids from the json content along with the
  ///   config entities. The ids could differ from the id properties of the
  ///   returned entities because existing attributes shall not be overwritten
  ///   when importing.
  ///   Note: If the tuple item is null, only this tuple item is skipped.
  /// </summary>
  public async
    Task<ICollection<(ConfigurationEntity, Guid)>> ImportConfigFromFile(
      string baseDir = "")
  {
    // An empty base directory falls back to the default settings folder.
    if (string.IsNullOrEmpty(baseDir))
    {
      baseDir = GetSettingsDir([]);
    }
    
    // Empty content means the dialog was cancelled or reading failed, and an empty list is
    // returned.
    var json = OpenLoadContentFromFile(baseDir);
    if (string.IsNullOrEmpty(json))
    {
      return new List<(ConfigurationEntity, Guid)>();
    }

    // Collects every section plus the dependencies embedded in metric series, each paired with its
    // JSON Id.
    var configurationEntities = 
      GetAllConfigEntitiesFromJson(json);

    // The existing entities are passed to the selection view model next to the file's entities.
    var allExistingConfigEntities = await GetAllConfigEntities();

    var configImportSelectionViewModel = new ConfigImportSelectionViewModel(
      configurationEntities, allExistingConfigEntities);

    var configImportSelectionWindow =
      new ConfigImportSelectionWindow(configImportSelectionViewModel);

    // Only a confirmed dialog (true) leads to an import; closing or cancelling returns an empty
    // list.
    if (configImportSelectionWindow.ShowDialog() == true)
    {
      var selectedConfigurationEntities =
        configImportSelectionViewModel.GetSelectedConfigEntities();
      
      // Import all entities
      if (selectedConfigurationEntities.Count > 0)
      {
       // Replace mode without dependencies: entities whose names match existing ones take over
       // their ids, and metric serie references point only at existing entities found by name, or
       // are cleared.
       await ImportConfigurationEntities(
          selectedConfigurationEntities, includeDependencies: false, 
          ImportMode.Replace);
      }

      // Returns the selected pairs even when none were chosen.
      return selectedConfigurationEntities;
    }

    return new List<(ConfigurationEntity, Guid)>();
  }

  /// <summary>
  /// Imports the clipboard section for the grid's entity type in Add mode; every exception is
  /// swallowed, so unusable clipboard text leaves the grid unchanged.
  /// </summary>
  public async Task ImportFromClipboardToGrid(ConfigurationGridViewModel gridViewModel)
  {
    try
    {
      // The grid's own type decides which JSON section is read.
      var entityType = 
        ConfigurationEntityViewModel.GetSupportedEntityType(gridViewModel.GetType());
      
      var json = Clipboard.GetText();
      var importedConfigEntities = await ImportFromJson(json, entityType, ImportMode.Add);
      if (importedConfigEntities is {Count: > 0})
      {
        UpdateConfigEntityToGridViewModels(importedConfigEntities, gridViewModel);
      }
    }
    catch
    {
      // ignored
    }
  }

  /// <summary>
  /// Duplicates entities by round-tripping them through JSON in Add mode; as the originals exist,
  /// ImportConfigEntity does not reuse their ids and GetDisplayName gives the copies "(copyN)"
  /// names.
  /// </summary>
  public async Task DuplicateEntities(
    IEnumerable<ConfigurationEntityViewModel> entityViewModels,
    ConfigurationGridViewModel gridViewModel)
  {
    var entityType = 
      ConfigurationEntityViewModel.GetSupportedEntityType(gridViewModel.GetType());
    
    var json = GenerateJson(
      entityViewModels.Select(x => x.AbstractEntity).ToArray());
    
    var importedConfigEntities = await ImportFromJson(json, entityType, ImportMode.Add);
    
    if (importedConfigEntities is {Count: > 0})
    {
      UpdateConfigEntityToGridViewModels(importedConfigEntities, gridViewModel);
    }
  }
  
  /// <summary>
  /// Reads only the section for entityType and imports it with dependencies, returning the entities
  /// without their JSON ids; an empty or invalid section returns an empty list without touching the
  /// database.
  /// </summary>
  private async Task<ICollection<ConfigurationEntity>> ImportFromJson(
    string json, Type entityType, ImportMode importMode)
  {
    var configurationEntities = 
      JsonToConfigEntities(json, entityType);
    
    if (configurationEntities.Count == 0)
    {
      return new List<ConfigurationEntity>();
    }
    
    await ImportConfigurationEntities(configurationEntities, includeDependencies: true, importMode);
    
    return configurationEntities
      .Select(x => x.Item1).ToArray();
  }

  /// <summary>
  /// Picks the starting folder for file dialogs. Example: two metric series whose measurement
  /// definitions use scripts in one directory D give D\PLMPerfApplConfig; mixed types, an empty
  /// collection or scripts in several directories give the scripts root plus "PLMPerfApplConfig".
  /// </summary>
  private string GetSettingsDir(ICollection<ConfigurationEntity> configEntities)
  { 
    var baseDir = ApplicationPaths.Current.CustomJobScripts_Root_DP;
    
    var typeName = "";
    var configEntityTypes = configEntities
      .Select(x => x.GetType()).Distinct().ToList();
    // The type name is set only when all entities share exactly one runtime type.
    if (configEntityTypes.Count == 1)
    {
      typeName = configEntityTypes.First().Name;
    }
    
    string scriptPath = null;
    MeasurementDefinition[] measurementDefinitions = null;
    if (typeName == nameof(MeasurementDefinition))
    {
      measurementDefinitions =
        configEntities.OfType<MeasurementDefinition>().ToArray();
    } else if (typeName == nameof(MetricSerie))
    {
      // For metric series, the scripts of their measurement definitions decide the folder; series
      // without one are skipped by OfType.
      measurementDefinitions = configEntities.OfType<MetricSerie>()
        .Select(ms => ms.MeasurementDefinition).OfType<MeasurementDefinition>().ToArray();
    }
    if (measurementDefinitions != null)
    {
      scriptPath = GetUniqueScriptPath(measurementDefinitions);
    }

    // A null result from GetUniqueScriptPath keeps the scripts root.
    if (!string.IsNullOrEmpty(scriptPath))
    {
      baseDir = scriptPath;
    }
    
    return Path.Combine(baseDir, "PLMPerfApplConfig");
  }

  /// <summary>
  /// Builds the default file base name from the type name and a folder name derived from baseDir
  /// with the imported path helpers; for "10-JobScripts" no prefix is added.
  /// </summary>
  private string GetFileBaseName(string baseDir, Type entityTypeCurr)
  {
    var fileBaseName = entityTypeCurr.Name;
    
    // Check if we want to export a collection for multiple/all Configurations
    var scriptFolderName = ParsePath_N(ParsePath_DP(baseDir));
    if (scriptFolderName != "10-JobScripts")
    {
      fileBaseName = scriptFolderName + "_" + entityTypeCurr.Name;
    }

    return fileBaseName;
  }

  /// <summary>
  /// Returns a script directory only when all measurement definitions with a script path share
  /// exactly one; none or several give null. Relative script paths are combined with the scripts
  /// root first, and directories are compared as exact, case-sensitive strings.
  /// </summary>
  private string GetUniqueScriptPath(IEnumerable<MeasurementDefinition> measurementDefinitions)
  {
    List<string> uniqueScriptPaths = [];
    foreach (var md in measurementDefinitions)
    {
      if (string.IsNullOrEmpty(md.ScriptPath))
      {
        continue;
      }
      
      var uniqueScriptPath = md.ScriptPath;
      if (!Path.IsPathRooted(uniqueScriptPath))
      {
        uniqueScriptPath = Path.Combine(
          ApplicationPaths.Current.CustomJobScripts_Root_DP, md.ScriptPath);
      }
      
      var scriptDirectory =
        ParsePath_DPMinus1(uniqueScriptPath, false);
      
      if (!uniqueScriptPaths.Contains(scriptDirectory))
      {
        uniqueScriptPaths.Add(scriptDirectory);
      }
    }

    if (uniqueScriptPaths.Count != 1)
    {
      // No common directory or multiple directories found
      return null;
    }

    return uniqueScriptPaths.First();
  }

  #endregion
  
  #region Serialization of Json
  /// <summary>
  /// Serializes each entity with its runtime type, so properties of derived types are included, and
  /// groups the results by type name. The output always has the three export metadata fields and
  /// the same seven sections in fixed order, empty arrays included; entities of any other type are
  /// left out.
  /// </summary>
  private string GenerateJson(
    ICollection<ConfigurationEntity> configEntities)
  {
    // Group entities by their type name
    var entitiesByType =
      new Dictionary<string, List<string>>();

    foreach (var entity in configEntities)
    {
      var type = entity.GetType();
      var typeName = type.Name;

      // A list is created the first time a type name appears, so the type order inside the input
      // does not matter.
      if (!entitiesByType.ContainsKey(typeName))
      {
        entitiesByType[typeName] = [];
      }

      // Each entity becomes a complete JSON object string, and the template joins these strings
      // with commas.
      var json =
        JsonSerializer.Serialize(entity, type);
      
      // Add to the corresponding list
      entitiesByType[typeName].Add(json);
    }

    // Start JSON construction
    return $$"""
        {
            "Exported at": "{{DateTimeForFileExtend(DateTime.Now, DateTimeFormat_enum.YYYY_MM_DD_HH_MM_SS)}}",
            "Exported by": "{{Environment.UserName}}",
            "Exported from": "{{Environment.MachineName}}",
            "{{nameof(JobClient)}}": [
                  {{(entitiesByType.TryGetValue(nameof(JobClient), out var jobClients) ? string.Join(",\n", jobClients) : "")}}
            ],
            "{{nameof(MeasurementDefinition)}}": [
                  {{(entitiesByType.TryGetValue(nameof(MeasurementDefinition), out var measurementDefinitions) ? string.Join(",\n", measurementDefinitions) : "")}}
            ],
            "{{nameof(MeasurementProfile)}}": [
                  {{(entitiesByType.TryGetValue(nameof(MeasurementProfile), out var measurementProfiles) ? string.Join(",\n", measurementProfiles) : "")}}
            ],
            "{{nameof(MetricSerie)}}": [
                  {{(entitiesByType.TryGetValue(nameof(MetricSerie), out var metricSeries) ? string.Join(",\n", metricSeries) : "")}}
            ],
            "{{nameof(MetricSerieStep)}}": [
                  {{(entitiesByType.TryGetValue(nameof(MetricSerieStep), out var metricSerieSteps) ? string.Join(",\n", metricSerieSteps) : "")}}
            ],
            "{{nameof(ResultValueSpecification)}}": [
                  {{(entitiesByType.TryGetValue(nameof(ResultValueSpecification), out var resultValueSpecifications) ? string.Join(",\n", resultValueSpecifications) : "")}}
            ],
            "{{nameof(SiteDefinition)}}": [
                  {{(entitiesByType.TryGetValue(nameof(SiteDefinition), out var siteDefinitions) ? string.Join(",\n", siteDefinitions) : "")}}
            ]
        }
        """;
  }

  /// <summary>
  /// Returns true only when the JSON parses, its root has a property named exactly like the type,
  /// and that property is a non-empty array; any exception gives false.
  /// </summary>
  public bool JsonContainsEntityData(string json, Type entityType)
  {
    try
    {
      if (!IsValidJson(json))
      {
        return false;
      }
      
      var typeName = entityType.Name;
      
      using var document = JsonDocument.Parse(json);

      if (!document.RootElement.TryGetProperty(typeName, out var jsonElement) ||
          jsonElement.ValueKind != JsonValueKind.Array)
      {
        return false;
      }

      // Check if the array is non-empty
      if (jsonElement.GetArrayLength() > 0)
      {
        return true;
      }
    }
    catch (Exception)
    {
      // Handle invalid JSON or unexpected structure
      return false;
    }

    return false;
  }

  /// <summary>
  /// Null, empty and whitespace input are rejected without parsing; only JsonException is caught,
  /// so other exceptions propagate to the caller.
  /// </summary>
  public bool IsValidJson(string strInput)
  {
    if (string.IsNullOrWhiteSpace(strInput))
    {
      return false;
    }

    try
    {
      using var document = JsonDocument.Parse(strInput);
      return true;
    }
    catch (JsonException)
    {
      return false;
    }
  }

  /// <summary>
  /// Reads the sections in a fixed order (job clients, profiles, result value specifications,
  /// sites, measurement definitions, metric series) and appends each item only when its JSON Id is
  /// not yet in the list. The dependencies embedded in metric series come last, so a top-level
  /// section entry wins over an embedded copy with the same Id. The MetricSerieStep section is not
  /// read here.
  /// </summary>
  private List<(ConfigurationEntity, Guid)> GetAllConfigEntitiesFromJson(string json)
  {
    // Import configuration entities in the correct order
    var configurationEntityItems =
      new List<(ConfigurationEntity, Guid)>();

    // Extract and deserialize each section
    var jobClientItems =
      JsonToConfigEntities(json, typeof(JobClient));
    var measurementProfileItems =
      JsonToConfigEntities(json, typeof(MeasurementProfile));
    var resultValueSpecificationItems =
      JsonToConfigEntities(json, typeof(ResultValueSpecification));
    var siteDefinitionItems =
      JsonToConfigEntities(json, typeof(SiteDefinition));

    var measurementDefinitionItems =
      JsonToConfigEntities(json, typeof(MeasurementDefinition));

    var metricSerieItems =
      JsonToConfigEntities(json, typeof(MetricSerie));
    
    // Each append checks the list as built so far, so an item is skipped when its JSON Id is
    // already present.
    configurationEntityItems.AddRange(
      jobClientItems.Where(
        item => configurationEntityItems.Any(
          x => x.Item2 == item.Item2) == false));
    configurationEntityItems.AddRange(
      measurementProfileItems.Where(
        item => configurationEntityItems.Any(
          x => x.Item2 == item.Item2) == false));
    configurationEntityItems.AddRange(
      resultValueSpecificationItems.Where(
        item => configurationEntityItems.Any(
          x => x.Item2 == item.Item2) == false));
    configurationEntityItems.AddRange(
      siteDefinitionItems.Where(
        item => configurationEntityItems.Any(
          x => x.Item2 == item.Item2) == false));
    configurationEntityItems.AddRange(
      measurementDefinitionItems.Where(
        item => configurationEntityItems.Any(
          x => x.Item2 == item.Item2) == false));
    configurationEntityItems.AddRange(
      metricSerieItems.Where(
        item => configurationEntityItems.Any(x => x.Item2 == item.Item2) 
                == false));

    // A dependency is added only when the serie has both the foreign key and the nested object;
    // DeserializeMetricSerieDependencies has already set the nested object's Id from that key.
    foreach (var metricSerieConfigItem in metricSerieItems)
    {
      var metricSerie = (MetricSerie) metricSerieConfigItem.Item1;
      
      // Find and add relevant dependencies of this MetricSerie
      List<(ConfigurationEntity, Guid)> metricSerieDependencies = [];
      if (metricSerie.MeasureByJobClientId.HasValue
          && metricSerie.MeasureByJobClient != null)
      {
        metricSerieDependencies.Add((metricSerie.MeasureByJobClient,
          metricSerie.MeasureByJobClientId.Value));
      }

      if (metricSerie.MeasurementProfileId.HasValue
          && metricSerie.MeasurementProfile != null)
      {
        metricSerieDependencies.Add((metricSerie.MeasurementProfile,
          metricSerie.MeasurementProfileId.Value));
      }

      if (metricSerie.ResultValueSpecificationId.HasValue
          && metricSerie.ResultValueSpecification != null)
      {
        metricSerieDependencies.Add((metricSerie.ResultValueSpecification,
          metricSerie.ResultValueSpecificationId.Value));
      }

      if (metricSerie.SiteDefinitionId.HasValue
          && metricSerie.SiteDefinition != null)
      {
        metricSerieDependencies.Add((metricSerie.SiteDefinition,
          metricSerie.SiteDefinitionId.Value));
      }
      
      if (metricSerie.MeasurementDefinitionId.HasValue
          && metricSerie.MeasurementDefinition != null)
      {
        metricSerieDependencies.Add((metricSerie.MeasurementDefinition,
          metricSerie.MeasurementDefinitionId.Value));
      }
      
      // The same Id check keeps a dependency shared by several series, or already given in its own
      // section, from being listed twice.
      configurationEntityItems.AddRange(metricSerieDependencies.Where(
        item => configurationEntityItems.Any(
          x => x.Item2 == item.Item2) == false));
    }
    
    return configurationEntityItems;
  }

  /// <summary>
  /// Returns an empty list for invalid JSON or a missing or non-array section, but throws when an
  /// element does not deserialize to a ConfigurationEntity or has no parsable "Id"; each result
  /// keeps the Id as written in the JSON.
  /// </summary>
  private List<(ConfigurationEntity, Guid)> JsonToConfigEntities(
    string json, Type entityType)
  {
    // Validate JSON
    if (!IsValidJson(json))
    {
      return new List<(ConfigurationEntity, Guid)>();
    }

    var typeName = entityType.Name;
    
    using var document = JsonDocument.Parse(json);
    // Check if the type exists in the JSON
    if (!document.RootElement.TryGetProperty(typeName, out var jsonElement))
    {
      return new List<(ConfigurationEntity, Guid)>();
    }
    if (jsonElement.ValueKind != JsonValueKind.Array)
    {
      return new List<(ConfigurationEntity, Guid)>();
    }
    
    List<(ConfigurationEntity, Guid)> configEntities = [];

    foreach (var element in jsonElement.EnumerateArray())
    {
      // Each element is deserialized on its own from its raw text, so a failing element stops the
      // whole section.
      var configEntity =
        JsonSerializer.Deserialize(element.GetRawText(), entityType) 
          as ConfigurationEntity;
      if (configEntity is null)
      {
        throw new Exception("Failed to deserialize entities from JSON");
      }

      // The Id must be a JSON string or raw text that parses as a Guid; a null or missing Id
      // throws.
      if (!TryGetJsonId(element.GetRawText(), out var jsonId))
      {
        throw new Exception("Copy Id is required, but no Id in JSON found.");
      }
      
      // Only the exact MetricSerie type gets its nested dependencies aligned with its foreign
      // keys.
      if (configEntity.GetType() == typeof(MetricSerie))
      {
        DeserializeMetricSerieDependencies(
          (MetricSerie) configEntity, element.GetRawText());
      }
      
      configEntities.Add((configEntity, jsonId));
    }

    return configEntities;
  }

  /// <summary>
  /// For each of the five reference id properties present in the serie's JSON, writes that id into
  /// the nested dependency and into the serie, so both carry the same id before import.
  /// </summary>
  private void DeserializeMetricSerieDependencies(
    MetricSerie metricSerie, string json)
  {
    if (metricSerie is null)
    {
      return;
    }
    
    SetIdFromJson(metricSerie.MeasureByJobClient, json, "MeasureByJobClientId", 
      id => metricSerie.MeasureByJobClientId = id);
    
    SetIdFromJson(metricSerie.MeasurementDefinition, json, "MeasurementDefinitionId", 
      id => metricSerie.MeasurementDefinitionId = id);
    
    SetIdFromJson(metricSerie.MeasurementProfile, json, "MeasurementProfileId", 
      id => metricSerie.MeasurementProfileId = id);
    
    SetIdFromJson(metricSerie.ResultValueSpecification, json, "ResultValueSpecificationId", 
      id => metricSerie.ResultValueSpecificationId = id);
    
    SetIdFromJson(metricSerie.SiteDefinition, json, "SiteDefinitionId", 
      id => metricSerie.SiteDefinitionId = id);
  }
  
  /// <summary>
  /// When the property is missing or does not parse as a Guid (for example JSON null), nothing is
  /// changed; with a null entity only the serie's id is set.
  /// </summary>
  private void SetIdFromJson(
    ConfigurationEntity entity, string json, string jsonPropertyName, 
    Action<Guid?> setIdAction)
  {
    if (TryGetJsonId(json, jsonPropertyName, out var id))
    {
      // Update entity with the ID to assign it in the next step
      entity?.SetId(id);
  
      // Update reference to ID
      setIdAction(id);
    }
  }
  #endregion

  #region Import to Database
  /// <summary>
  /// Imports in list order and awaits each store before the next, so entities stored earlier are
  /// already visible when a later metric serie looks its dependencies up by name.
  /// </summary>
  private async Task ImportConfigurationEntities(
    List<(ConfigurationEntity, Guid)> configEntitiesAndIds, 
    bool includeDependencies, ImportMode importMode)
  {
    foreach (var configEntityWithId in configEntitiesAndIds)
    {
      var configEntity = configEntityWithId.Item1;
      var id = configEntityWithId.Item2;
        
      if (configEntity.GetType() == typeof(MetricSerie))
      {
        await ImportMetricSerie(
          (MetricSerie) configEntity, id, includeDependencies, importMode);
      }
      else
      {
        await ImportConfigEntity(configEntity, id, importMode);
      }
    }
  }

  /// <summary>
  /// Resolves the serie's five references before storing it. A reference is handled only when both
  /// the nested entity and its id are set, and an existing entity of the same type and display name
  /// always takes precedence. Properties are set by name through reflection.
  /// </summary>
  private async Task ImportMetricSerie(
    MetricSerie metricSerie, Guid id, bool includeDependencies, 
    ImportMode importMode)
  {
    var configurationEntities = new (
      string entityPropName, ConfigurationEntity entity, 
      string entityIdPropName, Guid? entityId)[] 
    {
      (nameof(MeasurementProfile), metricSerie.MeasurementProfile, 
        nameof(MetricSerie.MeasurementProfileId), metricSerie.MeasurementProfileId),
      (nameof(ResultValueSpecification), metricSerie.ResultValueSpecification, 
        nameof(MetricSerie.ResultValueSpecificationId), metricSerie.ResultValueSpecificationId),
      (nameof(SiteDefinition), metricSerie.SiteDefinition, 
        nameof(MetricSerie.SiteDefinitionId), metricSerie.SiteDefinitionId),
      (nameof(MetricSerie.MeasureByJobClient), metricSerie.MeasureByJobClient, 
        nameof(MetricSerie.MeasureByJobClientId), metricSerie.MeasureByJobClientId),
      (nameof(MeasurementDefinition), metricSerie.MeasurementDefinition, 
        nameof(MetricSerie.MeasurementDefinitionId), metricSerie.MeasurementDefinitionId)
    };

    foreach (var tuple in 
      configurationEntities.Where(tuple => tuple.entity != null && tuple.entityId != null))
    {
      var existingConfigEntity = 
        await GetExistingConfEntityByDisplayName(tuple.entity);
      
      var exists = existingConfigEntity != null;

      // A new dependency gets a fresh Guid only when its id is already taken, then is stored in
      // the same mode before the serie points at it.
      if (!exists && includeDependencies)
      {
        var idExists = await ConfigEntityIdExists(
          tuple.entity, tuple.entityId.Value);
        if (idExists)
        {
          tuple.entity.SetId(Guid.NewGuid());
        }

        SetMetricSerieProperties(metricSerie, tuple.entityPropName, 
          tuple.entityIdPropName, tuple.entity, tuple.entity.Id);
        
        await ImportConfigEntity(tuple.entity, tuple.entity.Id, importMode);
      }
      else if (!exists)
      {
        SetMetricSerieProperties(metricSerie, tuple.entityPropName, 
          tuple.entityIdPropName, null, null);
      }
      else
      {
        SetMetricSerieProperties(metricSerie, tuple.entityPropName, 
          tuple.entityIdPropName, existingConfigEntity, existingConfigEntity?.Id);
      }
    }
    
    // The serie is stored last, after all references have been resolved.
    await ImportConfigEntity(metricSerie, id, importMode);
  }
  
  private void SetMetricSerieProperties(MetricSerie metricSerie, 
    string entityProp, string entityIdProp, object entity, object entityId)
  {
    SetMetricSerieProperty(metricSerie, entityProp, entity);
    SetMetricSerieProperty(metricSerie, entityIdProp, entityId);
  }

  /// <summary>
  /// A property name that does not exist on MetricSerie, or a read-only property, is skipped
  /// without any error.
  /// </summary>
  private void SetMetricSerieProperty(
    MetricSerie metricSerie, string propertyName, object value)
  {
    var propertyInfo = typeof(MetricSerie).GetProperty(propertyName);
    if (propertyInfo != null && propertyInfo.CanWrite)
    {
      propertyInfo.SetValue(metricSerie, value);
    }
  }
  
  /// <summary>
  /// Replace gives the entity the id of an existing entity with the same display name, so the store
  /// overwrites it; without a match the deserialized id stays, and the id argument is not used. Add
  /// keeps both by reusing the JSON id only when it is free and by making the name unique. Either
  /// way one timestamped "++ Imported/Updated ... ++" line is appended to the notes.
  /// </summary>
  private async Task ImportConfigEntity(
    ConfigurationEntity configEntity, Guid id, ImportMode importMode)
  {
    switch (importMode)
    {
      case ImportMode.Replace:
        await SyncConfigurationEntityId(configEntity);
        break;
      case ImportMode.Add:
        // Keep the id from the import unless it is already in use
        if (!await ConfigEntityIdExists(configEntity, id))
        {
          // A taken id is not reused, so an Add never overwrites an existing entity through its
          // id.
          configEntity.SetId(id);
        }

        // Series added this way start with measurement and viewing switched off.
        if (configEntity.GetType() == typeof(MetricSerie))
        {
          ((MetricSerie) configEntity).MeasurementIsEnabled = false;
          ((MetricSerie) configEntity).MetricIsEnabledToView = false;
        }
        // Looks at names already stored, so the second of two copies added in one run sees the
        // first.
        configEntity.DisplayName = await GetDisplayName(configEntity);
        break;
    }
    
    // A newline is inserted only when notes already exist, so the first note has no leading blank
    // line.
    configEntity.Notes = 
      $"{configEntity.Notes}{(!string.IsNullOrEmpty(configEntity.Notes) ? Environment.NewLine : "")}++ Imported/Updated {DateTime.Now:dd.MM.yyyy HH:mm:ss} ++";
    
    await StoreConfigEntityIntoDatabase(configEntity);
  }
  
  /// <summary>
  /// Loads all stored entities of the same runtime type and compares ids; each call reads the
  /// database again.
  /// </summary>
  private async Task<bool> ConfigEntityIdExists(
    ConfigurationEntity configEntity, Guid id)
  {
    var existingConfigEntities = await GetAllConfigEntities(
      configEntity.GetType()); 
    
    return existingConfigEntities.Any(
      item => item.Id == id);
  }
  
  /// <summary>
  /// Matches display names exactly and case-sensitively and returns the first match, or null.
  /// </summary>
  private async Task<ConfigurationEntity> GetExistingConfEntityByDisplayName(
    ConfigurationEntity configEntity)
  {
    var existingConfigEntities = await GetAllConfigEntities(
      configEntity.GetType()); 
    
    return existingConfigEntities.FirstOrDefault(
      item => item.DisplayName == configEntity.DisplayName);
  }
  
  /// <summary>
  /// Keeps the name unless an existing entity of the same type has exactly this display name.
  /// </summary>
  private async Task<string> GetDisplayName(ConfigurationEntity configEntity)
  {
    var existingConfigEntities = await GetAllConfigEntities(
      configEntity.GetType()); 
    
    if (existingConfigEntities.Any(
      item => item.DisplayName == configEntity.DisplayName))
    {
      return GenerateUniqueName(
        configEntity.DisplayName, 
        existingConfigEntities.Select(
          item => item.DisplayName).Distinct());
    }
    
    return configEntity.DisplayName;
  }
  
  /// <summary>
  /// Strips a trailing "(copyN)" from the original and takes one more than the highest copy number
  /// found among existing names for that base, matched case-insensitively. Example: original "Ping
  /// (copy2)" with existing "Ping", "Ping (copy2)" and "ping (COPY5)" gives "Ping (copy6)"; with
  /// only "Ping" present it gives "Ping (copy1)".
  /// </summary>
  private string GenerateUniqueName(
    string originalName, IEnumerable<string> existingNames)
  {
    string baseName = originalName;
    var match = Regex.Match(originalName, @"^(.*?)\s*\(copy(\d+)\)$");
    if (match.Success)
    {
      baseName = match.Groups[1].Value.Trim();
    }
    
    int maxCopyNumber = 0;
    
    foreach (var name in existingNames)
    {
      var matchExisting = 
        Regex.Match(name, @"^" + Regex.Escape(baseName) + @"\s*\(copy(\d+)\)$", 
          RegexOptions.IgnoreCase);
      
      // Copy numbers too large for int fail TryParse and are ignored.
      if (matchExisting.Success && 
          int.TryParse(matchExisting.Groups[1].Value, out var copyNumber))
      {
        if (copyNumber > maxCopyNumber)
        {
          maxCopyNumber = copyNumber;
        }
      }
    }

    var copyNum = maxCopyNumber + 1;
    return $"{baseName} (copy{copyNum})";
  }
  
  /// <summary>
  /// Loads six entity types in a fixed order, each through its own context.
  /// </summary>
  private async Task<ICollection<ConfigurationEntity>> GetAllConfigEntities()
  {
    var configEntities = new List<ConfigurationEntity>();
    configEntities.AddRange(await GetAllConfigEntities(typeof(MeasurementProfile)));
    configEntities.AddRange(await GetAllConfigEntities(typeof(ResultValueSpecification)));
    configEntities.AddRange(await GetAllConfigEntities(typeof(SiteDefinition)));
    configEntities.AddRange(await GetAllConfigEntities(typeof(JobClient)));
    configEntities.AddRange(await GetAllConfigEntities(typeof(MeasurementDefinition)));
    configEntities.AddRange(await GetAllConfigEntities(typeof(MetricSerie)));
    
    return configEntities;
  }

  /// <summary>
  /// The repository is chosen by type at runtime, and the results are materialized with ToList
  /// before the context is disposed.
  /// </summary>
  private async Task<ICollection<ConfigurationEntity>> GetAllConfigEntities(
    Type entityType)
  {
    using var context = Session.GetContext(); 
    
    return (await Repository.GetRepositoryFor(entityType, context).GetAll())
      .OfType<ConfigurationEntity>().ToList();
  }
  
  /// <summary>
  /// Each store uses its own short-lived context, separate from any other store in the same import.
  /// </summary>
  private async Task StoreConfigEntityIntoDatabase(ConfigurationEntity configEntity)
  {
    using var context = Session.GetContext();
    await Repository.GetRepositoryFor(configEntity.GetType(), context).Store(configEntity);
  }

  /// <summary>
  /// Adopts the id of the first stored entity of the same type with an exactly equal display name;
  /// without one, the entity keeps its current id.
  /// </summary>
  private async Task SyncConfigurationEntityId(ConfigurationEntity configEntity)
  {
    var existingEntity = (await GetAllConfigEntities(configEntity.GetType()))
      .Where(x => x.DisplayName == configEntity.DisplayName).FirstOrDefault();
    if (existingEntity != null)
    {
      configEntity.SetId(existingEntity.Id);
    }
  }
  #endregion
  
  #region Update GridViewModels
  /// <summary>
  /// Adds or replaces one view model per entity whose runtime type equals the grid's entity type,
  /// keyed by the entity's final Id.
  /// </summary>
  private void UpdateConfigEntityToGridViewModels(
    ICollection<ConfigurationEntity> configEntities, 
    ConfigurationGridViewModel gridViewModel)
  {
    // Add or replace entity in grid view model
    foreach (var configEntity in configEntities)
    {
      if (configEntity.GetType() != gridViewModel.EntityType)
      {
        continue;
      }
      var entityViewModel = ConfigurationEntityViewModel
        .GetConfigurationEntityViewModel(configEntity);
      gridViewModel.AddOrReplaceConfigurationEntityViewModel(entityViewModel, configEntity.Id);
    }
  }
  #endregion

  #region Helper Methods
  /// <summary>
  /// Reads the top-level "Id" property, strips surrounding quotes from its raw text and parses the
  /// rest; numbers, null or malformed text give false.
  /// </summary>
  private bool TryGetJsonId(string json, out Guid jsonId)
  {
    jsonId = default;
    // Parse the JSON document
    if (!TryGetJsonValue(json, nameof(ConfigurationEntity.Id), out var jsonValue))
    {
      return false;
    }
    var x = jsonValue?.Trim('"');
    return Guid.TryParse(x, out jsonId);
  }
  
  /// <summary>
  /// Same as the other overload, but for any top-level property name, used for the foreign key ids.
  /// </summary>
  private bool TryGetJsonId(string json, string idPropertyName, out Guid jsonId)
  {
    jsonId = default;
    // Parse the JSON document
    if (!TryGetJsonValue(json, idPropertyName, out var jsonValue))
    {
      return false;
    }
    var x = jsonValue?.Trim('"');
    return Guid.TryParse(x, out jsonId);
  }
  
  /// <summary>
  /// Parses the whole JSON on every call and throws on invalid input; only top-level properties are
  /// matched, by exact name, and string values keep their quotes in the raw text.
  /// </summary>
  private bool TryGetJsonValue(string json, string propertyName, out string value)
  {
    value = "";
    // Parse the JSON document
    using var jsonDocument = JsonDocument.Parse(json);
    // Extract the Guid from the parsed JSON
    if (!jsonDocument.RootElement.TryGetProperty(
      propertyName, out var idElement))
    {
      return false;
    }
    value = idElement.GetRawText();
    return true;
  }
  #endregion

  #region Export to File
  /// <summary>
  /// Does nothing when the dialog is cancelled; a write failure shows the exception text as the
  /// message box caption.
  /// </summary>
  private void SaveToFile(string json, string baseDir, string fileBaseName)
  {
    var fileSelectedForExport = 
      GetFilePathByDialog(FileDialogType.Save, baseDir, fileBaseName, out var saveToFilePath);
    if (!fileSelectedForExport)
    {
      return;
    }
    
    try
    {
      File.WriteAllText(saveToFilePath, json);
    }
    catch (Exception e)
    {
      MessageBox.Show("File NOT saved successfully!", e.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
    }
  }
  #endregion
  
  #region Import from File

  /// <summary>
  /// Returns the file content, or an empty string when the dialog is cancelled or reading fails,
  /// after showing the error.
  /// </summary>
  private string OpenLoadContentFromFile(string baseDir)
  {
    try
    {
      var fileSelectedForImport = 
        GetFilePathByDialog(FileDialogType.Open, baseDir, "", out var filePath);
      if (!fileSelectedForImport)
      {
        return string.Empty;
      }

      return File.ReadAllText(filePath);
    }
    catch (IOException ex)
    {
      MessageBox.Show("Error reading file: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
    }
    catch (Exception e)
    {
      MessageBox.Show("Exception on loading content from file!!", e.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
    }
    return string.Empty;
  }
  #endregion

  #region Helper Methods

  /// <summary>
  /// Assigns indices 0 to n-1 to distinct, non-null, non-empty job client ids in order of first
  /// appearance. Example: ids A, null, B, A give A at 0 and B at 1.
  /// </summary>
  private class UsedJobClients
  {
    private readonly FrozenDictionary<Guid, ExportJobClient> exportJobClients;

    public UsedJobClients(IEnumerable<Metric> metrics)
    {
      var jobClientIds = metrics
        .Select(x => x.MeasuredByJobClientId).Where(x => x != null)
        .Select(x => x!.Value).Distinct()
        .Where(x => !x.Equals(Guid.Empty)).ToList();
      IndexedJobClients = jobClientIds
        .Select((id, index) => new ExportJobClient(index, id))
        .ToList();
      
      exportJobClients = 
        IndexedJobClients.ToFrozenDictionary(x => x.Id, x => x);
    }
    
    public List<ExportJobClient> IndexedJobClients { get; }

    /// <summary>
    /// Metrics without a job client, or with Guid.Empty, get null.
    /// </summary>
    public ExportJobClient this[Metric metric] => exportJobClients
      .GetValueOrDefault(metric.MeasuredByJobClientId ?? Guid.Empty, null);
  }
  
  /// <summary>
  /// Identifies routes by the first eight bytes of RouteHash read as UInt64, so routes sharing
  /// those bytes collapse into one; a hash shorter than eight bytes makes BitConverter throw.
  /// </summary>
  private class UsedRoutes
  {
    private readonly FrozenDictionary<ulong, ExportRoute> routesDictionary;
    
    public UsedRoutes(IEnumerable<PingResult> pingResults)
    {
      var uniqueRoutes = pingResults
        .Where(x => x.RouteHash != null && !string.IsNullOrEmpty(x.Route))
        .Select(x => 
          (BitConverter.ToUInt64(x.RouteHash), x.RouteHash, x.Route))
        .ToList();
          
      // Indices follow first appearance; more than 32768 distinct routes would make
      // Convert.ToInt16 throw.
      IndexedRoutes = uniqueRoutes
        .DistinctBy(x => x.Item1)
        .Select((x, index) => new ExportRoute(Convert.ToInt16(index), 
          x.RouteHash, x.Route))
        .ToList();

      // The same UInt64 key is used here as in DistinctBy, so the keys are unique.
      routesDictionary = IndexedRoutes
        .ToFrozenDictionary(x => BitConverter.ToUInt64(x.RouteHash));
    }

    public List<ExportRoute> IndexedRoutes { get; }

    // Route hash not found will return -1
    public int this[PingResult pingResult] => pingResult?.RouteHash == null
      ? -1 
      : routesDictionary.TryGetValue(
        BitConverter.ToUInt64(pingResult.RouteHash), out var exportRoute)
        ? exportRoute.Index 
        : -1;
  }
  
  /// <summary>
  /// Replace updates an existing entity with the same display name; Add keeps existing ones and
  /// stores a renamed copy.
  /// </summary>
  public enum ImportMode { Replace, Add }
  
  public enum FileDialogType { Open, Save }

  /// <summary>
  /// Creates a missing base directory, builds the title and filters from the extension, and shows
  /// the dialog; returns true only when the user confirms, and on any exception shows it and
  /// returns false with an empty path.
  /// </summary>
  private bool GetFilePathByDialog(
    FileDialogType dialogType, string baseDir, string fileBaseName, 
    out string filePath, string defaultExtension = PLMPerfSettings_E)
  {
    try
    {
      if (!string.IsNullOrEmpty(baseDir) && !Directory.Exists(baseDir))
      {
        Directory.CreateDirectory(baseDir);
      }
      
      // Known extensions get a readable label; any other extension is shown as is.
      var settingsDataType = defaultExtension switch
      {
        PLMPerfSettings_E => "settings",
        PLMPerfData_E => "data",
        _ => defaultExtension
      };

      FileDialog dialog = dialogType switch
      {
        FileDialogType.Open => new OpenFileDialog(),
        FileDialogType.Save => new SaveFileDialog(),
        _ => throw new ArgumentOutOfRangeException(nameof(dialogType))
      };

      dialog.Title = dialogType switch
      {
        FileDialogType.Open => $"Import PLMPerf {settingsDataType} from file",
        FileDialogType.Save =>
          $"Export PLMPerf {settingsDataType} for '{fileBaseName}' to file",
        _ => throw new ArgumentOutOfRangeException(nameof(dialogType))
      };
      // For .PLMPerfData files, support both uncompressed and compressed
      var gzipExtension = ".gz";
      var singleFormatFilter = $"PLMPerf {settingsDataType} File (*{defaultExtension})|*{defaultExtension}";
      var compressedFormatFilter = $"Compressed PLMPerf {settingsDataType} File (*{defaultExtension}{gzipExtension})|*{defaultExtension}{gzipExtension}";
      var combinedFormatFilter = $"PLMPerf {settingsDataType} Files (*{defaultExtension}; *{defaultExtension}{gzipExtension})|*{defaultExtension};*{defaultExtension}{gzipExtension}";
      var allFilter = $"All files (*.*)|*.*";

      // Data files get combined, uncompressed, compressed and all-files filters; settings files
      // only the single format and all files.
      dialog.Filter = defaultExtension == PLMPerfData_E
        ? $"{combinedFormatFilter}|{singleFormatFilter}|{compressedFormatFilter}|{allFilter}"
        : $"{singleFormatFilter}|{allFilter}";

      // FilterIndex is 1-based, so the first filter (the combined one for data files) is
      // preselected.
      dialog.FilterIndex = 1;
      if (dialogType == FileDialogType.Save
          && dialog is SaveFileDialog saveFileDialog)
      {
        // For data files the default extension ends in ".gz", so an export without an explicit
        // extension is compressed.
        saveFileDialog.DefaultExt =
          defaultExtension == PLMPerfData_E
            ? defaultExtension + gzipExtension
            : defaultExtension;
      }
      dialog.InitialDirectory = baseDir;

      if (dialogType == FileDialogType.Save)
      {
        // The default name is the base name plus a minute-precision timestamp, for example
        // "MetricSerie_" followed by the pattern yyyy-MM-dd_HH-mm.
        dialog.FileName = $"{fileBaseName}_{DateTime.Now:yyyy-MM-dd_HH-mm}"; // Default name
      }

      var result = dialog.ShowDialog();

      // The file name is read even when the dialog was cancelled; callers ignore it whenever false
      // is returned.
      filePath = dialog.FileName;

      return result == true;
    }
    catch (Exception e)
    {
      WpfMessageBox.Show(e.Message,
        "Failed to show save file dialog", MessageBoxButton.OK,
        MessageBoxImage.Warning, null, e);
      filePath = "";
      return false;
    }
  }
  #endregion
}
