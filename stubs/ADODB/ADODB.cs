// Stand-in for ADODB (Microsoft's COM data library, not available here): a connection, command and
// forward-reading recordset with the members the ADO adapter calls, handing the work on to
// System.Data.Odbc (unixODBC). OpenSchema gives the tables and columns rowsets under their OLE DB
// column names, read from the ODBC catalog functions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;

namespace ADODB
{
    public class Connection
    {
        internal OdbcConnection Odbc { get; } = new OdbcConnection();

        /// <summary>
        /// This starts at 0, and Open passes it to ODBC, where 0 means no time limit; an ADO
        /// connection waits 15 seconds by default.
        /// </summary>
        public int ConnectionTimeout { get; set; }
        public CursorLocationEnum CursorLocation { get; set; }
        public string ConnectionString { get; set; }

        /// <summary>
        /// An empty connection string, user or password leaves the one in ConnectionString in force.
        /// </summary>
        public void Open(string connectionString, string userId, string password, int options)
        {
            // The options argument is ignored, so an open that ADO would run asynchronously with
            // adAsyncConnect runs synchronously here.
            var csb = new OdbcConnectionStringBuilder(string.IsNullOrEmpty(connectionString) ? ConnectionString : connectionString);
            if (!string.IsNullOrEmpty(userId)) csb["UID"] = userId;
            if (!string.IsNullOrEmpty(password)) csb["PWD"] = password;
            Odbc.ConnectionString = csb.ConnectionString;
            Odbc.ConnectionTimeout = ConnectionTimeout;
            Odbc.Open();
        }

        public void Close()
        {
            Odbc.Close();
        }

        /// <summary>
        /// The restrictions are catalog, schema and table name, null for no restriction.
        /// </summary>
        public Recordset OpenSchema(SchemaEnum schema, object restrictions = null)
        {
            string[] r = restrictions == null ? null : Array.ConvertAll((object[])restrictions, o => o == null ? null : o.ToString());
            // The rowset has only these columns of the OLE DB TABLES and COLUMNS rowsets. Columns
            // that ADO also gives, such as TABLE_GUID, COLUMN_DEFAULT or NUMERIC_PRECISION, are
            // not there. Any other schema, which ADO would pass on to the provider, throws
            // NotSupportedException here.
            var rowset = new DataTable();
            foreach (string name in new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME" })
                rowset.Columns.Add(name);
            if (schema == SchemaEnum.adSchemaTables)
            {
                rowset.Columns.Add("TABLE_TYPE");
                rowset.Columns.Add("DESCRIPTION");
                foreach (string collection in new[] { "Tables", "Views" })
                    foreach (DataRow row in Odbc.GetSchema(collection, r).Rows)
                        rowset.Rows.Add(row["TABLE_CAT"], row["TABLE_SCHEM"], row["TABLE_NAME"], row["TABLE_TYPE"], row["REMARKS"]);
            }
            else if (schema == SchemaEnum.adSchemaColumns)
            {
                rowset.Columns.Add("COLUMN_NAME");
                rowset.Columns.Add("ORDINAL_POSITION", typeof(long));
                rowset.Columns.Add("IS_NULLABLE", typeof(bool));
                rowset.Columns.Add("DATA_TYPE", typeof(int));
                rowset.Columns.Add("CHARACTER_MAXIMUM_LENGTH", typeof(long));
                rowset.Columns.Add("NUMERIC_SCALE", typeof(short));
                rowset.Columns.Add("DESCRIPTION");
                foreach (DataRow row in Odbc.GetSchema("Columns", r).Rows)
                {
                    DataTypeEnum type = FromSqlType(Convert.ToInt16(row["DATA_TYPE"]));
                    bool isText = type == DataTypeEnum.adChar || type == DataTypeEnum.adWChar || type == DataTypeEnum.adBinary;
                    rowset.Rows.Add(row["TABLE_CAT"], row["TABLE_SCHEM"], row["TABLE_NAME"], row["COLUMN_NAME"], row["ORDINAL_POSITION"],
                                    Convert.ToInt32(row["NULLABLE"]) != 0, (int)type,
                                    isText ? row["COLUMN_SIZE"] : DBNull.Value,
                                    type == DataTypeEnum.adNumeric ? row["DECIMAL_DIGITS"] : DBNull.Value, row["REMARKS"]);
                }
            }
            else
            {
                throw new NotSupportedException("Schema " + schema + " is not offered over ODBC.");
            }
            return new Recordset(rowset.CreateDataReader());
        }

        /// <summary>
        /// The OLE DB type of an ODBC SQL data type code.
        /// </summary>
        private static DataTypeEnum FromSqlType(short sqlType)
        {
            switch (sqlType)
            {
                case 1: case 12: case -1: return DataTypeEnum.adChar;
                case -8: case -9: case -10: return DataTypeEnum.adWChar;
                case 2: case 3: return DataTypeEnum.adNumeric;
                case 4: return DataTypeEnum.adInteger;
                case 5: return DataTypeEnum.adSmallInt;
                case -6: return DataTypeEnum.adUnsignedTinyInt;
                case -5: return DataTypeEnum.adBigInt;
                case 7: return DataTypeEnum.adSingle;
                case 6: case 8: return DataTypeEnum.adDouble;
                case -7: return DataTypeEnum.adBoolean;
                case -2: case -3: case -4: return DataTypeEnum.adBinary;
                case 9: case 91: return DataTypeEnum.adDBDate;
                case 10: case 92: return DataTypeEnum.adDBTime;
                case 11: case 93: return DataTypeEnum.adDBTimeStamp;
                case -11: return DataTypeEnum.adGUID;
                default: return DataTypeEnum.adVariant;
            }
        }
    }

