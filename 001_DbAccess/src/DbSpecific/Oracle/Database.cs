/*
 * Implements the Oracle dialect of DatabaseBase by building Oracle SQL text and running it through
 * the inherited `_command`, which nearly every method changes (CommandText, Parameters,
 * BindByName) and clears. Values become either inline literals or named OracleParameters that
 * GetValueString adds to `_command.Parameters`. The SQL builders must therefore run right before
 * ExecuteNonQuery, with parameters cleared between statements so that leftovers are not bound to
 * the next one. Transactions are ambient TransactionScopes held in a single field. Bulk inserts
 * group rows into INSERT ALL statements and fall back to row-by-row inserts when a batch fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Transactions;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;

using DbAccess.Structures;

namespace DbAccess.DbSpecific.Oracle
{
    /// <summary>
    /// The two double-quote characters go to the base constructor. The Replace of \"is_test\" in
    /// InsertInto relies on Enquote producing names wrapped in double quotes, which Oracle treats
    /// as case-sensitive identifiers.
    /// </summary>
    public class Database : DatabaseBase
    {
        /// <summary>
        /// Null means no transaction is open. BeginTransaction sets it, CommitTransaction and
        /// RollbackTransaction dispose it and set it back to null, and HasTransaction reads it.
        /// </summary>
        private TransactionScope _transactionScope;
        public Database(DbConfig dbConfig)
            : base(dbConfig, '"', '"')
        {
        }

        public static string DisplayName
        {
            get { return "Oracle"; }
        }

        #region Transactions
        /// <summary>
        /// Starts an ambient transaction for the current thread, which must be ended with
        /// CommitTransaction or RollbackTransaction on that same thread. The scope is always built
        /// with Serializable, whatever isolation level is passed in.
        /// </summary>
        public override void BeginTransaction(System.Data.IsolationLevel isolationlevel = System.Data.IsolationLevel.Serializable)
        {
            TransactionOptions options = new TransactionOptions
            {
                IsolationLevel = System.Transactions.IsolationLevel.Serializable
            };

            // RequiresNew starts a fresh transaction even when one is already ambient, and makes
            // it Transaction.Current until the scope is disposed.
            _transactionScope = new TransactionScope(TransactionScopeOption.RequiresNew, options);
            // A connection opened later enlists by itself; one already open is enlisted here.
            if (_command.Connection.State == ConnectionState.Open)
                _command.Connection.EnlistTransaction(Transaction.Current);
        }
        #endregion

        #region Reader & NonQuery
        /// <summary>
        /// Lists the tables owned by the connected user's schema. The dbName argument plays no part
        /// in the query.
        /// </summary>
        public override List<string> GetTableList(string dbName)
        {
            try
            {
                return GetColumnStringValues("SELECT table_name FROM user_tables");
            }
            catch (Exception ex)
            {
                // Only the message of the original error is carried over, so the new exception has
                // no inner exception.
                throw new Exception("Could not get table list: " + ex.Message);
            }
        }
        /// <summary>
        /// Runs a schema-only SELECT on the table and builds one DbColumnInfo per result column.
        /// The provider's type name picks the DbColumnTypes value, and the matching schema-table
        /// row fills in the flags and sizes. Any unmapped type aborts the whole call. The reader is
        /// closed in the finally block whether the call succeeds or fails.
        /// </summary>
        public override List<DbColumnInfo> GetColumnInfos(string dbName, string tableName)
        {
            List<DbColumnInfo> resultList = new List<DbColumnInfo>();
            IDataReader reader = null;
            try
            {
                // SchemaOnly returns column metadata without fetching rows. The table name is
                // quoted, so it must match the stored name's case exactly.
                reader = ExecuteReader(
                    "SELECT * FROM " + this.Enquote(tableName), CommandBehavior.SchemaOnly);
                // GetSchemaTable has one row per result column in ordinal order, which is why row
                // i is read for field i further down.
                DataTable schemaTable = reader.GetSchemaTable();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string name = reader.GetName(i);
                    // Column names pass through ReplaceSpecialChars before they are stored.
                    name = this.ReplaceSpecialChars(name);
                    DbColumnInfo colInfo = new DbColumnInfo
                    {
                        Name = name
                    };

                    string type = reader.GetDataTypeName(i);
                    // The name is lowercased before the match, so "VARCHAR2" and "Varchar2" both
                    // map to DbText. Binary names such as blob and raw also map to DbText.
                    // OriginalType keeps the raw name, so GetValueString can still tell a blob or
                    // clob column apart.
                    switch (type.ToLower())
                    {
                        case "real":
                        case "numeric":
                        case "decimal":
                        case "double":
                        case "number":
                        case "float":
                            colInfo.Type = DbColumnTypes.DbNumeric;
                            break;
                        case "integer":
                        case "tinyint":
                        case "int64":
                        case "int16":
                        case "int":
                            colInfo.Type = DbColumnTypes.DbInt;
                            break;
                        case "bigint":
                            colInfo.Type = DbColumnTypes.DbBigInt;
                            break;
                        case "date":
                            colInfo.Type = DbColumnTypes.DbDate;
                            break;
                        case "datetime":
                        case "timestamp":
                            colInfo.Type = DbColumnTypes.DbDateTime;
                            break;
                        case "char":
                        case "clob":
                        case "text":
                        case "blob":
                        case "long":
                        case "varchar":
                        case "longraw":
                        case "string":
                        case "nchar":
                        case "nclob":
                        case "raw":
                        case "varchar2":
                        case "nvarchar2":
                            colInfo.Type = DbColumnTypes.DbText;
                            break;
                        default:
                            // An unlisted type name stops the loop here. The catch below then
                            // rethrows it, keeping only the message.
                            throw new Exception(string.Format("Unknown type: {0}", type));
                    }

                    DataRow schemaRow = schemaTable.Rows[i];
                    for (int j = 0; j < schemaTable.Columns.Count; j++)
                    {
                        // DBNull cells are skipped, so the DbColumnInfo keeps its default for that
                        // property.
                        if (!(schemaRow[j] is System.DBNull))
                        {
                            string schemaTableColumnName = schemaTable.Columns[j].ToString();
                            // Schema columns are recognised by their exact, case-sensitive names.
                            // Any other schema column is ignored.
                            if (schemaTableColumnName == "IsAutoIncrement")
                            {
                                colInfo.AutoIncrement = (bool)schemaRow[j];
                            }
                            else if (schemaTableColumnName == "ColumnSize")
                            {
                                // The (int) unbox needs the cell to hold an Int32 exactly.
                                // NumericScale below goes through Convert.ToInt16 instead, which
                                // accepts any convertible numeric cell.
                                colInfo.MaxLength = (int)schemaRow[j];
                            }
                            else if (schemaTableColumnName == "AllowDBNull")
                            {
                                colInfo.AllowDBNull = (bool)schemaRow[j];
                            }
                            else if (schemaTableColumnName == "IsKey")
                            {
                                colInfo.IsPrimaryKey = (bool)schemaRow[j];
                            }
                            else if (schemaTableColumnName == "NumericScale")
                            {
                                colInfo.NumericScale = Convert.ToInt16(schemaRow[j]);
                            }
                            else if (schemaTableColumnName == "IsIdentity")
                            {
                                colInfo.IsIdentity = (bool)schemaRow[j];
                            }
                        }
                    }
                    // The unlowered provider name is kept. GetValueString later lowercases it and
                    // compares it with "blob" and "clob".
                    colInfo.OriginalType = type;
                    resultList.Add(colInfo);
                }
            }
            catch (Exception ex)
            {
                // Errors from the query, the type switch or the casts all leave here as a plain
                // Exception with the same message and no inner exception.
                throw new Exception(ex.Message);
            }
            finally
            {
                // The reader may be null if ExecuteReader threw, and it may already be closed.
                // Both cases are checked before Close.
                if (reader != null && !(reader.IsClosed))
                {
                    reader.Close();
                }
            }

            return resultList;
        }
        /// <summary>
        /// Complete followed by Dispose commits the work of the scope. With no open scope the call
        /// does nothing.
        /// </summary>
        public override void CommitTransaction()
        {
            if (_transactionScope != null)
            {
                _transactionScope.Complete();
                _transactionScope.Dispose();
                _transactionScope = null;
            }
        }
        /// <summary>
        /// Disposing a scope without calling Complete rolls the transaction back. With no open
        /// scope the call does nothing.
        /// </summary>
        public override void RollbackTransaction()
        {
            if (_transactionScope != null)
            {
                _transactionScope.Dispose();
                _transactionScope = null;
            }
        }
        /// <summary>
        /// True only between BeginTransaction and the next commit or rollback.
        /// </summary>
        public override bool HasTransaction()
        {
            return _transactionScope == null ? false : true;
        }
        /// <summary>
        /// Checks the exception itself and its direct inner exception, one level only. It looks for
        /// an OracleException with either of the two listed error numbers. ExecuteReader uses the
        /// result to report such errors as OperationCanceledException.
        /// </summary>
        private bool IsOperationCanceledException(Exception ex)
        {
            if (ex.InnerException != null && ex.InnerException is OracleException && ((ex.InnerException as OracleException).Number == 1317 || (ex.InnerException as OracleException).Number == 1028))
            {
                return true;
            }
            else if (ex is OracleException && ((ex as OracleException).Number == 1317 || (ex as OracleException).Number == 1028))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Runs the query on the shared command. On any failure it rebuilds the connection and
        /// retries once. If the retry also fails, the error becomes OperationCanceledException when
        /// IsOperationCanceledException matches, and otherwise an Exception with the SQL text
        /// appended.
        /// </summary>
        public override IDataReader ExecuteReader(string sql, CommandBehavior behavior)
        {
            IDataReader reader;
            try
            {
                try
                {
                    (_command as OracleCommand).InitialLOBFetchSize = -1;
                    (_command as OracleCommand).CommandText = sql;
                    (_command as OracleCommand).CommandType = CommandType.Text;
                    reader = (_command as OracleCommand).ExecuteReader(behavior);
                }
                catch
                {
                    // InitConnection comes from the base class. After it, the connection string is
                    // reset from DbConfig and the connection is closed and reopened, and only then
                    // is the same statement executed a second time.
                    InitConnection();
                    Connection.ConnectionString = DbConfig.ConnectionString;
                    (_command as OracleCommand).Connection.Close();
                    (_command as OracleCommand).Connection.Open();
                    (_command as OracleCommand).InitialLOBFetchSize = -1;
                    (_command as OracleCommand).CommandText = sql;
                    (_command as OracleCommand).CommandType = CommandType.Text;
                    reader = (_command as OracleCommand).ExecuteReader(behavior);
                }
            }
            catch (Exception e)
            {
                // The OperationCanceledException thrown here carries neither the original
                // exception nor the SQL.
                if (this.IsOperationCanceledException(e))
                {
                    throw new OperationCanceledException();
                }

                // The SQL text is appended to the message on a new line, and the original
                // exception is kept as the inner exception.
                throw new Exception(e.Message + Environment.NewLine + sql, e);
            }

            return reader;
        }
        /// <summary>
        /// Executes the SQL with whatever parameters are on `_command` at this moment, with no
        /// retry. This is why the builders add their parameters before calling it and callers clear
        /// them afterwards. Returns the provider's affected-row count.
        /// </summary>
        public override int ExecuteNonQuery(string sql)
        {
            int retVal;
            try
            {
                (_command as OracleCommand).CommandText = sql;
                (_command as OracleCommand).CommandType = System.Data.CommandType.Text;
                (_command as OracleCommand).InitialLOBFetchSize = -1;
                retVal = (_command as OracleCommand).ExecuteNonQuery();
            }
            catch (NullReferenceException)
            {
                // A NullReferenceException is reported as OperationCanceledException. The `as
                // OracleCommand` casts raise one when `_command` is null or is not an
                // OracleCommand.
                throw new OperationCanceledException();
            }
            catch (Exception ex)
            {
                this.ChangeDatabase(_command.Connection.Database);
                // The SQL is appended to the message, and the original exception is kept as the
                // inner exception.
                throw new Exception(ex.Message + Environment.NewLine + sql, ex);
            }

            return retVal;
        }
        #endregion

        #region Database management

        /// <summary>
        /// An ODBC configuration uses the base connection. Otherwise this returns a new,
        /// unconfigured OracleConnection, and falls back to the base connection if that constructor
        /// throws.
        /// </summary>
        public override IDbConnection GetDbConnection()
        {
            if (DbConfig.UseODBC)
                return base.GetDbConnection();
            try
            {
                return new OracleConnection();
            }
            catch (Exception)
            {
                return base.GetDbConnection();
            }
        }

        /// <summary>
        /// Unlike GetDbConnection, a failure to construct the OracleCommand has no fallback. It
        /// becomes an exception whose message asks for the Oracle client tools to be installed.
        /// </summary>
        public override IDbCommand GetDbCommand()
        {
            if (DbConfig.UseODBC)
                return base.GetDbCommand();
            try
            {
                return new OracleCommand();
            }
            catch (Exception)
            {
                throw new Exception("Die Oracle Client Tools (ODTwithODAC) sind nicht installiert, bitte installieren Sie diese zuerst."); ;
            }
        }

        /// <summary>
        /// An ODBC configuration uses the base adapter, and every other configuration gets an
        /// OracleDataAdapter.
        /// </summary>
        public override IDbDataAdapter GetDbAdapter()
        {
            if (DbConfig.UseODBC)
                return base.GetDbAdapter();
            return new OracleDataAdapter();
        }

        /// <summary>
        /// This dialect creates no database here, and the caller gets no error either.
        /// </summary>
        public override void CreateDatabase(string dbName)
        {
        }
        /// <summary>
        /// Nothing is dropped, and the caller gets no error.
        /// </summary>
        public override void DropDatabase(string dbName)
        {
        }
        public override void CreateDatabaseIfNotExists(string dbName)
        {
            //Nothing to do, you can only create a Database on MySQL
        }
        public override void DropDatabaseIfExists(string dbName)
        {
            //Nothing to do, you can only drop a Database on MySQL
        }
        /// <summary>
        /// A missing table is skipped without error. The two-argument overload truncates without
        /// checking and ignores dbName.
        /// </summary>
        public override void ClearTable(string tableName)
        {
            if (this.TableExists(tableName))
                this.ClearTable(string.Empty, tableName);
        }
        public override void ClearTable(string dbName, string tableName)
        {
            // TRUNCATE removes every row of the table.
            this.ExecuteNonQuery("TRUNCATE TABLE " + this.Enquote(tableName));
        }
        /// <summary>
        /// The database name is ignored. The check always runs against the connected user's own
        /// tables.
        /// </summary>
        public override bool TableExists(string dbName, string tableName)
        {
            return this.TableExists(tableName);
        }
        /// <summary>
        /// Counts the matching rows in user_tables through a bind variable. Oracle stores unquoted
        /// names in uppercase, and the match is exact, so "orders" does not find a table created
        /// unquoted as ORDERS. A count of 0 converts to false, and a count of 1 to true.
        /// </summary>
        public override bool TableExists(string tableName)
        {
            if (DbConfig.UseODBC)
                return base.TableExists(tableName);
            try
            {
                // Leftover parameters from an earlier statement would otherwise be bound to this
                // query. The finally block clears them again so that :tableName does not leak into
                // the next statement.
                _command.Parameters.Clear();
                IDbDataParameter tableNameParam = _command.CreateParameter();
                tableNameParam.ParameterName = "tableName";
                // A null name is sent as DBNull. "table_name = NULL" matches no row, so the count
                // is 0 and the result is false.
                tableNameParam.Value = (object)tableName ?? DBNull.Value;
                _command.Parameters.Add(tableNameParam);
                _command.CommandText =
                    "SELECT COUNT(*) table_name FROM user_tables " +
                    " WHERE table_name= :tableName";
                return Convert.ToBoolean(_command.ExecuteScalar());
            }
            catch (Exception ex)
            {
                // The rethrown exception keeps only the message.
                throw new Exception(ex.Message);
            }
            finally
            {
                _command.Parameters.Clear();
            }
        }
        #endregion

        /// <summary>
        /// Builds the SET list for Update as quoted column = value pairs. Strings become parameters
        /// named p_ plus the column position, and numbers are inlined. For example, name "x" and
        /// age 5 give "\"name\"=:p_0, \"age\"=5", with one parameter p_0 added to `_command`.
        /// </summary>
        public override string GetSqlUpdateString(DbColumnValues values)
        {
            //Build SQL
            int paramCount = 0;
            string strSQL = String.Empty;
            int i = 0;
            foreach (string column in values.Columns)
            {
                //Add SQL code
                if (strSQL.Length > 0)
                {
                    strSQL += ", ";
                }
                //Add SQL to update the field:
                object valueObject = values[column];
                // The index i advances for every column, even when the value is inlined, so each
                // parameter name is tied to its column's position.
                strSQL += this.Enquote(column) + "=" + this.GetValueString("p_" + i, valueObject, ref paramCount, null, "");
                i++;
            }


            return strSQL;
        }

        #region ...to create
        /// <summary>
        /// Forwards with DbConfig.DbName. The four-argument overload uses neither the database nor
        /// the engine argument.
        /// </summary>
        public override void CreateTable(string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
        {
            this.CreateTable(DbConfig.DbName, tableName, fields, engine);
        }
        public override void CreateTable(string database, string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
        {
            try
            {
                // initrans 5 is an Oracle storage clause. It is added to every table and index
                // created in this class.
                this.ExecuteNonQuery(
                    "CREATE TABLE " + this.Enquote(tableName) + " " +
                    this.CreateTableFields(fields) + " initrans 5");
            }
            catch (Exception ex)
            {
                // The message (German for "error creating the table") names the quoted table, and
                // the original exception is kept as the inner exception.
                throw new Exception(
                    "Fehler beim Erzeugen der Tabelle " +
                    this.Enquote(tableName) + ": " +
                    ex.Message, ex);
            }
        }
        /// <summary>
        /// Joins the column definitions, and adds a primary key constraint when any field is
        /// flagged as a key. For example, fields id (a key) and name give ("id" NUMBER(10) NOT NULL
        /// ,"name" VARCHAR2(50) NULL ,CONSTRAINT pk PRIMARY KEY ("id")).
        /// </summary>
        private string CreateTableFields(IEnumerable<DbColumnInfo> fields)
        {
            List<string> primaryKeys = new List<string>();
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append("(");
            foreach (DbColumnInfo field in fields)
            {
                strSQL.Append(this.CreateTableField(field) + ",");
                if (field.IsPrimaryKey)
                    primaryKeys.Add(field.Name);
            }
            if (primaryKeys.Count > 0)
            {
                // The constraint is always named pk. Key column names are quoted here, just as field
                // names are in CreateTableField.
                strSQL.Append("CONSTRAINT pk PRIMARY KEY (");
                for (int i = 0; i < primaryKeys.Count; i++)
                {
                    if (i > 0)
                        strSQL.Append(",");
                    strSQL.Append(this.Enquote(primaryKeys[i]));
                }
                strSQL.Append("),");
            }

            // Every part ends with a comma, and Remove drops the last character before the closing
            // parenthesis is added. With no fields the text is just "(", Remove leaves an empty
            // string, and the result is ")".
            return strSQL.ToString().Remove(strSQL.Length - 1) + ")";
        }
        /// <summary>
        /// Maps a DbColumnTypes value to an Oracle column type. DbDate, DbDateTime and DbTime all
        /// become DATE. DbBool becomes NUMBER(1,0), which matches the 1 and 0 that GetValueString
        /// writes for bools. A type missing from the switch adds no type text at all.
        /// </summary>
        private string CreateTableField(DbColumnInfo field)
        {
            string strSQL = this.Enquote(field.Name) + " ";
            switch (field.Type)
            {
                case DbColumnTypes.DbBool:
                    strSQL += "NUMBER(1,0)";
                    break;
                case DbColumnTypes.DbDate:
                    strSQL += "DATE";
                    break;
                case DbColumnTypes.DbDateTime:
                    strSQL += "DATE";
                    break;
                case DbColumnTypes.DbInt:
                    strSQL += "NUMBER(" + field.MaxLength + ")";
                    break;
                case DbColumnTypes.DbBigInt:
                    strSQL += "NUMBER(" + field.MaxLength + ")";
                    break;
                case DbColumnTypes.DbLongText:
                    strSQL += "VARCHAR2(" + field.MaxLength + ")";
                    break;
                case DbColumnTypes.DbNumeric:
                    // The precision is MaxLength minus the scale. For example, MaxLength 10 and
                    // NumericScale 2 give DECIMAL(8,2).
                    strSQL += "DECIMAL(" + (field.MaxLength - field.NumericScale) + "," + field.NumericScale + ")";
                    break;
                case DbColumnTypes.DbText:
                    strSQL += "VARCHAR2(" + field.MaxLength + ")";
                    break;
                case DbColumnTypes.DbTime:
                    strSQL += "DATE";
                    break;
                case DbColumnTypes.DbBinary:
                    strSQL += "BLOB";
                    break;
            }
            if (field.AllowDBNull)
                strSQL += " NULL ";
            else
                strSQL += " NOT NULL ";
            // DefaultValue is pasted in as raw SQL, so a text default must already carry its own
            // quotes.
            if (field.HasDefaultValue)
                strSQL += "DEFAULT " + field.DefaultValue + " ";
            return strSQL;
        }

        #endregion

        #region ...to insert values
        /// <summary>
        /// Forwards with DbConfig.DbName.
        /// </summary>
        public override void InsertInto(string tableName, DbColumnValues values)
        {
            this.InsertInto(DbConfig.DbName, tableName, values);
        }
        /// <summary>
        /// Before the insert, the session is set so that '.' is the decimal separator, matching the
        /// number literals GetValueString writes, and so that comparisons and sorting ignore case.
        /// These settings stay on the connection after the call. BindByName is switched on for the
        /// insert and then restored to its old value.
        /// </summary>
        public override void InsertInto(string database, string tableName, DbColumnValues values)
        {
            try
            {
                _command.Parameters.Clear();
                // Each ALTER SESSION is preceded by a parameter clear, because ExecuteNonQuery
                // binds whatever is on `_command`.
                ExecuteNonQuery("alter session set NLS_NUMERIC_CHARACTERS='.,'");
                _command.Parameters.Clear();
                ExecuteNonQuery("alter session set NLS_COMP=LINGUISTIC ");
                _command.Parameters.Clear();
                ExecuteNonQuery("alter session set NLS_SORT=BINARY_CI ");
                bool oldbinding = true;
                // Building the VALUES list already adds parameters to `_command`. When the Oracle
                // branch below rebuilds the statement, it clears them first so that each name is
                // added only once.
                string strSQL = "INSERT INTO " + this.Enquote(tableName) +
                        " (" + this.GetSqlColumnString(values.Columns) + ") VALUES (" +
                        this.GetSqlValueString(values, 0) + ")";

                if (DbConfig.DbType == "Oracle")
                {
                    _command.Parameters.Clear();
                    // The table is qualified with DbConfig.DbName, which is written unquoted.
                    strSQL = "INSERT INTO " + DbConfig.DbName + "." + this.Enquote(tableName) +
                            " (" + this.GetSqlColumnString(values.Columns) + ") VALUES (" +
                            this.GetSqlValueString(values, 0) + ")";

                    // For this one table, a probe query shows whether the lowercase quoted column
                    // exists. If the probe fails, the statement is rewritten to use the uppercase
                    // spelling, and the other branch does the reverse. ExecuteNonQuery simply
                    // executes the SELECT.
                    if (tableName.ToLower() == "eric_pdf_results")
                    {
                        if (values.Columns.Contains("is_test"))
                        {
                            try
                            {
                                ExecuteNonQuery("SELECT \"is_test\" FROM " + this.Enquote(tableName));
                            }
                            catch
                            {
                                strSQL = strSQL.Replace("\"is_test\"", "\"IS_TEST\"");
                            }
                        }
                        else
                        {
                            try
                            {
                                ExecuteNonQuery("SELECT \"IS_TEST\" FROM " + this.Enquote(tableName));
                            }
                            catch
                            {
                                strSQL = strSQL.Replace("\"IS_TEST\"", "\"is_test\"");
                            }
                        }
                    }
                }

                // BindByName makes OracleCommand match parameters to placeholders by name rather
                // than by order. It is turned on only when "into" occurs once in the lowercased
                // SQL, and the previous setting is saved so it can be put back afterwards.
                if (_command is OracleCommand &&
                    !(Regex.Matches(strSQL.ToLower(), "into").Count > 1)
                   )
                {
                    oldbinding = (_command as OracleCommand).BindByName;
                    (_command as OracleCommand).BindByName = true;
                }

                this.ExecuteNonQuery(strSQL);

                if (_command is OracleCommand &&
                    !(Regex.Matches(strSQL.ToLower(), "into").Count > 1)
                   )
                    (_command as OracleCommand).BindByName = oldbinding;
            }
            catch (Exception ex)
            {

                throw ex;
            }
            finally
            {
                // The parameters of this insert are removed in every case, so none carry over to
                // the next statement.
                _command.Parameters.Clear();
            }
        }


        /// <summary>
        /// Joins the value expressions of one row. Parameter names are p_{column position}_{rowNo},
        /// so columns "a" and 7 with rowNo 0 give ":p_0_0, 7". The column name is passed on so that
        /// GetValueString can look up blob and clob columns in info.
        /// </summary>
        public override string GetSqlValueString(DbColumnValues values, int rowNo = 0, Dictionary<string, DbColumnInfo> info = null)
        {
            //Build SQL
            int paramCount = 0;
            string retVal = string.Empty;
            int i = 0;
            foreach (string column in values.Columns)
            {
                //Add SQL code
                if (retVal.Length > 0)
                {
                    retVal += ", ";
                }

                //Add SQL to insert the value
                object valueObject = values[column];
                retVal += this.GetValueString("p_" + i + "_" + rowNo, valueObject, ref paramCount, info, column);
                i++;
            }

            return retVal;
        }

        /// <summary>
        /// Forwards with an empty database name.
        /// </summary>
        public override void InsertInto(string tableName, IEnumerable<DbColumnValues> values, Dictionary<string, DbColumnInfo> info = null)
        {
            this.InsertInto(string.Empty, tableName, values, info);
        }

        /// <summary>
        /// Collects one " INTO ... VALUES(...) " clause per row and sends them as INSERT ALL
        /// statements of up to 170 rows, clearing the parameters after each batch. If any batch
        /// fails, the rows not yet sent are inserted one at a time through the single-row
        /// InsertInto.
        /// </summary>
        public override void InsertInto(string database, string tableName, IEnumerable<DbColumnValues> valuesCollection, Dictionary<string, DbColumnInfo> info = null)
        {
            // For example, 400 rows go out as statements of 170, 170 and 60 rows.
            int MAX_ROWS_PER_QUERY = 170;
            int inserted = 0;
            try
            {
                // An empty collection returns before any SQL is built.
                if (valuesCollection != null && !valuesCollection.Any())
                {
                    return;
                }
                List<string> strSQLS = new List<string>();
                foreach (DbColumnValues values in valuesCollection)
                {
                    //Build SQL
                    string strSQL = " INTO " + this.Enquote(tableName) +
                           " ( " + this.GetSqlColumnString(values.Columns) + ") VALUES(" +
                           this.GetSqlValueString(values, 0, info) + ") ";

                    strSQLS.Add(strSQL);

                    if (strSQLS.Count >= MAX_ROWS_PER_QUERY)
                    {
                        // INSERT ALL needs a closing subquery. dual yields a single row, so each
                        // INTO clause inserts exactly once.
                        var insertAll = "INSERT ALL " + string.Join(" ", strSQLS) + "SELECT * FROM dual";
                        this.ExecuteNonQuery(insertAll);
                        // Only batches that completed are counted. With 400 rows and a failing
                        // third statement, inserted is 340, and the fallback goes over the last 60
                        // rows.
                        inserted += strSQLS.Count;
                        strSQLS.Clear();
                        _command.Parameters.Clear();
                    }
                }

                if (strSQLS.Count > 0)
                {
                    var insertAll = "INSERT ALL " + string.Join(" ", strSQLS) + "SELECT * FROM dual";
                    this.ExecuteNonQuery(insertAll);
                    _command.Parameters.Clear();
                }
            }
            catch (Exception)
            {
                // The parameters of the failed batch are removed before the single-row inserts
                // begin.
                _command.Parameters.Clear();
                try
                {
                    // Rows of batches already sent are not inserted again.
                    foreach (DbColumnValues values in valuesCollection.Skip(inserted))
                    {
                        // The single-row path sets the session options and BindByName itself, but
                        // it gets no info, so blob and clob detection from column info does not
                        // apply there.
                        this.InsertInto(database, tableName, values);
                    }
                }
                catch (Exception ex)
                {
                    // The first failing row stops the fallback, and its exception reaches the
                    // caller. Rows inserted before it stay in place unless an enclosing
                    // transaction rolls them back.
                    throw ex;
                }
            }
            finally
            {
                _command.Parameters.Clear();
            }
        }

        #endregion

        /// <summary>
        /// On failure the new exception carries only the message, with no inner exception.
        /// </summary>
        public override void DropTable(string tableName)
        {
            try
            {
                this.ExecuteNonQuery(
                    "DROP TABLE " + this.Enquote(tableName));
            }
            catch (Exception ex)
            {
                throw new Exception(
                    "Could not drop table " + this.Enquote(tableName) +
                    ": " + ex.Message);
            }
        }
        /// <summary>
        /// The database name is ignored.
        /// </summary>
        public override void DropTable(string dbName, string tableName)
        {
            this.DropTable(tableName);
        }

        #region Delete, Update
        /// <summary>
        /// Forwards with DbConfig.DbName.
        /// </summary>
        public override void Delete(string tableName, DbColumnValues values)
        {
            this.Delete(DbConfig.DbName, tableName, values);
        }
        /// <summary>
        /// Builds "column=literal" terms joined by AND, using the one-argument GetValueString, so
        /// no parameters are used. For example, {id: 5, name: "a"} gives id='5' AND name='a'.
        /// Column names are not quoted here, so Oracle resolves them case-insensitively.
        /// </summary>
        public override void Delete(string dbName, string tableName,
            DbColumnValues valuesToDelete)
        {
            try
            {
                string strFilter = string.Empty;
                foreach (string key in valuesToDelete.Columns)
                {
                    strFilter += key + "=" +
                        this.GetValueString(valuesToDelete[key]) + " AND ";
                }

                // Remove strips the trailing " AND ", which is five characters. With no columns
                // the filter is empty, Remove(-5) throws ArgumentOutOfRangeException, and the
                // catch below rewraps it.
                this.ExecuteNonQuery(
                    "DELETE FROM " + this.Enquote(tableName) +
                    " WHERE " + strFilter.Remove(strFilter.Length - 5));
            }
            catch (Exception ex)
            {
                throw new Exception(
                    "Could not delete from " + this.Enquote(dbName, tableName) +
                    ": " + ex.Message);
            }
        }
        public override void Delete(string tableName, string filter)
        {
            this.Delete(DbConfig.DbName, tableName, filter);
        }
        /// <summary>
        /// The filter is pasted in as raw SQL. A null or empty filter leaves out the WHERE clause,
        /// so every row is deleted.
        /// </summary>
        public override void Delete(string dbName, string tableName,
            string filter)
        {
            try
            {
                this.ExecuteNonQuery(
                    "DELETE FROM " + this.Enquote(tableName) +
                    (string.IsNullOrEmpty(filter) ? "" : " WHERE " + filter));
            }
            catch (Exception ex)
            {
                throw new Exception(
                    "Could not delete from " + this.Enquote(tableName) +
                    ": " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Has an empty body. The error path of ExecuteNonQuery calls it.
        /// </summary>
        public override void ChangeDatabase(string dbName)
        {
        }

        /// <summary>
        /// Names longer than 30 characters are cut to their first 30, so two long names that share
        /// those 30 characters produce the same index name. The column list is built with a
        /// trailing comma, which Remove then drops.
        /// </summary>
        public override void CreateIndex(string tableName, string indexName, IEnumerable<string> columns)
        {
            if (indexName.Length > 30)
            {
                indexName = indexName.Substring(0, 30);
            }
            var sql = "CREATE INDEX " + Enquote(indexName) + " ON " + Enquote(tableName) + "(";
            sql = columns.Aggregate(sql,
                                    (current, column) => current + (Enquote(column) + ","));
            // Remove takes off the last character, normally the trailing comma. With no columns it
            // removes the "(" instead, which leaves "ON \"t\") initrans 5".
            sql = sql.Remove(sql.Length - 1, 1);
            sql += ") initrans 5";
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Builds the same SQL as the overload without indexLength.
        /// </summary>
        public override void CreateIndex(string tableName, string indexName, IEnumerable<string> columns, int indexLength)
        {
            if (indexName.Length > 30)
            {
                indexName = indexName.Substring(0, 30);
            }
            var sql = "CREATE INDEX " + Enquote(indexName) + " ON " + Enquote(tableName) + "(";
            sql = columns.Aggregate(sql,
                                    (current, column) => current + (Enquote(column) + ","));
            sql = sql.Remove(sql.Length - 1, 1);
            // Oracle has no prefix-length index, so indexLength is not written.
            sql += ") initrans 5";
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// The table is written as dbName."table", with the schema part left unquoted.
        /// </summary>
        public override void CreateIndex(string dbName, string tableName, string indexName, IEnumerable<string> columns)
        {
            if (indexName.Length > 30)
            {
                indexName = indexName.Substring(0, 30);
            }
            var sql = "CREATE INDEX " + Enquote(indexName) + " ON " + Enquote(dbName, tableName) + "(";
            sql = columns.Aggregate(sql,
                                    (current, column) => current + (Enquote(column) + ","));
            sql = sql.Remove(sql.Length - 1, 1);
            sql += ") initrans 5";
            ExecuteNonQuery(sql);
        }

        public override void Update(string tableName, DbColumnValues values, string filter)
        {
            this.Update(DbConfig.DbName, tableName, values, filter);
        }
        /// <summary>
        /// The database name is ignored, and the filter is pasted in as raw SQL. An empty filter
        /// leaves a bare "WHERE ", which is not valid SQL. The parameters added by
        /// GetSqlUpdateString are bound on execution and removed in the finally block.
        /// </summary>
        public override void Update(string dbName, string tableName, DbColumnValues values, string filter)
        {
            string sql = "UPDATE " + this.Enquote(tableName) + " SET " + this.GetSqlUpdateString(values) + " WHERE " + filter;
            try
            {
                this.ExecuteNonQuery(sql);
            }
            finally
            {
                _command.Parameters.Clear();
            }
        }

        /// <summary>
        /// Only the table name is quoted. For example, ("app", "orders") gives app."orders".
        /// </summary>
        public override string Enquote(string dbName, string tableName)
        {
            return dbName + "." + this.Enquote(tableName);
        }

        /// <summary>
        /// Runs ten Replace calls in order. Each one turns the two-character sequence written in it
        /// into the single letter given beside it, and a value containing none of these sequences
        /// comes back unchanged.
        /// </summary>
        public override string ReplaceSpecialChars(string value)
        {
            return value.Replace(Convert.ToString((char)0xC3) + Convert.ToString((char)0x84), "Ä").Replace(Convert.ToString((char)0xC3) + Convert.ToString((char)0x201E), "Ä").Replace(Convert.ToString((char)0xC3) + Convert.ToString((char)0xA4), "ä").Replace(Convert.ToString((char)0xC3) + Convert.ToString((char)0x96), "Ö").Replace(Convert.ToString((char)0xC3) + Convert.ToString((char)0x2013), "Ö").Replace(Convert.ToString((char)0xC3) + Convert.ToString((char)0xB6), "ö").Replace(Convert.ToString((char)0xC3) + Convert.ToString((char)0x9C), "Ü").Replace(Convert.ToString((char)0xC3) + Convert.ToString((char)0x0153), "Ü").Replace(Convert.ToString((char)0xC3) + Convert.ToString((char)0xBC), "ü").Replace(Convert.ToString((char)0xC3) + Convert.ToString((char)0x9F), "ß");
        }

        /// <summary>
        /// Wraps the text in single quotes and doubles any quote inside it, so it's becomes
        /// 'it''s'. Null gives ''. Oracle stores an empty string as NULL.
        /// </summary>
        public override String GetSqlString(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        /// <summary>
        /// Calls the protected GetValueString with an empty field name and a counter that is then
        /// discarded. A DateTime yields the TO_TIMESTAMP literal, while a string would add a
        /// parameter with an empty name to `_command`.
        /// </summary>
        public string GetTimestampString(object value)
        {
            int paramCount = 0;
            return GetValueString(string.Empty, value, ref paramCount);
        }

        /// <summary>
        /// Turns one value into SQL text for a statement on `_command`. Strings, byte arrays and
        /// unlisted types are added as OracleParameters, and ":fieldname" is returned in their
        /// place. Numbers, bools, dates and TimeSpans are written inline. paramCount goes up once
        /// per parameter added.
        /// </summary>
        protected override String GetValueString(string fieldname, object value, ref int paramCount, Dictionary<string, DbColumnInfo> info = null, string originalColumnName = "")
        {
            string result;

            // Null and DBNull become the keyword NULL, with no parameter added and paramCount left
            // as it was.
            if (value == null || value is DBNull)
            {
                return "NULL";
            }

            OracleParameter param;
            // The switch uses the runtime type's short name, so, for example, a short value
            // matches "Int16".
            switch (value.GetType().Name)
            {
                case "String":
                    {
                        // Text becomes a BLOB parameter when the column info says its original
                        // type is blob. Without column info, strings of 4000 characters or more
                        // become a Clob, which is over the VARCHAR2 bind limit. A clob column gets
                        // a Clob parameter. Everything else is Varchar2.
                        if (!string.IsNullOrEmpty(originalColumnName) && info != null && info.Any(x => x.Value.Name == originalColumnName))
                        {
                            // The Any check above guarantees a match, so kvp.Value is set. When
                            // several entries share the name, the first one is used.
                            KeyValuePair<string, DbColumnInfo> kvp = info.FirstOrDefault(x => x.Value.Name == originalColumnName);
                            if (kvp.Value.OriginalType.ToLower() == "blob")
                            {
                                // The text is encoded as ASCII, so characters outside ASCII are
                                // written as '?'.
                                byte[] blobBytes = System.Text.Encoding.ASCII.GetBytes(value.ToString());
                                param = new OracleParameter(fieldname, OracleDbType.Blob);
                                param.Value = blobBytes;

                            }
                            else
                            {
                                // A clob column replaces this Varchar2 parameter with a Clob
                                // parameter of the same name.
                                param = new OracleParameter(fieldname, OracleDbType.Varchar2);
                                if (kvp.Value.OriginalType.ToLower() == "clob")
                                    param = new OracleParameter(fieldname, OracleDbType.Clob);
                            }
                        }
                        else
                        {
                            if (value.ToString().Length < 4000)
                            {
                                param = new OracleParameter(fieldname, OracleDbType.Varchar2);
                            }
                            else
                            {
                                param = new OracleParameter(fieldname, OracleDbType.Clob);
                            }
                        }

                        // Oracle stores an empty VARCHAR2 as NULL. Empty strings and a single
                        // space are therefore sent as one non-breaking space. In the blob branch
                        // the bytes are already set, so this substitute is not used there.
                        if (value.ToString().Length == 0 || value.ToString() == " ")
                        {
                            value = "\u00A0";
                        }

                        // A BLOB parameter already holds the bytes. Other parameters take the string
                        // itself, with Size set to its length.
                        if (param.Value == null)
                        {
                            param.Value = value;
                            // For the substituted value, Size is 1.
                            param.Size = value.ToString().Length;

                        }

                        param.Direction = ParameterDirection.Input;
                        // The placeholder returned here is put into the SQL text, and the
                        // parameter carries the same name without the colon.
                        result = ":" + fieldname;
                        _command.Parameters.Add(param);
                        paramCount++;
                        break;
                    }
                case "Boolean":
                    // Bools are written as 1 or 0, which matches the NUMBER(1,0) that
                    // CreateTableField uses for DbBool.
                    result = (bool)value ? "1" : "0";
                    break;
                case "Byte":
                case "UInt16":
                case "UInt32":
                case "UInt64":
                case "Int16":
                case "Int32":
                case "Int64":
                    // Integers go in unquoted. The public overload below quotes them instead.
                    result = value.ToString();
                    break;
                case "Decimal":
                case "Double":
                case "Single":
                case "Float":
                    // Under a culture that uses a decimal comma, 3.5 prints as "3,5" and is
                    // written as 3.5. This matches the NLS_NUMERIC_CHARACTERS that InsertInto
                    // sets.
                    result = value.ToString().Replace(',', '.');
                    break;
                case "DateTime":
                    // The value is written with dashes while the mask uses dots, and Oracle's
                    // format matching accepts the differing punctuation. Fractional seconds are
                    // dropped by the format.
                    result = "TO_TIMESTAMP(" + this.GetSqlString(((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss")) + ",'YYYY.MM.DD HH24:MI:SS')";
                    break;
                case "TimeSpan":
                    // A TimeSpan is written as its tick count, so one second gives 10000000.
                    result = ((TimeSpan)value).Ticks.ToString();
                    break;
                case "Byte[]":
                    // Byte arrays are bound as a Blob parameter whose size is the array length.
                    param = new OracleParameter(fieldname, OracleDbType.Blob, ((byte[])value).Length) { Value = value };
                    _command.Parameters.Add(param);
                    result = ":" + fieldname;
                    paramCount++;
                    break;
                case "Nullable":
                    DateTime? dttm = null;

                    var intValue = value.GetType().Equals(typeof(Nullable<int>)) ? (Nullable<int>)value : null;
                    if (intValue != null) return intValue.HasValue ? intValue.Value.ToString() : "NULL";

                    var longValue = value.GetType().Equals(typeof(Nullable<long>)) ? (Nullable<long>)value : null;
                    if (longValue != null) return longValue.HasValue ? longValue.Value.ToString() : "NULL";

                    var uintValue = value.GetType().Equals(typeof(Nullable<uint>)) ? (Nullable<uint>)value : null;
                    if (uintValue != null) return uintValue.HasValue ? uintValue.Value.ToString() : "NULL";

                    var ulongValue = value.GetType().Equals(typeof(Nullable<ulong>)) ? (Nullable<ulong>)value : null;
                    if (ulongValue != null) return ulongValue.HasValue ? ulongValue.Value.ToString() : "NULL";

                    var boolValue = value.GetType().Equals(typeof(Nullable<bool>)) ? (Nullable<bool>)value : null;
                    if (boolValue != null) return boolValue.HasValue ? boolValue.Value.ToString() : "NULL";

                    if (value.GetType().Equals(typeof(Nullable<DateTime>)))
                    {
                        dttm = (Nullable<DateTime>)value;
                        if (dttm.HasValue)
                        {
                            result = this.GetSqlString(dttm.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                            break;
                        }
                        else
                        {
                            return "NULL";
                        }
                    }
                    var floatValue = value.GetType().Equals(typeof(Nullable<float>)) ? (Nullable<float>)value : null;
                    if (floatValue != null) return floatValue.HasValue ? floatValue.Value.ToString().Replace(',', '.') : "NULL";

                    var doubleValue = value.GetType().Equals(typeof(Nullable<double>)) ? (Nullable<double>)value : null;
                    if (doubleValue != null) return doubleValue.HasValue ? doubleValue.Value.ToString().Replace(',', '.') : "NULL";

                    var decimalValue = value.GetType().Equals(typeof(Nullable<decimal>)) ? (Nullable<decimal>)value : null;
                    if (decimalValue != null) return decimalValue.HasValue ? decimalValue.Value.ToString().Replace(',', '.') : "NULL";

                    TimeSpan? tsp = null;
                    if (value.GetType().Equals(typeof(Nullable<TimeSpan>)))
                    {
                        tsp = (Nullable<TimeSpan>)value;
                        if (tsp.HasValue)
                        {
                            result = tsp.Value.Ticks.ToString();
                            break;
                        }
                        else
                        {
                            return "NULL";
                        }
                    }
                    throw new TypeAccessException(string.Format("Type not implemented: {0}", value.GetType().FullName));
                default:
                    // Any other type is bound from its ToString(). An info entry under the
                    // parameter name picks Varchar2, Clob or Blob by its Type. Without one, text
                    // under 4000 characters is sent as Varchar2 and longer text as Clob.
                    if (info != null && info.ContainsKey(fieldname))
                    {
                        if (info[fieldname].Type == DbColumnTypes.DbText)
                        {
                            param = new OracleParameter(fieldname, OracleDbType.Varchar2);
                            _command.Parameters.Add(param);
                            param.Value = value.ToString();
                            result = ":" + fieldname;
                            paramCount++;
                            return result;
                        }
                        else if (info[fieldname].Type == DbColumnTypes.DbLongText)
                        {
                            param = new OracleParameter(fieldname, OracleDbType.Clob);
                            _command.Parameters.Add(param);
                            param.Value = value.ToString();
                            result = ":" + fieldname;
                            paramCount++;
                            return result;
                        }
                        else
                        {
                            param = new OracleParameter(fieldname, OracleDbType.Blob);
                            _command.Parameters.Add(param);
                            param.Value = value.ToString();
                            result = ":" + fieldname;
                            paramCount++;
                            return result;
                        }
                    }
                    else
                    {
                        if (value.ToString().Length < 4000)
                        {
                            param = new OracleParameter(fieldname, OracleDbType.Varchar2);
                            _command.Parameters.Add(param);
                            param.Value = value.ToString();
                            result = ":" + fieldname;
                            paramCount++;
                            return result;
                        }
                        else
                        {
                            param = new OracleParameter(fieldname, OracleDbType.Clob);
                            _command.Parameters.Add(param);
                            param.Value = value.ToString();
                            result = ":" + fieldname;
                            paramCount++;
                            return result;
                        }
                    }
            }

            return result;
        }

        /// <summary>
        /// Writes a value as an inline literal with no parameters. Numbers are quoted strings with
        /// the decimal comma turned into a point, for example 3,5 becomes '3.5'. Bools are 1 or 0.
        /// Dates use "yyyy-MM-dd HH:mm:ss" inside TO_TIMESTAMP. A byte array gives null, not SQL
        /// text.
        /// </summary>
        public override string GetValueString(object value)
        {
            // Null and DBNull give NULL, the same as in the protected overload.
            if (value == null || value.GetType() == typeof(DBNull))
            {
                return "NULL";
            }
            string retVal;

            switch (value.GetType().Name)
            {
                case "String":
                    retVal = this.GetSqlString(value.ToString());
                    break;
                case "Byte":
                case "UInt16":
                case "UInt32":
                case "UInt64":
                case "Int16":
                case "Int32":
                case "Int64":
                case "Decimal":
                case "Double":
                case "Single":
                case "Float":
                    // Numbers become quoted strings, so 5 gives '5', which Oracle converts when it
                    // compares or stores the value. Delete builds its filters with this overload.
                    retVal = this.GetSqlString(value.ToString()).Replace(',', '.');
                    break;
                case "Boolean":
                    retVal = (bool)value ? "1" : "0";
                    break;
                case "DateTime":
                    // Written the same way as in the protected overload, as a dash-separated value
                    // inside TO_TIMESTAMP with a dotted mask.
                    retVal = "TO_TIMESTAMP(" + GetSqlString(((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss")) + ",'YYYY.MM.DD HH24:MI:SS')";
                    break;
                case "TimeSpan":
                    // Written as a tick count, the same as in the protected overload.
                    retVal = ((TimeSpan)value).Ticks.ToString();
                    break;
                case "Byte[]":
                    retVal = null;
                    break;
                case "Nullable`1":
                    DateTime? dttm = null;
                    if (value.GetType().Equals(typeof(Nullable<DateTime>)))
                    {
                        dttm = (Nullable<DateTime>)value;
                        if (dttm.HasValue)
                        {
                            retVal = this.GetSqlString(dttm.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                            break;
                        }
                        else
                        {
                            return "NULL";
                        }
                    }
                    var intValue = value.GetType().Equals(typeof(Nullable<int>)) ? (Nullable<int>)value : null;
                    if (intValue != null) return intValue.HasValue ? intValue.Value.ToString() : "NULL";

                    var longValue = value.GetType().Equals(typeof(Nullable<long>)) ? (Nullable<long>)value : null;
                    if (longValue != null) return longValue.HasValue ? longValue.Value.ToString() : "NULL";

                    var uintValue = value.GetType().Equals(typeof(Nullable<uint>)) ? (Nullable<uint>)value : null;
                    if (uintValue != null) return uintValue.HasValue ? uintValue.Value.ToString() : "NULL";

                    var ulongValue = value.GetType().Equals(typeof(Nullable<ulong>)) ? (Nullable<ulong>)value : null;
                    if (ulongValue != null) return ulongValue.HasValue ? ulongValue.Value.ToString() : "NULL";

                    var boolValue = value.GetType().Equals(typeof(Nullable<bool>)) ? (Nullable<bool>)value : null;
                    if (boolValue != null) return boolValue.HasValue ? boolValue.Value.ToString() : "NULL";

                    var floatValue = value.GetType().Equals(typeof(Nullable<float>)) ? (Nullable<float>)value : null;
                    if (floatValue != null) return floatValue.HasValue ? floatValue.Value.ToString().Replace(',', '.') : "NULL";

                    var doubleValue = value.GetType().Equals(typeof(Nullable<double>)) ? (Nullable<double>)value : null;
                    if (doubleValue != null) return doubleValue.HasValue ? doubleValue.Value.ToString().Replace(',', '.') : "NULL";

                    var decimalValue = value.GetType().Equals(typeof(Nullable<decimal>)) ? (Nullable<decimal>)value : null;
                    if (decimalValue != null) return decimalValue.HasValue ? decimalValue.Value.ToString().Replace(',', '.') : "NULL";

                    TimeSpan? tsp = null;
                    if (value.GetType().Equals(typeof(Nullable<TimeSpan>)))
                    {
                        tsp = (Nullable<TimeSpan>)value;
                        if (tsp.HasValue)
                        {
                            retVal = tsp.Value.Ticks.ToString();
                            break;
                        }
                        else
                        {
                            return "NULL";
                        }
                    }
                    throw new TypeAccessException(string.Format("Type not implemented: {0}", value.GetType().FullName));

                default:
                    // Any other type is written from its ToString() with no quoting.
                    retVal = value.ToString();
                    break;
            }


            return retVal;
        }

        /// <summary>
        /// Returns 0 on every call, since no generated key is read back here.
        /// </summary>
        public override int GetLastInsertId()
        {
            return 0;
        }

        public override string DbValueToString(object dbValue)
        {
            // Hands the value to the base conversion together with the dialect name "oracle".
            return this.DbValueToStringDefault(dbValue, "oracle");
        }

        /// <summary>
        /// Copies all values and their structure of the given document (by oldDocId) to a given new document (by newDocId).
        /// </summary>
        /// <param name="oldDocId">The id of the document to copy from.</param>
        /// <param name="newDocId">The id of the document to copy to.</param>
        public override void CopyValuesTree(int oldDocId, int newDocId)
        {
            String query = string.Empty;

            // Each copied row gets the id MAX(id) + row_number() in old-id order. Subquery a2
            // repeats the same numbering to map each old parent_id to its new id. For example,
            // with a MAX id of 100 and old rows 7 and 9, where 9 is a child of 7, the copies get
            // ids 101 and 102, and 102's parent is 101. A parent that lies outside the document
            // leaves parent_id NULL. All MAX subqueries see the table as it was when the statement
            // started.
            query =
                "INSERT INTO " + DbConfig.DbName + ".\"values_gaap\" " +
                "(\"parent_id\", \"document_id\", \"id\", \"elem_id\", \"value\", \"cb_value_other\", " +
                "\"supress_warning_messages\", " +
                "\"auto_computation_enabled\", \"send_account_balances\", \"comment\") " +
                "SELECT " +
                    "(SELECT a2.newid FROM ( " +
                        "SELECT ((SELECT MAX(r.\"id\") from (" + DbConfig.DbName + ".\"values_gaap\") r) + row_number() over (order by a1.\"id\")) newid, a1.\"id\" FROM (" + DbConfig.DbName + ".\"values_gaap\") a1 WHERE \"document_id\" = " + oldDocId + ") a2 WHERE a2.\"id\" = e.\"parent_id\"), " +
                    newDocId + "," +
                    "(SELECT MAX(r.\"id\") from " + DbConfig.DbName + ".\"values_gaap\" r) + row_number() over (order by e.\"id\"), " +
                    "e.\"elem_id\", e.\"value\", e.\"cb_value_other\", e.\"supress_warning_messages\", " +
                    "e.\"auto_computation_enabled\", e.\"send_account_balances\", e.\"comment\" " +
                    "FROM (" + DbConfig.DbName + ".\"values_gaap\") e " +
                    "where e.\"document_id\" = " + oldDocId + " order by e.\"id\"";

            this.ExecuteNonQuery(query);

            // The values_gcd table is copied with the same id and parent mapping as values_gaap
            // above.
            query =
                "INSERT INTO " + DbConfig.DbName + ".\"values_gcd\" " +
                "(\"parent_id\", \"document_id\", \"id\", \"elem_id\", \"value\", \"cb_value_other\", " +
                "\"supress_warning_messages\", " +
                "\"auto_computation_enabled\", \"send_account_balances\", \"comment\") " +
                "SELECT " +
                    "(SELECT a2.newid FROM ( " +
                        "SELECT ((SELECT MAX(r.\"id\") from (" + DbConfig.DbName + ".\"values_gcd\") r) + row_number() over (order by a1.\"id\")) newid, a1.\"id\" FROM (" + DbConfig.DbName + ".\"values_gcd\") a1 WHERE \"document_id\" = " + oldDocId + ") a2 WHERE a2.\"id\" = e.\"parent_id\"), " +
                    newDocId + ", " +
                    "(SELECT MAX(r.\"id\") from " + DbConfig.DbName + ".\"values_gcd\" r) + row_number() over (order by e.\"id\"), " +
                    "e.\"elem_id\", e.\"value\", e.\"cb_value_other\", e.\"supress_warning_messages\", " +
                    "e.\"auto_computation_enabled\", e.\"send_account_balances\", e.\"comment\" " +
                    "FROM (" + DbConfig.DbName + ".\"values_gcd\") e " +
                    "where e.\"document_id\" = " + oldDocId + " order by e.\"id\"";

            this.ExecuteNonQuery(query);
        }

        /// <summary>
        /// Copies assigned rights by level of a given id to a new id with the same level.
        /// </summary>
        /// <param name="level">Level (content-type) of the rights.</param>
        /// <param name="oldId">The id to copy from.</param>
        /// <param name="newId">The id to copy to.</param>
        public override void CopyRights(int level, int oldId, int newId)
        {
            String query = string.Empty;
            // Copies every rights row with the given content_type and ref_id oldId, giving the
            // copy ref_id newId and a new id of MAX(id) + row_number(). For example, with a MAX id
            // of 40 and two matching rows, the copies get ids 41 and 42.
            query =
                "INSERT INTO " + DbConfig.DbName + ".\"rights\" " +
                "( \"id\", \"role_id\", \"content_type\", \"ref_id\", \"rights\") " +
                "SELECT " +
                    "((SELECT MAX(r.\"id\") from " + DbConfig.DbName + ".\"rights\" r) + row_number() over (order by q.\"id\")), " +
                    "q.\"role_id\", q.\"content_type\", " + newId + ", q.\"rights\" " +
                    "FROM " + DbConfig.DbName + ".\"rights\" q " +
                    "WHERE q.\"content_type\" = " + level + " and q.\"ref_id\" = " + oldId;

            this.ExecuteNonQuery(query);
        }

        public override void UpdateFinancialYear(int financialYearId, int newDocId)
        {
            String query = string.Empty;
            // Sets financial_year_id on the single documents row whose id is newDocId. Both
            // numbers are written inline.
            query = "UPDATE " + DbConfig.DbName + ".\"documents\" SET \"financial_year_id\" = " + financialYearId + " WHERE \"id\" = " + newDocId;
            this.ExecuteNonQuery(query);
        }
    }
}
