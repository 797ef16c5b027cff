using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using PLMPerformanceAnalytics.Model;
using Microsoft.Data.SqlClient;

namespace PLMPerformanceAnalytics.Data
{
    /// <summary>
    /// Provides basic operations on entities (load, write, delete) and run custom SQL queries.
    /// </summary>
    internal class DatabaseAccess : IDatabaseAccess
    {
        /// <summary>
        /// The connection is shared by every call here, and no method here closes or disposes it,
        /// so a connection opened by BeginTransaction or InsertOrUpdate stays open for later calls.
        /// </summary>
        private readonly IDbConnection connection;
        private readonly int           initialConnectionHash;
        private readonly string        initialConnectionString;
        private readonly string        connectionString;

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        /// <param name="connection">Provides access and execution of commands against a database.</param>
        internal DatabaseAccess(IDbConnection connection)
        {
            this.connection = connection;

            connectionString = connection.ConnectionString;

            initialConnectionHash   = connection.GetHashCode();
            initialConnectionString = connection.ConnectionString;
            if (string.IsNullOrEmpty(connection.ConnectionString))
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        /// <summary>
        /// Begins a database transaction.
        /// </summary>
        /// <returns></returns>
        public IDbTransaction BeginTransaction()
        {
            // The connection is opened only when it is not already open, so repeated calls reuse
            // it; a transaction cannot begin on a closed connection.
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
            
            return connection.BeginTransaction();
        }
        
        /// <summary>
        /// Begins a database transaction asynchronously.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public async Task<SqlTransaction> BeginSqlTransactionAsync(CancellationToken cancellationToken = default)
        {
            // The result is typed as SqlTransaction, so other providers are rejected here instead
            // of producing a transaction that could not be cast.
            if (connection is not SqlConnection sqlconnection)
            {
                throw new InvalidOperationException("Cannot begin a SqlTransaction, the Connection is not a SqlConnection.");
            }

            if (sqlconnection.State != ConnectionState.Open)
            {
                await sqlconnection.OpenAsync(cancellationToken);
            }

            // For a SqlConnection, BeginTransactionAsync yields a SqlTransaction, so this cast
            // holds.
            return (SqlTransaction)await sqlconnection.BeginTransactionAsync(cancellationToken);
        }

        /// <summary>
        /// Loads an entity by its ID.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="id"></param>
        /// <param name="databaseAccessOptions"></param>
        /// <returns>The entity data.</returns>
        public async Task<T> GetById<T>(Guid id, DatabaseAccessOptions databaseAccessOptions = default)
        {
            // The mapped statement gets the key through the anonymous object's id member, so its
            // parameter must be named @id.
            string sql = EntityMappingInfo.GetFor(typeof(T)).SelectBySingleIdSql;

            // Null options run asynchronously because the check falls back to Default, and the
            // null-conditional access then passes no transaction. Returns default(T) when no row
            // matches.
            return databaseAccessOptions.SpecifiesAsyncExecutionMode()
                ? await connection.QueryFirstOrDefaultAsync<T>(sql, new { id }, transaction: databaseAccessOptions?.Transaction)
                : connection.QueryFirstOrDefault<T>(sql, new { id }, transaction: databaseAccessOptions?.Transaction);
        }
        
        /// <summary>
        /// Gets the entities.
        /// </summary>
        /// <param name="databaseAccessOptions"></param>
        /// <returns></returns>
        public async Task<ICollection<T>> GetAll<T>(DatabaseAccessOptions databaseAccessOptions = default)
        {
            if (string.IsNullOrEmpty(connection.ConnectionString))
            {
                // Hack to debug bug
                var _hash                      = connection.GetHashCode();
                var _initialHash               = initialConnectionHash;
                var _connectionStringUnchanged = connection.ConnectionString.Equals(initialConnectionString);
                
                System.Diagnostics.Debugger.Break();
            }

            // A table with no rows gives an empty collection, not null.
            string sql = EntityMappingInfo.GetFor(typeof(T)).SelectAllSql;

            var result = databaseAccessOptions.SpecifiesAsyncExecutionMode()
                ? await connection.QueryAsync<T>(sql, transaction: databaseAccessOptions?.Transaction)
                : connection.Query<T>(sql, transaction: databaseAccessOptions?.Transaction);

            return result.AsCollection();
        }
        
        /// <summary>
        /// Executes a declared query.
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="param"></param>
        /// <param name="databaseAccessOptions"></param>
        /// <returns>The number of affected Rows</returns>
        public async Task<int> Execute(string sql, object param, DatabaseAccessOptions databaseAccessOptions = default)
        {
            // Uses the same mode rule as the other methods and returns the affected-row count
            // reported by the database.
            return databaseAccessOptions.SpecifiesAsyncExecutionMode()
                ? await connection.ExecuteAsync(sql, param, transaction: databaseAccessOptions?.Transaction)
                : connection.Execute(sql, param, transaction: databaseAccessOptions?.Transaction);
        }
        
        /// <summary>
        /// Executes a declared query.
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="param"></param>
        /// <param name="databaseAccessOptions"></param>
        /// <returns></returns>
        public async Task<ICollection<T>> Query<T>(string sql, object param, DatabaseAccessOptions databaseAccessOptions = default)
        {
            // Dapper buffers by default, so all rows are read before the collection is returned.
            var result = databaseAccessOptions.SpecifiesAsyncExecutionMode()
                ? await connection.QueryAsync<T>(sql, param, transaction: databaseAccessOptions?.Transaction)
                : connection.Query<T>(sql, param, transaction: databaseAccessOptions?.Transaction);
            
            return result.AsCollection();
        }
        
        /// <summary>
        /// Executes a declared query against the database, returning the first result, or a default value if no result is found.
        /// </summary>
        /// <typeparam name="T">The specified type.</typeparam>
        /// <param name="sql">The SQL code to execute for the query.</param>
        /// <param name="param">The parameters to pass, if any, for the query.</param>
        /// <param name="databaseAccessOptions"></param>
        /// <returns>The first result found, or a default value if no result is found.</returns>
        public async Task<T> QueryFirstOrDefault<T>(string sql, object param, DatabaseAccessOptions databaseAccessOptions = default)
        {
            return databaseAccessOptions.SpecifiesAsyncExecutionMode()
                ? await connection.QueryFirstOrDefaultAsync<T>(sql, param, transaction: databaseAccessOptions?.Transaction)
                : connection.QueryFirstOrDefault<T>(sql, param, transaction: databaseAccessOptions?.Transaction);
        }

        /// <summary>
        /// Inserts or updates an entity.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity"></param>
        /// <param name="databaseAccessOptions"></param>
        /// <returns></returns>
        public async Task<int> InsertOrUpdate<T>(T entity, DatabaseAccessOptions databaseAccessOptions = default)
        {
            // A null entity writes nothing and reports zero rows, as Delete does.
            if (entity is null)
            {
                return 0;
            }

            EntityMappingInfo entityMappingInfo = EntityMappingInfo.GetFor(typeof(T));

            // The command is built by hand because the mapping creates its parameters from this
            // command.
            var command = connection.CreateCommand();
            command.CommandText = entityMappingInfo.MergeUsingParameterValuesSql;
            command.CommandType = CommandType.Text;
            command.Transaction = databaseAccessOptions?.Transaction;
            
            foreach (var parameter in entityMappingInfo.GetDbParameters(command, entity, true))
            {
                command.Parameters.Add(parameter);
            }

            // Dapper opens a closed connection itself, but ExecuteNonQuery on a raw command does
            // not, so it is opened here and left open.
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            // The async path needs a SqlCommand; for any other command type the call runs
            // synchronously even when async mode is requested. No cancellation token is passed.
            var sqlCommand = command as SqlCommand;
            return sqlCommand is not null && databaseAccessOptions.SpecifiesAsyncExecutionMode()
                ? await sqlCommand.ExecuteNonQueryAsync()
                : command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes an entity.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity"></param>
        /// <param name="databaseAccessOptions"></param>
        public async Task<int> Delete<T>(T entity, DatabaseAccessOptions databaseAccessOptions = default)
        {
            if (entity is null)
            {
                return 0;
            }

            EntityMappingInfo entityMappingInfo = EntityMappingInfo.GetFor(typeof(T));

            // Column names are bracketed and parameters use property names. For keys Id and
            // Version mapped to ID and VER, this gives "[ID] = @Id AND [VER] = @Version".
            var     keyConditions     = entityMappingInfo.KeyPropertyMappingInfos.Select(x => $"[{x.ColumnName}] = @{x.PropertyInfo.Name}");
            string  whereClauseString = string.Join(" AND ", keyConditions);
            // Key values are read from the entity by reflection when the call is made, under the
            // same "@"-prefixed names used in the WHERE clause.
            var     param             = new DynamicParameters(entityMappingInfo.KeyPropertyMappingInfos.ToDictionary(x => "@" + x.PropertyInfo.Name, x => x.PropertyInfo.GetValue(entity)));
            string  sql               = "DELETE FROM " + entityMappingInfo.SchemaTableName + " WHERE " + whereClauseString;

            return databaseAccessOptions.SpecifiesAsyncExecutionMode()
                ? await connection.ExecuteAsync(sql, param, transaction: databaseAccessOptions?.Transaction)
                : connection.Execute(sql, param, transaction: databaseAccessOptions?.Transaction);
        }
    }
}
