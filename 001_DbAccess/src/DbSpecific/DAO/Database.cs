using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using DbAccess.Structures;

namespace DbAccess.DbSpecific.DAO
{
    /// <summary>
    /// Every IDatabase and IDatabaseViewPart member here throws NotImplementedException, except the
    /// constructor, ConnectionString, the quote characters, EnquoteNameWithEscape, GetColumnCount,
    /// SetHighTimeout and InitConnection. Callers that reach any other member get that exception.
    /// </summary>
    public class Database : IDatabase, IDatabaseViewPart, IDisposable
    {

        #region Constructor

        /// <summary>
        /// The order matters. The quote characters and the PropertyChanged handler are set up
        /// first, then the connection, and the type mapping last. DbMapping's constructor receives
        /// this instance, so it can see QuoteStart, QuoteEnd and DbConfig as they are by then.
        /// </summary>
        public Database(DbConfig dbConfig)
        {
            DbConfig = dbConfig;
            

            // A null DbTemplate leaves both quote characters at '\0', the default for char. A null
            // or empty QuoteLeft or QuoteRight leaves only that side at '\0'.
            if (dbConfig.DbTemplate != null)
            {
                if (!String.IsNullOrEmpty(dbConfig.DbTemplate.QuoteLeft))
                {
                    // Only the first character of the configured string is used. A QuoteLeft of
                    // "[[" gives QuoteStart '['.
                    QuoteStart = dbConfig.DbTemplate.QuoteLeft[0];
                }

                if (!String.IsNullOrEmpty(dbConfig.DbTemplate.QuoteRight))
                {
                    QuoteEnd = dbConfig.DbTemplate.QuoteRight[0];
                }
            }

            // The handler is attached to the DbConfig passed in. DbConfig then holds a reference
            // to this Database for as long as it lives.
            DbConfig.PropertyChanged += DbConfig_PropertyChanged;

            // Any exception from InitConnection is caught and dropped, so construction goes on to
            // load the mapping even if the connection could not be set up.
            try
            {
                InitConnection();
            }
            catch (Exception)
            {
            }

            // The mapping type name is built from the configured DbType. A DbType of "MySql" looks
            // up "DbAccess.DbSpecific.MySql.DbMapping". Only the executing assembly is searched,
            // and the match is case-sensitive.
            Type mappingType = Assembly.GetExecutingAssembly().GetType("DbAccess.DbSpecific." + dbConfig.DbType + ".DbMapping");
            // If no such type exists, that is not an error. The object is built without a mapping,
            // DbMapping stays null, and IsDbMappingAvailable is false.
            if (mappingType == null)
            {
                IsDbMappingAvailable = false;
            }
            else
            {
                try
                {
                    // CreateInstance passes this Database as the one constructor argument. The
                    // mapping class therefore needs a public constructor that accepts it.
                    DbMapping = (IDbMapping)Activator.CreateInstance(mappingType, this);
                    // This is set only after CreateInstance returns, so it is never true while
                    // DbMapping is null.
                    IsDbMappingAvailable = true;
                }
                catch (MissingMethodException)
                {
                    // MissingMethodException means no public constructor matched the single
                    // Database argument. The original exception is not passed on as the inner
                    // exception.
                    throw new Exception("Missing public constructor DbMapping() for class " + mappingType.FullName);
                }
                catch (Exception ex)
                {
                    // Any other construction failure is wrapped, with the original kept as
                    // InnerException. A TargetInvocationException from the mapping constructor
                    // lands here.
                    throw new Exception("Unexpected exception when creating a new instance of the class " + mappingType.FullName, ex);
                }
            }
        }

        void DbConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A ConnectionString change is matched by name, but nothing is done with it. The
            // connection is not rebuilt on a change.
            if (e.PropertyName == "ConnectionString")
            {
            }
        }

        #endregion

