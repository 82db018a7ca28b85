/*
 * Wraps an ADODB COM connection behind the IDbConnection interface and reads database metadata
 * from ADO schema recordsets. The constructor creates the COM connection. ConnectionString
 * forwards to that connection, and Open and Close keep State themselves instead of reading it from
 * COM. GetTableList turns the tables schema into DbTableInfo objects, and AddColumnInfos fills one
 * table's Columns from the columns schema. Both schema calls need Open to have succeeded first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using ADOX;
using ADODB;
using DbAccess.Structures;

namespace DbAccess.DbSpecific.ADO
{
    public partial class AdoConnection : IDbConnection
    {

        /// <summary>
        /// Keeps the last assigned string so the getter can return it without reading it back from
        /// the COM object.
        /// </summary>
        private string connStr = null;
        public AdoConnection()
        {
            // Server-side cursors mean the schema recordsets below are read row by row from the
            // provider.
            Connection = new ADODB.Connection()
            {
                ConnectionTimeout = 99999,
                CursorLocation = CursorLocationEnum.adUseServer
            };

        }

        public ADODB.Connection Connection
        {
            get;
            private set;
        }
        public IDbTransaction BeginTransaction(IsolationLevel il)
        {
            throw new NotImplementedException();
        }

        public IDbTransaction BeginTransaction()
        {
            throw new NotImplementedException();
        }

        public void ChangeDatabase(string databaseName)
        {
            throw new NotImplementedException();
        }
        public void Close()
        {
            Connection.Close();
            // State changes only after the COM Close returns, so if that call throws, State still
            // reports Open.
            State = System.Data.ConnectionState.Closed;
        }
        public string ConnectionString
        {
            get { return connStr; }
            // The value is pushed to COM at once, so it must be set before Open for it to take
            // effect.
            set { connStr = value; Connection.ConnectionString = value; }
        }
        public int ConnectionTimeout
        {
            get { throw new NotImplementedException(); }
        }

        public IDbCommand CreateCommand()
        {
            throw new NotImplementedException();
        }
        public string Database
        {
            get { throw new NotImplementedException(); }
        }
        public void Open()
        {
            // Empty user ID and password and -1 options leave the credentials and mode to the
            // connection string.
            Connection.Open(String.Empty, String.Empty, String.Empty, -1);
            State = System.Data.ConnectionState.Open;
        }
        public System.Data.ConnectionState State
        {
            get;
            private set;
        }

 
        public void Dispose()
        {
            throw new NotImplementedException();
        }



        public IEnumerable<DbTableInfo> GetTableList()
        {
            var tableList = new List<DbTableInfo>();
            // Each row is read in the order catalog, schema, name, type, description, and a database
            // null field stays null rather than becoming an empty string.
            var recordSetTables = (_Recordset)Connection.OpenSchema(
                                        SchemaEnum.adSchemaTables);
            // An empty schema recordset is already at EOF, which gives an empty list.
            while (!recordSetTables.EOF)
            {
                tableList.Add(new DbTableInfo(
                                    recordSetTables.Fields["TABLE_CATALOG"].Value is null or DBNull ? null : recordSetTables.Fields["TABLE_CATALOG"].Value.ToString(),
                                    recordSetTables.Fields["TABLE_SCHEMA"].Value is null or DBNull ? null : recordSetTables.Fields["TABLE_SCHEMA"].Value.ToString(),
                                    recordSetTables.Fields["TABLE_NAME"].Value is null or DBNull ? null : recordSetTables.Fields["TABLE_NAME"].Value.ToString(),
                                    recordSetTables.Fields["TABLE_TYPE"].Value is null or DBNull ? null : recordSetTables.Fields["TABLE_TYPE"].Value.ToString(),
                                    recordSetTables.Fields["DESCRIPTION"].Value is null or DBNull ? null : recordSetTables.Fields["DESCRIPTION"].Value.ToString()));
                // Without MoveNext the EOF test never changes and the loop would not end.
                recordSetTables.MoveNext();
            }
            recordSetTables.Close();

            return tableList;
        }


        public void AddColumnInfos(DbTableInfo table)
        {
            // Restrictions follow the schema's column order: catalog, schema, then table name. An
            // empty catalog or schema becomes null, which puts no limit on that field, while the
            // name is always passed.
            var columns = (_Recordset)Connection.OpenSchema(
                                            SchemaEnum.adSchemaColumns,
                                            new object[] {
                                                    string.IsNullOrEmpty(table.Catalog) ? null: table.Catalog,        /* table_catalog */
                                                    string.IsNullOrEmpty(table.Schema) ? null: table.Schema,          /* table_schema */
                                                    table.Name
                                            });
            while (!columns.EOF)
            {
                // Rows are appended to the existing Columns, so a second call on the same table
                // adds the columns again.
                table.Columns.Add(GetColumnInfo(columns));
                columns.MoveNext();
            }
            columns.Close();

            // As observed in certain versions of 
            // "Microsoft.Jet.OLEDB.4.0", 
            // the above filter does not work. 
            // The result is an empty set, just like 
            // with an invalid filter. 
            // In this case we will select the columns 
            // manually and filter them manually 
            if (table.Columns.Count == 0)
            {
                // Three null restrictions return the columns of every table, so this pass reads
                // the whole catalog. It also runs for a table that really has no columns.
                columns = (_Recordset)Connection.OpenSchema(
                                                 SchemaEnum.adSchemaColumns,
                                                 new object[3]);
                while (!columns.EOF)
                {
                    // Only the rows that IsValidColumn accepts for this table are kept.
                    if (IsValidColumn(columns, table))
                    {
                        table.Columns.Add(GetColumnInfo(columns));
                    }
                    columns.MoveNext();
                }
                columns.Close();
            }

        }
    }
}
