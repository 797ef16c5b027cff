/*
 * Exposes a sequence of objects as a forward-only IDataReader, so code that consumes data readers
 * can pull them row by row. Each column comes from an ObjectFieldDefinition whose name, CLR type,
 * SqlDbType and value getter are split into parallel arrays indexed by ordinal. Read advances one
 * enumerator, and every value accessor runs the column's getter against the current item, so
 * values are computed on demand and never buffered. Subclasses can supply values for columns
 * without a getter by overriding GetFieldValue, and can hook into closing and disposal.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Valsalor.Library.Database.BulkImport
{

    public class ObjectDataReader<T> : IDataReader
    {
        /// <summary>
        /// Kept as passed in; GetFieldDefinitions hands back this same array instance.
        /// </summary>
        private readonly ObjectFieldDefinition<T>[] fieldDefinitions;
        private readonly IEnumerator<T> enumerator;
        private bool isClosed;
        private int recordsAffected;

        /// <summary>
        /// Maps a column name to its ordinal using the default string comparer, so name lookups are
        /// case-sensitive.
        /// </summary>
        private readonly IReadOnlyDictionary<string, int> fieldIndexes;
        private readonly string[] fieldNames;
        private readonly Type[] fieldTypes;
        private readonly SqlDbType[] fieldSqlDbTypes;
        private readonly Func<T, object>[] fieldValueGetters;


        /// <summary>
        /// Taking the first definition separately means this overload always declares at least one
        /// column.
        /// </summary>
        public ObjectDataReader(IEnumerable<T> data, ObjectFieldDefinition<T> firstFieldDefinition, params ObjectFieldDefinition<T>[] additionalFieldDefinitions) :
            this(data, [firstFieldDefinition, .. additionalFieldDefinitions])
        { }

        public ObjectDataReader(IEnumerable<T> data, ObjectFieldDefinition<T>[] fieldDefinitions)
        {
            this.fieldDefinitions = fieldDefinitions;

            // The enumerator is created once here, so the reader makes a single forward pass over
            // the data.
            enumerator = data.GetEnumerator();

            var fieldList = fieldDefinitions.Select((f, i) => (i, f)).ToList();
            fieldIndexes = fieldList.ToFrozenDictionary(x => x.f.FieldName, x => x.i);
            fieldNames = fieldDefinitions.Select(x => x.FieldName).ToArray();
            fieldTypes = fieldDefinitions.Select(x => x.ClrType).ToArray();
            fieldSqlDbTypes = fieldDefinitions.Select(x => x.SqlDbType).ToArray();
            fieldValueGetters = fieldDefinitions.Select(x => x.FieldValueGetter).ToArray();
        }


        public ObjectFieldDefinition<T>[] GetFieldDefinitions()
        {
            return fieldDefinitions;
        }

        /// <summary>
        /// RecordsAffected counts successful advances: with three items, Read returns true three
        /// times, RecordsAffected is 3, and the fourth call returns false.
        /// </summary>
        public virtual bool Read()
        {
            if (!enumerator.MoveNext())
            {
                return false;
            }
            recordsAffected++;
            return true;
        }

        public int FieldCount => fieldIndexes.Count;

        /// <summary>
        /// Lets subclasses reach the row being read when they override GetFieldValue.
        /// </summary>
        protected T CurrentItem => enumerator.Current;

        public int RecordsAffected => recordsAffected;

        /// <summary>
        /// An unknown name is not mapped to -1; the dictionary lookup throws instead.
        /// </summary>
        public int GetOrdinal(string name)
        {
            return fieldIndexes[name];
        }

        public string GetName(int i)
        {
            return fieldNames[i];
        }

        /// <summary>
        /// A getter returning null is reported as DBNull.Value, so callers never see a plain null
        /// from this method or the indexers.
        /// </summary>
        public object GetValue(int i)
        {
            var getValueFunc = fieldValueGetters[i];
            if (getValueFunc is not null)
            {
                return getValueFunc(enumerator.Current) ?? DBNull.Value;
            }
            return GetFieldValue(i) ?? DBNull.Value;
        }

        /// <summary>
        /// Reached only from GetValue for a column whose definition has no getter; a subclass must
        /// override it to return that column's value.
        /// </summary>
        public virtual object GetFieldValue(int i)
        {
            throw new NotImplementedException($"The FieldValueGetter for field {i} is null. You have to provide a valid getter, or override the {nameof(GetFieldValue)} method to return the appropriate value.");
        }

        public virtual int GetValues(object[] values)
        {
            // Copies only as many values as both sides allow: with a two-slot array and five
            // fields, slots 0 and 1 are filled and 2 is returned.
            var count = values.Length >= FieldCount ? FieldCount : values.Length;
            for (int i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }
            return count;
        }

        public bool IsDBNull(int i)
        {
            // Evaluates the column's getter in full just to test for null.
            var value = GetValue(i);
            if (Equals(value, null))
            {
                return true;
            }
            if (Equals(value, DBNull.Value))
            {
                return true;
            }
            return false;
        }

        public object this[int i] => GetValue(i);
        public object this[string name] => GetValue(GetOrdinal(name));

        public Type GetFieldType(int i)
        {
            return fieldTypes[i];
        }

        public string GetDataTypeName(int i)
        {
            // Enum.GetName yields null for a SqlDbType value that is not a defined member, which
            // is turned into an exception here.
            return Enum.GetName(typeof(SqlDbType), fieldSqlDbTypes[i]) ?? throw new ArgumentOutOfRangeException(nameof(i)); ;
        }

        public bool NextResult()
        {
            return false;
        }

        public int Depth => 0;

        /// <summary>
        /// Every column is reported as nullable, non-key and non-unique, with size -1 and no
        /// precision or scale, whatever its definition says.
        /// </summary>
        public DataTable GetSchemaTable()
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add("ColumnName", typeof(string));
            dataTable.Columns.Add("ColumnOrdinal", typeof(int));
            dataTable.Columns.Add("ColumnSize", typeof(int));
            dataTable.Columns.Add("NumericPrecision", typeof(short));
            dataTable.Columns.Add("NumericScale", typeof(short));
            dataTable.Columns.Add("DataType", typeof(Type));
            dataTable.Columns.Add("ProviderType", typeof(string));
            dataTable.Columns.Add("AllowDBNull", typeof(bool));
            dataTable.Columns.Add("IsUnique", typeof(bool));
            dataTable.Columns.Add("IsKey", typeof(bool));

            for (int i = 0; i < fieldNames.Length; i++)
            {
                var row = dataTable.NewRow();
                row["ColumnName"] = fieldNames[i];
                row["ColumnOrdinal"] = i;
                row["ColumnSize"] = -1;
                row["NumericPrecision"] = DBNull.Value;
                row["NumericScale"] = DBNull.Value;
                row["DataType"] = fieldTypes[i];
                row["ProviderType"] = GetDataTypeName(i);
                row["AllowDBNull"] = true;
                row["IsUnique"] = false;
                row["IsKey"] = false;

                dataTable.Rows.Add(row);
            }

            return dataTable;
        }

        #region GetX

        /// <summary>
        /// The requested type must equal the declared column type exactly, with no conversion:
        /// reading an int column through GetInt64 throws rather than widening.
        /// </summary>
        private TValue GetTypedValue<TValue>(int i)
        {
            var value = GetValue(i);
            if (Equals(value, null) || Equals(value, DBNull.Value))
            {
                throw new InvalidOperationException($"Cannot get {typeof(TValue).Name} value, field[{i}] is null.");
            }
            if (typeof(TValue) != fieldTypes[i])
            {
                throw new InvalidOperationException($"Cannot get value of field[{i}] as {typeof(TValue).Name}, field type is {fieldTypes[i].Name}.");
            }
            return (TValue)value;
        }

        /// <summary>
        /// Example: a 10-element value with fieldOffset 4 and length 8 leaves 6 available, so 6
        /// elements are copied and 6 returned. An empty value returns 0 before any offset is
        /// checked.
        /// </summary>
        private long GetAsArray<TValue>(int i, long fieldOffset, TValue[] buffer, int bufferOffset, int length)
        {
            var value = GetTypedValue<TValue[]>(i);
            if (value.Length == 0)
            {
                return 0;
            }

            if (fieldOffset < 0 || fieldOffset > value.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(fieldOffset), "Field offset is out of range.");
            }

            var availableLength = value.Length - (int)fieldOffset;
            var copyLength = Math.Min(length, availableLength);


            if (buffer is null)
            {
                // A null buffer asks only for the remaining length from fieldOffset, so nothing is
                // copied.
                return availableLength;
            }

            if (bufferOffset < 0 || bufferOffset >= buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(bufferOffset), "Buffer offset is out of range.");
            }
            if (bufferOffset + copyLength > buffer.Length)
            {
                throw new ArgumentException("Buffer is too small to hold the requested bytes.");
            }

            Array.Copy(value, (int)fieldOffset, buffer, bufferOffset, copyLength);
            return copyLength;
        }

        public bool GetBoolean(int i)
        {
            return GetTypedValue<bool>(i);
        }

        public byte GetByte(int i)
        {
            return GetTypedValue<byte>(i);
        }

        /// <summary>
        /// The column's declared type must be byte[] for this to pass the type check.
        /// </summary>
        public long GetBytes(int i, long fieldOffset, byte[]? buffer, int bufferOffset, int length)
        {
            return GetAsArray(i, fieldOffset, buffer, bufferOffset, length);
        }

        public char GetChar(int i)
        {
            return GetTypedValue<char>(i);
        }

        /// <summary>
        /// The column's declared type must be char[]; a string column is rejected by the type
        /// check.
        /// </summary>
        public long GetChars(int i, long fieldOffset, char[]? buffer, int bufferOffset, int length)
        {
            return GetAsArray(i, fieldOffset, buffer, bufferOffset, length);
        }

        public DateTime GetDateTime(int i)
        {
            return GetTypedValue<DateTime>(i);
        }

        public decimal GetDecimal(int i)
        {
            return GetTypedValue<decimal>(i);
        }

        public double GetDouble(int i)
        {
            return GetTypedValue<double>(i);
        }

        public float GetFloat(int i)
        {
            return GetTypedValue<float>(i);
        }

        public Guid GetGuid(int i)
        {
            return GetTypedValue<Guid>(i);
        }

        public short GetInt16(int i)
        {
            return GetTypedValue<short>(i);
        }

        public int GetInt32(int i)
        {
            return GetTypedValue<int>(i);
        }

        public long GetInt64(int i)
        {
            return GetTypedValue<long>(i);
        }

        public string GetString(int i)
        {
            return GetTypedValue<string>(i);
        }

        /// <summary>
        /// Nested readers are not supported unless a subclass overrides this.
        /// </summary>
        public virtual IDataReader GetData(int i)
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// Repeat calls do nothing; Closing runs while IsClosed is still false and Closed runs
        /// after it becomes true.
        /// </summary>
        public void Close()
        {
            if (isClosed)
            {
                return;
            }
            Closing();
            isClosed = true;
            Closed();
        }

        public virtual void Closing()
        { }
        public virtual void Closed()
        { }

        public bool IsClosed => isClosed;

        /// <summary>
        /// The finalizer only calls the Dispose(bool) hook with false; it neither closes the reader
        /// nor disposes the enumerator.
        /// </summary>
        ~ObjectDataReader()
        {
            DisposeThis(false);
        }

        public void Dispose()
        {
            DisposeThis(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The subclass hook runs first, then Close and enumerator disposal happen only on the
        /// explicit Dispose path. A second Dispose still disposes the enumerator again, while Close
        /// returns at once.
        /// </summary>
        private void DisposeThis(bool disposing)
        {
            Dispose(disposing);
            if (!disposing)
            {
                return;
            }
            Close();
            enumerator?.Dispose();
        }

        protected virtual void Dispose(bool disposing)
        { }
    }

}