        #region Internal Fields
        /// <summary>
        /// Nothing shown here raises this event.
        /// </summary>
        public event EventHandler Disposed;

        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets the database mapping.
        /// </summary>
        /// <value>The database mapping.</value>
        public IDbMapping DbMapping
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is database mapping available.
        /// </summary>
        /// <value><c>true</c> if this instance is database mapping available; otherwise, <c>false</c>.</value>
        public bool IsDbMappingAvailable { get; private set; }
        /// <summary>
        /// The database connection for this DatabaseBase object.
        /// </summary>
        public IDbConnection Connection
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gets the database config.
        /// </summary>
        /// <value>The database config.</value>
        public DbConfig DbConfig
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <value>The name of the connection.</value>
        public string ConnectionString
        {
            get
            {
                return DbConfig.ConnectionString;
            }
        }

        /// <summary>
        /// Gets or sets the string enquoting character, opening.
        /// </summary>
        /// <value>The string enquoting character.</value>
        public char QuoteStart
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the string enquoting character, ending.
        /// </summary>
        /// <value>The string enquoting character.</value>
        public char QuoteEnd
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connection open.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the db connection.
        /// </summary>
        /// <returns>The db connection.</returns>
        public IDbConnection GetDbConnection()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets a new db command.
        /// </summary>
        /// <returns>The db command.</returns>
        public IDbCommand GetDbCommand()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets a new db adapter.
        /// </summary>
        /// <returns>The db command.</returns>
        public IDbDataAdapter GetDbAdapter()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Open connection to database.
        /// </summary>
        public void Open()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Close the connection to database
        /// </summary>
        public void Close()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Cancels an executing Command
        /// </summary>
        public void CancelCommand()
        {
            throw new NotImplementedException();

        }

        /// <summary>
        /// Starts the transaction.
        /// </summary>
        /// <param name="isolationlevel">Isolationlevel.</param>
        public void BeginTransaction(IsolationLevel isolationlevel = IsolationLevel.Serializable)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Stop the transaction and submit all changes.
        /// </summary>
        public void CommitTransaction()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Stop the transaction and drop all changes.
        /// </summary>
        public void RollbackTransaction()
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Determines whether this instance has a running transaction.
        /// </summary>
        public bool HasTransaction()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Executes a query and returns a <see cref="IDataReader"/> instance.
        /// </summary>
        /// <returns>The reader.</returns>
        /// <param name="sql">The SQL command.</param>
        public IDataReader ExecuteReader(string sql)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Executes a query and returns a <see cref="IDataReader"/> instance.
        /// </summary>
        /// <returns>The reader.</returns>
        /// <param name="sql">The SQL command.</param>
        /// <param name="behavior">The reader command behavior.</param>
        public IDataReader ExecuteReader(string sql, CommandBehavior behavior)
        {
            throw new NotImplementedException();
        }

