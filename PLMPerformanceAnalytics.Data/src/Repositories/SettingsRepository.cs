/*
 * Reads and writes JSON-serialized settings in Configuration.Settings, where rows are keyed by
 * setting name, instance name and measurement profile, all over one injected connection. The
 * generic overloads take the setting name from the type's full name and handle the JSON, then hand
 * off to the string overloads that run the SQL. Each string overload treats null options as
 * SettingsOptions.Default. It then opens the connection if needed and runs Dapper's sync or async
 * call, as the options' execution mode chooses. Every query and command runs under the options'
 * transaction.
 */
using Dapper;
using Valsalor.Library.Extensions.Core;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace PLMPerformanceAnalytics.Data.Repositories;

public class SettingsRepository
{
    /// <summary>
    /// Every method shares this connection and none of them closes it, so once it is opened it
    /// stays open for later calls.
    /// </summary>
    private readonly IDbConnection dbConnection;

    internal SettingsRepository(IDbConnection dbConnection)
    {
        this.dbConnection = dbConnection;
    }
    
    private void EnsureDbConnectionOpen()
    {
        // Any state other than Open, such as Closed, Connecting or Broken, leads on to the Open
        // call.
        if (this.dbConnection.State == ConnectionState.Open)
        {
            return;
        }
        
        this.dbConnection.Open();
    }
    
    private async Task EnsureDbConnectionOpenAsync()
    {
        if (this.dbConnection.State == ConnectionState.Open)
        {
            return;
        }

        // Only SqlConnection is opened asynchronously; any other connection type falls back to a
        // blocking Open.
        if (this.dbConnection is not SqlConnection sqlConnection)
        {
            this.EnsureDbConnectionOpen();
            return;
        }
        
        // No cancellation token is passed, so the open cannot be cancelled from here.
        await sqlConnection.OpenAsync();
    }

    public async Task<TSetting> Get<TSetting>(SettingsOptions? settingsOptions = default, TSetting? defaultResult = default) where TSetting : new()
    {
        // The default setting name is the type's full name, so renaming or moving the type leaves
        // its stored rows unreachable.
        string settingName = typeof(TSetting).FullName ?? typeof(TSetting).Name;

        return await Get<TSetting>(settingName, settingsOptions, defaultResult);
    }

    public async Task<TSetting> Get<TSetting>(String settingName, SettingsOptions? settingsOptions = default, TSetting? defaultResult = default) where TSetting : new()
    {
        settingsOptions ??= SettingsOptions.Default;
        // In sync mode the inner Get runs no awaited branch and finishes synchronously, so Result
        // returns at once. Any exception then comes wrapped in an AggregateException rather than
        // thrown directly. No defaultResult is passed on, so a missing row comes back as null and
        // falls to the fallback below.
        String? result = settingsOptions.DatabaseAccessOptions.SpecifiesAsyncExecutionMode()
                            ? await Get(settingName, settingsOptions)
                            : Get(settingName, settingsOptions).Result;

        // A missing value, empty text, JSON that fails to deserialize, or JSON null all fall back
        // to defaultResult, or to new TSetting() when that is null.
        return String.IsNullOrEmpty(result) ||
               !result.TryDeserializeJsonTo(out TSetting? setting) ||
               setting == null
                   ? defaultResult ?? new TSetting()
                   : setting;
    }

    public async Task<String?> Get(String settingName, SettingsOptions? settingsOptions = default, String? defaultResult = default)
    {
        settingsOptions ??= SettingsOptions.Default;

        // The query matches all three key parts with equals. If InstanceName or
        // MeasurementProfileId is null, the comparison with NULL matches no row under SQL Server's
        // default ANSI_NULLS setting.
        var parameters = new
        {
            settingName,
            instanceName = settingsOptions.InstanceName,
            measurementProfileId = settingsOptions.MeasurementProfileId
        };
        
        const String sql = 
@"SELECT SerializedSetting 
FROM Configuration.Settings 
WHERE SettingName = @settingName AND InstanceName = @instanceName AND MeasurementProfileId = @measurementProfileId";

        // The connection is opened here rather than left to Dapper, so it stays open for the next
        // call on this repository.
        if (settingsOptions.DatabaseAccessOptions.SpecifiesAsyncExecutionMode())
            await EnsureDbConnectionOpenAsync();
        else
            EnsureDbConnectionOpen();

        // Only the first column of the first row is read; if several rows share the key, the rest
        // are ignored.
        String? result = settingsOptions.DatabaseAccessOptions.SpecifiesAsyncExecutionMode()
                            ? await dbConnection.QueryFirstOrDefaultAsync<String>(sql, parameters, transaction: settingsOptions.DatabaseAccessOptions.Transaction)
                            : dbConnection.QueryFirstOrDefault<String>(sql, parameters, transaction: settingsOptions.DatabaseAccessOptions.Transaction);

        // A stored SQL NULL and a missing row both return defaultResult.
        return result ?? defaultResult;
    }

