/*
 * Builds a reflection-based map from an entity type's public properties to bracket-quoted table
 * columns, and uses it to generate SELECT and MERGE statements and typed command parameters.
 * GetFor returns one shared map per type, created by CreateFor from table, key, column, length and
 * not-mapped attributes and split into all, key and data property sets. SQL texts are built on
 * first access and kept in instance fields, while column lists come from
 * GetFormattedColumnPropertyNames, which fills a placeholder template and caches the result.
 * GetDbParameters yields parameters named after properties, matching the @PropertyName
 * placeholders in the generated SQL.
 */
using Valsalor.Library.Extensions.Core;
using PLMPerformanceAnalytics.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;
using System.Reflection;

namespace PLMPerformanceAnalytics.Data
{
	public class EntityMappingInfo
	{
		/// <summary>
		/// Shared across threads; under a race GetOrAdd may run CreateFor more than once, but only
		/// one result is stored and returned.
		/// </summary>
		private static readonly ConcurrentDictionary<Type,EntityMappingInfo> Cache = new ConcurrentDictionary<Type, EntityMappingInfo>();
		/// <summary>
		/// These fields hold lazily built SQL; the ??= is unlocked, so concurrent first reads may
		/// each build the text, which comes out the same each time.
		/// </summary>
		private string selectColumnNames;
		private string selectAllSql;
		private string selectBySingleIdSql;
		private string selectByMultipleIdsSql;
		private string mergeUsingParameterValuesSql;
		/// <summary>
		/// Keyed by the full argument tuple, so the same template with a different separator or
		/// property set gets its own entry.
		/// </summary>
		private readonly ConcurrentDictionary<(string format, string separator, MappingInfoSet mappingInfos), string> formattedColumnPropertyNamesCache = new ConcurrentDictionary<(string format, string separator, MappingInfoSet mappingInfos), string>();

		private EntityMappingInfo(Type entityType, string schemaName, string tableName, ICollection<EntityPropertyMappingInfo> propertyMappingInfos, ICollection<EntityPropertyMappingInfo> keyPropertyMappingInfos ,ICollection<EntityPropertyMappingInfo> dataPropertyMappingInfos)
		{
			this.EntityType = entityType;
			this.SchemaName = schemaName;
			this.TableName = tableName;
			// For example schema "dbo" and table "Order" give "[dbo].[Order]".
			this.SchemaTableName = $"[{this.SchemaName}].[{this.TableName}]";
			this.PropertyMappingInfos = propertyMappingInfos;
			this.KeyPropertyMappingInfos = keyPropertyMappingInfos;
			this.DataPropertyMappingInfos = dataPropertyMappingInfos;
		}

		public static EntityMappingInfo GetFor<TEntity>() where TEntity : Entity
		{
			return GetFor(typeof(TEntity));
		}

		public static EntityMappingInfo GetFor(Type entityType)
		{
			return Cache.GetOrAdd(entityType, CreateFor);
		}

		private static EntityMappingInfo CreateFor(Type entityType)
		{
			var tableAttribute = entityType.GetAttributes<TableAttribute>().FirstOrDefault();
			// Without a Table attribute the schema is "dbo" and the table name is the type name.
			var schemaName = tableAttribute?.Schema ?? "dbo";
			var tableName = tableAttribute?.Name ?? entityType.Name;

			// Includes every public instance property, read-only ones too, unless marked
			// NotMapped.
			var mappedPropertyInfos = entityType.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(x => !x.HasAttribute<NotMappedAttribute>()).ToList();

			// Keys sort by Column Order (0 when absent), ties by declaration index; e.g. key A
			// with Order 2 and key B without a Column attribute yield B, then A.
			var keyPropertyInfos = entityType.GetProperties(BindingFlags.Instance | BindingFlags.Public)
				.Where(x => x.HasAttribute<KeyAttribute>())
				.ToList()
				.Select((k, i) => (k, i, column: k.GetCustomAttribute<ColumnAttribute>()))
				.OrderBy(x => x.column?.Order ?? 0)
				.ThenBy(x => x.i)
				.Select(x => x.k);

			var propertyMappingInfos = mappedPropertyInfos.Select(p => new EntityPropertyMappingInfo(p)).ToList();
			var keyPropertyMappingInfos = keyPropertyInfos.Select(p => new EntityPropertyMappingInfo(p)).ToList();
			// Data properties are the mapped ones whose column name matches no key column.
			var dataPropertyMappingInfos = propertyMappingInfos.Where(x => keyPropertyMappingInfos.All(k => k.ColumnName != x.ColumnName)).ToList();

			return new EntityMappingInfo(entityType, schemaName, tableName, propertyMappingInfos, keyPropertyMappingInfos, dataPropertyMappingInfos);
		}

