/*
 * Exception that carries a database schema version and compares it to
 * DatabaseSchemaInformation.RequiredVersion to pick its message and its two flags.
 */
namespace PLMPerformanceAnalytics.Data;

/// <summary>
/// Message choice: a null or lower version asks for a schema update, a higher one asks for a
/// software update, and an equal one yields the no-issue text. Lifted comparison makes null &gt;
/// RequiredVersion false, so null never reaches the second branch.
/// </summary>
public class DatabaseSchemaVersionException(int? currentDatabaseVersion) : Exception(GetDatabaseRequiresSchemaUpdate(currentDatabaseVersion) ? "The PPA database requires a schema update." : GetSoftwareRequiresUpdate(currentDatabaseVersion) ? "The database schema is newer than the software. Install a software update." : "Database schema version matches the software requirements. No version issue found.") {
	private readonly int? currentDatabaseVersion = currentDatabaseVersion;

	public bool DatabaseRequiresSchemaUpdate => GetDatabaseRequiresSchemaUpdate(this.currentDatabaseVersion);

	public bool SoftwareRequiresUpdate => GetSoftwareRequiresUpdate(this.currentDatabaseVersion);

	private static bool GetDatabaseRequiresSchemaUpdate(int? currentDatabaseVersion) => currentDatabaseVersion == null || currentDatabaseVersion < DatabaseSchemaInformation.RequiredVersion;

	private static bool GetSoftwareRequiresUpdate(int? currentDatabaseVersion) => currentDatabaseVersion > DatabaseSchemaInformation.RequiredVersion;
}
