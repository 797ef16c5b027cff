/*
 * Checks that the embedded schema scripts parse as T-SQL and run in an order that respects their
 * dependencies, and that the SQL built by the entity mappings names only tables and columns those
 * scripts create. Parse runs the ScriptDom parser and fails the test on any error. CreatedTables
 * runs a ReferenceCollector over every table script to get each schema-qualified table's columns
 * with CLR types taken from ClrTypes. The same visitor, run over a mapping statement, gathers the
 * tables and columns that statement references. MaterializeRow then fills a one-row DataTable of
 * those types from SampleValues and lets Dapper build the entity, so a type that does not fit
 * makes construction fail or pick another constructor.
 */
using System.Data;
using System.Reflection;

using Dapper;

using Microsoft.SqlServer.TransactSql.ScriptDom;

using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Data.Repositories;
using PLMPerformanceAnalytics.Data.Schema;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Data;
using PLMPerformanceAnalytics.Model.EntityDataStatus;

namespace PLMPerformanceAnalytics.Tests.Data;

public class SchemaScriptsTests
{
    /// <summary>
    /// Quoted identifiers are on, so double-quoted names parse as identifiers; on failure the
    /// message lists each error as "line N: message" followed by the whole script, so the broken
    /// script can be found.
    /// </summary>
    private static TSqlFragment Parse(string sql)
    {
        TSqlFragment fragment = new TSql160Parser(initialQuotedIdentifiers: true).Parse(new StringReader(sql), out IList<ParseError> errors);
        Assert.True(errors.Count == 0, string.Join(Environment.NewLine, errors.Select(e => $"line {e.Line}: {e.Message}")) + Environment.NewLine + sql);
        return fragment;
    }

    [Fact]
    public void EveryEmbeddedScriptParsesAndIsReturnedInExecutionOrder()
    {
        // The loop parses every script before any order check, so a syntax error is reported
        // before an ordering failure.
        Resources.ResourceName[] scripts = Resources.GetAllResourceNamesInProperExecutionOrder();

        Assert.NotEmpty(scripts);
        foreach (Resources.ResourceName script in scripts)
            Parse(Resources.GetResourceString(script));

        // Action first, then category, object folder and object index.
        var keys = scripts.Select(x => (x.ActionIndex, x.CategoryFolderIndex, x.ObjectFolderIndex, x.ObjectIndex)).ToList();
        // Tuples compare element by element, so the action index decides first; for example (0, 9,
        // 9, 9) must come before (1, 0, 0, 0).
        Assert.Equal(keys.OrderBy(x => x).ToList(), keys);

        // Schemas before tables, tables and the table type before the procedures using them, data last.
        List<string> order = scripts.Select(x => $"{x.ObjectKind}:{x.ObjectName}").ToList();
        Assert.Equal("Schema:Configuration", order[0]);
        Assert.True(order.IndexOf("Table:Metrics") < order.IndexOf("Procedure:ImportMetricResultValues"));
        Assert.True(order.IndexOf("TableType:AggregatedMetricImportType") < order.IndexOf("Procedure:ImportAggregatedMetrics"));
        Assert.Equal("Data:TimeZoneIndexes", order[^1]);
    }

    [Theory]
    [InlineData("PLMPerformanceAnalytics.Data.Schema.README.md", "Resource did not match pattern: PLMPerformanceAnalytics.Data.Schema.README.md")]
    [InlineData("PLMPerformanceAnalytics.Data.Schema._01_Data.01_Metrics.Table.Drop.sql", "Failed to parse unknown sql script action \"Drop\".")]
    public void AResourceNameThatDoesNotParseThrows(string resourceName, string expectedMessage)
    {
        // ThrowsAny accepts any exception type, so only the message is pinned: the first name
        // fails the name pattern, the second matches it but carries an action the parser does not
        // know.
        Assert.Equal(expectedMessage, Assert.ThrowsAny<Exception>(() => Resources.ResourceName.Parse(resourceName)).Message);
    }

    /// <summary>
    /// Each type becomes its own case of the mapping theory below.
    /// </summary>
    public static TheoryData<Type> Entities => new()
    {
        typeof(JobClient), typeof(SiteDefinition), typeof(MeasurementDefinition), typeof(MeasurementProfile),
        typeof(ResultValueSpecification), typeof(MetricSerie), typeof(MetricSerieStep),
        typeof(Metric), typeof(PingResult), typeof(MeasureJobResult), typeof(JobLog), typeof(Event), typeof(MetricStep),
    };

