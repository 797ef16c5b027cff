using System.Data;

using Dapper;

namespace PLMPerformanceAnalytics.Data
{
    /// <summary>
    /// Provides Dapper methods with default 10 min command timeout.
    /// </summary>
    public static class DapperExtensions
    {
        /// <summary>
        /// Execute parameterized SQL.
        /// <para>Uses default 10 min timeout.</para>
        /// </summary>
        /// <param name="dbConnection"></param>
        /// <param name="sql"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>The number of rows affected.</returns>
        public static Task<int> ExecuteAsync(this IDbConnection dbConnection, string sql, CancellationToken cancellationToken) => ExecuteAsync(dbConnection, sql, null, cancellationToken);

        /// <summary>
        /// Execute parameterized SQL.
        /// <para>Uses default 10 min timeout.</para>
        /// </summary>
        /// <param name="dbConnection"></param>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>The number of rows affected.</returns>
        public static async Task<int> ExecuteAsync(this IDbConnection dbConnection, string sql, object? parameters, CancellationToken cancellationToken)
        {
            // Dapper uses 30 seconds by default; 10 minutes becomes commandTimeout = 600 seconds.
            const int defaultCommandTimeoutInMinutes = 10; // Dapper's default: 30 seconds
            return await dbConnection.ExecuteAsync(new CommandDefinition(
                                        sql,
                                        parameters,
                                        commandTimeout: Convert.ToInt32(TimeSpan.FromMinutes(defaultCommandTimeoutInMinutes).TotalSeconds),
                                        cancellationToken: cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        /// Query parameterized SQL.
        /// <para>Uses default 10 min timeout.</para>
        /// </summary>
        /// <typeparam name="TRes"></typeparam>
        /// <param name="dbConnection"></param>
        /// <param name="sql"></param>
        /// <param name="defaultResult"></param>
        /// <returns>The first value in the first row or defaultResult if none found.</returns>
        public static Task<TRes> QueryScalarAsync<TRes>(this IDbConnection dbConnection, string sql, TRes defaultResult, CancellationToken cancellationToken)
            => QueryScalarAsync(dbConnection, sql, null, defaultResult, cancellationToken);

        /// <summary>
        /// Query parameterized SQL.
        /// <para>Uses default 10 min timeout.</para>
        /// </summary>
        /// <typeparam name="TRes"></typeparam>
        /// <param name="dbConnection"></param>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <param name="defaultResult"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>The first value in the first row or defaultResult if none found.</returns>
        public static async Task<TRes> QueryScalarAsync<TRes>(this IDbConnection dbConnection, string sql, object? parameters, TRes defaultResult, CancellationToken cancellationToken)
        {
            const int defaultCommandTimeoutInMinutes = 10;
            var res = (await dbConnection.QueryAsync<TRes>(new CommandDefinition(sql,
                                                                                 parameters: parameters,
                                                                                 commandTimeout: Convert.ToInt32(TimeSpan.FromMinutes(defaultCommandTimeoutInMinutes).TotalSeconds),
                                                                                 cancellationToken: cancellationToken))
                                       .ConfigureAwait(false))
                                       .ToList();
            // No rows returns defaultResult, and so does a null first value.
            if (res.Count == 0)
            {
                return defaultResult;
            }
            var first = res[0];
            return first ?? defaultResult;
        }
    }
}
