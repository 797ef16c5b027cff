/*
 * Reads server and database facts into Status, creates a database and brings its schema up to
 * date, reporting through NotifyHandlers. RefreshStatusAsync first resets the database part of
 * Status and asks the master database for server data and the database list. Only when the
 * configured database is found does it open that database for its files, objects and version.
 * CreateDatabaseAsync creates the database through master and then runs CreateOrUpdateSchemaAsync.
 * That method splits each embedded script into GO-separated batches and writes the version only
 * after every batch has run.
 */
using System.Text.RegularExpressions;

using Dapper;

using PLMPerformanceAnalytics.Data.Schema;

namespace PLMPerformanceAnalytics.Data;

/// <summary>
/// Creates or upgrades a PPA database: reads the server and database state into <see cref="Status"/>, creates
/// the database, runs the embedded schema scripts in the order of <see cref="Resources"/> and sets the database
/// version to <see cref="DatabaseSchemaInformation.RequiredVersion"/>. Progress and messages go to
/// <see cref="NotifyHandlers"/>.
/// </summary>
public class DatabaseMaintenance
{
    private const string MasterDatabaseName = "master";

    public DatabaseMaintenance(DatabaseConnectionOptions connectionOptions, DatabaseMaintenanceNotifyHandlers? notifyHandlers = null)
    {
        ConnectionOptions = connectionOptions;
        // A missing handler object is replaced here, so every later call can use NotifyHandlers
        // without a null check.
        NotifyHandlers = notifyHandlers ?? new DatabaseMaintenanceNotifyHandlers();
    }

    public DatabaseConnectionOptions ConnectionOptions { get; }

    public DatabaseMaintenanceStatus Status { get; } = new();

    public DatabaseMaintenanceNotifyHandlers NotifyHandlers { get; }

    /// <summary>
    /// Connects to the server (database master) and, if it exists, to the configured database, and fills
    /// <see cref="Status"/>. Failures are reported in the status, not thrown.
    /// </summary>
    public async Task RefreshStatusAsync(CancellationToken cancellationToken = default)
    {
        // Database fields are reset before any connection, so a failed or short run does not leave
        // values from an earlier database in Status.
        ClearDatabaseStatus();
        Status.Servername = ConnectionOptions.DatabaseServer;

        // The connection message and the " failed" or " connected." text that follows it are sent
        // as one line, using isLineContinuation.
        NotifyHandlers.Message($"Connecting to server {ConnectionOptions.DatabaseServer}...", isConnectionMessage: true);
        using (Context serverContext = Session.GetContext(WithDatabase(MasterDatabaseName)))
        {
            if (!serverContext.TryDatabaseConnection(out string? failResult))
            {
                Status.ServerConnectionTestOk = false;
                Status.ServerConnectionFailureReason = failResult ?? "";
                NotifyHandlers.Message($" failed: {failResult}", isConnectionMessage: true, isLineContinuation: true);
                return;
            }

            Status.ServerConnectionTestOk = true;
            Status.ServerConnectionFailureReason = "";
            NotifyHandlers.Message(" connected.", isConnectionMessage: true, isLineContinuation: true);

            var connection = serverContext.SqlConnection;
            Status.ServerVersion = await connection.QueryScalarAsync("SELECT CAST(SERVERPROPERTY('ProductVersion') AS NVARCHAR(128))", "", cancellationToken);
            Status.DefaultDatabaseFolder = await connection.QueryScalarAsync("SELECT CAST(SERVERPROPERTY('InstanceDefaultDataPath') AS NVARCHAR(4000))", "", cancellationToken);
            Status.DefaultTransactionLogFolder = await connection.QueryScalarAsync("SELECT CAST(SERVERPROPERTY('InstanceDefaultLogPath') AS NVARCHAR(4000))", "", cancellationToken);
            Status.ExistingDatabaseNames = (await connection.QueryAsync<string>(new CommandDefinition("SELECT name FROM sys.databases ORDER BY name", cancellationToken: cancellationToken))).ToArray();
        }

        // The name comparison ignores case, so a configured "ppa" matches an existing "PPA".
        Status.DatabaseExists = Status.ExistingDatabaseNames.Contains(ConnectionOptions.DatabaseName, StringComparer.OrdinalIgnoreCase);
        Status.DatabaseExistenceIsKnown = true;
        if (!Status.DatabaseExists)
            return;

        try
        {
            using Context context = Session.GetContext(ConnectionOptions);
            var connection = context.SqlConnection;
            // Only type 0 (data) and type 1 (log) files are read, in file_id order, so the first
            // file of each type is the one kept.
            var files = (await connection.QueryAsync<(int type, string physicalName)>(new CommandDefinition("SELECT CAST(type AS INT), physical_name FROM sys.database_files WHERE type IN (0, 1) ORDER BY file_id", cancellationToken: cancellationToken))).ToList();
            (Status.CurrentDatabaseFolder, Status.CurrentDatabaseFileName) = SplitServerPath(files.FirstOrDefault(x => x.type == 0).physicalName);
            (Status.CurrentTransactionLogFolder, Status.CurrentTransactionLogFileName) = SplitServerPath(files.FirstOrDefault(x => x.type == 1).physicalName);

            Status.IsEmptyDatabase = await connection.QueryScalarAsync("SELECT COUNT(*) FROM sys.objects WHERE is_ms_shipped = 0", 0, cancellationToken) == 0;
            Status.PpaDatabaseVersion = context.GetPpaDatabaseVersion();
            // A database counts as PPA when it has a stored version or, failing that, when the
            // table Configuration.MetricSeries exists.
            Status.IsPpaDatabase = Status.PpaDatabaseVersion != null
                                   || await connection.QueryScalarAsync<int?>("SELECT OBJECT_ID(N'[Configuration].[MetricSeries]', N'U')", null, cancellationToken) != null;
            Status.DatabaseQueryFailureReason = "";
        }
        catch (Exception ex)
        {
            // An error while querying the configured database is stored and reported instead of
            // thrown, and the server data gathered above stays in Status.
            Status.DatabaseQueryFailureReason = ex.Message;
            NotifyHandlers.Message($"Failed to query database {ConnectionOptions.DatabaseName}: {ex.Message}");
        }
    }