    [Theory]
    [MemberData(nameof(Entities))]
    public void TheSqlOfAnEntityMappingNamesOnlyTablesAndColumnsOfTheCreateScriptsAndFitsTheirTypes(Type entityType)
    {
        // The table scripts are parsed again for every case, so one case cannot change what
        // another sees.
        Dictionary<string, Dictionary<string, Type>> tables = CreatedTables();
        EntityMappingInfo mapping = EntityMappingInfo.GetFor(entityType);

        // The by-id selects are used by Repository<TEntity> only, i.e. for entities.
        string[] statements = typeof(Entity).IsAssignableFrom(entityType)
            ? [mapping.SelectAllSql, mapping.MergeUsingParameterValuesSql, mapping.SelectBySingleIdSql, mapping.SelectByMultipleIdsSql]
            : [mapping.SelectAllSql, mapping.MergeUsingParameterValuesSql];
        foreach (string sql in statements)
        {
            // Dapper expands "IN @Ids" into a list; T-SQL needs the parentheses.
            var references = new ReferenceCollector();
            Parse(sql.Replace("IN @Ids", "IN (@Ids)")).Accept(references);

            // Distinct lets a statement name its table more than once, but it must touch exactly
            // one; columns are then checked only against that table.
            string table = Assert.Single(references.Tables.Distinct());
            Assert.True(tables.ContainsKey(table), $"{entityType.Name}: table {table} is not created by the schema scripts.");
            foreach (string column in references.Columns)
                Assert.True(tables[table].ContainsKey(column), $"{entityType.Name}: column {column} is missing in {table}.");
        }

        // DataTable columns carry the property names, with the SQL type of the column each
        // property is mapped to, so Dapper matches by property name while the values have the
        // table's types.
        object entity = MaterializeRow(entityType, tables[$"{mapping.SchemaName}.{mapping.TableName}"],
            mapping.PropertyMappingInfos.Select(x => (x.PropertyInfo.Name, x.ColumnName)));
        // Only the loading constructor keeps id and generation; another constructor means the types do not fit.
        if (entity is Entity loaded)
            Assert.Equal(SampleValues[typeof(Guid)], loaded.Id);
        // Generation must come through as the long sample value, 1.
        if (entity is IDataStatusEntity dataStatusEntity)
            Assert.Equal(SampleValues[typeof(long)], dataStatusEntity.Generation);
    }

    [Fact]
    public void TheAggregatedMetricsSelectNamesCreatedColumnsAndFitsTheirTypes()
    {
        // The private constant is read by reflection through its raw constant value, so the test
        // checks exactly the text the repository sends.
        string sql = (string)typeof(AggregatedMetricsRepository).GetField("SelectSql", BindingFlags.NonPublic | BindingFlags.Static)!.GetRawConstantValue()!;
        var references = new ReferenceCollector();
        Parse(sql).Accept(references);

        // The first fifteen column references, in visit order, serve both as DataTable column
        // names and as keys into the created AggregatedMetrics columns, so each must exist in that
        // table.
        var aggregatedMetrics = (AggregatedMetrics)MaterializeRow(typeof(AggregatedMetrics), CreatedTables()["Data.AggregatedMetrics"],
            references.Columns.Take(15).Select(x => (x, x)));

        // Every int sample is 1 and the float sample 1f, so these two values show both properties
        // were filled from the row.
        Assert.Equal((1, 1f), (aggregatedMetrics.MetricCount, aggregatedMetrics.AverageResultValue));
    }

    /// <summary>
    /// Lets Dapper build <paramref name="type"/> from one row of the selected columns, typed as the table defines them.
    /// </summary>
    private static object MaterializeRow(Type type, Dictionary<string, Type> columnTypes, IEnumerable<(string Name, string Column)> selected)
    {
        // A column type with no entry in SampleValues throws KeyNotFoundException when the row is
        // built.
        var table = new DataTable();
        foreach ((string name, string column) in selected)
            table.Columns.Add(name, columnTypes[column]);
        table.Rows.Add(table.Columns.Cast<DataColumn>().Select(c => SampleValues[c.DataType]).ToArray());
        // DataTableReader feeds the single row to Dapper's Parse, which yields one object per row;
        // Single also fails if there are none.
        return Assert.Single(new DataTableReader(table).Parse(type));
    }

