/*
 * Tests for ObjectDataReader<Row> and SqlBulkDataImporter<Row>. Field definitions are built from
 * property expressions or from a name and type, and the tests check the column names, ordinals,
 * per-row values and SQL column text these produce. They also cover the typed getters and GetBytes
 * range rules, and the CREATE TABLE text the importer builds from the reader's definitions. Row
 * carries the DataAnnotations and Column attributes that the expected SQL texts depend on. Only
 * the last test touches a connection, and only to see that the importer tries to open it.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using Microsoft.Data.SqlClient;
using Valsalor.Library.Database.BulkImport;

namespace PLMPerformanceAnalytics.Tests.BulkImport;

public class BulkImportTests
{
    /// <summary>
    /// Source type for every definition here: [MaxLength(50)] gives Name its NVarChar(50),
    /// [Required] makes Route NOT NULL although it is a string, and [Column("Value")] renames
    /// Measured in the SQL text, as PropertyDefinitions expects.
    /// </summary>
    public class Row
    {
        [Key] public Guid Id { get; set; }
        public long Stamp { get; set; }
        [MaxLength(50)] public string? Name { get; set; }
        [Required] public string Route { get; set; } = "";
        public int? Count { get; set; }
        public byte[]? Data { get; set; }
        [Column("Value", TypeName = "float")] public float Measured { get; set; }
        [Column(TypeName = "nvarchar(20)")] public string? Note { get; set; }
        public decimal Amount { get; set; }
        public TimeSpan Duration { get; set; }
    }

    /// <summary>Reads the field without a getter from the current item, as a subclass may.</summary>
    private class RowReader(IEnumerable<Row> rows) : ObjectDataReader<Row>(rows,
        new ObjectFieldDefinition<Row>(x => x.Id),
        new ObjectFieldDefinition<Row>(x => x.Name, "Label"),
        new ObjectFieldDefinition<Row>("Twice", typeof(int?)),
        new ObjectFieldDefinition<Row>("Upper", typeof(string), SqlDbType.NVarChar, x => x.Name?.ToUpperInvariant()))
    {
        /// <summary>
        /// Returns Count * 2 whatever i is, yet the first test gets Id, Label and Upper from their
        /// own getters, so the reader calls this only for Twice, the definition with a name and
        /// type but no getter; Count 4 gives 8, and a null Count gives null, which GetValue reports
        /// as DBNull.Value.
        /// </summary>
        public override object? GetFieldValue(int i) => CurrentItem.Count * 2;
    }

    [Fact]
    public void ObjectDataReaderReadsEachObjectThroughItsFieldDefinitions()
    {
        var first = new Row { Id = Guid.NewGuid(), Name = "ab", Count = 4 };
        var second = new Row { Id = Guid.NewGuid() };
        using var reader = new RowReader([first, second]);

        // Four definitions, four fields in their given order; a name passed to a definition
        // ("Label") replaces the property name, and GetDataTypeName gives the SqlDbType name,
        // NVarChar for the string Name.
        Assert.Equal(4, reader.FieldCount);
        Assert.Equal(["Id", "Label", "Twice", "Upper"], Enumerable.Range(0, 4).Select(reader.GetName));
        Assert.Equal(2, reader.GetOrdinal("Twice"));
        Assert.Equal("NVarChar", reader.GetDataTypeName(1));

        // First row: Upper's getter upper-cases Name, so "ab" gives "AB", and GetValues fills all
        // four slots and returns the count.
        Assert.True(reader.Read());
        var values = new object[4];
        Assert.Equal(4, reader.GetValues(values));
        Assert.Equal([first.Id, "ab", 8, "AB"], values);
        Assert.Equal(first.Id, reader.GetGuid(0));
        Assert.Equal("ab", reader["Label"]);

        // Second row has Name and Count null: Label and Twice read as DBNull, and GetString on the
        // null Upper throws InvalidOperationException instead of returning null.
        Assert.True(reader.Read());
        Assert.Equal(second.Id, reader[0]);
        Assert.True(reader.IsDBNull(1));
        Assert.Same(DBNull.Value, reader.GetValue(2));
        Assert.Throws<InvalidOperationException>(() => reader.GetString(3));

        // Past the last object Read gives false, and RecordsAffected equals the 2 rows read.
        Assert.False(reader.Read());
        Assert.Equal(2, reader.RecordsAffected);
    }

    [Fact]
    public void TypedGettersNeedTheExactFieldType()
    {
        using var reader = new ObjectDataReader<Row>([new Row { Stamp = 7 }], new ObjectFieldDefinition<Row>(x => x.Stamp));
        reader.Read();

        // Stamp is a long, so GetInt64 returns it but GetInt32 throws InvalidOperationException
        // instead of narrowing 7 to an int.
        Assert.Equal(7L, reader.GetInt64(0));
        Assert.Throws<InvalidOperationException>(() => reader.GetInt32(0));
    }

    [Theory]
    [InlineData(3, 10, 2)]
    [InlineData(1, 2, 2)]
    public void GetBytesCopiesAtMostWhatIsLeftFromTheOffset(long offset, int length, long expected)
    {
        using var reader = new ObjectDataReader<Row>([new Row { Data = [1, 2, 3, 4, 5] }], new ObjectFieldDefinition<Row>(x => x.Data));
        reader.Read();
        var buffer = new byte[10];

        // A null buffer only asks how many bytes remain from the offset: with 5 bytes, offset 3
        // gives 2 and offset 1 gives 4.
        Assert.Equal(5 - offset, reader.GetBytes(0, offset, null, 0, 0));
        // Copies the smaller of length and what remains: offset 3, length 10 copies 2 bytes (4,
        // 5); offset 1, length 2 copies 2 bytes (2, 3), written from buffer index 0.
        Assert.Equal(expected, reader.GetBytes(0, offset, buffer, 0, length));
        Assert.Equal(Enumerable.Range((int)offset + 1, (int)expected).Select(x => (byte)x), buffer.Take((int)expected));
        // An offset equal to the data length copies nothing, while one past it throws
        // ArgumentOutOfRangeException.
        Assert.Equal(0, reader.GetBytes(0, 5, buffer, 0, 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => reader.GetBytes(0, 6, buffer, 0, 1));
    }

    /// <summary>
    /// Expected text is "[name] Type(size) NULL|NOT NULL". A string without MaxLength gets
    /// NVarChar(MAX), and a value type is NOT NULL unless it is nullable like Count. A passed name
    /// ("Given") beats the Column name. An explicit SqlDbType (Real) beats the float from the
    /// attribute. Decimal and TimeSpan are written as upper-case DECIMAL and TIME.
    /// </summary>
    public static TheoryData<ObjectFieldDefinition<Row>, string> PropertyDefinitions => new()
    {
        { new(x => x.Name), "[Name] NVarChar(50) NULL" },
        { new(x => x.Route), "[Route] NVarChar(MAX) NOT NULL" },
        { new(x => x.Count), "[Count] Int NULL" },
        { new(x => x.Measured), "[Value] Float NOT NULL" },
        { new(x => x.Measured, "Given"), "[Given] Float NOT NULL" },
        { new(x => x.Measured, SqlDbType.Real), "[Value] Real NOT NULL" },
        { new(x => x.Note), "[Note] NVarChar(MAX) NULL" },
        { new(x => x.Amount), "[Amount] DECIMAL NOT NULL" },
        { new(x => x.Duration), "[Duration] TIME NOT NULL" },
    };

    [Theory]
    [MemberData(nameof(PropertyDefinitions))]
    public void FieldDefinitionsFollowTheClrTypeAndTheAttributes(ObjectFieldDefinition<Row> definition, string expected)
    {
        Assert.Equal(expected, definition.GetSqlFieldDefinition());
    }

    [Fact]
    public void FieldDefinitionTextQuotesNamesAndCarriesSizes()
    {
        // A "]" inside a name is doubled within the brackets, "a]b" becoming "[a]]b]". Precision
        // 10 and Scale 2 give DECIMAL(10, 2). Scale 3 alone on a TimeSpan gives TIME(3), and
        // MaxLength 8 on a Binary gives Binary(8). An enum type such as DayOfWeek has no mapping,
        // so the constructor itself throws NotSupportedException.
        Assert.Equal("[a]]b] DECIMAL(10, 2) NULL", new ObjectFieldDefinition<Row>("a]b", typeof(decimal?)) { Precision = 10, Scale = 2 }.GetSqlFieldDefinition());
        Assert.Equal("[t] TIME(3) NOT NULL", new ObjectFieldDefinition<Row>("t", typeof(TimeSpan)) { Scale = 3 }.GetSqlFieldDefinition());
        Assert.Equal("[h] Binary(8) NULL", new ObjectFieldDefinition<Row>("h", typeof(byte[]), SqlDbType.Binary) { MaxLength = 8 }.GetSqlFieldDefinition());
        Assert.Throws<NotSupportedException>(() => new ObjectFieldDefinition<Row>("e", typeof(DayOfWeek)));
    }

    [Fact]
    public void ImporterCreatesTheTableFromTheReadersFieldDefinitionsWithTheKeyFields()
    {
        using var reader = new ObjectDataReader<Row>([],
            new ObjectFieldDefinition<Row>(x => x.Id, null, true) { IsPrimaryKey = true, IsNullable = false },
            new ObjectFieldDefinition<Row>(x => x.Stamp, null, true) { IsPrimaryKey = true },
            new ObjectFieldDefinition<Row>(x => x.Name, "Label"));
        var importer = new SqlBulkDataImporter<Row>(new SqlConnection(), reader, "#Keys");

        // Columns come in definition order with the reader's names (Label, not Name), the table
        // name goes in unquoted, and the key fields are listed in the PRIMARY KEY clause in
        // definition order.
        Assert.Equal("CREATE TABLE #Keys ([Id] UniqueIdentifier NOT NULL, [Stamp] BigInt NOT NULL, [Label] NVarChar(50) NULL, PRIMARY KEY ([Id], [Stamp]))",
                     importer.GetCreateDestinationTableCommandText());
    }

    [Fact]
    public async Task ImporterOpensAClosedConnectionForItsTable()
    {
        using var reader = new ObjectDataReader<Row>([], new ObjectFieldDefinition<Row>(x => x.Count));
        // Port 1 on the loopback address with Connect Timeout=1 and Connect Retry Count=0 makes
        // the open fail within about a second, with no retries.
        using var connection = new SqlConnection("Data Source=127.0.0.1,1;Connect Timeout=1;Connect Retry Count=0;Encrypt=false");
        var importer = new SqlBulkDataImporter<Row>(connection, reader, "#Counts");

        // Opened, which fails here for want of a server, rather than refused as not open.
        await Assert.ThrowsAsync<SqlException>(() => importer.CreateDestinationTableAsync(null, CancellationToken.None));
    }
}