    /// <summary>
    /// Creates the configured database on the server, then its schema.
    /// </summary>
    public async Task CreateDatabaseAsync(CancellationToken cancellationToken = default)
    {
        NotifyHandlers.Message($"Creating database {ConnectionOptions.DatabaseName}...");
        using (Context serverContext = Session.GetContext(WithDatabase(MasterDatabaseName)))
        {
            // CREATE DATABASE takes no parameter for its name, so the name goes in as a parameter
            // and QUOTENAME brackets it before the dynamic statement runs.
            await serverContext.SqlConnection.ExecuteAsync(
                "DECLARE @sql NVARCHAR(MAX) = N'CREATE DATABASE ' + QUOTENAME(@databaseName); EXEC (@sql);",
                new { databaseName = ConnectionOptions.DatabaseName },
                cancellationToken);
        }
        NotifyHandlers.Message(" done.", isLineContinuation: true);

        await CreateOrUpdateSchemaAsync(cancellationToken);
    }

    /// <summary>
    /// Runs every embedded schema script (they create only what is missing and replace procedures), then sets
    /// the database version. A database newer than this software is left untouched.
    /// </summary>
    public async Task CreateOrUpdateSchemaAsync(CancellationToken cancellationToken = default)
    {
        using Context context = Session.GetContext(ConnectionOptions);
        // Here a failed connection throws instead of returning false, so no script runs against an
        // unreachable database.
        context.TryDatabaseConnection(throwOnFailure: true);

        int? currentVersion = context.GetPpaDatabaseVersion();
        // The exception object also serves as the version check: it is thrown only when
        // SoftwareRequiresUpdate is set, and is dropped otherwise.
        var versionCheck = new DatabaseSchemaVersionException(currentVersion);
        if (versionCheck.SoftwareRequiresUpdate)
            throw versionCheck;

        NotifyHandlers.Message($"Updating schema of database {ConnectionOptions.DatabaseName} from version {currentVersion?.ToString() ?? "none"} to {DatabaseSchemaInformation.RequiredVersion}.");

        Resources.ResourceName[] scripts = Resources.GetAllResourceNamesInProperExecutionOrder();
        for (int i = 0; i < scripts.Length; i++)
        {
            Resources.ResourceName script = scripts[i];
            NotifyHandlers.Message($" - {script.Action} {script.ObjectKind} {script.CategoryFolderName}.{script.ObjectName}");

            // GO is not T-SQL, so each script is split and its batches are sent one at a time.
            foreach (string batch in SplitBatches(Resources.GetResourceString(script)))
                await context.SqlConnection.ExecuteAsync(batch, cancellationToken);

            // Progress counts finished scripts; with 3 scripts it reports 1 of 3, 2 of 3, then 3
            // of 3.
            NotifyHandlers.Progress(i + 1, scripts.Length);
        }

        // The version is written only after every script has run, so an exception partway through
        // leaves the previous version stored.
        context.SetPpaDatabaseVersion(DatabaseSchemaInformation.RequiredVersion);
        Status.PpaDatabaseVersion = DatabaseSchemaInformation.RequiredVersion;
        Status.IsPpaDatabase = true;
        NotifyHandlers.TimeZonesUpdated();
        NotifyHandlers.Message($"Database {ConnectionOptions.DatabaseName} is at version {DatabaseSchemaInformation.RequiredVersion}.");
    }

