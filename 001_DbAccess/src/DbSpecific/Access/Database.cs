/*
 * Adapts the shared database layer to Access files, using OLE DB connection, command and adapter
 * objects unless the configuration asks for ODBC, in which case the base class supplies them.
 * Identifiers are delimited with square brackets and the database name is left out of quoted table
 * names. Values are turned into SQL literal text by their runtime type. The table list, column
 * names and column details come from the connection's schema collection and from schema-only
 * reader queries, so the command held in _command needs a usable connection before GetTableList or
 * GetColumnNames is called.
 */
using System;
using System.Collections.Generic;
using DbAccess.Structures;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using MySql.Data.Types;

namespace DbAccess.DbSpecific.Access
{
    public class Database : DatabaseBase
    {
        /// <summary>
        /// Passes the square brackets that Access uses to delimit identifiers, so a name containing
        /// spaces can still be quoted.
        /// </summary>
        public Database(DbConfig dbConfig)
            : base(dbConfig, '[', ']')
        { }

        #region Connection
        /// <summary>
        /// With UseODBC set, the base class's connection is used; otherwise a fresh OleDbConnection
        /// with an empty connection string is returned, which the caller must configure and open.
        /// </summary>
        public override IDbConnection GetDbConnection()
        {
            if (this.DbConfig.UseODBC)
                return base.GetDbConnection();
            else
                return new OleDbConnection();
        }
        /// <summary>
        /// Follows the same UseODBC choice as GetDbConnection, so command and connection come from
        /// the same provider family.
        /// </summary>
        public override IDbCommand GetDbCommand()
        {
            if (this.DbConfig.UseODBC)
                return base.GetDbCommand();
            else
                return new OleDbCommand();
        }
        /// <summary>
        /// Keeps the adapter on the same provider as the connection and command above.
        /// </summary>
        public override IDbDataAdapter GetDbAdapter()
        {
            if (this.DbConfig.UseODBC)
                return base.GetDbAdapter();
            else
                return new OleDbDataAdapter();
        }
        #endregion

        /// <summary>
        /// The database name plays no part in the result; for example ("db", "Orders") is quoted
        /// exactly as Enquote("Orders") would be.
        /// </summary>
        public override string Enquote(string dbName, string tableName)
        {
            return this.Enquote(tableName);
        }

