/*
 * Adapts the shared database layer to MySQL. Several overrides fall back to the base class when
 * the configuration selects ODBC; otherwise they issue MySQL-specific SQL through the MySql.Data
 * client. Values become SQL text in two ways: one binds strings, blobs, MySqlDateTime and unlisted
 * types as ?-prefixed parameters on the inherited _command, and the other writes every value
 * inline. Schema reads come from SHOW, EXPLAIN, information_schema and the connection's GetSchema,
 * and are mapped into DbColumnInfo objects that CreateTableField can turn back into column
 * definitions. The Execute overrides wrap failures with the SQL text and turn cancellations into
 * OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

using MySql.Data;
using MySql.Data.MySqlClient;
using MySql.Data.Types;

using DbAccess.QueryBuilder;
using DbAccess.Exceptions;
using DbAccess.Structures;
using System.Collections.Concurrent;

namespace DbAccess.DbSpecific.MySQL
{
    /// <summary>
    /// Uses the inherited _command, Enquote and DbConfig. Because _command is reused across calls,
    /// its Parameters collection is state shared between the methods that touch it directly, such
    /// as ProcedureExists and the protected GetValueString.
    /// </summary>
    public class Database : DatabaseBase
    {
        /// <summary>
        /// In this class the logger is used only by LoadCSVData, which writes the built statement
        /// and the timing at debug level.
        /// </summary>
        internal log4net.ILog _log = AV.Log.LogHelper.GetLogger();

        public Database(DbConfig dbConfig)
            : base(dbConfig, '`', '`')
        {

        }

        /// <summary>
        /// Returns a MySQL connection for the current database configuration.
        /// </summary>
        /// <returns></returns>
        public override IDbConnection GetDbConnection()
        {
            // In ODBC mode the base connection is used. Otherwise a MySqlConnection with no
            // connection string is returned, so the caller must configure and open it.
            if (this.DbConfig.UseODBC)
                return base.GetDbConnection();

            // Any exception while constructing the MySQL connection falls back to the base class
            // connection instead of propagating.
            try
            {
                return new MySqlConnection();
            }
            catch (Exception)
            {
                return base.GetDbConnection();
            }
        }

        #region "Funktionen"

        public override bool TableExists(string dbName, string tableName)
        {
            if (this.DbConfig.UseODBC)
                return base.TableExists(dbName, tableName);

            // SHOW TABLES FROM a database returns one column named Tables_in_ followed by the
            // database name. The WHERE compares its lower-cased value with the lower-cased,
            // escaped table name, so the check ignores case. For example, with tableName Orders
            // the literal compared is 'orders'. The query runs on _command directly, so driver
            // errors arrive without the SQL text that the ExecuteScalar override appends.
            _command.CommandText = string.Format("SHOW TABLES FROM {0} WHERE LOWER({1}) = '{2}'", Enquote(dbName), Enquote("tables_in_" + dbName), MySqlHelper.EscapeString(tableName.ToLower()));
            // ExecuteScalar gives the first column of the first row, or null when no table
            // matched, and that null decides the result.
            return (_command.ExecuteScalar() != null);
        }
        public override bool TableExists(string tableName)
        {
            // Checks the table in the database named by the configuration.
            return TableExists(this.DbConfig.DbName, tableName);
        }

        public override bool ProcedureExists(string dbName, string procedureName)
        {
            if (this.DbConfig.UseODBC)
                return base.ProcedureExists(dbName, procedureName);

            try
            {
                // ?routine_schema and ?routine_name are MySql.Data parameter markers, bound by the
                // two parameters added below.
                _command.CommandText = "SELECT COUNT(*) FROM information_schema.routines WHERE routine_schema = ?routine_schema AND routine_name = ?routine_name";
                // Clearing first removes parameters that earlier calls left on the shared
                // _command, so only the two parameters below are bound.
                _command.Parameters.Clear();
                _command.Parameters.Add(new MySqlParameter("routine_schema", dbName));
                _command.Parameters.Add(new MySqlParameter("routine_name", procedureName));
                // COUNT(*) comes back as a number. Convert.ToBoolean turns any non-zero count into
                // true, so one matching routine gives true and none gives false.
                return Convert.ToBoolean(_command.ExecuteScalar());
            }
            finally
            {
                // The finally clears the parameters again, even when the query throws, so they are
                // not carried into the next statement run on _command.
                _command.Parameters.Clear();
            }
        }

        public override bool ProcedureExists(string procedureName)
        {
            if (this.DbConfig.UseODBC)
                return base.ProcedureExists(procedureName);

            // Outside ODBC mode this checks the procedure in the configured default database.
            return ProcedureExists(this.DbConfig.DbName, procedureName);
        }

        public override IDbCommand GetDbCommand()
        {
            if (this.DbConfig.UseODBC)
                return base.GetDbCommand();

            // Like GetDbConnection, this returns an unconfigured MySQL object outside ODBC mode.
            // There is no catch here, so a failing constructor throws to the caller.
            return new MySqlCommand();
        }

        public override IDbDataAdapter GetDbAdapter()
        {
            if (this.DbConfig.UseODBC)
                return base.GetDbAdapter();

            // Returns a MySQL adapter with no command attached; the caller assigns the select
            // command.
            return new MySqlDataAdapter();
        }

        /// <summary>
        /// Replace ISO-8859-1 characters of MySQL to ASCII Characters.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override string ReplaceSpecialChars(string value)
        {
            // Each two-character sequence starting with U+00C3 is replaced by the German letter
            // given as the second argument. Several sequences map to the same letter: two go to Ä,
            // two to Ö, two to Ü and two to ß. No replacement letter contains U+00C3, so one
            // replacement never creates input for another, and the order of the chain does not
            // change the outcome. A null value throws NullReferenceException.
            return value.Replace(Convert.ToString('\u00C3') + Convert.ToString('\u0084'), "Ä")
            .Replace(Convert.ToString('\u00C3') + Convert.ToString('\u201E'), "Ä")
            .Replace(Convert.ToString('\u00C3') + Convert.ToString('\u00A4'), "ä")
            .Replace(Convert.ToString('\u00C3') + Convert.ToString('\u0096'), "Ö")
            .Replace(Convert.ToString('\u00C3') + Convert.ToString('\u2013'), "Ö")
            .Replace(Convert.ToString('\u00C3') + Convert.ToString('\u00B6'), "ö")
            .Replace(Convert.ToString('\u00C3') + Convert.ToString('\u009C'), "Ü")
            .Replace(Convert.ToString('\u00C3') + Convert.ToString('\u0153'), "Ü")
            .Replace(Convert.ToString('\u00C3') + Convert.ToString('\u00BC'), "ü")
            .Replace(Convert.ToString('\u00C3') + Convert.ToString('\u0178'), "ß")
            .Replace(Convert.ToString('\u00C3') + Convert.ToString('\u009F'), "ß");
        }

        /// <summary>
        /// Returns the sql string for the value. (escaped)
        /// Only for MySQL.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override string GetSqlString(string value)
        {
            // MySqlHelper.EscapeString escapes quotes and backslashes before the text reaches the
            // base GetSqlString. The base therefore only ever sees MySQL-escaped text.
            return base.GetSqlString(MySqlHelper.EscapeString(value));
        }

        public override void CreateDatabaseIfNotExists(string dbName)
        {
            // IF NOT EXISTS makes repeated calls harmless: MySQL gives a warning instead of an
            // error when the database is already there.
            ExecuteNonQuery("CREATE DATABASE IF NOT EXISTS " + Enquote(dbName));
        }

        public override void DropDatabaseIfExists(string dbName)
        {
            // IF EXISTS lets this run on a database that is missing without raising an error.
            ExecuteNonQuery("DROP DATABASE IF EXISTS " + Enquote(dbName));
        }
        public override void DropTableIfExists(string dbName, string tableName)
        {
            // The table name is qualified with the database, so this works regardless of the
            // connection's current database.
            ExecuteNonQuery("DROP TABLE IF EXISTS " + Enquote(dbName, tableName));
        }

        public override List<string> GetSchemaList()
        {
            try
            {
                // Each row of SHOW DATABASES holds one database name.
                return GetColumnStringValues("SHOW DATABASES");
            }
            catch (Exception ex)
            {
                // The failure is rethrown as a plain Exception with the original message only. The
                // original exception is not kept as InnerException, so its type and stack trace
                // are not passed on.
                throw new Exception("Could not get schema list: " + ex.Message);
            }
        }

        public override List<string> GetTableList(string dbName)
        {
            try
            {
                // SHOW TABLES lists the table names of the given database, one per row. Failures
                // are rethrown the same way as in GetSchemaList.
                return GetColumnStringValues("SHOW TABLES FROM " + Enquote(dbName));
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get table list: " + ex.Message);
            }
        }


        public override void ClearTable(string dbName, string tableName)
        {
            // TRUNCATE removes all rows in one step. For a table with an AUTO_INCREMENT column it
            // also resets the counter, which a DELETE would not do.
            ExecuteNonQuery("TRUNCATE TABLE " + Enquote(dbName, tableName));
        }

        /// <summary>
        /// Builds the SQL fragment for one value of a statement being assembled on _command. Some
        /// types are added as MySqlParameters named parameterName and written as ?parameterName,
        /// with paramCount raised by one each time. All other types are written inline as literals.
        /// Null and DBNull give the keyword NULL, and no parameter is added for them. The info and
        /// originalColumnName arguments are not read here.
        /// </summary>
        protected override string GetValueString(string parameterName, object value, ref int paramCount, Dictionary<string, DbColumnInfo> info = null, string originalColumnName = "")
        {
            if (value == null || value.GetType() == typeof(DBNull))
                return "NULL";

            string result;

            // Parameter erstellen
            switch (value.GetType().Name)
            {
                case "String":
                    // Strings are bound rather than inlined, so their content never has to be
                    // escaped into the SQL text.
                    MySqlParameter mySqlParameter = new MySqlParameter(parameterName, MySqlDbType.String);
                    _command.Parameters.Add(mySqlParameter);
                    mySqlParameter.Value = value;
                    result = "?" + parameterName;
                    paramCount += 1;
                    break;
                case "Single":
                case "Double":
                case "Decimal":
                    // Floating-point and decimal values are formatted with the current culture,
                    // and any comma in the result of GetSqlString is then turned into a dot. For
                    // example, 3.5 under a culture that writes 3,5 comes out with 3.5.
                    result = GetSqlString(value.ToString()).Replace(',', '.');
                    break;
                case "Byte[]":
                    // A byte array goes into a LongBlob parameter whose size is set to the array
                    // length.
                    MySqlParameter blobParameter = new MySqlParameter(parameterName, MySqlDbType.LongBlob, ((byte[])value).Length);
                    _command.Parameters.Add(blobParameter);
                    blobParameter.Value = value;
                    result = "?" + parameterName;
                    paramCount += 1;
                    break;
                case "Boolean":
                    // Booleans become the literals 1 and 0, which fit the TINYINT(1) type that
                    // CreateTableField writes for DbBool.
                    result = (bool)value == true ? "1" : "0";
                    break;
                case "Int16":
                case "Int32":
                case "Int64":
                case "UInt16":
                case "UInt32":
                case "UInt64":
                case "Byte":
                    // Integer types are inlined through GetSqlString, the same escaping path that
                    // the public overload uses for strings.
                    result = GetSqlString(value.ToString());
                    break;
                case "DateTime":
                    // The fixed format yyyy-MM-dd HH:mm:ss drops any fraction of a second.
                    result = GetSqlString(((DateTime) value).ToString("yyyy-MM-dd HH:mm:ss"));
                    break;
                case "MySqlDateTime":
                    // A MySqlDateTime is bound as a DateTime parameter as it is. The public
                    // overload, by contrast, first converts it to DateTime.
                    MySqlParameter dateTimeParameter = new MySqlParameter(parameterName, MySqlDbType.DateTime);
                    _command.Parameters.Add(dateTimeParameter);
                    dateTimeParameter.Value = value;
                    result = "?" + parameterName;
                    paramCount += 1;
                    break;
                case "TimeSpan":
                    // A TimeSpan is written as its tick count in 100-nanosecond units, not as a
                    // TIME literal. One second becomes 10000000.
                    result = ((TimeSpan) value).Ticks.ToString();
                    break;
                case "Nullable`1":
                    if (value.GetType().Equals(typeof(Nullable<DateTime>)))
                    {
                        DateTime? tempValue = (DateTime?) value;

                        if (tempValue != null)
                            result = GetSqlString(tempValue.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(Nullable<int>)))
                    {
                        int? tempValue = (int?) value;

                        if (tempValue != null)
                            result = tempValue.Value.ToString();
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(Nullable<long>)))
                    {
                        Nullable<long> tempValue = (Nullable<long>) value;

                        if (tempValue.HasValue)
                            result = tempValue.Value.ToString();
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(Nullable<uint>)))
                    {
                        Nullable<uint> tempValue = (uint?) value;

                        if (tempValue != null)
                            result = tempValue.Value.ToString();
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(Nullable<ulong>)))
                    {
                        ulong? tempValue = (ulong?) value;

                        if (tempValue != null)
                            result = tempValue.Value.ToString();
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(Nullable<bool>)))
                    {
                        bool? tempValue = (bool?) value;

                        if (tempValue != null)
                            result = tempValue.Value.ToString();
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(Nullable<float>)))
                    {
                        float? tempValue = (float?) value;

                        if (tempValue != null)
                            result = tempValue.Value.ToString().Replace(',', '.');
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(Nullable<double>)))
                    {
                        double? tempValue = (double?) value;

                        if (tempValue != null)
                            result = tempValue.Value.ToString().Replace(',', '.');
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(Nullable<decimal>)))
                    {
                        decimal? tempValue = (decimal?) value;

                        if (tempValue != null)
                            result = tempValue.Value.ToString().Replace(',', '.');
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(Nullable<TimeSpan>)))
                    {
                        TimeSpan? tempValue = (TimeSpan?) value;

                        if (tempValue != null)
                            result = tempValue.Value.Ticks.ToString();
                        else
                            return "NULL";
                    }
                    else throw new System.NotImplementedException("Type not implemented.");
                    break;

                default:
                    // Any type not listed, an enum for example, is bound as a string parameter
                    // holding its ToString text; an enum therefore binds its member name.
                    MySqlParameter textParameter = new MySqlParameter(parameterName, MySqlDbType.String);
                    _command.Parameters.Add(textParameter);
                    textParameter.Value = value.ToString();
                    result = "?" + parameterName;
                    paramCount += 1;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Inline-only counterpart of the protected overload. Nothing is added to _command, every
        /// handled value is written straight into the SQL text, and null or DBNull give NULL.
        /// </summary>
        public override string GetValueString(object value)
        {
            if (value == null || value.GetType() == typeof(DBNull))
                return "NULL";

            string result;

            // Parametration
            switch (value.GetType().Name)
            {
                case "String":
                    // Strings are escaped by GetSqlString and written into the SQL text instead of
                    // being bound.
                    result = GetSqlString(value.ToString());
                    break;
                case "Single":
                case "Double":
                case "Decimal":
                    // The same comma-to-dot conversion as in the protected overload, so 3,5 under
                    // a comma culture ends up as 3.5.
                    result = GetSqlString(value.ToString()).Replace(',', '.');
                    break;
                case "Byte[]":
                    result = null;
                    break;
                case "Int16":
                case "Int32":
                case "Int64":
                case "UInt16":
                case "UInt32":
                case "UInt64":
                case "Byte":
                    // Integer types take the same GetSqlString path as strings.
                    result = GetSqlString(value.ToString());
                    break;
                case "DateTime":
                    result = GetSqlString(((DateTime) value).ToString("yyyy-MM-dd HH:mm:ss"));
                    break;
                case "MySqlDateTime":
                    MySqlDateTime date = (MySqlDateTime) value;
                    // The MySqlDateTime is converted through its Value property, then formatted
                    // like a DateTime.
                    DateTime dateTime = date.Value;
                    result = GetSqlString(dateTime.ToString("yyyy-MM-dd HH:mm:ss"));
                    break;
                case "TimeSpan":
                    // Written as a tick count, so one second gives 10000000.
                    result = ((TimeSpan)value).Ticks.ToString();
                    break;
                case "Nullable`1":
                    if (value.GetType().Equals(typeof(Nullable<DateTime>)))
                    {
                        DateTime? tempValue = (DateTime?) value;

                        if (tempValue != null)
                            result = GetSqlString(tempValue.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(Nullable<int>)))
                    {
                        Nullable<int> tempValue = (Nullable<int>) value;

                        if (tempValue != null)
                            result = tempValue.Value.ToString();
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(Nullable<long>)))
                    {
                        Nullable<long> tempValue = (Nullable<long>) value;

                        if (tempValue != null)
                            result = tempValue.Value.ToString();
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(Nullable<uint>)))
                    {
                        Nullable<uint> tempValue = (Nullable<uint>) value;

                        if (tempValue != null)
                            result = tempValue.Value.ToString();
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(Nullable<ulong>)))
                    {
                        Nullable<ulong> tempValue = (Nullable<ulong>) value;

                        if (tempValue != null)
                            result = tempValue.Value.ToString();
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(Nullable<bool>)))
                    {
                        Nullable<bool> tempValue = (Nullable<bool>) value;

                        if (tempValue != null)
                            result = tempValue.Value.ToString();
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(Nullable<float>)))
                    {
                        float? tempValue = (float?) value;

                        if (tempValue != null)
                            result = tempValue.Value.ToString().Replace(',', '.');
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(Nullable<double>)))
                    {
                        double? tempValue = (double?) value;

                        if (tempValue != null)
                            result = tempValue.Value.ToString().Replace(',', '.');
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(Nullable<decimal>)))
                    {
                        decimal? tempValue = (decimal?) value;

                        if (tempValue != null)
                            result = tempValue.Value.ToString().Replace(',', '.');
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(Nullable<TimeSpan>)))
                    {
                        TimeSpan? tempValue = (TimeSpan?) value;

                        if (tempValue != null)
                            result = tempValue.Value.Ticks.ToString();
                        else
                            return "NULL";
                    }
                    else throw new System.NotImplementedException("Type not implemented.");
                    break;
                default:
                    // The ToString text is returned unchanged, so an enum value appears as its
                    // bare member name.
                    result = value.ToString();
                    break;
            }

            return result;
        }

        /// <summary>
        /// In MySQL, CHANGE COLUMN needs the full column definition, not just the new name. The
        /// method therefore reads oldName's current definition from GetColumnInfos(tableName) and
        /// reissues it under newName.
        /// </summary>
        public override void RenameColumn(string tableName, string oldName, string newName)
        {
            var columns = GetColumnInfos(tableName).Where(col => col.Name == oldName);
            // Names are compared exactly and case-sensitively. No match, or more than one, raises
            // InvalidOperationException before any SQL runs.
            if (columns.Count() != 1)
            {
                throw new InvalidOperationException("Die Spalte " + oldName + " existiert nicht in der Tabelle " + tableName);
            }

            // After the count check this is the single matching column.
            string columnDefinition = DbMapping.GetColumnDefinitionFromColumnInfo(columns.FirstOrDefault());

            // Every occurrence of the quoted old name is removed from the definition text, so that
            // only the new name appears between CHANGE COLUMN and the type.
            string sql = "ALTER TABLE " + Enquote(tableName) + " CHANGE COLUMN " + Enquote(oldName) + " " + Enquote(newName) + " " + columnDefinition.Replace(Enquote(oldName), "");

            ExecuteNonQuery(sql);
        }


        /// <summary>
        /// Formats a value read from the database as text. Null and DBNull become the word NULL.
        /// </summary>
        public override string DbValueToString(object dbValue)
        {
            if (dbValue == null || dbValue.GetType() == typeof(DBNull))
                return "NULL";

            string result;

            switch (dbValue.GetType().Name)
            {
                case "MySqlDateTime":
                    // GetDateTime converts the MySqlDateTime, which is then written as yyyy-MM-dd
                    // HH:mm:ss. Every other type goes to DbValueToStringDefault with a null second
                    // argument.
                    result = (((MySqlDateTime) dbValue).GetDateTime()).ToString("yyyy-MM-dd HH:mm:ss");
                    break;
                default:
                    result = DbValueToStringDefault(dbValue, null);
                    break;
            }

            return result;
        }

        #region "Struktur"

        /// <summary>
        /// Liefert die Spaltennamen der angegebenen Tabelle.
        /// </summary>
        /// <param name="dbName"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override List<string> GetColumnNames(string dbName, string tableName)
        {
            List<string> result = new List<string>();

            // SHOW COLUMNS returns one row per column in table order, with the name in its Field
            // column. The using block closes the reader even if reading fails.
            using (IDataReader reader = ExecuteReader("SHOW COLUMNS FROM " + Enquote(dbName, tableName)))
            {
                while (reader.Read())
                {
                    result.Add(reader["Field"].ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// Liefert die Spalten der angegebenen Tabelle.
        /// </summary>
        /// <param name="dbName"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override List<DbColumnInfo> GetColumnInfos(string dbName, string tableName)
        {
            // EXPLAIN on a table returns the same rows as SHOW COLUMNS. Positions 0 to 5 are read
            // below as Field, Type, Null, Key, Default and Extra.
            string explainSql = "EXPLAIN " + Enquote(dbName) + "." + Enquote(tableName);
            IDataReader reader = null;
            List<DbColumnInfo> result = new List<DbColumnInfo>();
            try
            {
                reader = ExecuteReader(explainSql);
                while (reader.Read())
                {
                    DbColumnInfo column = new DbColumnInfo();
                    column.Name = reader.GetString(0);
                    column.OriginalType = reader.GetString(1);
                    // Nullability, key, default and extra data are read only when there are at
                    // least six columns; otherwise those properties keep their DbColumnInfo
                    // defaults.
                    if (reader.FieldCount >= 6)
                    {
                        if (reader.GetString(2) == "YES")
                        {
                            column.AllowDBNull = true;
                        }
                        else
                        {
                            column.AllowDBNull = false;
                        }
                        // Only the key value PRI marks a primary key. UNI and MUL, unique and
                        // plain indexes, count as not primary.
                        if (reader.GetString(3) == "PRI")
                        {
                            column.IsPrimaryKey = true;
                        }
                        else
                        {
                            column.IsPrimaryKey = false;
                        }
                        if (!reader.IsDBNull(4))
                        {
                            column.DefaultValue = reader.GetString(4);
                        }
                        if (!reader.IsDBNull(5))
                        {
                            // auto_increment is searched for anywhere in Extra, ignoring case,
                            // because Extra can hold several flags at once.
                            if (reader.GetString(5).IndexOf("auto_increment", StringComparison.OrdinalIgnoreCase) != -1)
                            {
                                column.AutoIncrement = true;
                            }
                        }
                    }
                    // The prefix tests run in order, and datetime and timestamp are tested first.
                    // Otherwise datetime would be taken by the date test and timestamp by the time
                    // test.
                    if (column.OriginalType.StartsWith("datetime") || column.OriginalType.StartsWith("timestamp"))
                    {
                        column.Type = DbColumnTypes.DbDateTime;
                    }
                    else if (column.OriginalType.StartsWith("date"))
                    {
                        column.Type = DbColumnTypes.DbDate;
                    }
                    else if (column.OriginalType.StartsWith("time"))
                    {
                        column.Type = DbColumnTypes.DbTime;
                    }
                    else if (column.OriginalType.StartsWith("bigint"))
                    {
                        column.Type = DbColumnTypes.DbBigInt;

                        if (column.OriginalType.Contains("(") && column.OriginalType.Contains(")"))
                        {
                            // Takes the text between the parentheses. For bigint(20), IndexOf("(")
                            // is 6 and IndexOf(")") is 9, so Substring(7, 2) gives 20, which is
                            // stored in NumericScale.
                            column.NumericScale = Convert.ToInt32(column.OriginalType.Substring(column.OriginalType.IndexOf("(") + 1, column.OriginalType.IndexOf(")") - (column.OriginalType.IndexOf("(") + 1)));
                        }
                    } else if (column.OriginalType.StartsWith("int") || column.OriginalType.StartsWith("smallint") || column.OriginalType.StartsWith("tinyint"))
                    {
                        column.Type = DbColumnTypes.DbInt;

                        if (column.OriginalType.Contains("(") && column.OriginalType.Contains(")"))
                        {
                            // Same parsing for int, smallint and tinyint. For example, tinyint(1)
                            // stores 1 in NumericScale, and an unparsable number inside the
                            // parentheses throws FormatException.
                            column.NumericScale = Convert.ToInt32(column.OriginalType.Substring(column.OriginalType.IndexOf("(") + 1, column.OriginalType.IndexOf(")") - (column.OriginalType.IndexOf("(") + 1)));
                        }
                    }
                    else if (column.OriginalType.StartsWith("blob") || column.OriginalType.StartsWith("tinyblob") || column.OriginalType.StartsWith("binary(0)"))
                    {
                        // Of the binary types only the prefix binary(0) matches here. Varbinary is
                        // handled further down, and any other binary(n) falls through to
                        // DbUnknown.
                        column.Type = DbColumnTypes.DbBinary;
                    }
                    else if (column.OriginalType.StartsWith("char") || column.OriginalType.StartsWith("varchar"))
                    {
                        column.Type = DbColumnTypes.DbText;
                        if (column.OriginalType.Contains("(") && column.OriginalType.Contains(")"))
                        {
                            // The length between the parentheses becomes MaxLength; varchar(255)
                            // gives 255.
                            column.MaxLength = Convert.ToInt32(column.OriginalType.Substring(column.OriginalType.IndexOf("(") + 1, column.OriginalType.IndexOf(")") - (column.OriginalType.IndexOf("(") + 1)));
                        }

                    }
                    else if (column.OriginalType.StartsWith("decimal"))
                    {
                        column.Type = DbColumnTypes.DbNumeric;
                        if (column.OriginalType.Contains("(") && column.OriginalType.Contains(",") && column.OriginalType.Contains(")"))
                        {
                            // For decimal(10,2), the comma is at 10 and the closing parenthesis at
                            // 12, so Substring(11, 1) gives a scale of 2.
                            column.NumericScale = Convert.ToInt32(column.OriginalType.Substring(column.OriginalType.IndexOf(",") + 1, column.OriginalType.IndexOf(")") - (column.OriginalType.IndexOf(",") + 1)));
                            // The precision, the text between the opening parenthesis and the
                            // comma, goes into OrdinalPosition. For decimal(10,2) that is
                            // Substring(8, 2), giving 10.
                            column.OrdinalPosition = Convert.ToInt32(column.OriginalType.Substring(column.OriginalType.IndexOf("(") + 1, column.OriginalType.IndexOf(",") - column.OriginalType.IndexOf("(") - 1));
                            // MaxLength is precision plus scale, so decimal(10,2) gives 12.
                            // CreateTableField subtracts the scale again to write NUMERIC(10,2).
                            column.MaxLength = column.NumericScale + column.OrdinalPosition;
                        }
                    }
                    else if (column.OriginalType.StartsWith("double"))
                    {
                        column.Type = DbColumnTypes.DbNumeric;
                        if (column.OriginalType.Contains("(") && column.OriginalType.Contains(",") && column.OriginalType.Contains(")"))
                        {
                            // For double only the scale after the comma is taken. A plain double
                            // with no parentheses keeps the default scale.
                            column.NumericScale = Convert.ToInt32(column.OriginalType.Substring(column.OriginalType.IndexOf(",") + 1, column.OriginalType.IndexOf(")") - (column.OriginalType.IndexOf(",") + 1)));

                        }
                    }
                    else if (column.OriginalType.StartsWith("longblob") || column.OriginalType.StartsWith("varbinary") || column.OriginalType.StartsWith("mediumblob"))
                    {
                        column.Type = DbColumnTypes.DbBinary;
                    }
                    else if (column.OriginalType.StartsWith("longtext") || column.OriginalType.StartsWith("mediumtext") || column.OriginalType.StartsWith("text"))
                    {
                        // tinytext starts with none of these prefixes and ends up as DbUnknown.
                        column.Type = DbColumnTypes.DbLongText;
                    }
                    else
                    {
                        // Types no test above covers, such as float, enum or mediumint, are
                        // DbUnknown.
                        column.Type = DbColumnTypes.DbUnknown;
                    }

                    result.Add(column);
                }
                return result;
            }
            catch (Exception)
            {
                // Any error, including a parse failure in the type suffixes above, is passed on
                // rather than a partial list.
                throw;
            }
            finally
            {
                // The reader is closed in finally, so the connection is freed for the next reader
                // even when parsing a type suffix throws.
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }
        }

        #region "Anlege-Methoden"

        public override int GetLastInsertId()
        {
            return Convert.ToInt32(ExecuteScalar("SELECT LAST_INSERT_ID()"));
        }

        public override string FunctionSubstring(string value, int startindex, int length)
        {
            // Only builds the expression text; value is inserted as given, so it must already be a
            // column name or a quoted literal. SUBSTR counts from 1: FunctionSubstring("name", 1,
            // 3) gives SUBSTR(name,1,3), the first three characters.
            return "SUBSTR(" + value + "," + startindex.ToString() + "," + length.ToString() + ")";
        }

        #endregion

        #endregion

        #endregion
        
        private bool IsOperationCanceledException(Exception ex)
        {
            // True when the exception itself, or its direct InnerException, is a MySqlException
            // with Number 1317 or 1028. These are the two server error numbers this class reports
            // as cancellation. Deeper nesting is not searched.
            return ex.InnerException != null && ex.InnerException is MySqlException && ((ex.InnerException as MySqlException).Number == 1317 || (ex.InnerException as MySqlException).Number == 1028) || ex is MySqlException && ((ex as MySqlException).Number == 1317 || (ex as MySqlException).Number == 1028);
        }

        /// <summary>
        /// Most statements in this class run through this override. Because of it, callers of those
        /// methods see a cancellation or an exception that carries the SQL text.
        /// </summary>
        public override int ExecuteNonQuery(string sql)
        {
            try
            {
                return base.ExecuteNonQuery(sql);
            }
            catch (MySqlPacketSizeException)
            {
                // MySqlPacketSizeException is caught first and rethrown untouched, so callers can
                // still catch it by its type and not as a wrapped Exception.
                throw;
            }
            catch (Exception ex)
            {
                if (IsOperationCanceledException(ex))
                    throw new OperationCanceledException();

                // Other failures are wrapped with the SQL on a new line after the message, and the
                // original is kept as InnerException.
                throw new Exception(ex.Message + System.Environment.NewLine + sql, ex);
            }
        }

        public override IDataReader ExecuteReader(string sql, CommandBehavior behavior)
        {
            try
            {
                // Same handling as ExecuteNonQuery, without the packet size pass-through. Errors
                // raised while reading rows later, after this returns, are not caught here.
                return base.ExecuteReader(sql, behavior);
            }
            catch (Exception ex)
            {
                if (IsOperationCanceledException(ex))
                    throw new OperationCanceledException();

                throw new Exception(ex.Message + System.Environment.NewLine + sql, ex);
            }
        }

        public override object ExecuteScalar(string sql)
        {
            try
            {
                // Same wrapping as ExecuteReader: a cancellation becomes
                // OperationCanceledException, and anything else carries the SQL text.
                return base.ExecuteScalar(sql);
            }
            catch (Exception ex)
            {
                if (IsOperationCanceledException(ex))
                    throw new OperationCanceledException();

                throw new Exception(ex.Message + System.Environment.NewLine + sql, ex);
            }
        }

        /// <summary>
        /// CHANGE COLUMN gives the column columnName the name and definition of columnInfo.
        /// </summary>
        public override void ModifyColumn(string tableName, string columnName, DbColumnInfo columnInfo)
        {
            // CreateTableField starts with columnInfo's own quoted name, so the statement renames
            // and redefines the column in one step. The primary key clause that CreateTableFields
            // adds is not part of this statement.
            this.ExecuteNonQuery("ALTER TABLE " + Enquote(tableName) + " CHANGE COLUMN " + Enquote(columnName) + " " + CreateTableField(columnInfo));
        }

        public override void AddAutoIncrementPrimaryColumn(string tableName, string columnName)
        {
            // Adds an INT(11) AUTO_INCREMENT column at the front of the table and makes it the
            // primary key in one ALTER. MySQL requires an AUTO_INCREMENT column to be a key, so
            // both parts must be in the same statement. It fails if the table already has a
            // primary key.
            string stmt = string.Format("ALTER TABLE {0} ADD COLUMN {1} INT(11) NOT NULL AUTO_INCREMENT FIRST, ADD PRIMARY KEY ({1})", Enquote(tableName), Enquote(columnName));
            this.ExecuteNonQuery(stmt);
        }

        public override void AddAutoIncrementPrimaryColumn(string dbName, string tableName, string columnName)
        {
            // Same statement, with the table qualified by dbName.
            string stmt = string.Format("ALTER TABLE {0} ADD COLUMN {1} INT(11) NOT NULL AUTO_INCREMENT FIRST, ADD PRIMARY KEY ({1})", Enquote(dbName, tableName), Enquote(columnName));
            this.ExecuteNonQuery(stmt);
        }

        public override string[] GetIndexNames(string tableName)
        {
            List<string> indices = new List<string>();

            // Column 2 of SHOW INDEX is Key_name. There is one row per column of each index, so
            // the name of a multi-column index appears once for each of its columns.
            using (IDataReader indexDataReader = this.ExecuteReader(string.Format("SHOW INDEX FROM {0}", Enquote(tableName))))
            {
                while (indexDataReader.Read())
                {
                    indices.Add(indexDataReader.GetString(2));
                }
            }

            return indices.ToArray();
        }
        public override string[] GetIndexNames(string dbName, string tableName)
        {
            List<string> indices = new List<string>();

            // Same as the overload above, with the table qualified by dbName.
            using (IDataReader indexDataReader = this.ExecuteReader(string.Format("SHOW INDEX FROM {0}", Enquote(dbName, tableName))))
            {
                while (indexDataReader.Read())
                {
                    indices.Add(indexDataReader.GetString(2));
                }
            }

            return indices.ToArray();
        }

        public override void SetHighTimeout() {
            // Without GLOBAL, SET changes only the current session, so both network timeouts rise
            // to 99999 seconds for this connection alone.
            ExecuteNonQuery("set net_write_timeout=99999, net_read_timeout=99999");
        }

        public override string PrepareCreateFromSelect(string dbNameFrom, string tableNameFrom, string selection, string dbNameCreate, string tableNameCreate)
        {
            // Returns the statement without running it. CREATE TABLE ... SELECT creates the table
            // from the result columns of the selection. selection is inserted unquoted, so it must
            // already be valid select-list text.
            return string.Format("CREATE TABLE {0} SELECT {1} FROM {2}", Enquote(dbNameCreate, tableNameCreate), selection, Enquote(dbNameFrom, tableNameFrom));
        }

        public override string GetProcedureDefinition(string dbName, string procedureName)
        {
            string result = string.Empty;
            string resultHelper = string.Empty;

            // Column 2 of SHOW CREATE PROCEDURE holds the full CREATE statement. If several rows
            // came back, the loop keeps the last one.
            using (IDataReader reader = this.ExecuteReader(string.Format("SHOW CREATE PROCEDURE {0}", Enquote(dbName, procedureName))))
            {
                while (reader.Read())
                {
                    result = reader.GetString(2);
                }
            }

            // ROUTINE_DEFINITION holds only the body of the procedure. The names are escaped and
            // inlined because this reader call takes no parameters.
            using (IDataReader reader = this.ExecuteReader("SELECT ROUTINE_DEFINITION FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_SCHEMA = '" + MySqlHelper.EscapeString(dbName) + "' AND ROUTINE_TYPE = 'PROCEDURE' AND ROUTINE_NAME = '" + MySqlHelper.EscapeString(procedureName) + "'"))
            {
                while (reader.Read())
                {
                    resultHelper = reader[0].ToString();
                }
            }

            // As many characters as the information_schema body holds are cut off the end of the
            // CREATE text, and that body is appended. A 60-character CREATE text with a
            // 20-character body keeps its first 40 characters plus the body. If nothing was found,
            // both strings are empty and so is the result; a body longer than the CREATE text
            // makes Substring throw.
            return result.Substring(0, result.Length - resultHelper.Length) + resultHelper;

        }

        public override List<string> GetProcedures(string dbName)
        {
            List<string> result = new List<string>();
            // Db filters SHOW PROCEDURE STATUS to one database, and the Name column of each row is
            // collected.
            using (IDataReader reader = this.ExecuteReader(string.Format("SHOW PROCEDURE STATUS WHERE DB='{0}'", MySqlHelper.EscapeString(dbName))))
            {
                while (reader.Read())
                {
                    result.Add(reader["Name"].ToString());
                }
            }

            return result;
        }

        public override void CreateTable(string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
        {
            try
            {
                // An empty engine argument selects MyISAM. The message of the caught exception
                // already holds the SQL added by ExecuteNonQuery. A cancellation is wrapped here
                // as well, so callers receive a plain Exception with the
                // OperationCanceledException as its inner exception.
                this.ExecuteNonQuery("CREATE TABLE " + Enquote(tableName) + " " + CreateTableFields(fields) + " Engine = " + (string.IsNullOrEmpty(engine) ? "MyISAM" : engine));
            }
            catch (Exception ex)
            {
                throw new Exception("Fehler beim Erzeugen der Tabelle " + Enquote(tableName) + ": " + ex.Message, ex);
            }
        }
        public override void CreateTable(string database, string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
        {
            try
            {
                // Same as the overload above, with the table qualified by database.
                this.ExecuteNonQuery("CREATE TABLE " + Enquote(database, tableName) + " " + CreateTableFields(fields) + " Engine = " + (string.IsNullOrEmpty(engine) ? "MyISAM" : engine));
            }
            catch (Exception ex)
            {
                throw new Exception("Fehler beim Erzeugen der Tabelle " + Enquote(database, tableName) + ": " + ex.Message, ex);
            }
        }

        public override void CreateTableIfNotExists(string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
        {
            try
            {
                // IF NOT EXISTS leaves an existing table as it is, even if its columns differ from
                // fields.
                this.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + Enquote(tableName) + " " + CreateTableFields(fields) + " Engine = " + (string.IsNullOrEmpty(engine) ? "MyISAM" : engine));
            }
            catch (Exception ex)
            {
                throw new Exception("Fehler beim Erzeugen der Tabelle " + Enquote(tableName) + ": " + ex.Message, ex);
            }
        }

        public override void CreateTableIfNotExists(string database, string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
        {
            try
            {
                // Same as the overload above, with the table qualified by database.
                this.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + Enquote(database, tableName) + " " + CreateTableFields(fields) + " Engine = " + (string.IsNullOrEmpty(engine) ? "MyISAM" : engine));
            }
            catch (Exception ex)
            {
                throw new Exception("Fehler beim Erzeugen der Tabelle " + Enquote(database, tableName) + ": " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Erstellt die Feld-List dür ein CREATE TABLE aus den übergebenen Feldinfo-Objekten.
        /// </summary>
        /// <param name="fields">DbColumnInfo-Felderauflistung.</param>
        /// <returns>Feld-List als String.</returns>
        private string CreateTableFields(IEnumerable<DbColumnInfo> fields)
        {
            // Feld-List aufbauen über Enumeration
            var primaryKeyNames = new List<string>();
            // Each field definition is appended with a trailing comma. Then one composite PRIMARY
            // KEY clause lists every field marked IsPrimaryKey, in input order. For example,
            // fields id (key) and name give (id definition, name definition, PRIMARY KEY (`id`)).
            // The final Remove drops the last comma before the closing parenthesis. With no
            // fields, the only character, the opening parenthesis, is removed and the result is
            // just ).
            var sb = new StringBuilder();
            sb.Append("(");
            foreach (var field in fields)
            {
                sb.Append(CreateTableField(field) + ",");
                if (field.IsPrimaryKey == true)
                    primaryKeyNames.Add(field.Name);
            }

            // Primary Key ermitteln und anfügen
            if (primaryKeyNames.Count > 0)
            {
                sb.Append("PRIMARY KEY (");
                for (int i = 0; i < primaryKeyNames.Count; i++)
                {
                    if (i > 0)
                        sb.Append(",");
                    sb.Append(Enquote(primaryKeyNames[i]));
                }
                // This trailing comma is removed together with the rest when the closing
                // parenthesis is added below.
                sb.Append("),");
            }

            // Abschluss ")"
            return sb.ToString().Remove(sb.Length - 1) + ")";
        }

        /// <summary>
        /// Erzeugt die Definition für ein Feld im CREATE TABLE Statement.
        /// </summary>
        /// <param name="field">Feldparameter</param>
        /// <returns>Feldsyntax</returns>
        private string CreateTableField(DbColumnInfo field)
        {
            // Feld herausschreiben
            string result = Enquote(field.Name) + " ";
            switch (field.Type)
            {
                case DbColumnTypes.DbBool:
                    result = result + "TINYINT(1)";
                    break;
                case DbColumnTypes.DbDate:
                    result = result + "DATE";
                    break;
                case DbColumnTypes.DbDateTime:
                    result = result + "DATETIME";
                    break;
                case DbColumnTypes.DbInt:
                    // MaxLength is written as the display width, so MaxLength 11 gives
                    // INTEGER(11), followed by UNSIGNED when IsUnsigned is set.
                    result = result + "INTEGER(" + field.MaxLength.ToString() + ")" + (field.IsUnsigned ? " UNSIGNED " : "");
                    break;
                case DbColumnTypes.DbBigInt:
                    // Same rule as DbInt, with BIGINT.
                    result = result + "BIGINT(" + field.MaxLength.ToString() + ")" + (field.IsUnsigned ? " UNSIGNED " : "");
                    break;
                case DbColumnTypes.DbLongText:
                    result = result + "TEXT";
                    break;
                case DbColumnTypes.DbNumeric:
                    {
                        // MaxLength 12 with NumericScale 2 gives NUMERIC(10,2), which matches how
                        // GetColumnInfos stores decimal(10,2).
                        int p = field.MaxLength - field.NumericScale; //Stellen vor dem Komma sind LÄNGE der Feldes minus Stellen nach dem Komma.   
                        result = result + "NUMERIC(" + p.ToString() + "," + field.NumericScale.ToString() + ")";
                    } break;
                case DbColumnTypes.DbText:
                    // The length is taken from MaxLength; a field read from varchar(255) is
                    // written back as VARCHAR(255).
                    result = result + "VARCHAR(" + field.MaxLength.ToString() + ")";
                    break;
                case DbColumnTypes.DbTime:
                    result = result + "TIME";
                    break;
                case DbColumnTypes.DbBinary:
                    // Every binary field becomes LONGBLOB, whatever its original size type.
                    result = result + "LONGBLOB";
                    break;
                    
            }

            // Null-Flag
            if (field.AllowDBNull == true)
                result = result + " NULL ";
            else
                result = result + " NOT NULL ";

            // Autoinkrement
            if (field.AutoIncrement == true)
                result = result + "AUTO_INCREMENT ";

            // Optionaler Default-Value
            if (field.HasDefaultValue == true)
                result = result + "DEFAULT " + field.DefaultValue  + " ";

            // fertig
            return result;
        }

        /// <summary>
        /// MySQL names a table by database and table only: the database is the schema of
        /// MySql.Data's "Tables" (whose catalog is "def") and the catalog of ODBC's.
        /// </summary>
        protected override string QualifiedName(string catalog, string schema, string name)
        {
            // For example, catalog def with schema shop gives the quoted shop and table name; with
            // an empty schema, as from ODBC, the catalog is used.
            return Enquote(string.IsNullOrEmpty(schema) ? catalog : schema, name);
        }

        public override void AddColumnInfos(DbTableInfo table)
        {

            // GetSchema needs the connection behind _command to be open. The Columns collection is
            // restricted by catalog, schema and table name, and each row is appended to
            // table.Columns, which is not cleared first.
            foreach (DataRow row in _command.Connection.GetSchema("Columns", new string[] { table.Catalog, table.Schema, table.Name }).Rows)
            {
                DbColumnInfo column = new DbColumnInfo();
                // Columns are read by position: 3 name, 4 ordinal position, 6 nullability, 7 data
                // type, 8 maximum length, 10 numeric scale, 18 comment. Field<object> turns DBNull
                // into null, which is what the null checks catch.
                column.Name = row.Field<object>(3) == null ? null : row.Field<object>(3).ToString();
                string originalType = row.Field<object>(7).ToString();

                // The data type is matched exactly after lower-casing, not by prefix as in
                // GetColumnInfos. Names such as longblob, mediumblob or smallint become DbUnknown
                // here.
                switch (originalType.ToLower())
                {
                    case "blob":
                    case "binary":
                        column.Type = DbColumnTypes.DbBinary;
                        break;
                    case "char":
                    case "varchar":
                        column.Type = DbColumnTypes.DbText;
                        break;
                    case "text":
                    case "longtext":
                    case "mediumtext":
                        column.Type = DbColumnTypes.DbLongText;
                        break;
                    case "double":
                    case "decimal":
                        column.Type = DbColumnTypes.DbNumeric;
                        break;
                    case "bigint":
                        column.Type = DbColumnTypes.DbBigInt;
                        break;
                    case "tinyint":
                    case "int":
                        column.Type = DbColumnTypes.DbInt;
                        break;
                    // This is the only place where IsUnsigned is set.
                    case "integer unsigned":
                        column.Type = DbColumnTypes.DbInt;
                        column.IsUnsigned = true;
                        break;
                    case "date":
                        column.Type = DbColumnTypes.DbDate;
                        break;
                    case "time":
                        column.Type = DbColumnTypes.DbTime;
                        break;
                    case "datetime":
                    case "timestamp":
                        column.Type = DbColumnTypes.DbDateTime;
                        break;
                    default:
                        column.Type = DbColumnTypes.DbUnknown;
                        break;
                }

                // OriginalType keeps the text as read, not the lower-cased form used for matching.
                column.OriginalType = originalType;
                // A missing length or scale becomes 0. A present value is unboxed as UInt64, so a
                // column of another numeric type would throw InvalidCastException.
                column.MaxLength = (int)(row.Field<object>(8) == null ? 0 : row.Field<UInt64>(8));
                column.NumericScale = (int)(row.Field<object>(10) == null ? 0 : row.Field<UInt64>(10));
                // Only the exact text YES allows nulls; anything else, or no value, means NOT
                // NULL.
                column.AllowDBNull = (row.Field<object>(6) == null || row.Field<string>(6) != "YES") ? false : true;
                column.Comment = row.Field<object>(18) == null ? null : row.Field<object>(18).ToString();
                column.OrdinalPosition = (int)(row.Field<object>(4) == null ? 0 : row.Field<UInt64>(4));

                table.Columns.Add(column);
            }
        }

        /// <summary>
        /// Groups the SHOW INDEX rows by Key_name (column 2) into lower-cased Column_name lists
        /// (column 4). It then reports whether some index covers exactly the given column set, in
        /// any order and ignoring case. An index on (b, a) matches [A, B] but not [A] or [A, B, C].
        /// Duplicates in columns do not change the result. An empty list matches nothing, because
        /// every index has at least one column.
        /// </summary>
        public override bool IsIndexExisting(string database, string table, List<string> columns)
        {
            // Hohle alle Indizes der Tabelle
            Dictionary<string, List<string>> indices = new Dictionary<string, List<string>>(StringComparer.InvariantCultureIgnoreCase);
            string show_index_sql = string.Format("SHOW INDEX FROM {0} ", Enquote(database, table));
            using (IDataReader reader = this.ExecuteReader(show_index_sql))
            {
                while (reader.Read())
                {
                    string key_name = reader.GetString(2);

                    if (indices.ContainsKey(key_name))
                    {
                        indices[key_name].Add(reader.GetString(4).ToLower());
                        indices[key_name].Sort();
                    }
                    else
                    {
                        indices.Add(key_name, new List<string>() { reader.GetString(4).ToLower() });
                    }
                }
            }

            // Lower-casing both sides makes the membership tests below independent of case.
            List<string> columnsToLower = columns.Select(column => column.ToLower()).ToList();
            return indices.Values.Any(v => v.All(columnsToLower.Contains) && columnsToLower.All(v.Contains));
        }
        public override bool IsIndexExisting(string table, List<string> columns)
        {
            // Checks indexes in the database named by the configuration.
            return IsIndexExisting(this.DbConfig.DbName, table, columns);
        }

        public override void LoadCSVData(CsvInformation info)
        {
            Stopwatch swTimer = new Stopwatch();
            swTimer.Restart();

            // The file name, separators, enclosure and constant value are escaped, and identifiers
            // go through Enquote. LOCAL makes the client read the file, so both client and server
            // must permit local infile. ESCAPED BY '' turns off backslash escapes, so backslashes
            // in the file load literally. IGNORE skips IgnoreLines header lines. CsvColumns are
            // joined as given, without quoting. When CompanyIDValue is set, SET writes that
            // constant into CompanyIDfield on every loaded row.
            string syntax = "LOAD DATA LOCAL INFILE '" + MySqlHelper.EscapeString(info.FileName) + "' INTO TABLE " +
                            (string.IsNullOrEmpty(info.Database) ? "" : Enquote(info.Database) + ".") + Enquote(info.TableName) + 
                            " CHARACTER SET " + DotNet2MySqlEncodeMapping(info.Encoding) + " COLUMNS TERMINATED BY '" + MySqlHelper.EscapeString(info.FieldSeperator) + "'" + 
                            (string.IsNullOrEmpty(info.OptionallyEnclosedBy) ? "" : " OPTIONALLY ENCLOSED BY '" + MySqlHelper.EscapeString(info.OptionallyEnclosedBy) + "'") +
                            " ESCAPED BY '' LINES TERMINATED BY '" + MySqlHelper.EscapeString(info.LineSeperator) +
                            "' IGNORE " + info.IgnoreLines + " LINES " + (info.CsvColumns == null ? "" : "(" + string.Join(",", info.CsvColumns) + ")") +
                            (string.IsNullOrEmpty(info.CompanyIDValue) ? "" : " SET " + Enquote(info.CompanyIDfield) + "='" + MySqlHelper.EscapeString(info.CompanyIDValue) + "' ");

            // The full statement is logged before it runs, so a failing load can be matched with
            // its exact SQL.
            _log.ContextLog(AV.Log.LogLevelEnum.Debug, "Command: {0}", syntax);
            // Through the ExecuteNonQuery override, a failed load raises an exception that carries
            // the statement text.
            int result = this.ExecuteNonQuery(syntax);

            swTimer.Stop();
            // The logged result is the number of rows the load affected, formatted with the
            // invariant culture.
            _log.ContextLog(AV.Log.LogLevelEnum.Debug, "ExecuteNonQuery Result: {0} Time: {1}", result.ToString(CultureInfo.InvariantCulture), swTimer.Elapsed.ToString());
        }

        private string DotNet2MySqlEncodeMapping(string encodeString)
        {
            // .NET encoding names are compared in lower case. windows-1252 maps to latin1 like
            // iso-8859-1, and any name not listed, for example utf-16, falls back to utf8 instead
            // of being rejected. A null name throws NullReferenceException.
            switch (encodeString.ToLower())
            {
                case "utf-8":
                    return "utf8";
                case "iso-8859-1":
                    return "latin1";
                case "iso-8859-2":
                    return "latin2";
                case "windows-1250":
                    return "cp1250";
                case "windows-1251":
                    return "cp1251";
                case "windows-1252":
                    return "latin1";
                default:
                    return "utf8";
            }
        }
        public override void CopyValuesTree(int oldDocId, int newDocId)
        {
            string createValuesGaap = string.Empty;
            // Copies every values_gaap row of oldDocId to newDocId, with new ids computed in SQL.
            // A row's new id is MAX(id) plus one plus the number of old-document rows with a
            // larger id. With MAX 100 and old rows 5, 7, 9, these become 103, 102 and 101.
            // parent_id is remapped by the same formula applied to the old parent, so the tree is
            // kept among the copies; a parent outside the document gives NULL.
            createValuesGaap = "INSERT INTO `" + DbConfig.DbName + "`.values_gaap " +
                    "(parent_id, document_id, id, elem_id, value, cb_value_other, supress_warning_messages, auto_computation_enabled, send_account_balances, comment) " +
                    "SELECT " +
                    "(SELECT a2.newid FROM ( SELECT ((SELECT MAX(r.id) from `" + DbConfig.DbName + "`.values_gaap as r) + (SELECT COUNT(t.id) + 1 FROM `" + DbConfig.DbName + "`.values_gaap as t WHERE a1.id < t.id and t.document_id = " + oldDocId + ")) as newid, a1.id FROM `" + DbConfig.DbName + "`.values_gaap as a1 WHERE document_id = " + oldDocId + ") as a2 WHERE a2.id = e.parent_id), " +
                    "" + newDocId + ",(SELECT MAX(r.id) from `" + DbConfig.DbName + "`.values_gaap as r) + (SELECT COUNT(t.id) + 1 FROM `" + DbConfig.DbName + "`.values_gaap as t WHERE e.id < t.id and t.document_id = " + oldDocId + "), " +
                    "e.elem_id, e.value, e.cb_value_other, e.supress_warning_messages, e.auto_computation_enabled, e.send_account_balances, e.comment FROM `" + DbConfig.DbName + "`.values_gaap as e where e.document_id = " + oldDocId + " order by e.id";

            // An old document with no rows inserts nothing here and does not stop the second copy.
            this.ExecuteNonQuery(createValuesGaap);

            string createValuesGcd = string.Empty;
            // Same scheme for values_gcd. Its ids are worked out from values_gcd alone, so the two
            // tables get independent id ranges.
            createValuesGcd = "INSERT INTO `" + DbConfig.DbName + "`.values_gcd " +
                    "(parent_id, document_id, id,elem_id,value, cb_value_other, supress_warning_messages, auto_computation_enabled, send_account_balances, comment) " +
                    "SELECT " +
                    "(SELECT a2.newid FROM ( SELECT ((SELECT MAX(r.id) from `" + DbConfig.DbName + "`.values_gcd as r) + (SELECT COUNT(t.id) + 1 FROM `" + DbConfig.DbName + "`.values_gcd as t WHERE a1.id < t.id and t.document_id = " + oldDocId + ")) as newid, a1.id FROM `" + DbConfig.DbName + "`.values_gcd as a1 WHERE document_id = " + oldDocId + ") as a2 WHERE a2.id = e.parent_id), " +
                    "" + newDocId + ", (SELECT MAX(r.id) from `" + DbConfig.DbName + "`.values_gcd as r) + (SELECT COUNT(t.id) + 1 FROM `" + DbConfig.DbName + "`.values_gcd as t WHERE e.id < t.id and t.document_id = " + oldDocId + "), " +
                    "e.elem_id, e.value, e.cb_value_other, e.supress_warning_messages, e.auto_computation_enabled, e.send_account_balances, e.comment FROM `" + DbConfig.DbName + "`.values_gcd as e where e.document_id = " + oldDocId + " order by e.id";

            this.ExecuteNonQuery(createValuesGcd);
        }
        public override void CopyRights(int level, int oldId, int newId)
        {
            string stmt = string.Empty;
            // Copies the rights rows with content_type level and ref_id oldId to ref_id newId,
            // keeping role_id and rights. The new id is MAX(id) plus one plus the count of rows of
            // that content_type with a larger id. That count includes rows of any ref_id, not just
            // oldId.
            stmt = "INSERT INTO `" + DbConfig.DbName + "`.rights" +
                    "( id, role_id, content_type, ref_id, rights) " +
                    "SELECT " +
                    "((SELECT MAX(r.id) from `" + DbConfig.DbName + "`.rights as r) + (SELECT COUNT(t.id) + 1 FROM rights as t WHERE q.id < t.id and t.content_type = " + level + ")), " +
                    "q.role_id, q.content_type, " +
                    "" + newId + ", q.rights " +
                    "FROM `" + DbConfig.DbName + "`.rights as q WHERE q.content_type = " + level + " and q.ref_id = " + oldId;

            this.ExecuteNonQuery(stmt);
        }
        public override void UpdateFinancialYear(int financialYearId, int newDocId)
        {
            string stmt = string.Empty;
            // Moves the single document with id newDocId to financialYearId. Both values are ints,
            // so they are concatenated into the SQL directly.
            stmt = "UPDATE `" + DbConfig.DbName + "`.documents" +
                    " SET financial_year_id = " + financialYearId +
                    " WHERE id = " + newDocId;

            this.ExecuteNonQuery(stmt);
        }
    }
}