    /// <summary>
    /// One value per CLR type; the Guid is created once per run, so the Id check compares against
    /// this same instance. Numeric samples are 1 except the short, which is 0.
    /// </summary>
    private static readonly Dictionary<Type, object> SampleValues = new()
    {
        [typeof(Guid)] = Guid.NewGuid(), [typeof(long)] = 1L, [typeof(int)] = 1, [typeof(short)] = (short)0, [typeof(byte)] = (byte)1,
        [typeof(bool)] = true, [typeof(float)] = 1f, [typeof(double)] = 1d, [typeof(string)] = "",
        [typeof(DateTime)] = new DateTime(2026, 3, 2, 0, 0, 0, DateTimeKind.Utc), [typeof(DateTimeOffset)] = new DateTimeOffset(2026, 3, 2, 0, 0, 0, TimeSpan.Zero),
        [typeof(byte[])] = new byte[] { 127, 0, 0, 1 },
    };

    /// <summary>
    /// Keys are SQL base type names, matched without regard to case; a column of a type not listed
    /// here makes CreatedTables throw. XML reads as string, and DATE and DATETIME2 both read as
    /// DateTime.
    /// </summary>
    private static readonly Dictionary<string, Type> ClrTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["UNIQUEIDENTIFIER"] = typeof(Guid), ["BIGINT"] = typeof(long), ["INT"] = typeof(int), ["SMALLINT"] = typeof(short),
        ["TINYINT"] = typeof(byte), ["BIT"] = typeof(bool), ["REAL"] = typeof(float), ["FLOAT"] = typeof(double),
        ["NVARCHAR"] = typeof(string), ["XML"] = typeof(string), ["DATE"] = typeof(DateTime), ["DATETIME2"] = typeof(DateTime),
        ["DATETIMEOFFSET"] = typeof(DateTimeOffset), ["BINARY"] = typeof(byte[]), ["VARBINARY"] = typeof(byte[]),
    };

    /// <summary>
    /// One collector gathers the columns of all scripts whose ObjectKind is "Table"; the table type
    /// and the procedures are not included.
    /// </summary>
    private static Dictionary<string, Dictionary<string, Type>> CreatedTables()
    {
        var collector = new ReferenceCollector();
        foreach (Resources.ResourceName script in Resources.GetAllResourceNamesInProperExecutionOrder().Where(x => x.ObjectKind == "Table"))
            Parse(Resources.GetResourceString(script)).Accept(collector);
        return collector.CreatedTables;
    }

    /// <summary>
    /// The base visitor walks the whole tree and calls the overload matching each node type, so the
    /// lists fill in visit order.
    /// </summary>
    private class ReferenceCollector : TSqlFragmentVisitor
    {
        public Dictionary<string, Dictionary<string, Type>> CreatedTables { get; } = new(StringComparer.OrdinalIgnoreCase);
        public List<string> Tables { get; } = [];
        public List<string> Columns { get; } = [];

        /// <summary>
        /// Keys are "Schema.Table", matched without regard to case; a later create of the same name
        /// replaces the earlier entry.
        /// </summary>
        public override void Visit(CreateTableStatement node) =>
            CreatedTables[$"{node.SchemaObjectName.SchemaIdentifier.Value}.{node.SchemaObjectName.BaseIdentifier.Value}"] =
                node.Definition.ColumnDefinitions.ToDictionary(c => c.ColumnIdentifier.Value,
                    c => ClrTypes[c.DataType?.Name.BaseIdentifier.Value ?? "DATETIME2"], StringComparer.OrdinalIgnoreCase); // untyped: the computed MeasureTimestampUtc

        /// <summary>
        /// An unqualified name is recorded under dbo, so it matches only a table created in that
        /// schema.
        /// </summary>
        public override void Visit(NamedTableReference node) =>
            Tables.Add($"{node.SchemaObject.SchemaIdentifier?.Value ?? "dbo"}.{node.SchemaObject.BaseIdentifier.Value}");

        public override void Visit(ColumnReferenceExpression node)
        {
            // Only the last identifier part is kept, so "t.Name" is recorded as "Name"; references
            // without an identifier are skipped.
            if (node.MultiPartIdentifier is not null)
                Columns.Add(node.MultiPartIdentifier.Identifiers[^1].Value);
        }
    }
}