        public IDataReader GetTextReaderFromTable(DbTableInfo tableInfo, List<DbColumnInfo> columns = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Executes a query which does not return any data.
        /// </summary>
        /// <returns>The number of affected rows.</returns>
        /// <param name="sql">The SQL command.</param>
        public int ExecuteNonQuery(string sql)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Scalars the specified sql.
        /// </summary>
        /// <returns>Scalar.</returns>
        /// <param name="sql">Sql.</param>
        public object ExecuteScalar(string sql)
        {
            throw new NotImplementedException();
        }

        public void ChangeDatabase(string dbName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Creates the database.
        /// </summary>
        /// <param name="dbName">Db name.</param>
        public void CreateDatabase(string dbName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Creates the database if not exists.
        /// </summary>
        /// <param name="dbName">DbName.</param>
        public void CreateDatabaseIfNotExists(string dbName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Drops the database.
        /// </summary>
        /// <param name="dbName">DbName.</param>
        public void DropDatabase(string dbName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Drops the database if exists.
        /// </summary>
        /// <param name="dbName">DbName.</param>
        public void DropDatabaseIfExists(string dbName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Drops a table.
        /// </summary>
        /// <param name="tableName">The table name.</param>
        public void DropTable(string tableName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Drops a table if exists.
        /// </summary>
        /// <param name="tableName">The table name.</param>
        public void DropTableIfExists(string tableName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Drops the table.
        /// </summary>
        /// <param name="dbName">Db name.</param>
        /// <param name="tableName">Table name.</param>
        public void DropTable(string dbName, string tableName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Drops the table if exists.
        /// </summary>
        /// <param name="dbName">Db name.</param>
        /// <param name="tableName">Table name.</param>
        public void DropTableIfExists(string dbName, string tableName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Drops the procedure if exists.
        /// </summary>
        /// <param name="procedureName">The name of the stored procedure to be deleted.</param>
        public void DropProcedureIfExists(string procedureName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Drops the procedure if exists.
        /// </summary>
        /// <param name="dbName">The name of the database containing the stored procedure to be deleted.</param>
        /// <param name="procedureName">The name of the stored procedure to be deleted.</param>
        public void DropProcedureIfExists(string dbName, string procedureName)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Deletes all rows of a table that match the filter, if there is no filter given delete all rows.
        /// </summary>
        /// <param name="tableName">The table name to clear.</param>
        public void ClearTable(string tableName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes all rows of a table that match the filter, if there is no filter given delete all rows.
        /// </summary>
        /// <param name="tableName">The table name to clear.</param>
        /// <param name="dbName">The database name in which the table is on.</param>
        public void ClearTable(string dbName, string tableName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Renames a table
        /// </summary>
        /// <param name="tableName">The table to rename.</param>
        /// <param name="newName">The new table name.</param>
        public void RenameTable(string tableName, string newName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Renames a table
        /// </summary>
        /// <param name="dbName">The database to rename the table in.</param>
        /// <param name="tableName">The table to rename.</param>
        /// <param name="newName">The new table name.</param>
        public void RenameTable(string dbName, string tableName, string newName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Copies the table structure.
        /// </summary>
        /// <param name="tableName">Source table name.</param>
        /// <param name="newName">Target table name.</param>
        public void CopyTableStructure(string tableName, string newName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Copies the table structure.
        /// </summary>
        /// <param name="tableName">Source table name.</param>
        /// <param name="newName">Target table name.</param>
        /// <param name="dbName">Database name.</param>
        public void CopyTableStructure(string dbName, string tableName, string newName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Copies the table structure.
        /// </summary>
        /// <param name="tableName">Source table name.</param>
        /// <param name="newName">Target table name.</param>
        /// <param name="dbName">Database name.</param>
        /// <param name="newDbName">New database name.</param>
        public void CopyTableStructure(string dbName, string tableName, string newDbName, string newName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns a query string for an 'INSERT INTO' query based on a list of rawValues with each one containing DbColumnInfo and Value for a column.
        /// </summary>
        /// <param name="tableName">The table name.</param>
        /// <param name="values">The list of columns information and values that have to be inserted.</param>
        /// <returns>The query string.</returns>
        public string GetInsertIntoQuery(string tableName, DbColumnValues values)
        {
            throw new NotImplementedException();
        }

        public void ClearComplexCommandTextInDatabaseBase()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the update query.
        /// </summary>
        /// <returns>The update query.</returns>
        /// <param name="values">Raw values.</param>
        /// <param name="filter">Filter.</param>
        public string GetUpdateQuery(string tableName, DbColumnValues values, string filter)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns a string collection for an 'INSERT INTO' query based on a list of rawValues with each one containing DbColumnInfo and Value for a column.
        /// </summary>
        /// <param name="valuesCollection">The list of columns information and values that have to be inserted.</param>
        /// <returns>The query.</returns>
        public string GetInsertIntoQuery(string tableName, IEnumerable<DbColumnValues> valuesCollection, Dictionary<string, DbColumnInfo> info = null)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// This is a plain settable list with no initial value. It is null until a caller assigns
        /// one.
        /// </summary>
        public List<string> SqlQueryList { get; set; }

        /// <summary>
        /// Inserts one row in the specified database.
        /// </summary>
        /// <param name="values">Column names and column values.</param>
        public void InsertInto(string tableName, DbColumnValues values)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Inserts one row in the specified database.
        /// </summary>
        /// <param name="dbName">Database name.</param>
        /// <param name="values">Column names and column values.</param>
        public void InsertInto(string dbName, string tableName, DbColumnValues values)
        {
            throw new NotImplementedException();
        }

        public void InsertInto(string tableName, IEnumerable<DbColumnValues> values, Dictionary<string, DbColumnInfo> info = null)
        {
            throw new NotImplementedException();
        }

        public void InsertInto(string dbName, string tableName, IEnumerable<DbColumnValues> values, Dictionary<string, DbColumnInfo> info = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes a row in the specified database.
        /// </summary>
        /// <param name="values">Column names and column values.</param>
        public void Delete(string tableName, DbColumnValues values)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes a row in the specified database.
        /// </summary>
        /// <param name="dbName">Database name.</param>
        /// <param name="values">Column names and column values.</param>
        public void Delete(string dbName, string tableName, DbColumnValues values)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes a row in the specified database.
        /// </summary>
        /// <param name="tableName">Table name</param>
        /// <param name="filter">Types away SQL-Filter for the table</param>
        public void Delete(string tableName, string filter)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes a row in the specified database.
        /// </summary>
        /// <param name="dbName">Database name.</param>
        /// <param name="tableName">Table name</param>
        /// <param name="filter">Types away SQL-Filter for the table</param>
        public void Delete(string dbName, string tableName, string filter)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Replaces values which match the primary key or insert new ones if the primary key does not exists.
        /// </summary>
        /// <param name="values">Column names and column values.</param>
        public void ReplaceInto(string tableName, DbColumnValues values)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Replaces values which match the primary key or insert new ones if the primary key does not exists.
        /// </summary>
        /// <param name="dbName">Database name.</param>
        /// <param name="values">Column names and column values.</param>
        public void ReplaceInto(string dbName, string tableName, DbColumnValues values)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Updates a set of values in a table using a filter
        /// </summary>
        /// <param name="tableName">Table name.</param>
        /// <param name="values">Column names and column values.</param>
        /// <param name="filter">Filter.</param>
        public void Update(string tableName, DbColumnValues values, string filter)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Updates the specified db name.
        /// </summary>
        /// <param name="dbName">Db name.</param>
        /// <param name="tableName">Table name.</param>
        /// <param name="values">Values.</param>
        /// <param name="filter">Filter.</param>
        public void Update(string dbName, string tableName, DbColumnValues values, string filter)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns a DataTable from the given query
        /// </summary>
        /// <param name="sql">The query</param>
        public DataTable GetDataTable(string sql)
        {
            throw new NotImplementedException();
        }

        public DataTable GetDataTable(string sql, int limit)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns a quoted string to use in queries
        /// </summary>
        public string GetSqlString(string value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns a quoted string to use in queries
        /// </summary>
        public string GetSqlColumnString(List<string> columnNames)
        {
            throw new NotImplementedException();
        }

        public void ModifyColumn(string tableName, string columnName, DbColumnInfo columnInfo)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Adds the contraint 'PRIMARY KEY' for the variable columnName of table tableName
        /// </summary>
        public void AddAutoIncrementPrimaryColumn(string tableName, string columnName)
        {
            throw new NotImplementedException();
        }

        public string[] GetIndexNames(string tableName)
        {
            throw new NotImplementedException();
        }

        public string[] GetIndexNames(string dbName, string tableName)
        {
            throw new NotImplementedException();
        }

        public void AddAutoIncrementPrimaryColumn(string dbName, string tableName, string columnName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Enquotes the specified name.
        /// </summary>
        /// <returns>Enquoted string.</returns>
        /// <param name="name">Name.</param>
        public string Enquote(string name)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Enquotes the dbName and table name and Connects it with a dot.
        /// </summary>
        public string Enquote(string dbName, string tableName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Enquotes a string as is done in this class and replaces all quotation characters with doubled quotation characters.
        /// As a result this string value is save for usage in queries as a string value.
        /// </summary>
        /// <returns>The name with escape.</returns>
        /// <param name="name">The string.</param>
        public string EnquoteNameWithEscape(string name)
        {
            // This only calls Enquote, which throws NotImplementedException. No quote doubling
            // happens on this path.
            return Enquote(name);
        }

        /// <returns>The column values.</returns>
        /// <param name="sql">Sql.</param>
        public List<object> GetColumnValues(string sql)
        {
            throw new NotImplementedException();
        }

        /// <returns>List of strings</returns>
        /// <param name="sql"> SQL-Statement for selecting exactly one table column.</param>
        public List<string> GetColumnStringValues(string sql)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Tests the connection.
        /// </summary>
        /// <returns><c>true</c>, if connection was testeded, <c>false</c> otherwise.</returns>
        public bool TestConnection()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reconnect this instance.
        /// </summary>
        /// <returns>True if reconnect passed</returns>
        public bool Reconnect()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns a DataReader for the given table
        /// </summary>
        /// <param name="tableName">Table name</param>
        /// <param name="filter">SQL-Filter for the table</param>
        public IDataReader GetReaderForTable(string tableName, string filter = "")
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the reader for table.
        /// </summary>
        /// <returns>The reader for table.</returns>
        /// <param name="dbName">Db name.</param>
        /// <param name="tableName">Table name.</param>
        /// <param name="filter">Filter.</param>
        public IDataReader GetReaderForTable(string dbName, string tableName, string filter = "")
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the reader for table.
        /// </summary>
        /// <param name="tableName">Table name.</param>
        /// <param name="columnNames">Columns.</param>
        /// <param name="filter">Filter.</param>
        public IDataReader GetTextReaderForTable(string tableName, List<string> columnNames, string filter = "")
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the reader for table.
        /// </summary>
        /// <param name="dbName">Db name.</param>
        /// <param name="tableName">Table name.</param>
        /// <param name="columnNames">Columns.</param>
        /// <param name="filter">Filter.</param>
        public IDataReader GetTextReaderForTable(string dbName, string tableName, List<string> columnNames, string filter = "")
        {
            throw new NotImplementedException();
        }

        /// <param name="value">Value.</param>
        public string ReplaceSpecialChars(string value)
        {
            throw new NotImplementedException();
        }

        public string GetValueString(object value)
        {
            throw new NotImplementedException();
        }

        public void RenameColumn(string tableName, string oldName, string newName)
        {
            throw new NotImplementedException();
        }

        /// <param name="tableName">Name of the Table</param>
        /// <param name="indexName">Name of the Index</param>
        /// <param name="columns">List of all columns that will be indexed</param>
        public void CreateIndex(string tableName, string indexName, IEnumerable<string> columns)
        {
            throw new NotImplementedException();
        }

        /// <param name="tableName">Name of the Table</param>
        /// <param name="indexName">Name of the Index</param>
        /// <param name="columns">List of all columns that will be indexed</param>
        /// <param name="indexLength">The length, in bytes, to be used for the searchable parts of the column. The column is not usable for searches in the body of the message.</param>
        public void CreateIndex(string tableName, string indexName, IEnumerable<string> columns, int indexLength)
        {
            throw new NotImplementedException();
        }

        public void CreateIndex(string dbName, string tableName, string indexName, IEnumerable<string> columns)
        {
            throw new NotImplementedException();
        }

        public string DbValueToString(object dbValue)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Translates the string to a object that is suitable for the database.
        /// </summary>
        /// <returns>The object.</returns>
        /// <param name="value">Value.</param>
        public object StringToDbValue(string value, DbColumnTypes type)
        {
            throw new NotImplementedException();
        }

        public string PrepareCreateFromSelect(string dbNameFrom, string tableNameFrom, string selection, string dbNameCreate, string tableNameCreate)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Creates the table.
        /// </summary> 
        public void CreateTable(string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Creates the table.
        /// </summary> 
        public void CreateTable(string database, string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Creates the table if not exists.
        /// </summary> 
        public void CreateTableIfNotExists(string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Creates the table if not exists.
        /// </summary> 
        public void CreateTableIfNotExists(string database, string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
        {
            throw new NotImplementedException();
        }

        public void LoadCSVData(CsvInformation info)
        {
            throw new NotImplementedException();
        }

        /// <param name="oldDocId"></param>
        /// <param name="newDocId"></param>
        public void CopyValuesTree(int oldDocId, int newDocId)
        {
            throw new NotImplementedException();
        }

        public void CopyRights(int level, int oldId, int newId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Updates the new dates in a financial year that is copied from another one.
        /// </summary>
        /// <param name="financialYearId">The id of the copied financial year with new dates.</param>
        /// <param name="newDocId">The id of the new financial year.</param>
        public void UpdateFinancialYear(int financialYearId, int newDocId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Return the schemaList.
        /// </summary>
        /// <returns>The table list.</returns>
        public List<string> GetSchemaList()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Return the tableList.
        /// </summary>
        /// <returns>The table list.</returns>
        public List<string> GetTableList()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Return the all table info.
        /// </summary>
        /// <returns>The table list.</returns>
        /// <param name="dbName">Db name.</param>
        public List<string> GetTableList(string dbName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Return the all table info.
        /// </summary>
        /// <returns>The table infos.</returns>
        public IEnumerable<DbTableInfo> GetTableInfos()
        {
            throw new NotImplementedException();
        }


        public void AddColumnInfos(DbTableInfo table)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Return the column names of a table.
        /// </summary>
        /// <returns>The column names.</returns>
        /// <param name="tableName">Table name.</param>
        public List<string> GetColumnNames(string tableName)
        {
            throw new NotImplementedException();
        }

        public int GetColumnCount(string tableName)
        {
            // This throws NullReferenceException if GetColumnNames returns null.
            return GetColumnNames(tableName).Count;
        }

        /// <summary>
        /// Return the column names of a table.
        /// </summary>
        /// <returns>The column names.</returns>
        /// <param name="dbName">Db name.</param>
        /// <param name="tableName">Table name.</param>
        public List<string> GetColumnNames(string dbName, string tableName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Return the column info of a table.
        /// </summary>
        /// <returns>The column info.</returns>
        /// <param name="tableName">Table name.</param>
        public List<DbColumnInfo> GetColumnInfos(string tableName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Return the column infos of a table.
        /// </summary>
        /// <returns>The column infos.</returns>
        /// <param name="dbName">Db name.</param>
        /// <param name="tableName">Table name.</param>
        public List<DbColumnInfo> GetColumnInfos(string dbName, string tableName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Counts the table content.
        /// </summary>
        /// <returns>The table.</returns>
        /// <param name="tableName">Table name.</param>
        public long CountTable(string tableName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Counts the table content.
        /// </summary>
        /// <returns>The table.</returns>
        /// <param name="dbName">Db name.</param>
        /// <param name="tableName">Table name.</param>
        public long CountTable(string dbName, string tableName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Counts the table content.
        /// </summary>
        public long CountTableWithFilter(string schema, string catalog, string name, string filter)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Determines whether the database exists.
        /// </summary>
        /// <returns><c>true</c> if db name exists; otherwise, <c>false</c>.</returns>
        /// <param name="dbName">Db name.</param>
        public bool DatabaseExists(string dbName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Determines whether the specified table exists.
        /// </summary>
        /// <returns><c>true</c> if specified table exists; otherwise, <c>false</c>.</returns>
        /// <param name="tableName">Table name.</param>
        public bool TableExists(string tableName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Determines whether the specified table exists.
        /// </summary>
        /// <returns><c>true</c> if specified table exists; otherwise, <c>false</c>.</returns>
        /// <param name="dbName">Db name.</param>
        /// <param name="tableName">Table name.</param>
        public bool TableExists(string dbName, string tableName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Determines whether the specified procedure exists.
        /// </summary>
        /// <returns><c>true</c> if specified procedure exists; otherwise, <c>false</c>.</returns>
        /// <param name="procedureName">Procedure name.</param>
        public bool ProcedureExists(string procedureName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Determines whether the specified procedure exists.
        /// </summary>
        /// <returns><c>true</c> if specified procedure exists; otherwise, <c>false</c>.</returns>
        /// <param name="dbName">Db name.</param>
        /// <param name="procedureName">Procedure name.</param>
        public bool ProcedureExists(string dbName, string procedureName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the last insert id.
        /// </summary>
        /// <returns>The last insert identifier.</returns>
        public int GetLastInsertId()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the substring of the value beginning at startindex and with length length, independent of the database
        /// </summary>
        public string FunctionSubstring(string value, int startindex, int length)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Calls a procedure, independent of the database
        /// </summary>
        public object CallProcedure(string commandText, Dictionary<string, object> parameters)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        ///  Gets the procedure definition.
        /// </summary>
        /// <returns>The procedure definition.</returns>
        /// <param name="dbName">Db name.</param>
        /// <param name="procedureName">Procedure name.</param>
        public string GetProcedureDefinition(string dbName, string procedureName)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        ///  Gets the Procedure list of a database.
        /// </summary>
        /// <returns>The Procedure list.</returns>
        /// <param name="dbName">Db name.</param>
        public List<string> GetProcedures(string dbName)
        {
            throw new NotImplementedException();
        }

        public bool IsIndexExisting(string table, List<string> columns)
        {
            throw new NotImplementedException();
        }

        public bool IsIndexExisting(string database, string table, List<string> columns)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sets a high timeout, used for the updated files.
        /// </summary>
        public void SetHighTimeout()
        {
        }

        /// <summary>
        /// Releases all resources used by this <see cref="DbAccess.DbSpecific.DAO.Database"/> object.
        /// </summary>
        /// <remarks>Call <see cref="Dispose"/> when you are finished using <see cref="DbAccess.DbSpecific.DAO.Database"/>. The
        /// <see cref="Dispose"/> method leaves the <see cref="DbAccess.DbSpecific.DAO.Database"/> in an unusable state. After
        /// calling <see cref="Dispose"/>, you must release all references to the <see cref="DbAccess.DbSpecific.DAO.Database"/> so the garbage
        /// collector can reclaim the memory that the <see cref="DbAccess.DbSpecific.DAO.Database"/> was occupying.</remarks>
        public void Dispose()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This is a virtual hook called from the base constructor before derived constructors run.
        /// An override cannot rely on fields that a derived constructor sets. Its exceptions are
        /// swallowed by the caller.
        /// </summary>
        protected virtual void InitConnection()
        {

        }
        #endregion
        /// <returns>The distincted table with filter.</returns>
        /// <param name="tableName">Table name.</param>
        /// <param name="columnsForDistinct">Column for distinct.</param>
        /// <param name="filter">Filter.</param>
        public long CountDistinctedTableWithFilter(string dbName, string tableName, List<string> columnsForDistinct, string filter)
        {
            throw new NotImplementedException();
        }

        /// <param name="tableName">Table name.</param>
        /// <param name="filter">Filter.</param>
        public long CountTableWithFilter(string dbName, string tableName, string filter)
        {
            throw new NotImplementedException();
        }


    }
}