        /// <summary>
        /// Null and DBNull give unquoted NULL; otherwise the runtime type name picks the literal
        /// format, and only the value decides the result.
        /// </summary>
        protected override string GetValueString(string fieldname, Object value, ref int paramCount, Dictionary<string, DbColumnInfo> info = null, string originalColumnName = "")
        {
            if (value == null || value.GetType() == typeof(DBNull))
                return "NULL";

            string returnValue;
            // The switch compares the short type name, so a boxed int is matched by "Int32"
            // regardless of namespace.
            switch (value.GetType().Name)
            {
                case "Byte":
                case "Int16":
                case "Int32":
                case "Int64":
                case "UInt16":
                case "UInt32":
                case "UInt64":
                    // Integer types are passed through GetSqlString as their plain digit text.
                    returnValue = GetSqlString(value.ToString());
                    break;
                case "Decimal":
                case "Single":
                case "Double":
                    // The current culture decides the decimal separator; a comma is swapped for a
                    // dot so the literal is read as a floating-point number rather than as
                    // Currency, e.g. 3,5 becomes '3.5', as in the nullable branches below.
                    returnValue = GetSqlString(value.ToString()).Replace(',', '.'); // wenn mit Punkt, dann als Fließkommzahl und NICHT als Currency erkannt
                    break;
                case "Boolean":
                    // Booleans become unquoted 1 or 0, e.g. true gives 1.
                    returnValue = ((bool)value == true ? "1" : "0");
                    break;
                case "DateTime":
                    // Dates use a fixed year-month-day hour:minute:second pattern so the text does
                    // not follow the current culture's date order.
                    returnValue = GetSqlString(((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss"));
                    break;
                case "TimeSpan":
                    // A TimeSpan is stored as its tick count, unquoted; one second gives 10000000.
                    returnValue = ((TimeSpan)value).Ticks.ToString();
                    break;
                case "Nullable`1":
                    // Each nullable type is checked in turn; an empty value returns NULL at once,
                    // and a filled one is formatted like its plain type.
                    if (value.GetType().Equals(typeof(DateTime?)))
                    {
                        DateTime? nullableValue = (DateTime?)value;
                        if (nullableValue.HasValue)
                            returnValue = GetSqlString(nullableValue.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(int?)))
                    {
                        int? nullableValue = (int?)value;
                        if (nullableValue.HasValue)
                            returnValue = nullableValue.Value.ToString();
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(long?)))
                    {
                        long? nullableValue = (long?)value;
                        if (nullableValue.HasValue)
                            returnValue = nullableValue.Value.ToString();
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(uint?)))
                    {
                        uint? nullableValue = (uint?)value;
                        if (nullableValue.HasValue)
                            returnValue = nullableValue.Value.ToString();
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(ulong?)))
                    {
                        ulong? nullableValue = (ulong?)value;
                        if (nullableValue.HasValue)
                            returnValue = nullableValue.Value.ToString();
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(bool?)))
                    {
                        bool? nullableValue = (bool?)value;
                        // This gives bool.ToString() text, True or False, rather than the 1 or 0
                        // of the plain Boolean case.
                        if (nullableValue.HasValue)
                            returnValue = nullableValue.Value.ToString();
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(float?)))
                    {
                        float? nullableValue = (float?)value;
                        // The comma is swapped for a dot for the same decimal-separator reason as
                        // the plain floating-point case.
                        if (nullableValue.HasValue)
                            returnValue = nullableValue.Value.ToString().Replace(',', '.');
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(double?)))
                    {
                        double? nullableValue = (double?)value;
                        if (nullableValue.HasValue)
                            returnValue = nullableValue.Value.ToString().Replace(',', '.');
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(decimal?)))
                    {
                        decimal? nullableValue = (decimal?)value;
                        if (nullableValue.HasValue)
                            returnValue = nullableValue.Value.ToString().Replace(',', '.');
                        else
                            return "NULL";
                    }
                    else if (value.GetType().Equals(typeof(TimeSpan?)))
                    {
                        TimeSpan? nullableValue = (TimeSpan?)value;
                        if (nullableValue.HasValue)
                            returnValue = nullableValue.Value.Ticks.ToString();
                        else
                            return "NULL";
                    }
                    else
                    {
                        // Nullable types not listed above are rejected rather than guessed at.
                        throw new NotImplementedException("Type not implemented.");
                    }
                    break;
                default:
                    // Any other type, strings included, is wrapped in double quotes with inner
                    // double quotes doubled; He said "hi" becomes "He said ""hi""".
                    returnValue = "\"" + value.ToString().Replace("\"", "\"\"") + "\"";
                    break;
            }
            return returnValue;
        }

        public override string GetValueString(Object value)
        {
            // Always throws NotImplementedException, as do GetLastInsertId and DbValueToString
            // below, so callers of this class cannot use them.
            throw new NotImplementedException();
        }

        public override int GetLastInsertId()
        {
            throw new NotImplementedException();
        }

        public override List<string> GetTableList(string dbName)
        {
            List<string> returnList = new List<string>();

            // In the OLE DB Tables schema, column 2 holds the table name and column 3 the table
            // type; dbName plays no part.
            DataTable tables = this._command.Connection.GetSchema("Tables");
            foreach (DataRow row in tables.Rows)
            {
                // Only rows whose type equals "Table", ignoring case, are kept, so views and rows
                // typed "SYSTEM TABLE" are left out.
                if (row.Field<string>(3) != null && row.Field<string>(3).Equals("Table", StringComparison.CurrentCultureIgnoreCase))
                    if (row.Field<object>(2) != null)
                        returnList.Add(row.Field<object>(2).ToString());
            }

            return returnList;
        }

        public override List<string> GetColumnNames(string tableName)
        {
            List<string> returnList = new List<string>();

            IDataReader rd = null;
            try
            {
                // Reuses _command, so its previous CommandText is overwritten and stays set to
                // this query afterwards.
                this._command.CommandText = "SELECT * FROM " + Enquote(tableName);
                // SchemaOnly returns column metadata without reading rows, so even a large table
                // costs no data transfer.
                rd = this._command.ExecuteReader(CommandBehavior.SchemaOnly);
                for (int i = 0; i < rd.FieldCount; i++)
                {
                    string name = rd.GetName(i);
                    // Names are passed through ReplaceSpecialChars before being returned, so they
                    // may differ from the raw column names.
                    name = ReplaceSpecialChars(name);
                    returnList.Add(name);
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception carrying only the original message.
                throw new Exception(ex.Message);
            }
            finally
            {
                // The reader is closed whether or not reading failed, so the command's connection
                // can be used again.
                if (rd != null && !rd.IsClosed)
                    rd.Close();
            }
            return returnList;
        }

        public override List<DbColumnInfo> GetColumnInfos(string dbName, string tableName)
        {
            List<DbColumnInfo> returnList = new List<DbColumnInfo>();

            IDataReader rd = null;
            try
            {
                // Uses the base ExecuteReader rather than _command, again with SchemaOnly so only
                // metadata is fetched.
                rd = this.ExecuteReader("SELECT * FROM " + Enquote(dbName, tableName), CommandBehavior.SchemaOnly);
                DataTable schemaTable = rd.GetSchemaTable();
                for (int i = 0; i < rd.FieldCount; i++)
                {
                    string name = rd.GetName(i);
                    name = ReplaceSpecialChars(name);

                    DbColumnInfo column = new DbColumnInfo();
                    column.Name = name;

                    string strtype = rd.GetDataTypeName(i);
                    // Provider type names are compared in lower case; for example DBTYPE_I4 maps
                    // to DbInt, and a name not listed here gives DbUnknown.
                    switch (strtype.ToLower())
                    {
                        case "dbtype_r4": // Single
                        case "dbtype_r8": // Double
                        case "dbtype_numeric": // Decimal
                            column.Type = DbColumnTypes.DbNumeric;
                            break;
                        case "dbtype_i4": // int
                        case "dbtype_i8": // bigint
                        case "dbtype_i2": // smallint
                            column.Type = DbColumnTypes.DbInt;
                            break;
                        case "dbtype_dbdate": // date
                        case "dbtype_date": // date
                            column.Type = DbColumnTypes.DbDate;
                            break;
                        case "dbtype_wstr": // char
                        case "dbtype_str": // varchar
                        case "dbtype_wvarchar": // bigtext
                        case "dbtype_wlongvarchar": // longtext (=memo)
                            column.Type = DbColumnTypes.DbText;
                            break;
                        default:
                            column.Type = DbColumnTypes.DbUnknown;
                            break;
                    }

                    // get the details from schematable
                    DataRow schemaRow = schemaTable.Rows[i];
                    for (int p = 0; p < schemaTable.Columns.Count; p++)
                    {
                        // DBNull cells are skipped so the casts below do not fail and the
                        // DbColumnInfo defaults stay in place.
                        if (!(schemaRow[p] is DBNull))
                        {

                            // Schema columns are matched by name; any column not listed here is
                            // ignored.
                            switch (schemaTable.Columns[p].ToString())
                            {
                                case "IsAutoIncrement":
                                    column.AutoIncrement = (bool)schemaRow[p];
                                    break;
                                case "ColumnSize":
                                    column.MaxLength = (int)schemaRow[p];
                                    break;
                                case "AllowDBNull":
                                    column.AllowDBNull = (bool)schemaRow[p];
                                    break;
                                case "IsKey":
                                    column.IsPrimaryKey = (bool)schemaRow[p];
                                    break;
                                case "NumericScale":
                                    // Convert.ToInt16 accepts whatever numeric type the cell
                                    // holds, unlike the direct casts above, which need the exact
                                    // boxed type.
                                    column.NumericScale = Convert.ToInt16(schemaRow[p]);
                                    break;
                                case "IsIdentity":
                                    column.IsIdentity = (bool)schemaRow[p];
                                    break;
                            }
                        }
                    }

                    // The raw provider type name is kept even when the mapped type is DbUnknown.
                    column.OriginalType = strtype;
                    returnList.Add(column);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                if (rd != null && !rd.IsClosed)
                    rd.Close();
            }
            return returnList;
        }

        /// <summary>
        /// Does nothing, so the connection stays on the database it already has.
        /// </summary>
        public override void ChangeDatabase(string dbName)
        {
        }

        public override string DbValueToString(Object dbValue)
        {
            throw new NotImplementedException();
        }
    }
}