    public class Command
    {
        private OdbcCommand running;

        public CommandTypeEnum CommandType { get; set; }
        public string CommandText { get; set; }
        public Connection ActiveConnection { get; set; }

        public void Cancel()
        {
            if (running != null) running.Cancel();
        }

        public Recordset Execute(out object recordsAffected)
        {
            DbDataReader reader = ExecuteReader();
            recordsAffected = reader.RecordsAffected;
            return new Recordset(reader);
        }

        internal DbDataReader ExecuteReader()
        {
            running = new OdbcCommand(CommandText, ActiveConnection.Odbc);
            return running.ExecuteReader();
        }
    }

    public interface _Recordset
    {
        bool EOF { get; }
        Fields Fields { get; }
        void MoveNext();
        void Close();
    }

    /// <summary>
    /// Rows are read forward from the underlying reader; MoveFirst is allowed while on the first row.
    /// </summary>
    public class Recordset : _Recordset
    {
        private DbDataReader reader;
        private object[] row;
        private bool moved;

        public Recordset() { }

        internal Recordset(DbDataReader reader)
        {
            Load(reader);
        }

        public CursorTypeEnum CursorType { get; set; }
        public CursorLocationEnum CursorLocation { get; set; }
        public LockTypeEnum LockType { get; set; }
        public bool EOF { get; private set; }
        public Fields Fields { get; private set; } = new Fields(new List<Field>());

        /// <summary>
        /// The source is a Command with its ActiveConnection set.
        /// </summary>
        public void Open(object source, object activeConnection, CursorTypeEnum cursorType, LockTypeEnum lockType, int options)
        {
            // The activeConnection, cursorType, lockType and options arguments are ignored, and
            // source is cast to Command. ADO also accepts an SQL string as source, together with a
            // connection.
            Load(((Command)source).ExecuteReader());
        }

        public void Close()
        {
            reader.Close();
        }

