/*
 * Implements IDatabase for any ADO.NET provider by building SQL text and running it on one shared
 * DbCommand, whose connection follows the DbConfig's connection string. Engine classes supply
 * their own connection, command and adapter through the three virtual factories and override the
 * statements their dialect writes differently. Row statements bind values as positional parameters
 * on that shared command through GetValueString, run through ExecuteRowStatement, and clear the
 * parameters afterwards, so a statement must be built and run before the next one is built.
 * Introspection reads the connection's GetSchema collections or the schema of a SchemaOnly reader,
 * and CSV import parses a whole file in memory and inserts it as one multi-row INSERT.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DbAccess.Exceptions;
using DbAccess.Structures;
using Oracle.ManagedDataAccess.Client;

namespace DbAccess
{
    /// <summary>
    /// Generic implementation of IDatabase on one shared command and its connection, using only
    /// ADO.NET's common types. The engines override what their SQL dialect does differently; the
    /// base connection objects are the ODBC ones, so GenericODBC and every engine in UseODBC mode
    /// run on it as they are. Values are bound as parameters through GetValueString.
    /// </summary>
    public abstract class DatabaseBase : IDatabase
    {
        /// <summary>
        /// Subscribes to configuration changes before the connection exists, so later changes reach
        /// a closed connection. The DbMapping is created last, with this instance passed to its
        /// constructor, so the quote characters and the command are already set when that
        /// constructor runs.
        /// </summary>
        protected DatabaseBase(DbConfig dbConfig, char quoteStart, char quoteEnd)
        {
            DbConfig = dbConfig;
            QuoteStart = quoteStart;
            QuoteEnd = quoteEnd;
            SqlQueryList = new List<string>();
            DbConfig.PropertyChanged += DbConfig_PropertyChanged;

            // A connection that cannot be set up yet is reported by Open and TestConnection.
            try { InitConnection(); } catch (Exception) { }

            // The mapping class is found by name from the DbType, e.g. DbAccess.DbSpecific.SQLite.DbMapping.
            var type = Assembly.GetExecutingAssembly().GetType("DbAccess.DbSpecific." + dbConfig.DbType + ".DbMapping");
            // A DbType without a matching DbMapping class leaves DbMapping null instead of
            // failing.
            if (type == null) return;
            try
            {
                // Activator looks for a public constructor whose one parameter accepts this
                // instance; when there is none, the MissingMethodException is turned into a
                // message that names the expected signature.
                DbMapping = (IDbMapping)Activator.CreateInstance(type, this);
            }
            catch (MissingMethodException)
            {
                throw new Exception("Missing public constructor DbMapping(IDatabase) for class " + type.FullName);
            }
            catch (Exception e)
            {
                // Any other failure while constructing the mapping is passed on as the inner
                // exception.
                throw new Exception("Unexpected exception when creating a new instance of the class " + type.FullName, e);
            }
        }

        /// <summary>
        /// Every setting ends up in the connection string, which a closed connection takes over.
        /// </summary>
        private void DbConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An open connection cannot take a new ConnectionString, so the change is applied only
            // while it is closed; an open connection gets the new string at its next Open, which
            // sets it again.
            if (_command != null && _command.Connection != null && _command.Connection.State == ConnectionState.Closed)
                _command.Connection.ConnectionString = DbConfig.ConnectionString;
        }

        /// <summary>
        /// The one command that every statement of this instance runs on. Its Connection,
        /// Transaction and Parameters are shared state, so parameters bound by one method are seen
        /// by the next Execute call until they are cleared.
        /// </summary>
        protected DbCommand _command;

        /// <summary>
        /// Creates the shared command and a closed connection for the current configuration.
        /// </summary>
        protected void InitConnection()
        {
            // Created through the virtual factories, so the engine's overrides choose the
            // provider; when this is called from the base constructor, those overrides run before
            // the derived constructor body.
            _command = (DbCommand)GetDbCommand();
            _command.Connection = (DbConnection)GetDbConnection();
            _command.Connection.ConnectionString = ConnectionString;
        }

        #region properties
        /// <summary>
        /// Raised at the end of Dispose.
        /// </summary>
        public event EventHandler Disposed;
        public IDbMapping DbMapping { get; private set; }
        /// <summary>
        /// Reads through _command, which stays null if InitConnection failed in the constructor,
        /// until Open runs it again.
        /// </summary>
        public IDbConnection Connection { get { return _command.Connection; } }
        public DbConfig DbConfig { get; private set; }
        public string ConnectionString { get { return DbConfig.ConnectionString; } }
        /// <summary>
        /// '\0' means no quote character on that side; Enquote then leaves it out.
        /// </summary>
        public char QuoteStart { get; protected set; }
        public char QuoteEnd { get; protected set; }
        /// <summary>
        /// False while no command exists.
        /// </summary>
        public bool IsOpen { get { return _command != null && _command.Connection.State == ConnectionState.Open; } }
        /// <summary>
        /// Collects the text of row statements that failed in ExecuteRowStatement; nothing in this
        /// class empties it.
        /// </summary>
        public List<string> SqlQueryList { get; set; }
        #endregion

        #region connection
        /// <summary>
        /// ODBC defaults. The command and adapter are cast to DbCommand and DbDataAdapter and
        /// paired with this connection, so an engine's three overrides must all come from the same
        /// provider.
        /// </summary>
        public virtual IDbConnection GetDbConnection() { return new OdbcConnection(); }
        public virtual IDbCommand GetDbCommand() { return new OdbcCommand(); }
        public virtual IDbDataAdapter GetDbAdapter() { return new OdbcDataAdapter(); }

        /// <summary>
        /// Opens the shared connection; a broken one is closed first, an open one is kept.
        /// </summary>
        public virtual void Open()
        {
            // Retries the setup that the constructor may have swallowed; an exception from it now
            // reaches the caller.
            if (_command == null) InitConnection();
            // A broken connection must be closed before it can be opened again.
            if (_command.Connection.State == ConnectionState.Broken) _command.Connection.Close();
            if (_command.Connection.State == ConnectionState.Closed)
            {
                // Applies the current settings again, in case they changed while the connection
                // was open.
                _command.Connection.ConnectionString = ConnectionString;
                _command.Connection.Open();
            }
        }

        public virtual void Close()
        {
            if (_command != null && _command.Connection.State != ConnectionState.Closed) _command.Connection.Close();
        }

        /// <summary>
        /// Cancels whatever statement is currently running on the shared command.
        /// </summary>
        public virtual void CancelCommand() { _command.Cancel(); }

        /// <summary>
        /// Opens a separate connection with the current settings, so the shared one is left alone.
        /// </summary>
        public virtual bool TestConnection()
        {
            // Any failure, including a bad connection string, gives false; the using block
            // disposes the temporary connection in every case.
            try
            {
                using (var connection = GetDbConnection())
                {
                    connection.ConnectionString = ConnectionString;
                    connection.Open();
                    return connection.State == ConnectionState.Open;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Close followed by Open picks up the current connection string; a failure in either step
        /// gives false instead of an exception.
        /// </summary>
        public virtual bool Reconnect()
        {
            try
            {
                Close();
                Open();
                return IsOpen;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// CommandTimeout is in seconds: 30240 * 60 = 1,814,400 seconds, which is 21 days. The
        /// value applies to every later statement on the shared command.
        /// </summary>
        public virtual void SetHighTimeout() { _command.CommandTimeout = 30240 * 60; }
        #endregion

        #region transactions
        /// <summary>
        /// The transaction is stored on the shared command, so every statement run afterwards takes
        /// part in it until commit or rollback; the connection must be open.
        /// </summary>
        public virtual void BeginTransaction(IsolationLevel isolationlevel = IsolationLevel.Serializable)
        {
            _command.Transaction = _command.Connection.BeginTransaction(isolationlevel);
        }

        public virtual void CommitTransaction()
        {
            // Requires a prior BeginTransaction, because Transaction is otherwise null; resetting
            // it afterwards makes HasTransaction report false.
            _command.Transaction.Commit();
            _command.Transaction = null;
        }

        public virtual void RollbackTransaction()
        {
            // Resetting Transaction keeps later statements from being sent with the rolled-back
            // transaction.
            _command.Transaction.Rollback();
            _command.Transaction = null;
        }

        public virtual bool HasTransaction() { return _command.Transaction != null; }
        #endregion

        #region execution
        public virtual IDataReader ExecuteReader(string sql) { return ExecuteReader(sql, CommandBehavior.Default); }

        /// <summary>
        /// Runs on the shared command with the parameters already bound to it.
        /// </summary>
        public virtual IDataReader ExecuteReader(string sql, CommandBehavior behavior)
        {
            // Any parameters still bound on _command are sent with this text, so they must belong
            // to it.
            _command.CommandText = sql;
            return _command.ExecuteReader(behavior);
        }

        /// <summary>
        /// Runs on the shared command with the parameters already bound to it; a statement larger
        /// than the server's max_allowed_packet is reported as MySqlPacketSizeException.
        /// </summary>
        public virtual int ExecuteNonQuery(string sql)
        {
            _command.CommandText = sql;
            try
            {
                return _command.ExecuteNonQuery();
            }
            catch (Exception ex) when (ex.Message.Contains("max_allowed_packet"))
            {
                // Matching on the message text catches the packet-size error whichever provider
                // raised it; all other errors pass on unchanged.
                throw new MySqlPacketSizeException(ex.Message, ex);
            }
        }

        public virtual object ExecuteScalar(string sql)
        {
            _command.CommandText = sql;
            return _command.ExecuteScalar();
        }

        public virtual DataTable GetDataTable(string sql) { return GetDataTable(sql, 0); }

        /// <summary>
        /// A limit of 0 or less reads every row.
        /// </summary>
        public virtual DataTable GetDataTable(string sql, int limit)
        {
            // A new adapter is made on each call but uses the shared command, so that command's
            // bound parameters and transaction apply.
            var adapter = (DbDataAdapter)GetDbAdapter();
            _command.CommandText = sql;
            adapter.SelectCommand = _command;
            var table = new DataTable();
            // Fill(0, limit, table) starts at record 0 and stops after limit rows, so a limit of
            // 100 gives at most 100 rows.
            if (limit > 0) adapter.Fill(0, limit, table);
            else adapter.Fill(table);
            return table;
        }

        public virtual List<object> GetColumnValues(string sql)
        {
            var result = new List<object>();
            // The reader is disposed before the method returns, which frees the shared command for
            // the next call; only column 0 of each row is taken.
            using (IDataReader reader = ExecuteReader(sql))
            {
                while (reader.Read()) result.Add(reader.GetValue(0));
            }
            return result;
        }

        public virtual List<string> GetColumnStringValues(string sql)
        {
            // DBNull becomes null, and every other value becomes its ToString text.
            return GetColumnValues(sql).Select(value => value is DBNull ? null : value.ToString()).ToList();
        }

        /// <summary>
        /// Runs a stored procedure with the given named parameters and returns its first value;
        /// ODBC takes the call in its escape, {CALL name(?, ...)}.
        /// </summary>
        public virtual object CallProcedure(string commandText, Dictionary<string, object> parameters)
        {
            // Removes parameters left by earlier calls, so only the procedure's arguments are
            // bound.
            _command.Parameters.Clear();
            // A null dictionary counts as no arguments.
            foreach (var parameter in parameters ?? new Dictionary<string, object>())
            {
                var p = _command.CreateParameter();
                p.ParameterName = parameter.Key;
                // A null argument is bound as DBNull.Value so that it is sent as SQL NULL.
                p.Value = parameter.Value ?? DBNull.Value;
                _command.Parameters.Add(p);
            }
            // Example: commandText p with two parameters gives {CALL p(?, ?)} on ODBC; other
            // providers receive the bare procedure name.
            _command.CommandText = _command is OdbcCommand ? "{CALL " + commandText + "(" + string.Join(", ", Enumerable.Repeat("?", _command.Parameters.Count)) + ")}" : commandText;
            _command.CommandType = CommandType.StoredProcedure;
            try
            {
                return _command.ExecuteScalar();
            }
            finally
            {
                // Restored in finally even when the call throws, so later calls run as plain text
                // without the procedure's parameters.
                _command.CommandType = CommandType.Text;
                _command.Parameters.Clear();
            }
        }
        #endregion

        #region quoting and values
        /// <summary>
        /// A '\0' quote character is left out.
        /// </summary>
        public virtual string Enquote(string name)
        {
            // Example with '[' and ']': Customers gives [Customers]. Quote characters inside the
            // name are not escaped here; EnquoteNameWithEscape does that.
            return (QuoteStart == '\0' ? "" : QuoteStart.ToString()) + name + (QuoteEnd == '\0' ? "" : QuoteEnd.ToString());
        }

        /// <summary>
        /// Without a database name the table name alone is quoted.
        /// </summary>
        public virtual string Enquote(string dbName, string tableName)
        {
            // Example with '"' as both quotes: sales and orders give "sales"."orders".
            return string.IsNullOrEmpty(dbName) ? Enquote(tableName) : Enquote(dbName) + "." + Enquote(tableName);
        }

        public virtual string EnquoteNameWithEscape(string name)
        {
            // Doubles every closing quote inside the name, so with ']' the name a]b becomes
            // [a]]b]; when there is no closing quote character, nothing is escaped.
            return QuoteEnd == '\0' ? Enquote(name) : Enquote(name.Replace(QuoteEnd.ToString(), new string(QuoteEnd, 2)));
        }

        public virtual string GetSqlColumnString(List<string> columnNames)
        {
            // Gives comma-separated quoted names, such as [a],[b].
            return string.Join(",", columnNames.Select(Enquote));
        }

        /// <summary>
        /// '' and null give NULL; escaping is the caller's (MySQL escapes before calling this).
        /// </summary>
        public virtual string GetSqlString(string value)
        {
            return string.IsNullOrEmpty(value) ? "NULL" : "'" + value + "'";
        }

        /// <summary>
        /// The base class returns the value unchanged.
        /// </summary>
        public virtual string ReplaceSpecialChars(string value) { return value; }

        /// <summary>
        /// Binds the value as a positional parameter on _command and returns its placeholder;
        /// null gives NULL and a TimeSpan is stored as its ticks, as in the engines.
        /// </summary>
        protected virtual string GetValueString(string parameterName, object value, ref int paramCount, Dictionary<string, DbColumnInfo> info = null, string originalColumnName = "")
        {
            // NULL goes straight into the SQL text and binds nothing, so paramCount does not
            // advance and the parameter names of a statement may skip a number.
            if (value == null || value is DBNull) return "NULL";
            var param = _command.CreateParameter();
            param.ParameterName = parameterName;
            // Example: TimeSpan.FromSeconds(1) is bound as 10,000,000 ticks.
            param.Value = value is TimeSpan ? ((TimeSpan)value).Ticks : value;
            _command.Parameters.Add(param);
            paramCount++;
            // The placeholder is '?' whatever the parameter name, so parameters match by position
            // and must be added in the same order as their '?' in the text.
            return "?";
        }

        /// <summary>
        /// For the statements the mapping builds: binds a value as GetValueString does and returns
        /// its placeholder. Parameters are those bound so far on the shared command.
        /// </summary>
        internal string GetParameterString(object value)
        {
            // Starting the count at the number already bound gives the unique names m_0, m_1 and
            // so on across several calls, as long as the parameters are not cleared in between.
            int paramCount = _command.Parameters.Count;
            return GetValueString("m_" + paramCount, value, ref paramCount);
        }

        /// <summary>
        /// Gives code inside the assembly access to the shared command's parameter collection.
        /// </summary>
        internal DbParameterCollection Parameters { get { return _command.Parameters; } }

        /// <summary>
        /// Inline SQL literal for a value; byte arrays have none and give null.
        /// </summary>
        public virtual string GetValueString(object value)
        {
            // Unlike the protected overload, this writes the value into the SQL text instead of
            // binding it.
            if (value == null || value is DBNull) return "NULL";
            switch (value)
            {
                case string s: return GetSqlString(s);
                // Bools become 1 or 0, which matches the SMALLINT that CreateTableField uses for
                // DbBool.
                case bool b: return b ? "1" : "0";
                // A fixed format that does not depend on the current culture; GetSqlString adds
                // the quotes.
                case DateTime dt: return GetSqlString(dt.ToString("yyyy-MM-dd HH:mm:ss"));
                case TimeSpan ts: return ts.Ticks.ToString();
                case byte[] _: return null;
                // Numbers use the invariant culture, so 1.5 never becomes 1,5. DateTime and
                // TimeSpan are IFormattable too, so their cases must come before this one.
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return GetSqlString(value.ToString());
            }
        }

        /// <summary>
        /// The values of one row, bound as p_column_row.
        /// </summary>
        public virtual string GetSqlValueString(DbColumnValues values, int rowNo = 0, Dictionary<string, DbColumnInfo> info = null)
        {
            // The counter restarts at 0 for each row, and the row number in the name keeps rows
            // apart: column 1 of row 2 is p_1_2.
            int paramCount = 0;
            var parts = new List<string>();
            for (int i = 0; i < values.Columns.Count; i++)
            {
                string column = values.Columns[i];
                // Values are read in values.Columns order, which is the order RowsStatement writes
                // the column list in, taken from the first row.
                parts.Add(GetValueString("p_" + i + "_" + rowNo, values[column], ref paramCount, info, column));
            }
            return string.Join(", ", parts);
        }

        /// <summary>
        /// "col=value, ..." for UPDATE, bound as p_column.
        /// </summary>
        public virtual string GetSqlUpdateString(DbColumnValues values)
        {
            // Example: columns a and b give [a]=?, [b]=? and bind p_0 and p_1; a null value is
            // written inline as NULL and binds nothing.
            int paramCount = 0;
            var parts = new List<string>();
            for (int i = 0; i < values.Columns.Count; i++)
            {
                string column = values.Columns[i];
                parts.Add(Enquote(column) + "=" + GetValueString("p_" + i, values[column], ref paramCount, null, column));
            }
            return string.Join(", ", parts);
        }

        public virtual string DbValueToString(object dbValue) { return DbValueToStringDefault(dbValue); }

        /// <summary>
        /// Text form of a value read from the database: NULL, dates as yyyy-MM-dd HH:mm:ss,
        /// numbers with a decimal point, bools as 1/0, bytes as hex.
        /// </summary>
        protected string DbValueToStringDefault(object dbValue, string dbType = null)
        {
            switch (dbValue)
            {
                case null:
                case DBNull _: return "NULL";
                // The same format that GetValueString writes, so StringToDbValue can parse it
                // back.
                case DateTime dt: return dt.ToString("yyyy-MM-dd HH:mm:ss");
                case bool b: return b ? "1" : "0";
                // Example: the bytes 0x0A, 0xFF give "0AFF"; Convert.ToHexString writes upper-case
                // digits.
                case byte[] bytes: return Convert.ToHexString(bytes);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return dbValue.ToString();
            }
        }

        /// <summary>
        /// Reverse of DbValueToString; null and "NULL" give DBNull.
        /// </summary>
        public virtual object StringToDbValue(string value, DbColumnTypes type)
        {
            // The text NULL cannot be told apart from a NULL value; both give DBNull.
            if (value == null || value == "NULL") return DBNull.Value;
            var culture = CultureInfo.InvariantCulture;
            switch (type)
            {
                // Parsing throws on text that does not fit the type, such as "3000000000" for
                // DbInt, which overflows Int32.
                case DbColumnTypes.DbInt: return int.Parse(value, culture);
                case DbColumnTypes.DbBigInt: return long.Parse(value, culture);
                // NumberStyles.Float accepts a sign, a decimal point and an exponent, so "1.5E3"
                // gives 1500.
                case DbColumnTypes.DbNumeric: return decimal.Parse(value, NumberStyles.Float, culture);
                // Any text other than 1 or true (in any case) gives false, including 0 and yes.
                case DbColumnTypes.DbBool: return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
                case DbColumnTypes.DbDate:
                case DbColumnTypes.DbDateTime:
                // Date, DateTime and TimeStamp all become a DateTime.
                case DbColumnTypes.DbTimeStamp: return DateTime.Parse(value, culture);
                case DbColumnTypes.DbTime: return TimeSpan.Parse(value, culture);
                case DbColumnTypes.DbBinary: return Convert.FromHexString(value);
                // Text and all other types stay strings.
                default: return value;
            }
        }

        public virtual string FunctionSubstring(string value, int startindex, int length)
        {
            // Example: ("name", 2, 3) gives SUBSTR(name,2,3). The value is inserted as it is, so
            // it can be a column name or an expression.
            return "SUBSTR(" + value + "," + startindex + "," + length + ")";
        }

        /// <summary>
        /// Builds catalog.schema.name from the parts that are set.
        /// </summary>
        protected virtual string QualifiedName(string catalog, string schema, string name)
        {
            // Empty parts are dropped before quoting, so (null, dbo, t) gives [dbo].[t].
            var parts = new[] { catalog, schema }.Where(part => !string.IsNullOrEmpty(part)).Select(Enquote).ToList();
            parts.Add(Enquote(name));
            return string.Join(".", parts);
        }

        /// <summary>
        /// An empty filter adds nothing; any other filter is inserted after WHERE as it is.
        /// </summary>
        private static string Where(string filter) { return string.IsNullOrEmpty(filter) ? "" : " WHERE " + filter; }
        #endregion

        #region rows
        /// <summary>
        /// "INSERT INTO table (columns) VALUES (...), (...)" (or REPLACE) with a VALUES list per row;
        /// the column names come from the first row.
        /// </summary>
        private string RowsStatement(string verb, string quotedTable, IList<DbColumnValues> rows, Dictionary<string, DbColumnInfo> info)
        {
            // Every row must have the first row's columns in the same order, because each VALUES
            // list follows its own row's Columns. Example: two rows with columns a and b give
            // INSERT INTO t ([a],[b]) VALUES (?, ?), (?, ?) and bind p_0_0, p_1_0, p_0_1 and
            // p_1_1.
            return verb + " INTO " + quotedTable + " (" + GetSqlColumnString(rows[0].Columns) + ") VALUES " +
                   string.Join(", ", rows.Select((row, rowNo) => "(" + GetSqlValueString(row, rowNo, info) + ")"));
        }

        private string UpdateStatement(string quotedTable, DbColumnValues values, string filter)
        {
            // The SET parameters are already bound when this returns; the filter is raw text.
            return "UPDATE " + quotedTable + " SET " + GetSqlUpdateString(values) + Where(filter);
        }

        public virtual string GetInsertIntoQuery(string tableName, DbColumnValues values)
        {
            // Only builds the statement. The parameters stay on _command until the statement is
            // run or ClearComplexCommandTextInDatabaseBase is called.
            return RowsStatement("INSERT", Enquote(tableName), new[] { values }, null);
        }

        public virtual string GetInsertIntoQuery(string tableName, IEnumerable<DbColumnValues> valuesCollection, Dictionary<string, DbColumnInfo> info = null)
        {
            var rows = valuesCollection.ToList();
            // An empty collection gives an empty string and binds nothing.
            return rows.Count == 0 ? string.Empty : RowsStatement("INSERT", Enquote(tableName), rows, info);
        }

        public virtual string GetUpdateQuery(string tableName, DbColumnValues values, string filter)
        {
            return UpdateStatement(Enquote(tableName), values, filter);
        }

        /// <summary>
        /// Empties the text and parameters a Get...Query call left on the shared command.
        /// </summary>
        public virtual void ClearComplexCommandTextInDatabaseBase()
        {
            _command.CommandText = string.Empty;
            _command.Parameters.Clear();
        }

        /// <summary>
        /// Runs a row statement whose values are bound on _command; a statement that fails is kept
        /// in SqlQueryList before the error goes on. The parameters are cleared afterwards.
        /// </summary>
        internal int ExecuteRowStatement(string sql)
        {
            try
            {
                return ExecuteNonQuery(sql);
            }
            catch (Exception)
            {
                // The statement text is recorded only on failure, and throw; rethrows the original
                // exception with its stack trace.
                SqlQueryList.Add(sql);
                throw;
            }
            finally
            {
                // Cleared in finally after success and failure alike, so the next statement starts
                // with no leftover parameters.
                _command.Parameters.Clear();
            }
        }

        public virtual void InsertInto(string tableName, DbColumnValues values)
        {
            ExecuteRowStatement(GetInsertIntoQuery(tableName, values));
        }

        public virtual void InsertInto(string dbName, string tableName, DbColumnValues values)
        {
            ExecuteRowStatement(RowsStatement("INSERT", Enquote(dbName, tableName), new[] { values }, null));
        }

        public virtual void InsertInto(string tableName, IEnumerable<DbColumnValues> values, Dictionary<string, DbColumnInfo> info = null)
        {
            // An empty database name makes Enquote quote the table name alone.
            InsertInto(string.Empty, tableName, values, info);
        }

        /// <summary>
        /// All rows go in one statement; an empty collection runs nothing.
        /// </summary>
        public virtual void InsertInto(string dbName, string tableName, IEnumerable<DbColumnValues> values, Dictionary<string, DbColumnInfo> info = null)
        {
            var rows = values.ToList();
            // Returning early keeps RowsStatement from reading rows[0] of an empty list.
            if (rows.Count == 0) return;
            ExecuteRowStatement(RowsStatement("INSERT", Enquote(dbName, tableName), rows, info));
        }

        public virtual void ReplaceInto(string tableName, DbColumnValues values)
        {
            ReplaceInto(string.Empty, tableName, values);
        }

        public virtual void ReplaceInto(string dbName, string tableName, DbColumnValues values)
        {
            // Uses the same layout as INSERT, with REPLACE as the verb.
            ExecuteRowStatement(RowsStatement("REPLACE", Enquote(dbName, tableName), new[] { values }, null));
        }

        public virtual void Update(string tableName, DbColumnValues values, string filter)
        {
            ExecuteRowStatement(GetUpdateQuery(tableName, values, filter));
        }

        public virtual void Update(string dbName, string tableName, DbColumnValues values, string filter)
        {
            ExecuteRowStatement(UpdateStatement(Enquote(dbName, tableName), values, filter));
        }

        public virtual void Delete(string tableName, DbColumnValues values)
        {
            Delete(string.Empty, tableName, values);
        }

        /// <summary>
        /// Deletes the rows whose columns equal all the given values.
        /// </summary>
        public virtual void Delete(string dbName, string tableName, DbColumnValues values)
        {
            int paramCount = 0;
            var conditions = new List<string>();
            for (int i = 0; i < values.Columns.Count; i++)
            {
                object value = values[values.Columns[i]];
                // A null value is tested with IS NULL because = NULL never matches; other values
                // are bound as p_i. Example: a=1 and b=null give WHERE [a]=? AND [b] IS NULL.
                conditions.Add(Enquote(values.Columns[i]) + (value == null || value is DBNull ? " IS NULL" : "=" + GetValueString("p_" + i, value, ref paramCount, null, values.Columns[i])));
            }
            // With no columns the condition list is empty, Where adds nothing, and every row of
            // the table is deleted.
            ExecuteRowStatement("DELETE FROM " + Enquote(dbName, tableName) + Where(string.Join(" AND ", conditions)));
        }

        public virtual void Delete(string tableName, string filter)
        {
            // The filter is raw SQL; an empty one deletes every row.
            ExecuteRowStatement("DELETE FROM " + Enquote(tableName) + Where(filter));
        }

        public virtual void Delete(string dbName, string tableName, string filter)
        {
            ExecuteRowStatement("DELETE FROM " + Enquote(dbName, tableName) + Where(filter));
        }

        /// <summary>
        /// Works only right after the insert on the same connection (engines override it).
        /// </summary>
        public virtual int GetLastInsertId() { return Convert.ToInt32(ExecuteScalar("SELECT @@IDENTITY")); }
        #endregion

        #region databases and tables
        /// <summary>
        /// Changes the current database of the shared connection, which must be open.
        /// </summary>
        public virtual void ChangeDatabase(string dbName) { _command.Connection.ChangeDatabase(dbName); }
        public virtual void CreateDatabase(string dbName) { ExecuteNonQuery("CREATE DATABASE " + Enquote(dbName)); }
        /// <summary>
        /// Checks through GetSchemaList, so the name comparison ignores case.
        /// </summary>
        public virtual void CreateDatabaseIfNotExists(string dbName) { if (!DatabaseExists(dbName)) CreateDatabase(dbName); }
        public virtual void DropDatabase(string dbName) { ExecuteNonQuery("DROP DATABASE " + Enquote(dbName)); }
        public virtual void DropDatabaseIfExists(string dbName) { if (DatabaseExists(dbName)) DropDatabase(dbName); }

        public virtual bool DatabaseExists(string dbName)
        {
            return GetSchemaList().Contains(dbName, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The catalogs that hold the connection's tables; over ODBC every catalog, also one without
        /// tables (SQLTables lists them for the catalog "%" with empty schema and table names).
        /// </summary>
        public virtual List<string> GetSchemaList()
        {
            var tables = _command.Connection is OdbcConnection ? _command.Connection.GetSchema("Tables", new[] { "%", "", "" }) : _command.Connection.GetSchema("Tables");
            // Column 0 is read as the catalog name; null entries are skipped and duplicates
            // removed.
            return tables.Rows.Cast<DataRow>()
                .Where(row => !(row[0] is DBNull)).Select(row => row[0].ToString()).Distinct().ToList();
        }

        public virtual void DropTable(string tableName) { ExecuteNonQuery("DROP TABLE " + Enquote(tableName)); }
        public virtual void DropTable(string dbName, string tableName) { ExecuteNonQuery("DROP TABLE " + Enquote(dbName, tableName)); }
        /// <summary>
        /// TableExists ignores case, so a table whose name differs only in case counts as existing.
        /// </summary>
        public virtual void DropTableIfExists(string tableName) { if (TableExists(tableName)) DropTable(tableName); }
        public virtual void DropTableIfExists(string dbName, string tableName) { if (TableExists(dbName, tableName)) DropTable(dbName, tableName); }

        /// <summary>
        /// Deletes every row but keeps the table.
        /// </summary>
        public virtual void ClearTable(string tableName) { ExecuteNonQuery("DELETE FROM " + Enquote(tableName)); }
        public virtual void ClearTable(string dbName, string tableName) { ExecuteNonQuery("DELETE FROM " + Enquote(dbName, tableName)); }

        public virtual void RenameTable(string tableName, string newName)
        {
            ExecuteNonQuery("ALTER TABLE " + Enquote(tableName) + " RENAME TO " + Enquote(newName));
        }

        public virtual void RenameTable(string dbName, string tableName, string newName)
        {
            // The new name stays in the same database, so (db, a, b) renames [db].[a] to [db].[b].
            ExecuteNonQuery("ALTER TABLE " + Enquote(dbName, tableName) + " RENAME TO " + Enquote(dbName, newName));
        }

        public virtual void RenameColumn(string tableName, string oldName, string newName)
        {
            ExecuteNonQuery("ALTER TABLE " + Enquote(tableName) + " RENAME COLUMN " + Enquote(oldName) + " TO " + Enquote(newName));
        }

        /// <summary>
        /// Copies the columns only; no row matches 1=0.
        /// </summary>
        public virtual void CopyTableStructure(string tableName, string newName)
        {
            ExecuteNonQuery("CREATE TABLE " + Enquote(newName) + " AS SELECT * FROM " + Enquote(tableName) + " WHERE 1=0");
        }

        public virtual void CopyTableStructure(string dbName, string tableName, string newName)
        {
            CopyTableStructure(dbName, tableName, dbName, newName);
        }

        public virtual void CopyTableStructure(string dbName, string tableName, string newDbName, string newName)
        {
            ExecuteNonQuery("CREATE TABLE " + Enquote(newDbName, newName) + " AS SELECT * FROM " + Enquote(dbName, tableName) + " WHERE 1=0");
        }

        /// <summary>
        /// Returns the statement without running it; selection is inserted as raw SQL.
        /// </summary>
        public virtual string PrepareCreateFromSelect(string dbNameFrom, string tableNameFrom, string selection, string dbNameCreate, string tableNameCreate)
        {
            return "CREATE TABLE " + Enquote(dbNameCreate, tableNameCreate) + " AS SELECT " + selection + " FROM " + Enquote(dbNameFrom, tableNameFrom);
        }

        public virtual void CreateTable(string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
        {
            ExecuteNonQuery("CREATE TABLE " + Enquote(tableName) + " " + CreateTableFields(fields));
        }

        public virtual void CreateTable(string database, string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
        {
            ExecuteNonQuery("CREATE TABLE " + Enquote(database, tableName) + " " + CreateTableFields(fields));
        }

        /// <summary>
        /// Asks TableExists first instead of using IF NOT EXISTS, which not every engine knows.
        /// </summary>
        public virtual void CreateTableIfNotExists(string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
        {
            if (!TableExists(tableName)) CreateTable(tableName, fields, engine);
        }

        public virtual void CreateTableIfNotExists(string database, string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
        {
            if (!TableExists(database, tableName)) CreateTable(database, tableName, fields, engine);
        }

        private string CreateTableFields(IEnumerable<DbColumnInfo> fields)
        {
            var list = fields.ToList();
            var parts = list.Select(CreateTableField).ToList();
            // Key columns are taken in the order of fields, so fields id and year both marked as
            // primary give PRIMARY KEY ([id],[year]).
            var keys = list.Where(field => field.IsPrimaryKey).Select(field => Enquote(field.Name)).ToList();
            // Without primary-key columns, no key clause is added.
            if (keys.Count > 0) parts.Add("PRIMARY KEY (" + string.Join(",", keys) + ")");
            return "(" + string.Join(",", parts) + ")";
        }

        /// <summary>
        /// Column definition in standard SQL types.
        /// </summary>
        private string CreateTableField(DbColumnInfo field)
        {
            string type;
            switch (field.Type)
            {
                case DbColumnTypes.DbInt: type = "INTEGER"; break;
                case DbColumnTypes.DbBigInt: type = "BIGINT"; break;
                case DbColumnTypes.DbBool: type = "SMALLINT"; break;
                // MaxLength serves as the precision here, so MaxLength 18 and NumericScale 2 give
                // NUMERIC(18,2).
                case DbColumnTypes.DbNumeric: type = "NUMERIC(" + field.MaxLength + "," + field.NumericScale + ")"; break;
                case DbColumnTypes.DbDate: type = "DATE"; break;
                case DbColumnTypes.DbTime: type = "TIME"; break;
                case DbColumnTypes.DbDateTime:
                case DbColumnTypes.DbTimeStamp: type = "TIMESTAMP"; break;
                case DbColumnTypes.DbBinary: type = "BLOB"; break;
                case DbColumnTypes.DbLongText:
                case DbColumnTypes.DbXML: type = "TEXT"; break;
                // Text and every type not listed become VARCHAR, 255 long when MaxLength is 0 or
                // less.
                default: type = "VARCHAR(" + (field.MaxLength > 0 ? field.MaxLength : 255) + ")"; break;
            }
            // DefaultValue is written raw, so a string default must carry its own quotes.
            return Enquote(field.Name) + " " + type + (field.AllowDBNull ? " NULL" : " NOT NULL") +
                   (field.HasDefaultValue ? " DEFAULT " + field.DefaultValue : "");
        }

        public virtual void ModifyColumn(string tableName, string columnName, DbColumnInfo columnInfo)
        {
            // The generated definition names the column by columnInfo.Name.
            ExecuteNonQuery("ALTER TABLE " + Enquote(tableName) + " ALTER COLUMN " + CreateTableField(columnInfo));
        }

        public virtual void AddAutoIncrementPrimaryColumn(string tableName, string columnName)
        {
            // Standard SQL identity syntax: the database generates the column's values, and the
            // column becomes the primary key.
            ExecuteNonQuery("ALTER TABLE " + Enquote(tableName) + " ADD " + Enquote(columnName) + " INTEGER GENERATED ALWAYS AS IDENTITY PRIMARY KEY");
        }

        public virtual void AddAutoIncrementPrimaryColumn(string dbName, string tableName, string columnName)
        {
            ExecuteNonQuery("ALTER TABLE " + Enquote(dbName, tableName) + " ADD " + Enquote(columnName) + " INTEGER GENERATED ALWAYS AS IDENTITY PRIMARY KEY");
        }
        #endregion

        #region indexes
        public virtual void CreateIndex(string tableName, string indexName, IEnumerable<string> columns)
        {
            // An indexLength of 0 indexes whole columns.
            CreateIndex(tableName, indexName, columns, 0);
        }

        /// <summary>
        /// An indexLength above 0 indexes that many leading characters of each column.
        /// </summary>
        public virtual void CreateIndex(string tableName, string indexName, IEnumerable<string> columns, int indexLength)
        {
            // Example: (t, ix, [a, b], 10) gives CREATE INDEX [ix] ON [t] ([a](10),[b](10)).
            ExecuteNonQuery("CREATE INDEX " + Enquote(indexName) + " ON " + Enquote(tableName) + " (" +
                            string.Join(",", columns.Select(column => Enquote(column) + (indexLength > 0 ? "(" + indexLength + ")" : ""))) + ")");
        }

        public virtual void CreateIndex(string dbName, string tableName, string indexName, IEnumerable<string> columns)
        {
            ExecuteNonQuery("CREATE INDEX " + Enquote(indexName) + " ON " + Enquote(dbName, tableName) + " (" + string.Join(",", columns.Select(Enquote)) + ")");
        }

        /// <summary>
        /// The indexes of a table with their columns in lower case, from the connection's schema
        /// ("IndexColumns" where the provider has it, else "Indexes", which ODBC and OLE DB list per
        /// column). The database name is the first restriction, the table name the third, but the
        /// fourth in Oracle's IndexColumns (owner, index name, table owner, table name) and the fifth
        /// in OLE DB's INDEXES (catalog, schema, index name, type, table name).
        /// </summary>
        private Dictionary<string, List<string>> GetIndexColumns(string dbName, string tableName)
        {
            var connection = _command.Connection;
            // Asks the provider's MetaDataCollections whether it offers IndexColumns, which has
            // one row per index column.
            bool hasIndexColumns = connection.GetSchema("MetaDataCollections").Rows.Cast<DataRow>().Any(row => "IndexColumns".Equals(row[0]));
            // The array length puts the table name where each provider expects it: 5 entries for
            // OLE DB, 4 for Oracle, 3 otherwise. Entries left null restrict nothing.
            var restrictions = new string[connection is OleDbConnection ? 5 : connection is OracleConnection ? 4 : 3];
            // An empty database name becomes null, so it restricts nothing.
            restrictions[0] = string.IsNullOrEmpty(dbName) ? null : dbName;
            restrictions[restrictions.Length - 1] = tableName;
            var schema = connection.GetSchema(hasIndexColumns ? "IndexColumns" : "Indexes", restrictions);
            var result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            // Some providers name this column CONSTRAINT_NAME instead of INDEX_NAME.
            string indexColumn = schema.Columns.Contains("INDEX_NAME") ? "INDEX_NAME" : "CONSTRAINT_NAME";
            foreach (DataRow row in schema.Rows)
            {
                // Rows without an index name or a column name are skipped.
                if (row[indexColumn] is DBNull || row["COLUMN_NAME"] is DBNull) continue;
                string name = row[indexColumn].ToString();
                if (!result.ContainsKey(name)) result[name] = new List<string>();
                // Column names are lowered so that IsIndexExisting compares them without case; the
                // dictionary's comparer groups index names without case too.
                result[name].Add(row["COLUMN_NAME"].ToString().ToLower());
            }
            return result;
        }

        /// <summary>
        /// A null database name leaves the first restriction unset.
        /// </summary>
        public virtual string[] GetIndexNames(string tableName) { return GetIndexNames(null, tableName); }
        public virtual string[] GetIndexNames(string dbName, string tableName) { return GetIndexColumns(dbName, tableName).Keys.ToArray(); }

        public virtual bool IsIndexExisting(string table, List<string> columns) { return IsIndexExisting(null, table, columns); }

        /// <summary>
        /// True when one index covers exactly the given columns, in any order and case.
        /// </summary>
        public virtual bool IsIndexExisting(string database, string table, List<string> columns)
        {
            var wanted = columns.Select(column => column.ToLower()).ToList();
            // Containment checked both ways makes the sets equal, so wanted [A, b] matches an
            // index on (b, a) but not one on (a, b, c).
            return GetIndexColumns(database, table).Values.Any(index => index.All(wanted.Contains) && wanted.All(index.Contains));
        }
        #endregion

        #region introspection
        /// <summary>
        /// Names from the connection's "Tables" schema (column 2); with a database name only those
        /// of that catalog or of none. Used by TableExists so that it never calls the engines' overrides.
        /// </summary>
        private List<string> GetSchemaTableNames(string dbName)
        {
            // Column 0 is the catalog and column 2 the table name. A row with no catalog is kept
            // for every database name, so such a table counts in each database.
            return _command.Connection.GetSchema("Tables").Rows.Cast<DataRow>()
                .Where(row => !(row[2] is DBNull) && (string.IsNullOrEmpty(dbName) || string.IsNullOrEmpty(row[0] as string) || dbName.Equals(row[0] as string, StringComparison.OrdinalIgnoreCase)))
                .Select(row => row[2].ToString()).Distinct().ToList();
        }

        /// <summary>
        /// Without a name, DbConfig.DbName chooses the catalog.
        /// </summary>
        public virtual List<string> GetTableList() { return GetTableList(DbConfig.DbName); }
        public virtual List<string> GetTableList(string dbName) { return GetSchemaTableNames(dbName); }

        public virtual bool TableExists(string tableName)
        {
            // A null database name includes the tables of every catalog.
            return GetSchemaTableNames(null).Contains(tableName, StringComparer.OrdinalIgnoreCase);
        }

        public virtual bool TableExists(string dbName, string tableName)
        {
            return GetSchemaTableNames(dbName).Contains(tableName, StringComparer.OrdinalIgnoreCase);
        }

        public virtual List<string> GetProcedures(string dbName) { return GetSchemaProcedureNames(dbName); }

        /// <summary>
        /// Procedure names from the connection's "Procedures" schema (column 2, Oracle's
        /// OBJECT_NAME). Used by ProcedureExists so that it never calls the engines' overrides.
        /// </summary>
        private List<string> GetSchemaProcedureNames(string dbName)
        {
            // The database name is passed as the first restriction of the Procedures collection.
            var procedures = string.IsNullOrEmpty(dbName) ? _command.Connection.GetSchema("Procedures") : _command.Connection.GetSchema("Procedures", new[] { dbName });
            // Oracle's collection names the column OBJECT_NAME; otherwise column 2 is taken as the
            // procedure name.
            int name = procedures.Columns.Contains("OBJECT_NAME") ? procedures.Columns.IndexOf("OBJECT_NAME") : 2;
            return procedures.Rows.Cast<DataRow>().Where(row => !(row[name] is DBNull)).Select(row => row[name].ToString()).ToList();
        }

        public virtual bool ProcedureExists(string procedureName)
        {
            return GetSchemaProcedureNames(null).Contains(procedureName, StringComparer.OrdinalIgnoreCase);
        }

        public virtual bool ProcedureExists(string dbName, string procedureName)
        {
            return GetSchemaProcedureNames(dbName).Contains(procedureName, StringComparer.OrdinalIgnoreCase);
        }

        public virtual void DropProcedureIfExists(string procedureName)
        {
            // Checks first because a plain DROP PROCEDURE fails when the procedure does not exist.
            if (ProcedureExists(procedureName)) ExecuteNonQuery("DROP PROCEDURE " + Enquote(procedureName));
        }

        public virtual void DropProcedureIfExists(string dbName, string procedureName)
        {
            if (ProcedureExists(dbName, procedureName)) ExecuteNonQuery("DROP PROCEDURE " + Enquote(dbName, procedureName));
        }

        /// <summary>
        /// The body from INFORMATION_SCHEMA.ROUTINES.
        /// </summary>
        public virtual string GetProcedureDefinition(string dbName, string procedureName)
        {
            int paramCount = 0;
            try
            {
                // Both names are bound as parameters p_0 and p_1 instead of being written into the
                // SQL; a null dbName is written inline as NULL, and ROUTINE_SCHEMA = NULL matches
                // no row.
                string sql = "SELECT ROUTINE_DEFINITION FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_SCHEMA = " + GetValueString("p_0", dbName, ref paramCount) +
                             " AND ROUTINE_NAME = " + GetValueString("p_1", procedureName, ref paramCount);
                // Convert.ToString turns both a missing row (null) and DBNull into an empty
                // string.
                return Convert.ToString(ExecuteScalar(sql));
            }
            finally
            {
                // Cleared in finally so that p_0 and p_1 do not carry over into the next
                // statement.
                _command.Parameters.Clear();
            }
        }

        public virtual List<string> GetColumnNames(string tableName) { return GetColumnNames(DbConfig.DbName, tableName); }

        public virtual List<string> GetColumnNames(string dbName, string tableName)
        {
            // The names come from the reader's schema table through GetColumnInfosOf.
            return GetColumnInfosOf(Enquote(dbName, tableName)).Select(column => column.Name).ToList();
        }

        /// <summary>
        /// Uses the DbConfig's database, as GetColumnNames(tableName) does.
        /// </summary>
        public virtual int GetColumnCount(string tableName) { return GetColumnNames(tableName).Count; }

        public virtual List<DbColumnInfo> GetColumnInfos(string tableName) { return GetColumnInfos(DbConfig.DbName, tableName); }

        public virtual List<DbColumnInfo> GetColumnInfos(string dbName, string tableName) { return GetColumnInfosOf(Enquote(dbName, tableName)); }

        /// <summary>
        /// Reads the column descriptions of a table from the schema of an empty result; positions
        /// count from 1, as the engines' do.
        /// </summary>
        private List<DbColumnInfo> GetColumnInfosOf(string enquotedTable)
        {
            var result = new List<DbColumnInfo>();
            // SchemaOnly returns no rows, and KeyInfo adds the key and auto-increment flags to the
            // schema table.
            using (IDataReader reader = ExecuteReader("SELECT * FROM " + enquotedTable, CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
            {
                DataTable schema = reader.GetSchemaTable();
                foreach (DataRow row in schema.Rows)
                {
                    // A flag counts only when the schema has that column and the value is true; a
                    // missing column or DBNull gives false.
                    bool Flag(string name) => schema.Columns.Contains(name) && row[name] is bool value && value;
                    // AllowDBNull defaults to true when the provider does not report it.
                    // ColumnOrdinal counts from 0, so column 0 gets position 1.
                    var column = new DbColumnInfo
                    {
                        Name = row["ColumnName"].ToString(),
                        Type = ToColumnType(row["DataType"] as Type),
                        MaxLength = row["ColumnSize"] is DBNull ? 0 : Convert.ToInt32(row["ColumnSize"]),
                        NumericScale = row["NumericScale"] is DBNull ? 0 : Convert.ToInt32(row["NumericScale"]),
                        AllowDBNull = !schema.Columns.Contains("AllowDBNull") || !(row["AllowDBNull"] is bool allow) || allow,
                        IsPrimaryKey = Flag("IsKey"),
                        AutoIncrement = Flag("IsAutoIncrement"),
                        IsIdentity = Flag("IsIdentity"),
                        OrdinalPosition = Convert.ToInt32(row["ColumnOrdinal"]) + 1,
                    };
                    // GetDataTypeName takes the 0-based ordinal, hence the minus one; it gives the
                    // provider's own type name.
                    column.OriginalType = reader.GetDataTypeName(column.OrdinalPosition - 1);
                    result.Add(column);
                }
            }
            return result;
        }

        private static DbColumnTypes ToColumnType(Type type)
        {
            // Type.GetTypeCode(null) is Empty, so a missing DataType falls through to DbUnknown.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.String:
                case TypeCode.Char: return DbColumnTypes.DbText;
                case TypeCode.Boolean: return DbColumnTypes.DbBool;
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32: return DbColumnTypes.DbInt;
                // UInt32 can exceed the Int32 range, so it maps to BigInt along with the 64-bit
                // types.
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64: return DbColumnTypes.DbBigInt;
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal: return DbColumnTypes.DbNumeric;
                case TypeCode.DateTime: return DbColumnTypes.DbDateTime;
            }
            // TimeSpan and byte[] have TypeCode Object, so they are checked after the switch.
            if (type == typeof(TimeSpan)) return DbColumnTypes.DbTime;
            if (type == typeof(byte[])) return DbColumnTypes.DbBinary;
            return DbColumnTypes.DbUnknown;
        }

        /// <summary>
        /// The tables of the connection's "Tables" schema: catalog, schema, name, type and
        /// description, the columns around TABLE_NAME (Oracle's has no catalog: OWNER, TABLE_NAME, TYPE).
        /// </summary>
        public virtual IEnumerable<DbTableInfo> GetTableInfos()
        {
            var tables = _command.Connection.GetSchema("Tables");
            // The other fields are read at fixed offsets around TABLE_NAME: with TABLE_NAME at
            // index 2, the catalog is at 0, the schema at 1, the type at 3 and the description at
            // 4.
            int name = tables.Columns.IndexOf("TABLE_NAME");
            // An offset outside the columns gives null. In Oracle's layout TABLE_NAME is at 1, so
            // the catalog index is -1 and gives null, OWNER at 0 becomes the schema, and the
            // description index 3 gives null.
            string Text(DataRow row, int i) => i < 0 || i >= tables.Columns.Count || row[i] is DBNull ? null : row[i].ToString();
            return tables.Rows.Cast<DataRow>()
                .Select(row => new DbTableInfo(Text(row, name - 2), Text(row, name - 1), Text(row, name), Text(row, name + 1), Text(row, name + 2), ""))
                .ToList();
        }

        public virtual void AddColumnInfos(DbTableInfo table)
        {
            // Reads the columns through the catalog- and schema-qualified name and appends them to
            // any columns the table already has.
            table.Columns.AddRange(GetColumnInfosOf(QualifiedName(table.Catalog, table.Schema, table.Name)));
        }

        /// <summary>
        /// SELECT of the given columns (null: the table's columns) followed by the table's raw
        /// Filter, which carries its own WHERE.
        /// </summary>
        public virtual IDataReader GetTextReaderFromTable(DbTableInfo tableInfo, List<DbColumnInfo> columns = null)
        {
            // Only the column names are used, each one quoted.
            var names = (columns ?? tableInfo.Columns).Select(column => Enquote(column.Name));
            // Filter is appended raw after a space, so it must start with WHERE or be empty.
            return ExecuteReader("SELECT " + string.Join(",", names) + " FROM " + QualifiedName(tableInfo.Catalog, tableInfo.Schema, tableInfo.Name) + " " + tableInfo.Filter);
        }

        public virtual IDataReader GetReaderForTable(string tableName, string filter = "")
        {
            return ExecuteReader("SELECT * FROM " + Enquote(tableName) + Where(filter));
        }

        public virtual IDataReader GetReaderForTable(string dbName, string tableName, string filter = "")
        {
            return ExecuteReader("SELECT * FROM " + Enquote(dbName, tableName) + Where(filter));
        }

        public virtual IDataReader GetTextReaderForTable(string tableName, List<string> columnNames, string filter = "")
        {
            return ExecuteReader("SELECT " + GetSqlColumnString(columnNames) + " FROM " + Enquote(tableName) + Where(filter));
        }

        public virtual IDataReader GetTextReaderForTable(string dbName, string tableName, List<string> columnNames, string filter = "")
        {
            return ExecuteReader("SELECT " + GetSqlColumnString(columnNames) + " FROM " + Enquote(dbName, tableName) + Where(filter));
        }

        /// <summary>
        /// Convert.ToInt64 accepts whichever integer type the provider returns for COUNT(*).
        /// </summary>
        public virtual long CountTable(string tableName) { return Convert.ToInt64(ExecuteScalar("SELECT COUNT(*) FROM " + Enquote(tableName))); }
        public virtual long CountTable(string dbName, string tableName) { return Convert.ToInt64(ExecuteScalar("SELECT COUNT(*) FROM " + Enquote(dbName, tableName))); }

        public virtual long CountTableWithFilter(string schema, string catalog, string name, string filter)
        {
            // The schema parameter comes before catalog here, while QualifiedName takes catalog
            // first. Example: (dbo, sales, t, "x>1") gives SELECT COUNT(*) FROM [sales].[dbo].[t]
            // WHERE x>1.
            return Convert.ToInt64(ExecuteScalar("SELECT COUNT(*) FROM " + QualifiedName(catalog, schema, name) + Where(filter)));
        }

        public virtual long CountTableWithFilter(string dbName, string tableName, string filter)
        {
            return Convert.ToInt64(ExecuteScalar("SELECT COUNT(*) FROM " + Enquote(dbName, tableName) + Where(filter)));
        }

        public virtual long CountDistinctedTableWithFilter(string dbName, string tableName, List<string> columnsForDistinct, string filter)
        {
            // Counts the distinct combinations of the given columns among the filtered rows, so
            // the rows (1,a), (1,a), (2,b) give 2.
            return Convert.ToInt64(ExecuteScalar("SELECT COUNT(*) FROM (SELECT DISTINCT " + GetSqlColumnString(columnsForDistinct) + " FROM " +
                                                 Enquote(dbName, tableName) + Where(filter) + ") distinct_rows"));
        }
        #endregion

        #region csv
        /// <summary>
        /// Reads the file, skips IgnoreLines lines and inserts each line into the existing table:
        /// fields split at FieldSeperator, unwrapped from OptionallyEnclosedBy (doubled inside),
        /// named by CsvColumns or the table's columns, plus CompanyIDfield when a value is given.
        /// </summary>
        public virtual void LoadCSVData(CsvInformation info)
        {
            // Without CsvColumns, the fields follow the order of the table's columns.
            var columns = info.CsvColumns ?? GetColumnNames(info.Database, info.TableName);
            // The whole file is read at once, and the encoding name defaults to utf-8.
            string text = File.ReadAllText(info.FileName, Encoding.GetEncoding(info.Encoding ?? "utf-8"));
            var rows = new List<DbColumnValues>();
            // IgnoreLines counts parsed records, not physical lines, so a header with a line break
            // inside an enclosure counts as one.
            foreach (var fields in SplitCsv(text, info).Skip(info.IgnoreLines))
            {
                // A record with a single empty field, as a blank line gives, is skipped.
                if (fields.Count == 1 && fields[0].Length == 0) continue;
                var row = new DbColumnValues();
                // Fields beyond the known columns are dropped, and missing fields leave their
                // columns out of the row; every value is inserted as a string.
                for (int i = 0; i < fields.Count && i < columns.Count; i++) row[columns[i]] = fields[i];
                // The value goes into the named column of every row after the CSV fields, so it
                // replaces a field of the same column.
                if (!string.IsNullOrEmpty(info.CompanyIDValue)) row[info.CompanyIDfield] = info.CompanyIDValue;
                rows.Add(row);
            }
            // All rows go into one INSERT with one bound parameter per value; a file with no
            // records inserts nothing.
            InsertInto(info.Database, info.TableName, rows);
        }

        private static IEnumerable<List<string>> SplitCsv(string text, CsvInformation info)
        {
            // An empty enclosure setting turns quoting off.
            string enclose = string.IsNullOrEmpty(info.OptionallyEnclosedBy) ? null : info.OptionallyEnclosedBy;
            var fields = new List<string>();
            var field = new StringBuilder();
            bool enclosed = false;
            for (int i = 0; i < text.Length;)
            {
                // The enclosure is checked before the separators, so a separator inside an
                // enclosed part is kept as text.
                if (enclose != null && string.CompareOrdinal(text, i, enclose, 0, enclose.Length) == 0)
                {
                    // A doubled enclosure inside an enclosed field stands for one character.
                    if (enclosed && string.CompareOrdinal(text, i + enclose.Length, enclose, 0, enclose.Length) == 0)
                    {
                        // Example with ": in "a""b" the doubled quote adds a single ", so the
                        // field becomes a"b.
                        field.Append(enclose);
                        i += 2 * enclose.Length;
                    }
                    else
                    {
                        // An enclosure that is not doubled opens or closes the enclosed part and
                        // is not kept; it may appear anywhere in a field.
                        enclosed = !enclosed;
                        i += enclose.Length;
                    }
                }
                else if (!enclosed && string.CompareOrdinal(text, i, info.FieldSeperator, 0, info.FieldSeperator.Length) == 0)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                    i += info.FieldSeperator.Length;
                }
                else if (!enclosed && string.CompareOrdinal(text, i, info.LineSeperator, 0, info.LineSeperator.Length) == 0)
                {
                    // A line separator ends both the last field and the record; inside an enclosed
                    // part it is kept as text.
                    fields.Add(field.ToString());
                    field.Clear();
                    yield return fields;
                    fields = new List<string>();
                    i += info.LineSeperator.Length;
                }
                else
                {
                    field.Append(text[i++]);
                }
            }
            // Text without a final line separator still yields its last record, while a trailing
            // separator yields nothing more.
            if (field.Length > 0 || fields.Count > 0)
            {
                fields.Add(field.ToString());
                yield return fields;
            }
        }
        #endregion

        #region application tables
        // These copy the application's own tables (values_gaap, values_gcd, rights, documents),
        // whose SQL each engine writes itself; an unknown ODBC source has no such tables.
        public virtual void CopyValuesTree(int oldDocId, int newDocId) { throw new NotSupportedException("CopyValuesTree is not available for " + DbConfig.DbType); }
        /// <summary>
        /// Like CopyValuesTree, this throws NotSupportedException in the base class, naming the
        /// DbType.
        /// </summary>
        public virtual void CopyRights(int level, int oldId, int newId) { throw new NotSupportedException("CopyRights is not available for " + DbConfig.DbType); }
        public virtual void UpdateFinancialYear(int financialYearId, int newDocId) { throw new NotSupportedException("UpdateFinancialYear is not available for " + DbConfig.DbType); }
        #endregion

        #region IDisposable
        /// <summary>
        /// Closes and releases the connection, then raises Disposed.
        /// </summary>
        public virtual void Dispose()
        {
            // When no command was ever created there is nothing to release, but the event is still
            // unhooked and Disposed still raised.
            if (_command != null)
            {
                Close();
                // The connection is disposed separately, because disposing a command does not
                // dispose its connection.
                _command.Connection?.Dispose();
                _command.Dispose();
            }
            // Unhooking keeps a longer-lived DbConfig from holding this instance and from touching
            // the disposed connection.
            DbConfig.PropertyChanged -= DbConfig_PropertyChanged;
            // Raised last, after the connection has been closed and released.
            Disposed?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