    /// <summary>
    /// With Multiline, ^ and $ match at each line, so a line holding only GO (any case, with
    /// optional blanks and a trailing -- comment) separates batches. Because $ matches only before
    /// \n, SplitBatches first turns \r\n into \n.
    /// </summary>
    private static readonly Regex BatchSeparator = new(@"^[ \t]*GO[ \t]*(?:--.*)?$", RegexOptions.IgnoreCase | RegexOptions.Multiline);

    /// <summary>
    /// Splits a script into its batches at lines holding only GO; empty batches are left out.
    /// </summary>
    internal static IEnumerable<string> SplitBatches(string script) =>
        BatchSeparator.Split(script.Replace("\r\n", "\n")).Where(batch => !string.IsNullOrWhiteSpace(batch));

    /// <summary>
    /// Server fields such as ServerConnectionTestOk, ServerVersion and ExistingDatabaseNames are
    /// not touched here.
    /// </summary>
    private void ClearDatabaseStatus()
    {
        Status.DatabaseExistenceIsKnown = false;
        Status.DatabaseExists = false;
        Status.DatabaseQueryFailureReason = "";
        Status.PpaDatabaseVersion = null;
        Status.CurrentDatabaseFolder = "";
        Status.CurrentDatabaseFileName = "";
        Status.CurrentTransactionLogFolder = "";
        Status.CurrentTransactionLogFileName = "";
        Status.IsEmptyDatabase = false;
        Status.IsPpaDatabase = false;
        NotifyHandlers.DatabaseStatusCleared();
    }

    /// <summary>
    /// The options are cloned so that ConnectionOptions keeps the configured database name while a
    /// connection goes to master.
    /// </summary>
    private DatabaseConnectionOptions WithDatabase(string databaseName)
    {
        DatabaseConnectionOptions options = ConnectionOptions.Clone();
        options.DatabaseName = databaseName;
        return options;
    }

    /// <summary>
    /// Splits a file path of the server, which may use Windows or Unix separators.
    /// </summary>
    private static (string folder, string fileName) SplitServerPath(string? path)
    {
        if (string.IsNullOrEmpty(path))
            return ("", "");
        // The last separator of either kind decides the split: "D:\Data\ppa.mdf" gives ("D:\Data",
        // "ppa.mdf"), and a path with no separator gives ("", path).
        int separator = path.LastIndexOfAny(['\\', '/']);
        return separator < 0 ? ("", path) : (path[..separator], path[(separator + 1)..]);
    }
}
