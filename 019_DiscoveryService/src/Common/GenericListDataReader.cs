/*
 * Exposes an IEnumerable<T> as a forward-only, single-result-set IDataReader. Each Read advances
 * one enumerator taken at construction, and each column value is read from the current item
 * through its property descriptor. Null property values come back as DBNull.Value, which is what
 * IsDBNull tests. Typed getters convert that value with Convert. Dispose releases the enumerator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace DiscoveryService.Common
{
    /// <summary>
    /// Reads a list as rows for SqlBulkCopy: one column per public property of T, in declaration
    /// order, named like the property.
    /// </summary>
    public class GenericListDataReader<T> : IDataReader
    {
        /// <summary>
        /// Taken once in the constructor, so the list can be read only once per reader; a null list
        /// throws in the constructor.
        /// </summary>
        private readonly IEnumerator<T> _rows;
        private readonly PropertyDescriptorCollection _props;
        private bool _closed;

        public GenericListDataReader(IEnumerable<T> list)
        {
            _rows = list.GetEnumerator();
            _props = TypeDescriptor.GetProperties(typeof(T));
        }

        public bool Read()
        {
            // Returns false once the list is exhausted. Column getters are only valid after a Read
            // that returned true.
            return _rows.MoveNext();
        }

        public int FieldCount { get { return _props.Count; } }

        public object GetValue(int i)
        {
            return _props[i].GetValue(_rows.Current) ?? DBNull.Value;
        }

        public string GetName(int i) { return _props[i].Name; }

        /// <summary>
        /// Linear, case-insensitive search where the first match wins, so "id" finds a property
        /// named Id. An unknown name throws IndexOutOfRangeException with the name as its message.
        /// </summary>
        public int GetOrdinal(string name)
        {
            for (int i = 0; i < _props.Count; i++)
                if (String.Equals(_props[i].Name, name, StringComparison.OrdinalIgnoreCase))
                    return i;
            throw new IndexOutOfRangeException(name);
        }

        public Type GetFieldType(int i)
        {
            Type propertyType = _props[i].PropertyType;
            // Unwraps nullable types, so an int? property is reported as Int32; its nulls still
            // arrive as DBNull through GetValue.
            return Nullable.GetUnderlyingType(propertyType) ?? propertyType;
        }

        public string GetDataTypeName(int i) { return GetFieldType(i).Name; }

        public bool IsDBNull(int i) { return GetValue(i) == DBNull.Value; }

        public int GetValues(object[] values)
        {
            // Fills only as many slots as both sides have: a 3-slot array with 5 properties gets
            // the first 3 values and the method returns 3.
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public object this[int i] { get { return GetValue(i); } }
        public object this[string name] { get { return GetValue(GetOrdinal(name)); } }

        /// <summary>
        /// These conversions fail on a DBNull value, so test IsDBNull first for properties that can
        /// be null.
        /// </summary>
        public bool GetBoolean(int i) { return Convert.ToBoolean(GetValue(i)); }
        public byte GetByte(int i) { return Convert.ToByte(GetValue(i)); }
        public char GetChar(int i) { return Convert.ToChar(GetValue(i)); }
        public DateTime GetDateTime(int i) { return Convert.ToDateTime(GetValue(i)); }
        public decimal GetDecimal(int i) { return Convert.ToDecimal(GetValue(i)); }
        public double GetDouble(int i) { return Convert.ToDouble(GetValue(i)); }
        public float GetFloat(int i) { return Convert.ToSingle(GetValue(i)); }
        public Guid GetGuid(int i) { return (Guid)GetValue(i); }
        public short GetInt16(int i) { return Convert.ToInt16(GetValue(i)); }
        public int GetInt32(int i) { return Convert.ToInt32(GetValue(i)); }
        public long GetInt64(int i) { return Convert.ToInt64(GetValue(i)); }
        public string GetString(int i) { return Convert.ToString(GetValue(i)); }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            byte[] data = (byte[])GetValue(i);
            // A null buffer asks for the total length. Otherwise at most length bytes are copied
            // from fieldOffset: with 10 bytes, offset 4 and length 8, min(8, 6) = 6 bytes are
            // copied.
            if (buffer == null) return data.Length;
            int count = (int)Math.Min(length, data.Length - fieldOffset);
            Array.Copy(data, fieldOffset, buffer, bufferoffset, count);
            return count;
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            // Works on the value's string form, with the same null-buffer and count rules as
            // GetBytes.
            char[] data = GetString(i).ToCharArray();
            if (buffer == null) return data.Length;
            int count = (int)Math.Min(length, data.Length - fieldoffset);
            Array.Copy(data, fieldoffset, buffer, bufferoffset, count);
            return count;
        }

        public IDataReader GetData(int i) { throw new NotSupportedException(); }

        /// <summary>
        /// Describes each column only by its name, ordinal and unwrapped type.
        /// </summary>
        public DataTable GetSchemaTable()
        {
            DataTable schema = new DataTable("SchemaTable");
            schema.Columns.Add("ColumnName", typeof(string));
            schema.Columns.Add("ColumnOrdinal", typeof(int));
            schema.Columns.Add("DataType", typeof(Type));
            for (int i = 0; i < FieldCount; i++)
                schema.Rows.Add(GetName(i), i, GetFieldType(i));
            return schema;
        }

        public int Depth { get { return 0; } }
        public bool IsClosed { get { return _closed; } }
        public int RecordsAffected { get { return -1; } }
        public bool NextResult() { return false; }
        /// <summary>
        /// Only records the flag that IsClosed reports; the enumerator is released in Dispose.
        /// </summary>
        public void Close() { _closed = true; }

        public void Dispose()
        {
            Close();
            _rows.Dispose();
        }
    }
}
