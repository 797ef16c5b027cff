using System.Data;
using Microsoft.Data.SqlClient;

namespace Valsalor.Library.Database.BulkImport;

/// <summary>
/// Copies the rows of an <see cref="ObjectDataReader{T}"/> into a table (usually a temporary table, e.g. "#Keys")
/// that it creates from the reader's field definitions and drops again.
/// </summary>
/// <typeparam name="T">Class of objects the reader reads.</typeparam>
public class SqlBulkDataImporter<T>
{
    private readonly SqlConnection connection;
    private readonly ObjectDataReader<T> reader;
    private readonly string destinationTableName;

    /// <param name="connection">Connection, opened by the first command if closed and left open: a temporary table
    /// lives only on this connection.</param>
    /// <param name="reader">Reader of the rows to copy.</param>
    /// <param name="destinationTableName">Name of the table to create, fill and drop, used as given.</param>
    public SqlBulkDataImporter(SqlConnection connection, ObjectDataReader<T> reader, string destinationTableName)
    {
        this.connection = connection;
        this.reader = reader;
        this.destinationTableName = destinationTableName;
    }

    /// <summary>
    /// The CREATE TABLE statement: one column per field definition, in definition order, and a
    /// primary key over the fields marked <see cref="ObjectFieldDefinition{T}.IsPrimaryKey"/>, if any.
    /// </summary>
    internal string GetCreateDestinationTableCommandText()
    {
        var fieldDefinitions = reader.GetFieldDefinitions();
        var columns = fieldDefinitions.Select(x => x.GetSqlFieldDefinition()).ToList();
        var commandBuilder = new SqlCommandBuilder();
        var keyFieldNames = fieldDefinitions.Where(x => x.IsPrimaryKey).Select(x => commandBuilder.QuoteIdentifier(x.FieldName)).ToList();
        if (keyFieldNames.Count > 0)
        {
            // Unnamed, because constraint names of temporary tables must be unique across all sessions.
            columns.Add($"PRIMARY KEY ({string.Join(", ", keyFieldNames)})");
        }
        return $"CREATE TABLE {destinationTableName} ({string.Join(", ", columns)})";
    }

    public async Task CreateDestinationTableAsync(SqlTransaction? transaction, CancellationToken cancellationToken)
    {
        await ExecuteAsync(GetCreateDestinationTableCommandText(), transaction, cancellationToken);
    }

    /// <summary>
    /// Reads the reader to its end and copies every row into the destination table. The columns are
    /// matched by position, which is the order the table was created in.
    /// </summary>
    public async Task BulkCopyAsync(SqlTransaction? transaction, CancellationToken cancellationToken)
    {
        using var bulkCopy = new SqlBulkCopy(connection, SqlBulkCopyOptions.Default, transaction)
        {
            DestinationTableName = destinationTableName,
        };
        await bulkCopy.WriteToServerAsync(reader, cancellationToken);
    }

    public async Task DropDestinationTableAsync(SqlTransaction? transaction, CancellationToken cancellationToken)
    {
        await ExecuteAsync($"DROP TABLE {destinationTableName}", transaction, cancellationToken);
    }

    private async Task ExecuteAsync(string commandText, SqlTransaction? transaction, CancellationToken cancellationToken)
    {
        if (connection.State == ConnectionState.Closed)
        {
            await connection.OpenAsync(cancellationToken);
        }
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = commandText;
        await command.ExecuteNonQueryAsync(cancellationToken);
    }
}