		public class EntityPropertyMappingInfo
		{
			public EntityPropertyMappingInfo(PropertyInfo propertyInfo)
			{
				var columnAttribute = propertyInfo.GetAttributes<ColumnAttribute>().FirstOrDefault();
				var stringLengthAttribute = propertyInfo.GetAttributes<StringLengthAttribute>().FirstOrDefault();
				var stringMaxLengthAttribute = propertyInfo.GetAttributes<MaxLengthAttribute>().FirstOrDefault();
				
				var columnName = columnAttribute?.Name ?? propertyInfo.Name;
				var columnTypeName = columnAttribute?.TypeName ?? "";
				int? dbTypeSize = null;
				byte? dbTypePrecision = null;
				DbType? dbType = null;

				// A Column TypeName naming a DbType member (any case), such as "AnsiString", is
				// used as is and leaves size and precision null; a name like "nvarchar(50)" fails
				// to parse and falls through to inference.
				if (columnTypeName.IsNotNullOrEmpty() && Enum.TryParse<DbType>(columnTypeName, ignoreCase: true, out var parsedDbType))
				{
					dbType = parsedDbType;
				}
				else
				{
					// Infer DbType by Type.
					var propertyTypeFull = propertyInfo.PropertyType;
					// Unwraps Nullable<T>, so DateTime? is inferred like DateTime.
					var propertyType = Nullable.GetUnderlyingType(propertyTypeFull) ?? propertyTypeFull;
					if (propertyType == typeof(String))
					{
						dbType = System.Data.DbType.String;
						// MaxLength wins and gives -1; otherwise StringLength's maximum, e.g. 100,
						// else 4000.
						dbTypeSize = stringMaxLengthAttribute != null ? -1 : stringLengthAttribute?.MaximumLength ?? 4000;
					}
					else if (propertyType == typeof(Guid))
					{
						dbType = System.Data.DbType.Guid;
					}
					else if (propertyType == typeof(DateTime))
					{
						dbType = System.Data.DbType.DateTime2;
						dbTypePrecision = 7;
					}
					else if (propertyType == typeof(DateTimeOffset))
					{
						dbType = System.Data.DbType.DateTimeOffset;
					}
					else if (propertyType == typeof(byte[]))
					{
						dbType = System.Data.DbType.Binary;
					}
				}

				PropertyInfo = propertyInfo;
				ColumnName = columnName;
				DbType = dbType;
				DbTypeSize = dbTypeSize;
				DbTypePrecision = dbTypePrecision;
			}

			public PropertyInfo PropertyInfo { get; }
			public string ColumnName { get; }
			public DbType? DbType { get; }
			public int? DbTypeSize { get; }
			public byte? DbTypePrecision { get; }
			
			public override string ToString() => $"Property: {PropertyInfo.Name}, ColumnName: {ColumnName}, DbType: {DbType}";

			/// <summary>
			/// E.g. column "order_date", property OrderDate and alias "t" give "[t].[order_date] As
			/// [OrderDate]"; matching names give just "[t].[Id]".
			/// </summary>
			public string ToSqlSelectColumnQueryDeclaration(string tableAlias = "")
			{
				var tableAliasPrefix = !string.IsNullOrEmpty(tableAlias) ? $"[{tableAlias}]." : "";
				
				if (this.ColumnName == this.PropertyInfo.Name) return tableAliasPrefix + "[" + this.ColumnName + "]";
				return $"{tableAliasPrefix}[{this.ColumnName}] As [{this.PropertyInfo.Name}]";
			}
		}

		public enum MappingInfoSet
		{
			AllMappedProperties,
			MappedDataProperties,
			KeyProperties,
		}

		public Type EntityType { get; }
		public string SchemaName { get; }
		public string TableName { get; }
		public string SchemaTableName { get; }
		public ICollection<EntityPropertyMappingInfo> PropertyMappingInfos { get; }
		public ICollection<EntityPropertyMappingInfo> KeyPropertyMappingInfos { get; }
		public ICollection<EntityPropertyMappingInfo> DataPropertyMappingInfos { get; }

		/// <summary>
		/// Returns null when no mapped property has that name.
		/// </summary>
		public string GetColumnName(string propertyName) => PropertyMappingInfos.Where(x => x.PropertyInfo.Name == propertyName).Select(x => x.ColumnName).FirstOrDefault();

		/// <summary>
		/// Only the alias-free list is cached; GetSelectColumnNames with an alias rebuilds each
		/// time.
		/// </summary>
		public string SelectColumnNames => this.selectColumnNames ??= this.GetSelectColumnNames();

		public string GetSelectColumnNames(string tableAlias = "") => string.Join(", ", PropertyMappingInfos.Select(x => x.ToSqlSelectColumnQueryDeclaration(tableAlias)));

		public string InsertColumnNames => this.GetFormattedColumnPropertyNames(format: "[{ColumnName}]");

		public string InsertValueVariableNames => this.GetFormattedColumnPropertyNames(format: "@{PropertyName}");

		public string SelectParameterNamesAsColumnNames => this.GetFormattedColumnPropertyNames(format: "@{PropertyName} As [{ColumnName}]");

		public string SelectAllSql => this.selectAllSql ??= 
$@"SELECT {this.SelectColumnNames} 
FROM {this.SchemaTableName}";

		/// <summary>
		/// The filter names the Id column directly, not the key set.
		/// </summary>
		public string SelectBySingleIdSql => this.selectBySingleIdSql ??= 
$@"SELECT {this.SelectColumnNames} 
FROM {this.SchemaTableName} 
WHERE Id = @Id";

