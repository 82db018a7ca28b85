/*
 * Implements the database interfaces over one ADO command object whose connection is opened during
 * construction and reused for every query. Table names are built from catalog, schema and name
 * with configurable quote characters. SELECT and COUNT statements built from them run through
 * ExecuteReader and ExecuteScalar on that shared command. Table and column metadata come from the
 * AdoConnection itself, and a DbMapping matching the configured DbType is found by reflection.
 * Most write, schema and transaction members throw NotImplementedException, and Dispose closes the
 * connection and raises Disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DbAccess.Structures;
using DbAccess.DbSpecific.ADO;
using eBalanceKitMessageBox2.MessageBox;
using eBalanceKitMessageBox2.Controls;
using System.ComponentModel;
using System.Reflection;
using System.Text;


namespace DbAccess.DbSpecific.ADO
{
    /// <summary>
    /// One instance owns one _command, so every query issued through it shares one connection and
    /// overwrites the same CommandText.
    /// </summary>
    public class Database : IDatabase, IDatabaseViewPart, IDisposable
    {
        /// <summary>
        /// Quote characters start as '\0', which Enquote treats as no quote, and stay so without a
        /// template or with empty quote strings. The mapping is created after InitConnection, so
        /// the instance handed to it already has a connected _command.
        /// </summary>
        public Database(DbConfig dbConfig)
        {
            DbConfig = dbConfig;
            if (dbConfig.DbTemplate != null)
            {
                // Only the first character is kept: a QuoteLeft of "[[" still gives QuoteStart
                // '['.
                if (!string.IsNullOrEmpty(dbConfig.DbTemplate.QuoteLeft))
                    QuoteStart = dbConfig.DbTemplate.QuoteLeft[0];
                if (!string.IsNullOrEmpty(dbConfig.DbTemplate.QuoteRight))
                    QuoteEnd = dbConfig.DbTemplate.QuoteRight[0];
            }

            // Keeps the live connection's string in step with later ConnectionString changes on
            // the config; see DbConfig_PropertyChanged.
            DbConfig.PropertyChanged += (DbConfig_PropertyChanged);

            // The connection is opened here, so a connection failure is thrown from construction.
            InitConnection();

            // Looks only in this assembly for a class named
            // DbAccess.DbSpecific.<DbType>.DbMapping; for example DbType "ADO" gives
            // DbAccess.DbSpecific.ADO.DbMapping.
            var type = Assembly.GetExecutingAssembly().GetType("DbAccess.DbSpecific." + dbConfig.DbType + ".DbMapping");
            if (type == null)
            {
                // IsDbMappingAvailable false signals that DbMapping stays null.
                IsDbMappingAvailable = false;
            }
            else
            {
                try
                {
                    // The mapping's constructor receives this Database as its only argument; a
                    // MissingMethodException means no matching public constructor was found.
                    DbMapping = (IDbMapping)Activator.CreateInstance(type, this);
                    IsDbMappingAvailable = true;
                }
                catch (MissingMethodException)
                {
                    throw new Exception("Missing public constructor DbMapping() for class " + type.FullName);
                }
                catch (Exception e)
                {
                    // Any other failure while constructing the mapping is rewrapped with the type
                    // name, keeping the original as the inner exception.
                    throw new Exception("Unexpected exception when creating a new instance of the class " + type.FullName, e);
                }
            }
        }

        /// <summary>
        /// Acts only on a "ConnectionString" change; other property names are ignored. The new
        /// string is written straight onto whichever connection _command holds at that moment.
        /// </summary>
        void DbConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ConnectionString")
            {
                _command.Connection.ConnectionString = DbConfig.ConnectionString;
            }
        }

        #region IDatabase Members

        /// <summary>
        /// Raised by Dispose with null event args.
        /// </summary>
        public event EventHandler Disposed;
        public bool IsDbMappingAvailable { get; private set; }
        public IDbMapping DbMapping { get; private set; }
        /// <summary>
        /// Returns whatever connection _command currently holds; each GetDbConnection call replaces
        /// it, so the value can change between reads.
        /// </summary>
        public IDbConnection Connection { get { return _command.Connection; } }
        /// <summary>
        /// Get or set the configuration
        /// </summary>
        public DbConfig DbConfig { get; private set; }
        public string ConnectionString { get { return DbConfig.ConnectionString; } }
        /// <summary>
        /// Publicly settable, so a later change affects every name Enquote builds afterwards; '\0'
        /// means no quote on that side.
        /// </summary>
        public char QuoteStart { get; set; }
        public char QuoteEnd { get; set; }
        /// <summary>
        /// Compares State for equality with Open, so Connecting, Executing, Fetching or Broken all
        /// read as not open.
        /// </summary>
        public bool IsOpen
        {
            get { return _command.Connection.State == ConnectionState.Open; }
        }

        // MARK: - Open and Close
        /// <summary>
        /// Creates, opens and installs a fresh connection on the shared command each call, so any
        /// earlier connection stays as it was and is no longer reached through Connection.
        /// </summary>
        public IDbConnection GetDbConnection() { IDbConnection sqlConnection = new AdoConnection(); sqlConnection.ConnectionString = ConnectionString; sqlConnection.Open(); _command.Connection = sqlConnection; return sqlConnection; }
        /// <summary>
        /// Returns a new, unconnected AdoCommand on each call; within this class only
        /// InitConnection calls it.
        /// </summary>
        public IDbCommand GetDbCommand() { return new AdoCommand(); }
        /// <summary>
        /// Like most stubs here, throws NotImplementedException whose message is the name of the
        /// method in stack frame 1, the caller of this stub.
        /// </summary>
        public IDbDataAdapter GetDbAdapter() { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        /// <summary>
        /// Opens only from Closed; a connection in any other state, such as Broken, is left
        /// untouched.
        /// </summary>
        public void Open() { if (_command.Connection.State == ConnectionState.Closed) { _command.Connection.Open(); } }
        /// <summary>
        /// Closes only from Open, so calling it twice or on a connection in another state does
        /// nothing.
        /// </summary>
        public void Close() { if (_command.Connection.State == ConnectionState.Open) { _command.Connection.Close(); } }

        // MARK: - Transaction
        public void CancelCommand() { _command.Cancel(); }
        /// <summary>
        /// None of the four transaction members is supported; each throws NotImplementedException.
        /// </summary>
        public void BeginTransaction(IsolationLevel isolationlevel = IsolationLevel.Serializable) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void CommitTransaction() { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void RollbackTransaction() { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public bool HasTransaction() { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }

        // MARK: - Common
        public IDataReader ExecuteReader(string sql)
        {
            // Delegates with CommandBehavior.Default.
            return ExecuteReader(sql, CommandBehavior.Default);
        }
        /// <summary>
        /// Runs sql on the shared _command, replacing whatever CommandText it held before; the
        /// returned reader comes from that same command.
        /// </summary>
        public IDataReader ExecuteReader(string sql, CommandBehavior behavior)
        {
            try
            {
                _command.CommandText = sql;
                return _command.ExecuteReader();
            }
            catch (NullReferenceException)
            {
                // A NullReferenceException raised while setting or executing the command reaches
                // callers as OperationCanceledException.
                throw new OperationCanceledException();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// When columns is null, every column of tableInfo is selected in tableInfo.Columns order.
        /// Catalog and schema are used except when the template's ServerName is the one value
        /// singled out below.
        /// </summary>
        public IDataReader GetTextReaderFromTable(DbTableInfo tableInfo, List<DbColumnInfo> columns = null)
        {
            if (columns == null)
            {
                columns = new List<DbColumnInfo>();
                foreach (var column in tableInfo.Columns) columns.Add(column);
            }
            // Without a template the full catalog.schema.name form is used.
            if (DbConfig.DbTemplate == null)
            {
                return BaseGetTextReaderFromTable(tableInfo.Catalog, tableInfo.Schema, tableInfo.Name, tableInfo.Filter, columns);
            }
            else if (DbConfig.DbTemplate.ServerName == "Informix")
            {
                // For that ServerName, catalog and schema are blanked, so the FROM clause holds
                // only the quoted table name.
                return BaseGetTextReaderFromTable(string.Empty, string.Empty, tableInfo.Name, tableInfo.Filter, columns);
            }
            else
            {
                return BaseGetTextReaderFromTable(tableInfo.Catalog, tableInfo.Schema, tableInfo.Name, tableInfo.Filter, columns);
            }
        }
        /// <summary>
        /// Builds and runs SELECT &lt;columns&gt; FROM &lt;table&gt; &lt;filter&gt;. The filter is
        /// appended raw after one space, so it must carry its own WHERE keyword, unlike
        /// BaseCountTableWithFilter, which adds WHERE itself. With '"' quotes, catalog C, schema S,
        /// name T, columns A and B and filter WHERE x=1, the result is SELECT "A","B" FROM
        /// "C"."S"."T" WHERE x=1.
        /// </summary>
        private IDataReader BaseGetTextReaderFromTable(string catalog, string schema, string name, string filter, List<DbColumnInfo> columns)
        {
            StringBuilder sbTablename = new StringBuilder();
            // Dots go only between parts that exist: catalog only gives "C"."T", schema only gives
            // "S"."T", and neither gives "T".
            if (!string.IsNullOrEmpty(catalog))
                sbTablename.Append(Enquote(catalog));
            if (!string.IsNullOrEmpty(schema))
            {
                if (sbTablename.Length > 0)
                    sbTablename.Append('.');
                sbTablename.Append(Enquote(schema));
            }
            if (sbTablename.Length > 0)
                sbTablename.Append('.');
            sbTablename.Append(Enquote(name));

            StringBuilder sbColumns = new StringBuilder();
            if (columns == null)
            {
                columns = new List<DbColumnInfo>();
                foreach (var column in columns) columns.Add(column);
            }
            // Each column name is quoted separately and the names are joined by commas with no
            // spaces.
            foreach (var column in columns)
            {
                if (sbColumns.Length > 0)
                    sbColumns.Append(',');
                sbColumns.Append(Enquote(column.Name));
            }

            sbColumns.Append(" FROM ");
            sbColumns.Append(sbTablename.ToString());
            sbColumns.Append(" ");
            sbColumns.Append(filter);

            return ExecuteReader("SELECT " + sbColumns.ToString());
        }
        public int ExecuteNonQuery(string sql)
        {
            throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name);
        }
        /// <summary>
        /// Returns the first column of the first row through the shared _command. As in
        /// ExecuteReader, a NullReferenceException becomes OperationCanceledException; other
        /// exceptions propagate unchanged.
        /// </summary>
        public object ExecuteScalar(string sql)
        {
            try
            {
                _command.CommandText = sql;
                return _command.ExecuteScalar();
            }
            catch (NullReferenceException)
            {
                throw new OperationCanceledException();
            }
        }

        // MARK: - Database and Table
        public void ChangeDatabase(string dbName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void CreateDatabase(string dbName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void CreateDatabaseIfNotExists(string dbName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void DropDatabase(string dbName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void DropDatabaseIfExists(string dbName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void DropTable(string tableName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void DropTableIfExists(string tableName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void DropTable(string dbName, string tableName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void DropTableIfExists(string dbName, string tableName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void DropProcedureIfExists(string procedureName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void DropProcedureIfExists(string dbName, string procedureName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void ClearTable(string tableName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void ClearTable(string dbName, string tableName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void RenameTable(string tableName, string newName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void RenameTable(string dbName, string tableName, string newName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void CopyTableStructure(string tableName, string newName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void CopyTableStructure(string dbName, string tableName, string newName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void CopyTableStructure(string dbName, string tableName, string newDbName, string newName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }

        // MARK: - Access of values
        public string GetInsertIntoQuery(string tableName, DbColumnValues values)
        { throw new NotImplementedException(); }
        /// <summary>
        /// GetUpdateQuery and the query builders next to it throw NotImplementedException without
        /// any message.
        /// </summary>
        public string GetUpdateQuery(string tableName, DbColumnValues values, string filter)
        { throw new NotImplementedException(); }
        public void ClearComplexCommandTextInDatabaseBase()
        { throw new NotImplementedException(); }
        public string GetInsertIntoQuery(string tableName, IEnumerable<DbColumnValues> valuesCollection, Dictionary<string, DbColumnInfo> info = null)
        { throw new NotImplementedException(); }
        public List<string> SqlQueryList { get; set; }
        public void InsertInto(string tableName, DbColumnValues values) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void InsertInto(string dbName, string tableName, DbColumnValues values) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void InsertInto(string tableName, IEnumerable<DbColumnValues> values, Dictionary<string, DbColumnInfo> info = null) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void InsertInto(string dbName, string tableName, IEnumerable<DbColumnValues> values, Dictionary<string, DbColumnInfo> info = null) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void Delete(string tableName, DbColumnValues values) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void Delete(string dbName, string tableName, DbColumnValues values) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void Delete(string tableName, string filter) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void Delete(string dbName, string tableName, string filter) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void ReplaceInto(string tableName, DbColumnValues values) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void ReplaceInto(string dbName, string tableName, DbColumnValues values) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void Update(string tableName, DbColumnValues values, string filter) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void Update(string dbName, string tableName, DbColumnValues values, string filter) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }

        // MARK: - Access to values
        public DataTable GetDataTable(string sql) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public DataTable GetDataTable(string sql, int limit) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public string GetSqlString(string value) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }

        public string GetSqlColumnString(List<string> columnNames) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }


        #region Column based operations
        public void ModifyColumn(string tableName, string columnName, DbColumnInfo columnInfo) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void AddAutoIncrementPrimaryColumn(string tableName, string columnName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public string[] GetIndexNames(string tableName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public string[] GetIndexNames(string dbName, string tableName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void AddAutoIncrementPrimaryColumn(string dbName, string tableName, string columnName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        #endregion

        /// <summary>
        /// Wraps name in QuoteStart and QuoteEnd, checking each side separately and skipping any
        /// side that is '\0'. With '[' and ']', "Order Details" becomes "[Order Details]". With no
        /// quotes configured the name comes back as given, and a template with only QuoteLeft
        /// yields "[name".
        /// </summary>
        public string Enquote(string name)
        {
            StringBuilder sb = new StringBuilder();
            if (!QuoteStart.Equals('\0')) sb.Append(QuoteStart);
            sb.Append(name);
            if (!QuoteEnd.Equals('\0')) sb.Append(QuoteEnd);
            return sb.ToString();
        }
        /// <summary>
        /// Gives the same result as Enquote, so characters inside name, including quote characters,
        /// are left as they are.
        /// </summary>
        public string EnquoteNameWithEscape(string name)
        {
            return Enquote(name);
        }
        public string Enquote(string dbName, string tableName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public List<object> GetColumnValues(string sql) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public List<string> GetColumnStringValues(string sql) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }

        // MARK: - Test Connection
        public bool TestConnection() { return true; }
        public bool Reconnect() { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }

        // MARK: - Reader and column names
        public IDataReader GetReaderForTable(string tableName, string filter = "") { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public IDataReader GetReaderForTable(string dbName, string tableName, string filter = "") { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public IDataReader GetTextReaderForTable(string tableName, List<string> columnNames, string filter = "") { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public IDataReader GetTextReaderForTable(string dbName, string tableName, List<string> columnNames, string filter = "") { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public string ReplaceSpecialChars(string value) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public string GetValueString(Object value) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void RenameColumn(string tableName, string oldName, string newName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void CreateIndex(string tableName, string indexName, IEnumerable<string> columns) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void CreateIndex(string tableName, string indexName, IEnumerable<string> columns, int indexLength) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void CreateIndex(string dbName, string tableName, string indexName, IEnumerable<string> columns) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }

        public string DbValueToString(object dbValue) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public object StringToDbValue(string value, DbColumnTypes type) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }

        public string PrepareCreateFromSelect(string dbNameFrom, string tableNameFrom, string selection, string dbNameCreate, string tableNameCreate) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void CreateTable(string tableName, IEnumerable<DbColumnInfo> fields, string engine = "") { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void CreateTable(string database, string tableName, IEnumerable<DbColumnInfo> fields, string engine = "") { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void CreateTableIfNotExists(string tableName, IEnumerable<DbColumnInfo> fields, string engine = "") { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public void CreateTableIfNotExists(string database, string tableName, IEnumerable<DbColumnInfo> fields, string engine = "") { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }

        public void LoadCSVData(CsvInformation info) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }

        public void CopyValuesTree(int oldDocId, int newDocId) { throw new NotImplementedException(); }
        public void CopyRights(int level, int oldId, int newId) { throw new NotImplementedException(); }
        public void UpdateFinancialYear(int financialYearId, int newDocId) { throw new NotImplementedException(); }

        public List<string> GetSchemaList() { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public List<string> GetTableList() { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public List<string> GetTableList(string dbName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        /// <summary>
        /// Reads table metadata from the connection itself. The cast holds for the AdoConnection
        /// instances that InitConnection and GetDbConnection install, but another IDbConnection
        /// placed on _command by a subclass would throw InvalidCastException.
        /// </summary>
        public IEnumerable<DbTableInfo> GetTableInfos() { return ((AdoConnection)_command.Connection).GetTableList(); }
        /// <summary>
        /// Fills the table's column information through the same AdoConnection cast as
        /// GetTableInfos.
        /// </summary>
        public void AddColumnInfos(DbTableInfo table) { ((AdoConnection)_command.Connection).AddColumnInfos(table); }
        public List<string> GetColumnNames(string tableName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public int GetColumnCount(string tableName) { return GetColumnNames(tableName).Count; }
        public List<string> GetColumnNames(string dbName, string tableName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public List<DbColumnInfo> GetColumnInfos(string tableName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public List<DbColumnInfo> GetColumnInfos(string dbName, string tableName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public long CountTable(string tableName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public long CountTable(string dbName, string tableName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }

        /// <summary>
        /// The argument order is schema, then catalog, and BaseCountTableWithFilter keeps that
        /// order. For the singled-out ServerName both are dropped, so only the bare table name is
        /// counted.
        /// </summary>
        public long CountTableWithFilter(string schema, string catalog, string name, string filter)
        {
            if (DbConfig.DbTemplate == null)
            {
                return BaseCountTableWithFilter(schema, catalog, name, filter);
            }
            else if (DbConfig.DbTemplate.ServerName == "Informix")
            {
                return BaseCountTableWithFilter(string.Empty, string.Empty, name, filter);
            }
            else
            {
                return BaseCountTableWithFilter(schema, catalog, name, filter);
            }
        }
        /// <summary>
        /// Builds SELECT COUNT(*) FROM &lt;table&gt;, adding " WHERE filter" when a filter is
        /// given, and converts the scalar with Convert.ToInt64, which turns a null result into 0.
        /// With '"' quotes, name T, filter x=1 and no catalog or schema, it runs SELECT COUNT(*)
        /// FROM "T" WHERE x=1; an empty filter omits WHERE.
        /// </summary>
        private long BaseCountTableWithFilter(string schema, string catalog, string name, string filter)
        {
            // Declared outside the try so the error dialog can show the statement; it is still
            // empty if the failure happened before the statement was built.
            string sql = string.Empty;
            long retValue = 0;

            StringBuilder sbTablename = new StringBuilder();
            try
            {
                string sqlFilter = string.Empty;
                if (!string.IsNullOrEmpty(filter))
                    sqlFilter += " WHERE " + filter;
                if (!string.IsNullOrEmpty(catalog))
                    sbTablename.Append(Enquote(catalog));
                if (!string.IsNullOrEmpty(schema))
                {
                    if (sbTablename.Length > 0)
                        sbTablename.Append('.');
                    sbTablename.Append(Enquote(schema));
                }
                if (sbTablename.Length > 0)
                    sbTablename.Append('.');
                sbTablename.Append(Enquote(name));
                sql = "SELECT COUNT(*) FROM " + sbTablename.ToString() + sqlFilter;
                retValue = Convert.ToInt64(ExecuteScalar(sql));

            }
            catch (Exception ex)
            {
                // On any failure the error text and SQL are shown in a dialog, assigning a fresh
                // dialog instance each time. A new exception is then thrown whose message holds
                // the table name and the original message.
                MessageBoxExt.OwnMessageBox = DlgMessageBoxExt.GetInstance();
                MessageBoxExt.OwnMessageBox.Show(ex.Message + Environment.NewLine + sql);
                throw new Exception("Error while counting table (" + sbTablename.ToString() + "): " + ex.Message);
            }
            return retValue;
        }

        public bool DatabaseExists(string dbName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public bool TableExists(string tableName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public bool TableExists(string dbName, string tableName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public bool ProcedureExists(string procedureName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public bool ProcedureExists(string dbName, string procedureName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }

        public int GetLastInsertId() { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public string FunctionSubstring(string value, int startindex, int length) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }

        public object CallProcedure(string commandText, Dictionary<string, object> parameters) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public string GetProcedureDefinition(string dbName, string procedureName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public List<string> GetProcedures(string dbName) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        public bool IsIndexExisting(string table, List<string> columns) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Closes the connection only if it is open, then raises Disposed even when the connection
        /// was already closed.
        /// </summary>
        public void Dispose()
        {
            if (_command.Connection.State == ConnectionState.Open) 
                _command.Connection.Close();

            OnDisposed();
        }
        /// <summary>
        /// Disposed is raised with null EventArgs, so handlers must not read e.
        /// </summary>
        private void OnDisposed()
        {
            if (Disposed != null) Disposed(this, null);
        }
        #endregion

        /// <summary>
        /// The single command behind every query; InitConnection creates it, and subclasses can
        /// reach it.
        /// </summary>
        protected IDbCommand _command;
        /// <summary>
        /// Virtual, so a subclass can install another command or connection. It runs from the base
        /// constructor, before any subclass constructor body has executed.
        /// </summary>
        protected virtual void InitConnection()
        {
            _command = this.GetDbCommand();
            // GetDbConnection already installs the new, opened connection on _command; this line
            // assigns the same object again.
            _command.Connection = GetDbConnection();
            // CommandTimeout is in seconds: 30240 * 60 = 1,814,400 s, which is 30240 minutes or 21
            // days per statement.
            _command.CommandTimeout = 30240 * 60;
        }

        public bool IsIndexExisting(string database, string table, List<string> columns) { throw new NotImplementedException(new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name); }

        /// <summary>
        /// Does nothing, leaving the timeout set in InitConnection in place.
        /// </summary>
        public void SetHighTimeout() { }

        /// <summary>
        /// Throws NotImplementedException without the caller-name message the other stubs carry.
        /// </summary>
        public long CountDistinctedTableWithFilter(string dbName, string tableName, List<string> columnsForDistinct, string filter)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only the four-argument CountTableWithFilter above runs a query; this three-argument
        /// overload throws.
        /// </summary>
        public long CountTableWithFilter(string dbName, string tableName, string filter)
        {
            throw new NotImplementedException();
        }
    }
}