    /// <summary>
    /// Returns every instance of one setting for a single measurement profile, keyed by instance
    /// name.
    /// </summary>
    public async Task<IDictionary<String, String>> GetAllInstances(String settingName, SettingsOptions? settingsOptions = default)
    {
        settingsOptions ??= SettingsOptions.Default;

        // Instance name is left out of the parameters, so every instance of the setting under the
        // given profile is returned.
        var parameters = new
        {
            settingName,
            measurementProfileId = settingsOptions.MeasurementProfileId
        };
        
        const String sql = 
@"SELECT InstanceName, SerializedSetting 
FROM Configuration.Settings 
WHERE SettingName = @settingName AND MeasurementProfileId = @measurementProfileId";

        if (settingsOptions.DatabaseAccessOptions.SpecifiesAsyncExecutionMode())
            await EnsureDbConnectionOpenAsync();
        else
            EnsureDbConnectionOpen();

        // These queries pass DatabaseAccessOptions.Transaction, like Save and Delete, so they see
        // uncommitted writes made under it.
        IEnumerable<InstancedSetting> records = settingsOptions.DatabaseAccessOptions.SpecifiesAsyncExecutionMode()
                                                   ? await dbConnection.QueryAsync<InstancedSetting>(sql, parameters, transaction: settingsOptions.DatabaseAccessOptions.Transaction)
                                                   : dbConnection.Query<InstancedSetting>(sql, parameters, transaction: settingsOptions.DatabaseAccessOptions.Transaction, buffered: true);
        
        // Duplicate instance names make ToDictionary throw.
        return records.ToDictionary(x => x.InstanceName, x => x.SerializedSetting);
    }

    public Task<Boolean> Save<TSetting>(TSetting setting, SettingsOptions? settingsOptions = default) where TSetting : new()
    {
        String settingName = typeof(TSetting).FullName ?? typeof(TSetting).Name;

        return Save(settingName, setting, settingsOptions);
    }

    public Task<Boolean> Save<TSetting>(String settingName, TSetting setting, SettingsOptions? settingsOptions = default) where TSetting : new()
    {
        // Serialization runs before any database work, so a setting that cannot be serialized
        // fails before the connection is touched.
        String serializedSetting = setting.SerializeToJsonString();
        
        return Save(settingName, serializedSetting, settingsOptions);
    }

    public async Task<Boolean> Save(String settingName, String setting, SettingsOptions? settingsOptions = default)
    {
        settingsOptions ??= SettingsOptions.Default;
        
        // A missing three-part key leads to an insert, and an existing one is updated. The update
        // writes the key columns back to the values they already match on, so only
        // SerializedSetting really changes.
        const String mergeSql = 
@"MERGE Configuration.Settings T
USING (SELECT @settingName As [SettingName], @instanceName As [InstanceName], @measurementProfileId AS [MeasurementProfileId], @serializedSetting As [SerializedSetting]) AS S 
     ON S.SettingName = T.SettingName AND S.InstanceName = T.InstanceName AND S.MeasurementProfileId = T.MeasurementProfileId
WHEN NOT MATCHED THEN
     INSERT ([SettingName], [InstanceName], [MeasurementProfileId], [SerializedSetting])
     VALUES (S.SettingName, S.InstanceName, S.MeasurementProfileId, S.SerializedSetting)
WHEN MATCHED THEN
     UPDATE SET [SettingName] = S.SettingName, [InstanceName] = S.InstanceName, [MeasurementProfileId] = S.MeasurementProfileId, [SerializedSetting] = S.SerializedSetting
;";

        var parameters = new
        {
            settingName,
            instanceName = settingsOptions.InstanceName,
            measurementProfileId = settingsOptions.MeasurementProfileId,
            serializedSetting = setting
        };

        if (settingsOptions.DatabaseAccessOptions.SpecifiesAsyncExecutionMode())
            await EnsureDbConnectionOpenAsync();
        else
            EnsureDbConnectionOpen();

        // If two stored rows share the key, MERGE updates both and reports 2. Save then returns
        // false even though both rows now hold the new value.
        Int32 affectedCount = settingsOptions.DatabaseAccessOptions.SpecifiesAsyncExecutionMode()
                             ? await this.dbConnection.ExecuteAsync(mergeSql, parameters, transaction: settingsOptions.DatabaseAccessOptions.Transaction, commandType: CommandType.Text)
                             : this.dbConnection.Execute(mergeSql, parameters, transaction: settingsOptions.DatabaseAccessOptions.Transaction, commandType: CommandType.Text);

        // Returns false if the MERGE reports any count other than 1, including 0.
        return affectedCount == 1;
    }

