/*
 * Implements the SQLite form of the shared database layer. The connection, command and adapter
 * factories choose between native System.Data.SQLite objects and the base implementations on
 * DbConfig.UseODBC. The query helpers build SQL text that runs through the inherited
 * ExecuteNonQuery and ExecuteScalar. Values become either inline literals or positional '?'
 * parameters attached to _command, so statement text and the parameter list are built together in
 * one pass. Table creation maps the layer's column types to SQLite affinities, and the
 * document-copy helpers renumber rows inside INSERT ... SELECT statements.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using DbAccess.Structures;

namespace DbAccess.DbSpecific.SQLite
{
    public class Database : DatabaseBase
    {
        /// <summary>
        /// Builds a config from a raw connection string, then copies its data source into Hostname
        /// and its password into Password; DbName is set to "Main" in this constructor. Both
        /// constructors pass a backtick as the opening and closing identifier quote.
        /// </summary>
        public Database(string connectionString)
        : base(new DbConfig("SQLite", null) {ConnectionString = connectionString}, '`', '`')
        {
            // Parsing the string here throws ArgumentException when the connection string is
            // malformed.
            var csb = new SQLiteConnectionStringBuilder(connectionString);
            this.DbConfig.Hostname = csb.DataSource;
            this.DbConfig.Password = csb.Password;
            this.DbConfig.DbName = "Main";
        }

        public Database(DbConfig dbConfig) : base(dbConfig, '`', '`') { }

        #region IDbCOnnector Members

        #region initialization

        /// <summary>
        /// INITIALIZE SQLiteConnection
        /// </summary>
        /// <returns>SQLiteConnection</returns>
        public override IDbConnection GetDbConnection()
        {
            // All three factories test the same UseODBC flag, so connection, command and adapter
            // come from the same provider as long as the flag is not changed between calls.
            return DbConfig.UseODBC ? base.GetDbConnection() : new SQLiteConnection();
        }

        /// <summary>
        /// INITIALIZE SQLiteCommand
        /// </summary>
        /// <returns>SQLiteCommand</returns>
        public override IDbCommand GetDbCommand()
        {
            return DbConfig.UseODBC ? base.GetDbCommand() : new SQLiteCommand();
        }
        /// <summary>
        /// INITIALIZE SQLiteDataAdapter
        /// </summary>
        /// <returns>SQLiteDataAdapter</returns>
        public override IDbDataAdapter GetDbAdapter()
        {
            return DbConfig.UseODBC ? base.GetDbAdapter() : new SQLiteDataAdapter();
        }
        #endregion

        #region Sql query building blocks

        /// <summary>
        /// The database name is discarded, so every two-part name used below (CopyTableStructure,
        /// CreateTable) comes out as the bare quoted table name.
        /// </summary>
        public override string Enquote(string dbName, string tableName)
        {
            return Enquote(tableName);
        }

        /// <summary>
        /// Builds the SQL fragment for one value of a parameterised statement. Booleans, numbers,
        /// dates and time spans are written inline. Strings, byte arrays and other types are added
        /// to _command.Parameters and replaced by '?'. Because '?' binds by position, parameters
        /// must be added in the same order as their fragments appear in the final SQL, and
        /// paramCount rises by one for each parameter added.
        /// </summary>
        protected override string GetValueString(string parameterName, object value, ref int paramCount, Dictionary<string, DbColumnInfo> info = null, string originalColumnName = "")
        {
            // null and DBNull both become the keyword NULL without adding a parameter, so
            // paramCount stays unchanged.
            if (value == null || value.GetType() == typeof(DBNull))
            {
                return "NULL";
            }

            var type = value.GetType().Name;
            SQLiteParameter param;

            switch (type)
            {
                case "Boolean":
                    // Booleans are stored as integers: true gives 1, false gives 0.
                    return (bool)value == true ? "1" : "0";
                case "String":
                    param = new SQLiteParameter(DbType.String);
                    _command.Parameters.Add(param);
                    param.Value = value;
                    paramCount++;
                    // The returned '?' stands for the parameter just added, which is why it must
                    // be placed in the SQL right where this call's result goes.
                    return "?";
                case "Single":
                case "Double":
                case "Float":
                    // Replace turns a comma decimal separator from the current culture into a
                    // point, e.g. a culture that prints 1,5 yields 1.5.
                    return GetSqlString(value.ToString()).Replace(',', '.');
                // Byte arrays are added with no parameter name; binding still works because the
                // placeholder is positional.
                case "Byte[]":
                    ((SQLiteCommand)_command).Parameters.AddWithValue(null, value);
                    paramCount++;
                    return "?";
                case "Byte":
                case "Int16":
                case "Int32":
                case "Int64":
                case "UInt16":
                case "UInt32":
                case "UInt64":
                    return GetSqlString(value.ToString());
                case "DateTime": {
                    // Fixed 24-hour format without fractional seconds, so milliseconds are lost
                    // and stored values sort in time order as text.
                    string dt = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
                    return GetSqlString(dt);
                }
                case "Decimal":
                    return GetSqlString(value.ToString()).Replace(',', '.');
                case "TimeSpan":
                    // Durations are written as a raw tick count, e.g. 1.5 seconds gives 15000000.
                    return ((TimeSpan)value).Ticks.ToString();
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<DateTime>)): {
                    var dt = (Nullable<DateTime>)value;
                    return dt.HasValue ? GetSqlString(dt.Value.ToString("yyyy-MM-dd HH:mm:ss")) : "NULL";
                }
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<Int32>)): {
                    var intValue = (Nullable<Int32>)value;
                    return intValue.HasValue ? intValue.Value.ToString() : "NULL";
                }
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<Int64>)): {
                    var longValue = (Nullable<Int64>)value;
                    return longValue.HasValue ? longValue.Value.ToString() : "NULL";
                }
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<UInt32>)): {
                    var uIntValue = (Nullable<UInt32>)value;
                    return uIntValue.HasValue ? uIntValue.Value.ToString() : "NULL";
                }
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<UInt64>)): {
                    var uLongValue = (Nullable<UInt64>)value;
                    return uLongValue.HasValue ? uLongValue.Value.ToString() : "NULL";
                }
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<bool>)): {
                    var boolValue = (Nullable<bool>)value;
                    return boolValue.HasValue ? boolValue.Value ? "1" : "0" : "NULL";
                }
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<Single>)): {
                    var floatValue = (Nullable<Single>)value;
                    return floatValue.HasValue ? floatValue.Value.ToString().Replace(',', '.') : "NULL";
                }
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<Double>)): {
                    var doubleValue = (Nullable<Double>)value;
                    return doubleValue.HasValue ? doubleValue.Value.ToString().Replace(',', '.') : "NULL";
                }
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<Decimal>)): {
                    var decimalValue = (Nullable<Decimal>)value;
                    return decimalValue.HasValue ? decimalValue.Value.ToString().Replace(',', '.') : "NULL";
                }
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<TimeSpan>)): {
                    var timeValue = (Nullable<TimeSpan>)value;
                    return timeValue.HasValue ? timeValue.Value.Ticks.ToString() : "NULL";
                }
                case "Nullable`1":
                    throw new NotImplementedException("Type not implemented.");
                default:
                    // Any other type is bound as the text from its ToString(), e.g. a Guid is
                    // stored in its string form.
                    param = new SQLiteParameter(DbType.String);
                    _command.Parameters.Add(param);
                    param.Value = value.ToString();
                    paramCount++;
                    return "?";
            }
        }

        /// <summary>
        /// Renders a value as a complete inline SQL literal with no parameters, for callers that
        /// need finished statement text. Unlike the overload above, strings go through GetSqlString
        /// here instead of being bound.
        /// </summary>
        public override string GetValueString(object value)
        {
            if (value == null || value.GetType() == typeof(DBNull))
            {
                return "NULL";
            }

            var type = value.GetType().Name;

            switch (type)
            {
                case "Boolean":
                    return (bool)value == true ? "1" : "0";
                case "String":
                    return GetSqlString(value.ToString());

                case "Single":
                case "Double":
                case "Float":
                    return GetSqlString(value.ToString()).Replace(',', '.');
                case "Byte[]":
                    // Byte arrays have no literal form here, so the caller gets null instead of
                    // SQL text and must handle that case.
                    return null;
                case "Byte":
                case "Int16":
                case "Int32":
                case "Int64":
                case "UInt16":
                case "UInt32":
                case "UInt64":
                    return GetSqlString(value.ToString());
                case "DateTime": {
                    string dt = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
                    return GetSqlString(dt);
                }
                case "Decimal":
                    return GetSqlString(value.ToString()).Replace(',', '.');
                case "TimeSpan":
                    return ((TimeSpan)value).Ticks.ToString();
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<DateTime>)): {
                    var dt = (Nullable<DateTime>)value;
                    return dt.HasValue ? GetSqlString(dt.Value.ToString("yyyy-MM-dd HH:mm:ss")) : "NULL";
                }
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<Int32>)): {
                    var intValue = (Nullable<Int32>)value;
                    return intValue.HasValue ? intValue.Value.ToString() : "NULL";
                }
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<Int64>)): {
                    var longValue = (Nullable<Int64>)value;
                    return longValue.HasValue ? longValue.Value.ToString() : "NULL";
                }
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<UInt32>)): {
                    var uIntValue = (Nullable<UInt32>)value;
                    return uIntValue.HasValue ? uIntValue.Value.ToString() : "NULL";
                }
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<UInt64>)): {
                    var uLongValue = (Nullable<UInt64>)value;
                    return uLongValue.HasValue ? uLongValue.Value.ToString() : "NULL";
                }
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<bool>)): {
                    var boolValue = (Nullable<bool>)value;
                    return boolValue.HasValue ? boolValue.Value ? "1" : "0" : "NULL";
                }
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<Single>)): {
                    var floatValue = (Nullable<Single>)value;
                    return floatValue.HasValue ? floatValue.Value.ToString().Replace(',', '.') : "NULL";
                }
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<Double>)): {
                    var doubleValue = (Nullable<Double>)value;
                    return doubleValue.HasValue ? doubleValue.Value.ToString().Replace(',', '.') : "NULL";
                }
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<Decimal>)): {
                    var decimalValue = (Nullable<Decimal>)value;
                    return decimalValue.HasValue ? decimalValue.Value.ToString().Replace(',', '.') : "NULL";
                }
                case "Nullable`1" when value.GetType().Equals(typeof(Nullable<TimeSpan>)): {
                    var timeValue = (Nullable<TimeSpan>)value;
                    return timeValue.HasValue ? timeValue.Value.Ticks.ToString() : "NULL";
                }
                case "Nullable`1":
                    throw new NotImplementedException("Type not implemented.");
                default:
                    // Unknown types are returned as quoted text.
                    return GetSqlString(value.ToString());
            }
        }

        public override string DbValueToString(object dbValue)
        {
            // Delegates entirely to the shared default conversion.
            return DbValueToStringDefault(dbValue, null);
        }

        public override int GetLastInsertId()
        {
            // last_insert_rowid() is tracked per connection, so this must run on the same
            // connection right after the insert; a rowid above Int32.MaxValue makes
            // Convert.ToInt32 throw OverflowException.
            return System.Convert.ToInt32(ExecuteScalar("SELECT last_insert_rowid()"));
        }

        public override List<string> GetTableList(string dbName)
        {
            List<string> list = new List<string>();
            // Reads the provider's Tables schema from the connection behind _command, so the
            // command must already have a connection; column index 2 of each schema row holds the
            // table name.
            foreach (DataRow table in ((SQLiteConnection)_command.Connection).GetSchema("Tables").Rows)
            {
                list.Add(table.Field<object>(2).ToString());
            }
            return list.Distinct().ToList();
        }

        public override string FunctionSubstring(string value, int startindex, int length)
        {
            // value is inserted unquoted, so it must already be a column name or SQL expression;
            // SQLite counts startindex from 1, e.g. ("name", 1, 3) gives SUBSTR(name,1,3).
            return "SUBSTR(" + value + "," + startindex.ToString() + "," + length.ToString() + ")";
        }

        public override void CreateIndex(string tableName, string indexName, IEnumerable<string> columns, int indexLength)
        {
            string stSql = "CREATE INDEX " + Enquote(indexName) + " ON " + Enquote(tableName) + "(";

            foreach (var column in columns)
            {
                stSql += Enquote(column) + ",";
            }

            // Drops the comma after the last column before closing the list; e.g. columns a and b
            // give ...(a,b) with each name quoted.
            stSql = stSql.Remove(stSql.Length - 1, 1);
            stSql += ")";
            ExecuteNonQuery(stSql);
        }

        public override void InsertInto(string database, string tableName, IEnumerable<DbColumnValues> valuesCollection, Dictionary<string, DbColumnInfo> info = null)
        {
            // Each entry becomes its own base InsertInto call, so n entries produce n separate
            // INSERT statements.
            foreach (DbColumnValues valuesCollectionEntry in valuesCollection)
            {
                //SQLite doesn't allow multiple inserts
                base.InsertInto(database, tableName, valuesCollectionEntry);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Both password methods need a native SQLiteConnection (UseODBC false); for any other
        /// connection type the as-cast yields null and the call throws NullReferenceException.
        /// </summary>
        public void ResetPassword()
        {
            (Connection as SQLiteConnection).ChangePassword(string.Empty);
        }

        public void SetPassword(string password)
        {
            (Connection as SQLiteConnection).ChangePassword(password);
        }

        public override void CopyTableStructure(string tableName, string newName)
        {
            // WHERE 0 is always false, so only the column layout is copied and no rows; SQLite's
            // CREATE TABLE AS also leaves out primary keys, constraints and defaults.
            ExecuteNonQuery(string.Format("CREATE TABLE {0} AS SELECT * FROM {1} WHERE 0", Enquote(newName), Enquote(tableName)));
        }

        public override void CopyTableStructure(string dbName, string tableName, string newName)
        {
            ExecuteNonQuery(string.Format("CREATE TABLE {0} AS SELECT * FROM {1} WHERE 0", Enquote(dbName, newName), Enquote(dbName, tableName)));
        }

        public override void CopyTableStructure(string dbName, string tableName, string newDbName, string newName)
        {
            // Both database names pass through the two-part Enquote, which drops them, so source
            // and copy are both referenced by bare table name.
            ExecuteNonQuery(string.Format("CREATE TABLE {0} AS SELECT * FROM {1} WHERE 0", Enquote(newDbName, newName), Enquote(dbName, tableName)));
        }

        #region create tables

        public override void CreateTable(string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
        {
            // Any failure is rethrown as a new Exception whose message names the table, with the
            // driver error kept as InnerException.
            try { ExecuteNonQuery("CREATE TABLE " + Enquote(tableName) + " " + CreateTableFields(fields)); }
            catch (Exception e)
            {
                throw new Exception("Fehler beim Erzeugen der Tabelle " + Enquote(tableName) + ": " + e.Message, e);
            }
        }

        public override void CreateTable(string database, string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
        {
            try { ExecuteNonQuery("CREATE TABLE " + Enquote(database, tableName) + " " + CreateTableFields(fields)); }
            catch (Exception e)
            {
                throw new Exception("Fehler beim Erzeugen der Tabelle " + Enquote(database, tableName) + ": " + e.Message, e);
            }
        }

        public override void CreateTableIfNotExists(string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
        {
            // IF NOT EXISTS makes a repeated call do nothing, even when the existing table's
            // columns differ from fields.
            try { ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + Enquote(tableName) + " " + CreateTableFields(fields)); }
            catch (Exception e)
            {
                throw new Exception("Fehler beim Erzeugen der Tabelle " + Enquote(tableName) + ": " + e.Message, e);
            }
        }

        public override void CreateTableIfNotExists(string database, string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
        {
            try { ExecuteNonQuery("CREATE TABLE IF NOT EXISTS " + Enquote(database, tableName) + " " + CreateTableFields(fields)); }
            catch (Exception e)
            {
                throw new Exception("Fehler beim Erzeugen der Tabelle " + Enquote(database, tableName) + ": " + e.Message, e);
            }
        }

        /// <summary>
        /// CREATES THE FIELD SECTION OF CREATE TABLE STATEMENTS
        /// </summary>
        /// <param name="fields">IFieldInfo[]</param>
        /// <returns>string</returns>
        private string CreateTableFields(IEnumerable<DbColumnInfo> fields)
        {
            // Key columns that are not auto-increment are collected for a trailing PRIMARY KEY
            // clause; an auto-increment key is already declared inline by CreateTableField, and
            // listing it again would give SQLite two primary-key definitions.
            List<string> primaryFields = new List<string>();
            StringBuilder sb = new StringBuilder();

            sb.Append("(");

            foreach (DbColumnInfo field in fields)
            {
                sb.Append(CreateTableField(field) + ",");

                if (field.IsPrimaryKey && !field.AutoIncrement)
                {
                    primaryFields.Add(field.Name);
                }
            }

            if (primaryFields.Count > 0)
            {
                sb.Append("PRIMARY KEY (");
                for (int iter = 0; iter < primaryFields.Count; iter++)
                {
                    // The separator is written before every name but the first, so the key list
                    // ends without a comma.
                    if (iter > 0)
                    {
                        sb.Append(",");
                    }

                    sb.Append(Enquote(primaryFields[iter]));
                }

                sb.Append("),");
            }

            // Every column and the key clause end in a comma, so the last character is cut before
            // closing. E.g. id (key, not auto-increment, not nullable) and name (nullable text)
            // give (id INTEGER NOT NULL ,name TEXT NULL ,PRIMARY KEY (id)), with names quoted.
            return sb.ToString().Remove(sb.Length - 1) + ")";
        }

        /// <summary>
        /// Create Table Field from IFieldInfo
        /// </summary>
        /// <param name="field">IFieldInfo</param>
        /// <returns>Data.Table Field</returns>
        private string CreateTableField(DbColumnInfo field)
        {
            string value = Enquote(field.Name) + " ";

            // Maps the layer's types onto SQLite affinities. Booleans and both integer sizes
            // become INTEGER, and numeric stays NUMERIC. Dates, times, text and binary all become
            // TEXT, and a type not listed gets no type name at all.
            switch (field.Type)
            {
                case DbColumnTypes.DbBool:
                    value += "INTEGER";
                    break;
                case DbColumnTypes.DbDate:
                    value += "TEXT";
                    break;
                case DbColumnTypes.DbDateTime:
                    value += "TEXT";
                    break;
                case DbColumnTypes.DbInt:
                    value += "INTEGER";
                    break;
                case DbColumnTypes.DbBigInt:
                    value += "INTEGER";
                    break;
                case DbColumnTypes.DbLongText:
                    value += "TEXT";
                    break;
                case DbColumnTypes.DbNumeric:
                    value += "NUMERIC";
                    break;
                case DbColumnTypes.DbText:
                    value += "TEXT";
                    break;
                case DbColumnTypes.DbTime:
                    value += "TEXT";
                    break;
                case DbColumnTypes.DbBinary:
                    value += "TEXT";
                    break;
                default:
                    break;
            }

            // Any value other than true writes NOT NULL.
            if (field.AllowDBNull == true)
            {
                value += " NULL ";
            }
            else
            {
                value += " NOT NULL ";
            }

            if (field.AutoIncrement == true)
            {
                // SQLite numbers only an inline INTEGER PRIMARY KEY, so the key is written here.
                value += "PRIMARY KEY AUTOINCREMENT ";
            }

            if (field.HasDefaultValue == true)
            {
                // DefaultValue is appended as raw SQL, so text defaults must already carry their
                // quotes; e.g. 0 gives DEFAULT 0.
                value += "DEFAULT " + field.DefaultValue + " ";
            }

            return value;
        }
        #endregion
        /// <summary>
        /// Does nothing: the connection stays on its current database file whatever name is passed.
        /// </summary>
        public override void ChangeDatabase(string dbName)
        { }


        /// <summary>
        /// Copies all elements, values to new docId in sqlite
        /// </summary>
        public override void CopyValuesTree(int oldDocId, int newDocId)
        {
            // Each copied row gets id = MAX(id) of the whole table + (number of old-document rows
            // with a larger id) + 1. The old rows are therefore renumbered in reverse id order
            // above the table maximum. Example: maximum 10 and old rows 3, 5 and 7 give 7→11,
            // 5→12, 3→13.
            string sql = string.Empty;

            // GAAP
            sql = "INSERT INTO values_gaap (parent_id, document_id, id, elem_id, value, cb_value_other, supress_warning_messages, auto_computation_enabled, send_account_balances, comment) " +
                  "SELECT (SELECT a2.newid FROM ( SELECT ((SELECT MAX(r.id) from values_gaap as r) + (SELECT COUNT(t.id) + 1 FROM values_gaap as t WHERE a1.id < t.id and t.document_id = " + oldDocId.ToString() + ")) as newid, a1.id FROM values_gaap as a1 WHERE document_id = " + oldDocId.ToString() + ") as a2 WHERE a2.id = e.parent_id), " + newDocId.ToString() + ",(SELECT MAX(r.id) from values_gaap as r) + (SELECT COUNT(t.id) + 1 FROM values_gaap as t WHERE e.id < t.id and t.document_id = " + oldDocId.ToString() + "), e.elem_id, e.value, e.cb_value_other, e.supress_warning_messages, e.auto_computation_enabled, e.send_account_balances, e.comment " +
                  "FROM values_gaap as e where e.document_id = " + oldDocId.ToString() + " order by e.id";
            // parent_id is remapped with the same formula in the inner a1/a2 subquery, so a child
            // points at its parent's new id (a parent of 5 becomes 12 in the example). A null
            // parent_id, or a parent outside the old document, matches nothing and gives NULL.
            ExecuteNonQuery(sql);

            // GCD
            sql = "INSERT INTO values_gcd (parent_id, document_id, id,elem_id,value, cb_value_other, supress_warning_messages, auto_computation_enabled, send_account_balances, comment) " +
                  "SELECT (SELECT a2.newid FROM ( SELECT ((SELECT MAX(r.id) from values_gcd as r) + (SELECT COUNT(t.id) + 1 FROM values_gcd as t WHERE a1.id < t.id and t.document_id = " + oldDocId.ToString() + ")) as newid, a1.id FROM values_gcd as a1 WHERE document_id = " + oldDocId.ToString() + ") as a2 WHERE a2.id = e.parent_id), " + newDocId.ToString() + ", (SELECT MAX(r.id) from values_gcd as r) + (SELECT COUNT(t.id) + 1 FROM values_gcd as t WHERE e.id < t.id and t.document_id = " + oldDocId.ToString() + "), e.elem_id, e.value, e.cb_value_other, e.supress_warning_messages, e.auto_computation_enabled, e.send_account_balances, e.comment " +
                  "FROM values_gcd as e where e.document_id = " + oldDocId.ToString() + " order by e.id";
            // values_gcd is copied with the same scheme but counts from its own maximum,
            // independent of values_gaap.
            ExecuteNonQuery(sql);
        }


        /// <summary>
        /// Copies all rights to new id in sqlite
        /// </summary>
        public override void CopyRights(int level, int oldId, int newId)
        {
            string sql = string.Empty;

            // New id = MAX(id) over all rights + (rights of the same content_type with a larger
            // id) + 1, and the count covers every ref_id of that type, not only oldId. Example:
            // maximum 20 and same-type ids 4, 8 and 9, where only 4 belongs to oldId, give 4→23.
            // role_id, content_type and rights are copied, and ref_id becomes newId.
            sql = "INSERT INTO rights( id, role_id, content_type, ref_id, rights) " +
                  "SELECT ((SELECT MAX(r.id) from rights as r) + (SELECT COUNT(t.id) + 1 FROM rights as t WHERE q.id < t.id and t.content_type = " + level.ToString() + ")), q.role_id, q.content_type, " + newId.ToString() + ", q.rights FROM rights as q WHERE q.content_type = " + level.ToString() + " and q.ref_id = " + oldId.ToString();
            ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Update Financial Year ID in Table [document] - Copy Document
        /// </summary>
        public override void UpdateFinancialYear(int financialYearId, int newDocId)
        {
            string sql = string.Empty;

            // Points the copied document at the given financial year; no other column changes, and
            // a newDocId without a matching row updates nothing.
            sql = "UPDATE documents SET financial_year_id = " + financialYearId.ToString() + " WHERE id = " + newDocId.ToString();
            ExecuteNonQuery(sql);
        }
    }
}
