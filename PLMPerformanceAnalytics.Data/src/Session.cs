/*
 * Builds SQL Server connection strings from DatabaseConnectionOptions and hands out Context
 * objects for them, caching the string built from the static options. Initialize stores new
 * options, rebuilds that cached string and runs a schema version check, remembering success so an
 * identical repeat call returns early. The parameterless GetContext needs StaticConnectionOptions
 * set first, directly or through Initialize. The static constructor points the time zone index
 * lookup at a query run through a fresh context.
 */
using Dapper;

using VALSALOR.Tools;

using Microsoft.Data.SqlClient;

using PLMPerformanceAnalytics.Model;

using System;
using System.Data.Common;
using System.Linq;

namespace PLMPerformanceAnalytics.Data
{
    /// <summary>
    /// Session object to ppa data access stuff
    /// <remarks>
    /// Creates and gives you the proper context you expect from GetContext().
    /// </remarks>
    /// </summary>
    public static class Session
    {
        /// <summary>
        /// GetContext() reads this only while connectionString is still null, so assigning it later
        /// changes nothing until Initialize runs.
        /// </summary>
        public static DatabaseConnectionOptions StaticConnectionOptions;

        static string connectionString;

        /// <summary>
        /// Set only after a check in Initialize returns without throwing, so a failed check is
        /// repeated on the next call even with equal options.
        /// </summary>
        static bool schemaVersionChecked;

        /// <summary>
        /// Registers the time zone index source
        /// </summary>
        static Session()
        {
            TimeZoneInfoSource.TimeZoneInfosByIndexSource = () =>
            {
                using Context context = GetContext();
                // With no connection on the context the source yields an empty array instead of
                // querying.
                return context.DbConnection is null ? Array.Empty<(short index, string name)>() :
                    context.DbConnection.Query<(short index, string name)>("SELECT [Index], CurrentName FROM Configuration.TimeZoneIndexes ORDER BY [Index]").ToList();
            };
        }

        /// <summary>
        /// Returns a new ppa context, of course!
        /// </summary>
        /// <returns></returns>
        public static Context GetContext()
        {
            // The string is built once from the static options and then reused by later calls.
            if (connectionString == null)
            {
                if (StaticConnectionOptions == null)
                    throw new Exception($"Cannot create context, the configuration was not initialized so far.");

                connectionString = BuildConnectionStringFor(StaticConnectionOptions);
            }

            return new Context(connectionString);
        }

        public static Context GetContext(DatabaseConnectionOptions customConnectionOptions)
        {
            // Builds a fresh string on every call and leaves the cached one untouched.
            return new Context(BuildConnectionStringFor(customConnectionOptions));
        }

        public static string BuildConnectionStringFor(DatabaseConnectionOptions connectionOptions)
        {
            bool useWindowsAuthentication =
                connectionOptions.AuthenticationMethod == DatabaseAuthenticationMethod.WindowsAuthentication;

            SqlConnectionStringBuilder sqlConnectionStringBuilder = new()
            {
                DataSource = connectionOptions.DatabaseServer,
                InitialCatalog = connectionOptions.DatabaseName,
                IntegratedSecurity = useWindowsAuthentication,
                MultipleActiveResultSets = true,
                Encrypt = SqlConnectionEncryptOption.Optional
            };

            if (!string.IsNullOrEmpty(connectionOptions.DatabaseName))
                sqlConnectionStringBuilder.InitialCatalog = connectionOptions.DatabaseName;

            // Under Windows authentication no user ID or password is added, and IntegratedSecurity
            // alone identifies the caller.
            if (!useWindowsAuthentication)
            {
                sqlConnectionStringBuilder.UserID = connectionOptions.UserId;
                sqlConnectionStringBuilder.Password = JF_Encryption.DecryptIfEncrypted(connectionOptions.Password, null);
            }

            return sqlConnectionStringBuilder.ConnectionString;
        }

        public static void Initialize(DatabaseConnectionOptions connectionOptions)
        {
            // Nothing to do if the connection is the same
            string oldConnectionString = connectionString;
            string newConnectionString = BuildConnectionStringFor(connectionOptions);
            // Comparing whole connection strings makes a repeat call with equivalent options a
            // no-op once the schema check has passed for that connection.
            if (string.Equals(newConnectionString, oldConnectionString) && schemaVersionChecked)
                return;

            // Else update the connection string
            StaticConnectionOptions = connectionOptions;
            connectionString = newConnectionString;

            // Cleared before the check so that, if the check throws, the new options stay stored
            // but are not marked as verified.
            schemaVersionChecked = false;
            ThrowOnDatabaseSchemaVersionIssue(connectionOptions);
            schemaVersionChecked = true;
        }

        private static void ThrowOnDatabaseSchemaVersionIssue(DatabaseConnectionOptions connectionOptions)
        {
            // Missing server or database name skips the check, and Initialize still marks it as
            // passed.
            if (string.IsNullOrEmpty(connectionOptions.DatabaseServer) ||
                string.IsNullOrEmpty(connectionOptions.DatabaseName))
                return;

            using Context context = GetContext(connectionOptions);

            // An unreachable database likewise skips the check instead of making Initialize fail.
            if (!context.TryDatabaseConnection(throwOnFailure: false))
                return;

            DatabaseSchemaVersionException databaseSchemaVersionException = new(context.GetPpaDatabaseVersion());

            // A mismatch in either direction throws, whether the database schema or the software
            // is the older side.
            if (databaseSchemaVersionException.DatabaseRequiresSchemaUpdate || databaseSchemaVersionException.SoftwareRequiresUpdate)
                throw databaseSchemaVersionException;
        }
    }
}