    public Task<Boolean> Delete<TSetting>(SettingsOptions? settingsOptions = default) where TSetting : new()
    {
        String settingName = typeof(TSetting).FullName ?? typeof(TSetting).Name;

        return Delete(settingName, settingsOptions);
    }

    public async Task<Boolean> Delete(String settingName, SettingsOptions? settingsOptions = default)
    {
        settingsOptions ??= SettingsOptions.Default;

        var parameters = new
        {
            settingName,
            instanceName = settingsOptions.InstanceName,
            measurementProfileId = settingsOptions.MeasurementProfileId
        };
        
        const String sql = 
@"DELETE
FROM Configuration.Settings
WHERE SettingName = @settingName AND InstanceName = @instanceName AND MeasurementProfileId = @measurementProfileId";

        if (settingsOptions.DatabaseAccessOptions.SpecifiesAsyncExecutionMode())
            await EnsureDbConnectionOpenAsync();
        else
            EnsureDbConnectionOpen();

        // If two rows share the key, both are deleted and the count of 2 makes Delete return
        // false.
        Int32 affectedCount = settingsOptions.DatabaseAccessOptions.SpecifiesAsyncExecutionMode()
                                  ? await dbConnection.ExecuteAsync(sql, parameters, transaction: settingsOptions.DatabaseAccessOptions.Transaction, commandType: CommandType.Text)
                                  : dbConnection.Execute(sql, parameters, transaction: settingsOptions.DatabaseAccessOptions.Transaction, commandType: CommandType.Text);

        // Returns false when no row matched the key.
        return affectedCount == 1;
    }

    public Task<ICollection<String>> GetInstanceNames<TSetting>(SettingsOptions? settingsOptions = default)
    {
        var settingName = typeof(TSetting).FullName ?? typeof(TSetting).Name;
        
        return GetInstanceNames(settingName, settingsOptions);
    }

    /// <summary>
    /// Lists instances across all measurement profiles; the profile in settingsOptions is ignored
    /// and the names come back sorted.
    /// </summary>
    public async Task<ICollection<String>> GetInstanceNames(String settingName, SettingsOptions? settingsOptions = default)
    {
        // Only the execution mode and the transaction are taken from the options here.
        settingsOptions ??= SettingsOptions.Default;
        var param = new { settingName };

        // The profile is not filtered, so an instance saved under two profiles appears twice in
        // the sorted list.
        const String sql = @"SELECT InstanceName FROM Configuration.Settings WHERE SettingName = @settingName ORDER BY InstanceName";

        if (settingsOptions.DatabaseAccessOptions.SpecifiesAsyncExecutionMode())
            await EnsureDbConnectionOpenAsync();
        else
            EnsureDbConnectionOpen();

        // The spread copies every row into a new list, so the caller gets a complete, mutable
        // collection.
        ICollection<String> instanceNames = settingsOptions.DatabaseAccessOptions.SpecifiesAsyncExecutionMode()
                                                 ? [.. await this.dbConnection.QueryAsync<String>(sql, param, transaction: settingsOptions.DatabaseAccessOptions.Transaction)]
                                                 : [.. this.dbConnection.Query<String>(sql, param, transaction: settingsOptions.DatabaseAccessOptions.Transaction)];

        return instanceNames;
    }

    /// <summary>
    /// Dapper fills these two fields by matching them to the selected column names, so the SELECT
    /// aliases must stay InstanceName and SerializedSetting.
    /// </summary>
    private struct InstancedSetting
    {
        public String InstanceName;
        public String SerializedSetting;
    }
}
