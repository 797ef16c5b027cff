/*
 * Keeps the configured time zones in the Configuration.TimeZones table through Dapper. Reads
 * resolve each stored Id with TimeZoneInfoSource.FindSystemTimeZoneById, deletes go by Id, and
 * stores insert or update an Id with its display name. Instance methods forward to the static
 * overloads with the connection given at construction, and each call passes its optional
 * transaction through.
 */
using Dapper;
using PLMPerformanceAnalytics.Model;
using System.Data;

namespace PLMPerformanceAnalytics.Data.Repositories
{
	public class TimeZonesRepository
	{
		private readonly IDbConnection dbConnection;

		internal TimeZonesRepository(IDbConnection dbConnection)
		{
			this.dbConnection = dbConnection;
		}

		public async Task<ICollection<TimeZoneInfo>> GetConfiguredTimeZones(IDbTransaction? transaction = null)
		{
			return await GetConfiguredTimeZones(dbConnection, transaction);
		}

		public static async Task<ICollection<TimeZoneInfo>> GetConfiguredTimeZones(IDbConnection dbConnection, IDbTransaction? transaction = null)
		{
			return (await dbConnection.QueryAsync<string>($"SELECT Id FROM Configuration.TimeZones", transaction: transaction)).Select(TimeZoneInfoSource.FindSystemTimeZoneById).ToList();
		}

		public ICollection<TimeZoneInfo> GetConfiguredTimeZonesSynchronously(IDbTransaction? transaction = null)
		{
			// buffered: true loads every Id into memory before the lookups run.
			return dbConnection.Query<string>($"SELECT Id FROM Configuration.TimeZones", transaction: transaction, buffered: true).Select(TimeZoneInfoSource.FindSystemTimeZoneById).ToList();
		}

		public async Task<bool> DeleteConfiguredTimeZone(TimeZoneInfo timeZoneInfo, IDbTransaction? transaction = null)
		{
			return await DeleteConfiguredTimeZone(dbConnection, timeZoneInfo, transaction);
		}

		public static async Task<bool> DeleteConfiguredTimeZone(IDbConnection dbConnection, TimeZoneInfo timeZoneInfo, IDbTransaction? transaction = null)
		{
			var ret = await dbConnection.ExecuteAsync($"DELETE Configuration.TimeZones WHERE Id=@Id", new { timeZoneInfo.Id }, transaction: transaction, commandType: CommandType.Text);
			// Returns true only when exactly one row was deleted; an Id that is not configured
			// deletes none and gives false.
			return ret == 1;
		}

		public async Task<bool> StoreConfiguredTimeZone(TimeZoneInfo timeZoneInfo, IDbTransaction? transaction = null)
		{
			return await StoreConfiguredTimeZone(dbConnection, timeZoneInfo, transaction);
		}

		/// <summary>
		/// Upserts by Id: a missing Id is inserted with its display name, and an existing one has
		/// its display name replaced.
		/// </summary>
		private const string MergeSql = $"""
			MERGE Configuration.TimeZones T
			USING (SELECT @Id AS Id, @displayName As DisplayName) AS S ON S.Id=T.Id
			WHEN NOT MATCHED
				THEN INSERT (  Id,   DisplayName)
				     VALUES (S.Id, S.DisplayName)
			WHEN MATCHED
				THEN UPDATE SET DisplayName = S.DisplayName
			;
			""";

		public static async Task<bool> StoreConfiguredTimeZone(IDbConnection dbConnection, TimeZoneInfo timeZoneInfo, IDbTransaction? transaction = null)
		{
			var ret = await dbConnection.ExecuteAsync(MergeSql, new { timeZoneInfo.Id, timeZoneInfo.DisplayName, }, transaction: transaction, commandType: CommandType.Text);
			// Inserting a new Id and updating an existing one each affect one row when Id is
			// unique, so true covers both cases.
			return ret == 1;
		}
	}
}
