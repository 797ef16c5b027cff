/*
 * Declares the generic data-access contract. It offers a plain transaction and an async
 * SqlTransaction, typed lookups by id or of all rows, raw SQL execution and queries with a
 * parameter object, and insert-or-update and delete for one entity. Every data call accepts
 * optional DatabaseAccessOptions.
 */
using System.Data;
using System.Runtime.InteropServices;
using System.Transactions;
using Dapper;
using Microsoft.Data.SqlClient;
using PLMPerformanceAnalytics.Model;

namespace PLMPerformanceAnalytics.Data;

public interface IDatabaseAccess
{
    IDbTransaction BeginTransaction();
    Task<SqlTransaction> BeginSqlTransactionAsync(CancellationToken cancellationToken = default);

    Task<T?> GetById<T>(Guid id, DatabaseAccessOptions? databaseAccessOptions = null);

    Task<ICollection<T>> GetAll<T>(DatabaseAccessOptions? databaseAccessOptions = null);

    Task<int> Execute(string sql, object param, DatabaseAccessOptions? databaseAccessOptions = null);

    /// <summary>
    /// Only Query lets the parameter object be omitted; Execute and QueryFirstOrDefault require
    /// one.
    /// </summary>
    Task<ICollection<T>> Query<T>(string sql, object param = null, DatabaseAccessOptions? databaseAccessOptions = null);

    Task<T?> QueryFirstOrDefault<T>(string sql, object param, DatabaseAccessOptions? databaseAccessOptions = null);

    Task<int> InsertOrUpdate<T>(T entity, DatabaseAccessOptions? databaseAccessOptions = null);

    Task<int> Delete<T>(T entity, DatabaseAccessOptions? databaseAccessOptions = null);
}