		public string SelectByMultipleIdsSql => this.selectByMultipleIdsSql ??= 
$@"SELECT {this.SelectColumnNames} 
FROM {this.SchemaTableName} 
WHERE Id IN @Ids";

		public string MergeUsingParameterValuesSql => this.mergeUsingParameterValuesSql ??=
$@"MERGE {this.SchemaTableName} T
USING (SELECT {this.SelectParameterNamesAsColumnNames}) AS S ON {this.GetFormattedColumnPropertyNames(format: "S.{ColumnName} = T.{ColumnName}", mappingInfoSet: MappingInfoSet.KeyProperties, separator: " AND " )}
WHEN NOT MATCHED THEN
     INSERT ({this.InsertColumnNames})
     VALUES ({this.GetFormattedColumnPropertyNames(format: "S.{ColumnName}")})
WHEN MATCHED THEN
     UPDATE SET {this.GetFormattedColumnPropertyNames(format: "{ColumnName} = S.{ColumnName}", mappingInfoSet: MappingInfoSet.MappedDataProperties)}
;";

		/// <summary>
		/// As an iterator, none of this body, including the type check, runs until the result is
		/// enumerated.
		/// </summary>
		public IEnumerable<IDbDataParameter> GetDbParameters(IDbCommand dbCommand, object entity, bool includeKeyParameters = true)
		{
			// Requires the exact type; instances of derived types are rejected too.
			if (entity.GetType() != this.EntityType) throw new ArgumentException($"This instance only supports entities of type {this.EntityType.Name}. Cannot compute DbParameters for the given {entity.GetType().Name} entity.");

			// With includeKeyParameters false only data properties get parameters.
			var propertyMappingInfos = includeKeyParameters ? this.PropertyMappingInfos : this.DataPropertyMappingInfos;
			
			foreach (var propertyMappingInfo in propertyMappingInfos)
			{
				var dbParameter = dbCommand.CreateParameter();
				// Named without a prefix so it matches the @{PropertyName} placeholders.
				dbParameter.ParameterName = propertyMappingInfo.PropertyInfo.Name;

				if (propertyMappingInfo.DbType.HasValue)
				{
					dbParameter.DbType = propertyMappingInfo.DbType.Value;
					// Size and Precision are applied only when a DbType was resolved.
					if (propertyMappingInfo.DbTypeSize.HasValue) dbParameter.Size = propertyMappingInfo.DbTypeSize.Value;
					if (propertyMappingInfo.DbTypePrecision.HasValue) dbParameter.Precision = propertyMappingInfo.DbTypePrecision.Value;
				}

				var value = propertyMappingInfo.PropertyInfo.GetValue(entity);
				// ADO.NET treats a null Value as an unset parameter, so nulls are sent as DBNull.
				if (value != null)
				{
					dbParameter.Value = value;
				}
				else
				{
					dbParameter.Value = DBNull.Value;
				}

				yield return dbParameter;
			}
		}

		/// <summary>
		/// Results are cached per format, separator and property set for the lifetime of this
		/// instance.
		/// </summary>
		public string GetFormattedColumnPropertyNames(string format, string separator = ", ", MappingInfoSet mappingInfoSet = MappingInfoSet.AllMappedProperties) =>
			this.formattedColumnPropertyNamesCache.GetOrAdd((format, separator, mappingInfoSet), BuildFormattedColumnPropertyNames);

		private string BuildFormattedColumnPropertyNames((string format, string separator, MappingInfoSet mappingInfoSet) args)
		{
			var format = args.format;
			// The placeholders become string.Format indexes, e.g. "@{PropertyName} As
			// [{ColumnName}]" becomes "@{1} As [{0}]"; any other brace in the template must be
			// doubled or string.Format throws.
			format = format.Replace("{ColumnName}", "{0}");
			format = format.Replace("{PropertyName}", "{1}");

			List<string> formattedEntries;
			IEnumerable<EntityPropertyMappingInfo> mappingInfos;
			switch (args.mappingInfoSet)
			{
				case MappingInfoSet.AllMappedProperties:
					mappingInfos = this.PropertyMappingInfos;
					break;
				case MappingInfoSet.MappedDataProperties:
					// This set excludes by the property name "Id", not by the key set, so other
					// key properties stay in.
					mappingInfos = this.PropertyMappingInfos.Where(x => x.PropertyInfo.Name != "Id");
					break;
				case MappingInfoSet.KeyProperties:
					mappingInfos = this.KeyPropertyMappingInfos;
					break;
				// Only reached by casting an undefined number to the enum.
				default: throw new ArgumentOutOfRangeException();
			}

			formattedEntries = new List<string>();
			foreach (var mi in mappingInfos)
			{
				var columnName = mi.ColumnName;
				var propertyName = mi.PropertyInfo.Name;
				
				var formattedEntry = string.Format(format, columnName, propertyName);
				formattedEntries.Add(formattedEntry);
			}
			
			// An empty property set yields an empty string.
			return string.Join(args.separator, formattedEntries);
		}
	}
}
