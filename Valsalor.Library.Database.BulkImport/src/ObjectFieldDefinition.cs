using Microsoft.Data.SqlClient;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.Common;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Valsalor.Library.Database.BulkImport;

/// <summary>
/// Definition of a field of an instance of <typeparamref name="T"/> and the mapping to a corresponding field in a database table.
/// </summary>
/// <typeparam name="T">Class of objects to be imported from the data source.</typeparam>
public record ObjectFieldDefinition<T>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectFieldDefinition{T}"/> class.
    /// </summary>
    /// <param name="fieldName">Name of the field in the corresponding database table.</param>
    /// <param name="clrType"><see cref="System.Type"/> of the data of the field.</param>
    /// <param name="sqlDbType">Database type of the field.</param>
    /// <param name="fieldValueGetter">Function that returns the value of the mapped field of <typeparamref name="T"/>.</param>
    public ObjectFieldDefinition(
        string fieldName,
        Type clrType,
        SqlDbType? sqlDbType = null,
        Func<T, object?>? fieldValueGetter = null)
    {
        FieldName = fieldName;
        ClrType = clrType;
        SqlDbType = sqlDbType ?? GetDefaultSqlDbType(ClrType);
        IsNullable = TypeIsNullable(ClrType);
        // No getter is created automatically here, so FieldValueGetter stays null unless one is
        // passed in.
        FieldValueGetter = fieldValueGetter;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectFieldDefinition{T}"/> class.
    /// </summary>
    /// <param name="propertyExpression">Expression that defines the property of <typeparamref name="T"/> to be mapped (e.g. (x) => x.Name).</param>
    /// <param name="sqlDbType">Database type of the field.</param>
    /// <param name="createAutoFieldValueGetter">
    /// <c>True</c>, if a field value accessor should be created automatically. If <c>true</c>, the accessor
    /// automatically created will override any previously set accessor.
    /// </param>
    public ObjectFieldDefinition(
        Expression<Func<T, object?>> propertyExpression,
        SqlDbType? sqlDbType = null,
        bool createAutoFieldValueGetter = true) :
        this(propertyExpression, null, sqlDbType, createAutoFieldValueGetter) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectFieldDefinition{T}"/> class.
    /// </summary>
    /// <param name="propertyExpression">Expression that defines the property of <typeparamref name="T"/> to be mapped (e.g. (x) => x.Name).</param>
    /// <param name="fieldName">Name of the field in the corresponding database table. If <c>null</c>, the name of the property is used.</param>
    /// <param name="sqlDbType">Database type of the field.</param>
    /// <param name="createAutoFieldValueGetter">
    /// <c>True</c>, if a field value accessor should be created automatically. If <c>true</c>, the accessor
    /// automatically created will override any previously set accessor.
    /// </param>
    public ObjectFieldDefinition(
        Expression<Func<T, object?>> propertyExpression,
        string? fieldName,
        SqlDbType? sqlDbType = null,
        bool createAutoFieldValueGetter = true)
    {
        var propertyInfo = GetPropertyInfo(propertyExpression);
        FieldName = fieldName ?? propertyInfo.Name;
        ClrType = propertyInfo.PropertyType;
        // This runs before the Column attribute is read. A property whose CLR type has no default
        // mapping throws here even if it has a Column TypeName, so such properties need an
        // explicit sqlDbType.
        SqlDbType = sqlDbType ?? GetDefaultSqlDbType(ClrType);
        IsNullable = TypeIsNullable(ClrType);

        // Set field value getter property value, if requested
        if (createAutoFieldValueGetter)
        {
            // The getter reads the property through reflection on every call, so value-type values
            // come back boxed. When the flag is false, FieldValueGetter stays null and has to be
            // assigned before values can be read.
            FieldValueGetter = (x) => propertyInfo.GetValue(x);
        }

        // Check well-known attributes
        if (TryGetCustomAttribute<RequiredAttribute>(propertyInfo, out _))
        {
            // Required forces NOT NULL even for reference types, which TypeIsNullable would
            // otherwise report as nullable.
            IsNullable = false;
        }

        if (TryGetCustomAttribute(propertyInfo, out MaxLengthAttribute? maxLengthAttribute))
        {
            MaxLength = maxLengthAttribute!.Length < 0 ? (int?)null : maxLengthAttribute.Length;
        }

        if (TryGetCustomAttribute<KeyAttribute>(propertyInfo, out _))
        {
            // Marking a key does not change IsNullable, so a nullable key property still produces
            // a NULL column unless it is also Required.
            IsPrimaryKey = true;
        }

        // Overwrite state from Column attribute, if present
        if (TryGetCustomAttribute(propertyInfo, out ColumnAttribute? columnAttribute))
        {
            // Check COLUMN Name attribute
            if (!string.IsNullOrEmpty(columnAttribute!.Name) && string.IsNullOrEmpty(fieldName))
            {
                // An explicit fieldName wins over the Column name. An empty fieldName counts as
                // not given here, so an empty name passed in is replaced.
                FieldName = columnAttribute.Name;
            }

            // Check COLUMN TypeName attribute
            if (sqlDbType is null && !string.IsNullOrEmpty(columnAttribute.TypeName)
                && Enum.TryParse<SqlDbType>(columnAttribute.TypeName, true, out var parsedSqlDbType))
            {
                // TypeName must be a SqlDbType member name, compared case-insensitively. A
                // TypeName such as "nvarchar(50)" does not parse and silently keeps the default
                // type. An explicit sqlDbType argument always takes precedence.
                SqlDbType = parsedSqlDbType;
            }
        }
    }

#region Construction helpers

    /// <summary>
    /// Tries the get a custom attribute from the <see cref="PropertyInfo"/> instance.
    /// </summary>
    /// <typeparam name="TAttribute">Type of the attribute to find and return.</typeparam>
    /// <param name="propertyInfo">Instance of the parsed property.</param>
    /// <param name="attribute">The requested attribute if present or <c>null</c> if the attribute is not present.</param>
    /// <returns><c>True</c>, if the attribute was found, otherwise <c>false</c>.</returns>
    private static bool TryGetCustomAttribute<TAttribute>(PropertyInfo propertyInfo, out TAttribute? attribute)
        where TAttribute : Attribute
    {
        attribute = propertyInfo.GetCustomAttribute<TAttribute>();

        return attribute is not null;
    }

    /// <summary>
    /// Parses the <see cref="PropertyInfo"/> that corresponds to a property lambda expression (e.g. (x) => x.Name).
    /// </summary>
    /// <param name="expression">Expression that used as the basis of extracting the <see cref="PropertyInfo"/>.</param>
    /// <returns>The <see cref="PropertyInfo"/> that corresponds to the expression.</returns>
    private static PropertyInfo GetPropertyInfo(Expression<Func<T, object?>> expression)
    {
        // Parse member expression from expression body
        var memberExpression = expression.Body switch
        {
            UnaryExpression { Operand: MemberExpression memberExpr } => memberExpr,      // Cast operator (e.g. (x) => (int)x.Age)
            MemberExpression memberExpr => memberExpr,
            _ => throw new ArgumentException("Invalid expression", nameof(expression))
        };

        // Field accesses are rejected, so only properties can be mapped.
        if (memberExpression.Member is not PropertyInfo propertyInfo)
        {
            throw new ArgumentException("Expression is not a property", nameof(expression));
        }

        return propertyInfo;
    }

    /// <summary>
    /// Gets the default <see cref="SqlDbType"/> value corresponding to the specified CLR type.
    /// </summary>
    /// <param name="type">The CLR type to get the corresponding <see cref="SqlDbType"/> value for.</param>
    /// <returns>The <see cref="SqlDbType"/> value which corresponds to the CLR type.</returns>
    private static SqlDbType GetDefaultSqlDbType(Type type)
    {
        ArgumentNullException.ThrowIfNull(type);

        // Unwrap type, if nullable
        var unwrappedType = Nullable.GetUnderlyingType(type) ?? type;

        // Only exact type matches count. Enums and other types not listed here throw, and the
        // caller must supply a SqlDbType for them.
        return unwrappedType switch
        {
            Type t when t == typeof(Byte) => SqlDbType.TinyInt,
            Type t when t == typeof(Int16) => SqlDbType.SmallInt,
            Type t when t == typeof(Int32) => SqlDbType.Int,
            Type t when t == typeof(Int64) => SqlDbType.BigInt,
            Type t when t == typeof(Boolean) => SqlDbType.Bit,
            Type t when t == typeof(Char) => SqlDbType.NChar,
            Type t when t == typeof(String) => SqlDbType.NVarChar,
            Type t when t == typeof(Decimal) => SqlDbType.Decimal,
            Type t when t == typeof(Single) => SqlDbType.Real,
            Type t when t == typeof(Double) => SqlDbType.Float,
            Type t when t == typeof(DateTime) => SqlDbType.DateTime,
            Type t when t == typeof(TimeSpan) => SqlDbType.Time,
            Type t when t == typeof(Guid) => SqlDbType.UniqueIdentifier,
            Type t when t == typeof(byte[]) => SqlDbType.VarBinary,
            Type t when t == typeof(object) => SqlDbType.Variant,
            _ => throw new NotSupportedException($"No default {nameof(SqlDbType)} for CLR-type {unwrappedType.FullName} available. Set property {nameof(SqlDbType)} to the required database type."),
        };
    }

#endregion

    /// <summary>
    /// Gets or sets the name of the field in the corresponding database table.
    /// </summary>
    public string FieldName { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="Type"/> of the data of the field.
    /// </summary>
    public Type ClrType { get; set; }

    /// <summary>
    /// Gets or sets the database type of the field.
    /// </summary>
    public SqlDbType SqlDbType { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this field is a primary key field.
    /// </summary>
    public bool IsPrimaryKey { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a value of this type can be <c>null</c>.
    /// </summary>
    public bool IsNullable { get; set; }

    /// <summary>
    /// Gets or sets the maximum length of the field data type (i.e. for strings).
    /// </summary>
    public int? MaxLength { get; set; }

    /// <summary>
    /// Gets or sets the maximum number of digits used to represent the numeric values of the field.
    /// </summary>
    public byte? Precision { get; set; }

    /// <summary>
    /// Gets or sets the number of decimal places to which <see cref="Precision"/> is extended.
    /// </summary>
    public byte? Scale { get; set; }

    /// <summary>
    /// Gets or sets a function that when called for an instance of <typeparamref name="T"/>
    /// returns the value of the mapped field of the supplied instance.
    /// </summary>
    public Func<T, object?>? FieldValueGetter { get; set; }

    /// <summary>
    /// Gets the SQL column definition of the mapped field.
    /// </summary>
    /// <returns>SQL column definition of the mapped field.</returns>
    public string GetSqlFieldDefinition()
    {
        // QuoteIdentifier wraps the name in brackets and doubles any closing bracket, so
        // "Order]Id" becomes "[Order]]Id]".
        var commandBuilder = new SqlCommandBuilder();
        var quotedFieldName = commandBuilder.QuoteIdentifier(FieldName);
        var sqlDbTypeLiteral = GetSqlDbTypeLiteral();

        var columnDefinition = new StringBuilder();
        columnDefinition.Append(quotedFieldName);
        columnDefinition.Append(' ');
        columnDefinition.Append(sqlDbTypeLiteral);
        columnDefinition.Append(' ');
        // The result is, for example, "[Name] NVarChar(50) NULL" for a nullable string with
        // MaxLength 50.
        columnDefinition.Append(IsNullable ? "NULL" : "NOT NULL");

        return columnDefinition.ToString();
    }

    /// <summary>
    /// Gets the SQL data type definition literal.
    /// </summary>
    /// <returns>SQL data type definition literal.</returns>
    public string GetSqlDbTypeLiteral()
    {
        // Based on https://learn.microsoft.com/en-us/sql/t-sql/data-types/data-types-transact-sql
        // Types without a size or precision are emitted under their enum member name, for example
        // "Int" or "UniqueIdentifier". SQL Server type names are case-insensitive.
        return SqlDbType switch
        {
            SqlDbType.Binary or SqlDbType.VarBinary
                => GetDataTypeNameWithMaxLength(SqlDbType, MaxLength),
            SqlDbType.Char or SqlDbType.NChar or SqlDbType.NVarChar or SqlDbType.VarChar
                => GetDataTypeNameWithMaxLength(SqlDbType, MaxLength),
            SqlDbType.Decimal
                => GetDecimalDbTypeLiteral(Precision, Scale),
            SqlDbType.Time
                => GetTimeDbTypeLiteral(Scale),
            SqlDbType.Variant
                => "sql_variant",
            _ => $"{SqlDbType}",
        };
    }

    /// <summary>
    /// Get the data type name with the size of the type.
    /// </summary>
    /// <param name="sqlDbType">The database data type.</param>
    /// <param name="maxLength">The maximum length to use.</param>
    /// <returns>The data type name with the size of the type.</returns>
    private string GetDataTypeNameWithMaxLength(SqlDbType sqlDbType, int? maxLength)
    {
        if (maxLength is null)
        {
            if (sqlDbType is SqlDbType.Char or SqlDbType.NChar or SqlDbType.Binary)
            {
                return $"{sqlDbType}";
            }

            // Without a MaxLength a variable-length column takes the largest size, for example "NVarChar(MAX)".
            return $"{sqlDbType}(MAX)";
        }

        return $"{sqlDbType}({maxLength})";
    }

    /// <summary>
    /// Gets the SQL DB type literal for DECIMAL.
    /// </summary>
    /// <param name="precision">The number of digits for precision.</param>
    /// <param name="scale">The number of fractional digits for scale.</param>
    /// <returns>The SQL DB type literal for DECIMAL.</returns>
    private static string GetDecimalDbTypeLiteral(int? precision, int? scale)
    {
        // Without a precision the server default applies. A scale is ignored unless a precision is
        // also set.
        if (precision is null)
        {
            return "DECIMAL";
        }

        if (scale is null)
        {
            // Only the precision is given here, so the server uses its default scale of 0. For
            // example, precision 10 gives "DECIMAL(10)".
            return $"DECIMAL({precision})";
        }

        return $"DECIMAL({precision}, {scale})";
    }

    /// <summary>
    /// Gets the SQL DB type literal for TIME.
    /// </summary>
    /// <param name="scale">Fractional seconds precision, i.e. 0-7.</param>
    /// <returns>The SQL DB type literal for TIME.</returns>
    private static string GetTimeDbTypeLiteral(int? scale)
    {
        // Scale is reused here as the fractional seconds precision of TIME. For example, a Scale
        // of 3 gives "TIME(3)".
        if (scale is null)
        {
            return "TIME";
        }

        return $"TIME({scale})";
    }

    /// <summary>
    /// Tests whether the supplied <see cref="Type"/> is nullable.
    /// </summary>
    /// <param name="type">Type to test whether it is nullable.</param>
    /// <returns><c>True</c>, if the type is nullable, otherwise <c>false</c>.</returns>
    private static bool TypeIsNullable(Type type)
    {
        ArgumentNullException.ThrowIfNull(type);

        // Every reference type counts as nullable, because nullable reference annotations are not
        // inspected. A string and a string? therefore both give a NULL column unless Required is
        // present.
        if (!type.IsValueType)
        {
            return true; // ref-type
        }

        // Only Nullable<T> value types are nullable. Plain value types such as int give NOT NULL.
        return Nullable.GetUnderlyingType(type) is not null;
    }
}
