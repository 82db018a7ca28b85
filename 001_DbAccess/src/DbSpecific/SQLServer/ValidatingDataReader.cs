/*
 * Wraps a source IDataReader so that SqlBulkCopy, which pulls values through GetValue and the
 * typed getters, receives each value checked and converted against the destination column its
 * ordinal maps to. The first GetValue call runs a schema-only SELECT on the destination table over
 * the given connection and builds an ordinal-to-schema-row map that later calls reuse. Read
 * advances the source and counts rows so that an error can name its row. The other members forward
 * to the source, and the connection must be open before the first value is read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using DbAccess.Interaction;

namespace DbAccess.DbSpecific.SQLServer
{
    /// <summary>
    /// Hands the rows of a source reader to SqlBulkCopy and checks each value against the
    /// destination column it is mapped to: NULL only where the column allows it, text no longer
    /// than the column, and a value convertible to the column's type. A value that fails stops the
    /// copy with an exception naming the row, the column and the value.
    /// </summary>
    public class ValidatingDataReader : IDataReader
    {
        private readonly IDataReader _source;
        private readonly SqlConnection _connection;
        private readonly SqlBulkCopy _bulkCopy;
        private readonly Database _database;
        private readonly IBulkDataHolder _holder;
        /// <summary>
        /// Maps a source ordinal to the destination's schema row (ColumnName, AllowDBNull,
        /// DataType, ColumnSize). It stays null until the first GetValue, and ordinals with no
        /// matching destination column are absent.
        /// </summary>
        private Dictionary<int, DataRow> _destinationColumns;
        /// <summary>
        /// Number of the current row, counted from 1. Read raises it from 0 before the first row is
        /// handed out, so an error on that row reads "Row 1".
        /// </summary>
        private long _rowNumber;

        public ValidatingDataReader(IDataReader source, SqlConnection connection, SqlBulkCopy bulkCopy, Database database, IBulkDataHolder holder)
        {
            _source = source;
            _connection = connection;
            _bulkCopy = bulkCopy;
            _database = database;
            _holder = holder;
        }

        /// <summary>
        /// Reads the destination's column schema once and pairs each source ordinal with the
        /// destination column the bulk copy's mappings (or the same name) point it at.
        /// </summary>
        private void LoadDestinationColumns()
        {
            DataTable schema;
            // CommandBehavior.SchemaOnly returns column metadata without fetching rows, so the
            // size of the table does not matter here.
            using (var cmd = new SqlCommand("SELECT * FROM " + _database.Enquote(_holder.TableName), _connection))
            using (var reader = cmd.ExecuteReader(CommandBehavior.SchemaOnly))
                schema = reader.GetSchemaTable();

            var byName = new Dictionary<string, DataRow>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow row in schema.Rows) byName[row["ColumnName"].ToString()] = row;

            _destinationColumns = new Dictionary<int, DataRow>();
            for (int i = 0; i < _source.FieldCount; i++)
            {
                string destination = _source.GetName(i);
                // A mapping whose SourceColumn equals the source name, compared
                // case-insensitively, replaces that name with its DestinationColumn. With no such
                // mapping, the source name is looked up unchanged.
                foreach (SqlBulkCopyColumnMapping mapping in _bulkCopy.ColumnMappings)
                    if (string.Equals(mapping.SourceColumn, destination, StringComparison.OrdinalIgnoreCase))
                        destination = mapping.DestinationColumn;
                // Columns the destination lacks get no entry, and GetValue then passes their
                // values through unchecked.
                if (byName.TryGetValue(destination, out DataRow column)) _destinationColumns[i] = column;
            }
        }

        public object GetValue(int i)
        {
            object value = _source.GetValue(i);
            // The schema is fetched on first use and kept for every later row and column.
            if (_destinationColumns == null) LoadDestinationColumns();
            if (!_destinationColumns.TryGetValue(i, out DataRow column)) return value;

            string name = column["ColumnName"].ToString();
            // A NULL is rejected only when the schema says AllowDBNull is false. Otherwise both
            // null and DBNull become DBNull.Value.
            if (value == null || value is DBNull)
            {
                if (column["AllowDBNull"] is bool allow && !allow)
                    throw Invalid(name, value, "the column does not allow NULL");
                return DBNull.Value;
            }
            var type = (Type)column["DataType"];
            // ColumnSize may be DBNull, and 0 then disables the length check. Example: an
            // nvarchar(10) column gives 10, so an 11-character string throws.
            int size = column["ColumnSize"] is DBNull ? 0 : Convert.ToInt32(column["ColumnSize"]);
            if (value is string text && type == typeof(string) && size > 0 && text.Length > size)
                throw Invalid(name, value, "the text is longer than " + size + " characters");
            // A value already of the column's CLR type is returned unchanged, and only other
            // values are converted.
            if (type.IsInstanceOfType(value)) return value;
            try
            {
                // A Guid is parsed from text because Convert.ChangeType cannot turn a string into
                // a Guid. Other types convert with the invariant culture, so "12.5" becomes 12.5
                // for a decimal column whatever the machine's locale is.
                return type == typeof(Guid) ? Guid.Parse(value.ToString()) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
            {
                // Only cast, format and overflow failures are reported this way, and other
                // exceptions propagate as they are. Example: "abc" for an int column throws
                // "...cannot be converted to Int32".
                throw Invalid(name, value, "it cannot be converted to " + type.Name);
            }
        }

        private Exception Invalid(string column, object value, string reason)
        {
            return new InvalidOperationException(string.Format("Row {0}, column {1} of table {2}: value '{3}' is invalid, {4}.",
                _rowNumber, column, _holder.TableName, value, reason));
        }

        public int GetValues(object[] values)
        {
            // Fills the smaller of the array length and the field count, and each value goes
            // through GetValue's checks.
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++) values[i] = GetValue(i);
            return count;
        }

        public bool Read()
        {
            bool read = _source.Read();
            if (read) _rowNumber++;
            return read;
        }

        /// <summary>
        /// Goes through GetValue, so a NULL in a non-nullable column throws here as well.
        /// </summary>
        public bool IsDBNull(int i) { return GetValue(i) is DBNull; }
        public object this[int i] { get { return GetValue(i); } }
        public object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public int FieldCount { get { return _source.FieldCount; } }
        public string GetName(int i) { return _source.GetName(i); }
        public int GetOrdinal(string name) { return _source.GetOrdinal(name); }
        public Type GetFieldType(int i) { return _source.GetFieldType(i); }
        public string GetDataTypeName(int i) { return _source.GetDataTypeName(i); }
        public DataTable GetSchemaTable() { return _source.GetSchemaTable(); }
        public int Depth { get { return _source.Depth; } }
        public bool IsClosed { get { return _source.IsClosed; } }
        public int RecordsAffected { get { return _source.RecordsAffected; } }
        public bool NextResult() { return _source.NextResult(); }
        public void Close() { _source.Close(); }
        public void Dispose() { }

        /// <summary>
        /// The typed getters convert the checked value. GetBytes, GetChars and GetData read the
        /// source directly, so their data passes no check.
        /// </summary>
        public bool GetBoolean(int i) { return Convert.ToBoolean(GetValue(i)); }
        public byte GetByte(int i) { return Convert.ToByte(GetValue(i)); }
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) { return _source.GetBytes(i, fieldOffset, buffer, bufferoffset, length); }
        public char GetChar(int i) { return Convert.ToChar(GetValue(i)); }
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) { return _source.GetChars(i, fieldoffset, buffer, bufferoffset, length); }
        public IDataReader GetData(int i) { return _source.GetData(i); }
        public DateTime GetDateTime(int i) { return Convert.ToDateTime(GetValue(i)); }
        public decimal GetDecimal(int i) { return Convert.ToDecimal(GetValue(i)); }
        public double GetDouble(int i) { return Convert.ToDouble(GetValue(i)); }
        public float GetFloat(int i) { return Convert.ToSingle(GetValue(i)); }
        public Guid GetGuid(int i) { return (Guid)GetValue(i); }
        public short GetInt16(int i) { return Convert.ToInt16(GetValue(i)); }
        public int GetInt32(int i) { return Convert.ToInt32(GetValue(i)); }
        public long GetInt64(int i) { return Convert.ToInt64(GetValue(i)); }
        public string GetString(int i) { return Convert.ToString(GetValue(i)); }
    }
}