        public void MoveFirst()
        {
            // With a cursor type that allows it, ADO goes back to the first row. Here MoveFirst
            // does nothing before the first MoveNext and throws after it, whatever CursorType is
            // set to.
            if (moved) throw new NotSupportedException("The recordset is read forward only.");
        }

        public void MoveNext()
        {
            if (EOF) throw new InvalidOperationException("The recordset is at EOF.");
            Fetch();
            moved = true;
        }

        /// <summary>
        /// Goes on to the next result of the command; null when there is none.
        /// </summary>
        public Recordset NextRecordset(out object recordsAffected)
        {
            recordsAffected = null;
            if (!reader.NextResult()) return null;
            recordsAffected = reader.RecordsAffected;
            Load(reader);
            return this;
        }

        internal object GetValue(int index)
        {
            if (EOF) throw new InvalidOperationException("The recordset has no current row.");
            return row[index];
        }

        private void Load(DbDataReader source)
        {
            reader = source;
            var fields = new List<Field>();
            for (int i = 0; i < reader.FieldCount; i++)
                fields.Add(new Field(this, i, reader.GetName(i), FromType(reader.GetFieldType(i))));
            Fields = new Fields(fields);
            moved = false;
            Fetch();
        }

        private void Fetch()
        {
            EOF = !reader.Read();
            row = new object[reader.FieldCount];
            if (!EOF) reader.GetValues(row);
        }

        private static DataTypeEnum FromType(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return DataTypeEnum.adBoolean;
                case TypeCode.SByte: return DataTypeEnum.adTinyInt;
                case TypeCode.Byte: return DataTypeEnum.adUnsignedTinyInt;
                case TypeCode.Int16: return DataTypeEnum.adSmallInt;
                case TypeCode.UInt16: return DataTypeEnum.adUnsignedSmallInt;
                case TypeCode.Int32: return DataTypeEnum.adInteger;
                case TypeCode.UInt32: return DataTypeEnum.adUnsignedInt;
                case TypeCode.Int64: return DataTypeEnum.adBigInt;
                case TypeCode.UInt64: return DataTypeEnum.adUnsignedBigInt;
                case TypeCode.Single: return DataTypeEnum.adSingle;
                case TypeCode.Double: return DataTypeEnum.adDouble;
                case TypeCode.Decimal: return DataTypeEnum.adNumeric;
                case TypeCode.DateTime: return DataTypeEnum.adDBTimeStamp;
                // Every string column is reported as adWChar, whereas ADO gives the provider's
                // exact type, such as adVarChar or adVarWChar for variable-length text.
                case TypeCode.String: return DataTypeEnum.adWChar;
            }
            if (type == typeof(byte[])) return DataTypeEnum.adBinary;
            if (type == typeof(TimeSpan)) return DataTypeEnum.adDBTime;
            return type == typeof(Guid) ? DataTypeEnum.adGUID : DataTypeEnum.adVariant;
        }
    }

    public class Fields : IEnumerable
    {
        private readonly List<Field> fields;

        internal Fields(List<Field> fields)
        {
            this.fields = fields;
        }

        public int Count
        {
            get { return fields.Count; }
        }

        /// <summary>
        /// A field by its position or, for a string, by its name ignoring case.
        /// </summary>
        public Field this[object index]
        {
            get
            {
                var name = index as string;
                if (name == null) return fields[Convert.ToInt32(index)];
                Field field = fields.Find(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (field == null) throw new ArgumentException("No field named " + name + ".");
                return field;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return fields.GetEnumerator();
        }
    }

    public class Field
    {
        private readonly Recordset recordset;
        private readonly int index;

        internal Field(Recordset recordset, int index, string name, DataTypeEnum type)
        {
            this.recordset = recordset;
            this.index = index;
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }
        public DataTypeEnum Type { get; private set; }

        /// <summary>
        /// The value in the current row; DBNull for SQL NULL.
        /// </summary>
        public object Value
        {
            get { return recordset.GetValue(index); }
        }
    }
}
