/*
 * Reads tables over a generic ODBC connection, adapting table discovery, row reading and counting
 * to the server named in the configured DbTemplate's ServerName. The constructor takes identifier
 * quote characters from the template, and Enquote uses them for every name the private builders
 * put into SQL. GetTextReaderFromTable first turns per-column filters into tableInfo.Filter. It
 * then hands off to a server-specific builder that assembles "SELECT columns FROM qualified-name
 * filter" and runs it through ExecuteReader. Without a template, or for a ServerName that is not
 * listed, each public override falls back to the base class.
 */
using DbAccess.Structures;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace DbAccess.DbSpecific.GenericODBC
{
    /// <summary>
    /// This class provides the necessary functions to access a database that 
    /// speaks ODBC.
    /// </summary>
    public class Database : DatabaseBase
    {
        /// <summary>
        /// Initializes a new instance of the Database class that speaks ODBC
        /// </summary>
        public Database(DbConfig dbConfig)
            : base(dbConfig, ' ', ' ')
        {
            // Only the first character of each template quote string is used, so QuoteLeft "[["
            // yields '['. A null or empty string keeps the space passed to the base constructor.
            if (dbConfig.DbTemplate != null)
            {
                if (!string.IsNullOrEmpty(dbConfig.DbTemplate.QuoteLeft))
                {
                    QuoteStart = dbConfig.DbTemplate.QuoteLeft[0];
                }
                if (!string.IsNullOrEmpty(dbConfig.DbTemplate.QuoteRight))
                {
                    QuoteEnd = dbConfig.DbTemplate.QuoteRight[0];
                }
            }
        }

        /// <summary>
        /// Gets the name of  ODBC
        /// </summary>
        public static string DisplayName
        {
            get
            {
                return "ODBC (generisch)";
            }
        }

        /// <summary>
        /// Returns the database metadata
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<DbTableInfo> GetTableInfos()
        {
            // ServerName is matched case-sensitively by the switch, so "oracle" in lower case
            // falls through to the base implementation.
            if (DbConfig.DbTemplate == null)
            {
                return base.GetTableInfos();
            }
            switch (DbConfig.DbTemplate.ServerName)
            {
                case "Access":
                    return GetAccessTableInfos();
                case "Informix":
                    return GetInformixTableInfos();
                case "Oracle":
                    return GetOracleTableInfos(); 
                default:
                    return base.GetTableInfos();
            }
        }

        /// <summary>
        /// The table name is used alone: DbName is the driver's Database setting, which for a
        /// file-based driver such as SQLite3 is the file's path, not a name to put before the table.
        /// </summary>
        public override List<string> GetColumnNames(string tableName)
        {
            return GetColumnNames(string.Empty, tableName);
        }

        /// <summary>
        /// Passes an empty first argument for the same reason as GetColumnNames above, so column
        /// metadata is looked up by the table name alone.
        /// </summary>
        public override List<DbColumnInfo> GetColumnInfos(string tableName)
        {
            return GetColumnInfos(string.Empty, tableName);
        }

       /// <summary>
        /// Returns a data reader for the whole table with the given columns
        /// </summary>
        /// <param name="tableInfo">The table to be queried</param>
        /// <param name="columns">The columns to be retrieved, or null if all columns are to be retrieved</param>
        /// <returns>Data reader to be used to retrieve column values</returns>
        public override IDataReader GetTextReaderFromTable(DbTableInfo tableInfo, List<DbColumnInfo> columns = null)
        {
            if (DbConfig.DbTemplate == null)
            {
                return base.GetTextReaderFromTable(tableInfo, columns);
            }
            // Each column can carry two filter fragments, and each fragment is written after the
            // quoted column name and joined with AND. For example, column Age with Filter_1 "> 18"
            // and Filter_2 "< 65" gives Age > 18 AND Age < 65, with Age wrapped in the quote
            // characters. Fragments are appended verbatim, so they must already be valid SQL.
            StringBuilder sbFilter = new StringBuilder();
            foreach (var item in tableInfo.Columns)
            {
                if (!string.IsNullOrEmpty(item.Filter_1))
                {
                    if (sbFilter.Length > 0)
                    {
                        sbFilter.Append(" AND ");
                    }
                    sbFilter.Append(Enquote(item.Name) + " " + item.Filter_1);
                }

                if (!string.IsNullOrEmpty(item.Filter_2))
                {
                    if (sbFilter.Length > 0)
                    {
                        sbFilter.Append(" AND ");
                    }
                    sbFilter.Append(Enquote(item.Name) + " " + item.Filter_2);
                }
            }
            // Filter on the passed tableInfo is replaced only when at least one fragment exists.
            // Otherwise any earlier value stays and is appended by the builders. The assignment
            // changes the caller's object, so the filter remains on it afterwards.
            if (sbFilter.Length > 0)
            {
                tableInfo.Filter = " WHERE " + sbFilter.ToString();
            }
            // The MsSQL builder also receives DbConfig because it creates a SQL Server Database
            // object for quoting names.
            switch (DbConfig.DbTemplate.ServerName)
            {
                case "Informix":
                    return GetInformixTextReaderFromTable(tableInfo, columns);
                case "Ingres":
                    return GetIngresTextReaderFromTable(tableInfo, columns);
                case "Oracle":
                    return GetOracleTextReaderFromTable(tableInfo, columns);
                case "DB2":
                    return GetDb2TextReaderFromTable(tableInfo, columns);
                case "MsSQL":
                    return GetMsSqlTextReaderFromTable(DbConfig, tableInfo, columns); 
                default:
                    return base.GetTextReaderFromTable(tableInfo, columns);
            }
        }

        /// <summary>
        /// Executes a ""SELECT COUNT(*) FROM table.." query on the database and
        /// returns the result. 
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="catalog"></param>
        /// <param name="tableName">The table to query</param>
        /// <param name="filter">The filter to apply</param>
        /// <returns>The number of records in the table</returns>
        public override long CountTableWithFilter(string schema, string catalog, string tableName, string filter)
        {
            if (DbConfig.DbTemplate == null)
            {
                return base.CountTableWithFilter(schema, catalog, tableName, filter);
            }

            // Informix counts ignore both schema and catalog, and DB2 ignores only the catalog.
            // This matches how the Informix and DB2 reader builders qualify table names.
            switch (DbConfig.DbTemplate.ServerName)
            {
                case "Informix":
                    return base.CountTableWithFilter(string.Empty, string.Empty, tableName, filter);
                case "DB2":
                    return base.CountTableWithFilter(schema, string.Empty, tableName, filter);
                default:
                    return base.CountTableWithFilter(schema, catalog, tableName, filter);
            }
        }


        /// <summary>
        /// Builds an Oracle SELECT that converts selected column types to text on the server. Date
        /// and time columns go through to_char with a day.month.year 24-hour pattern. Numeric
        /// columns are cast to VARCHAR2. XML columns go through sys.xmltype.getstringval.
        /// </summary>
        private IDataReader GetOracleTextReaderFromTable(DbTableInfo tableInfo, List<DbColumnInfo> columns = null)
        {
            StringBuilder sbColumnList = new StringBuilder();
            // A null list means every column of the table. The columns are copied into a new list,
            // so tableInfo.Columns itself is not changed.
            if (columns == null)
            {
                columns = new List<DbColumnInfo>();
                foreach (var item in tableInfo.Columns)
                {
                    columns.Add(item);
                }
            }

            foreach (var item in columns)
            {
                // A comma is written before every entry except the first.
                if (sbColumnList.Length > 0)
                {
                    sbColumnList.Append(',');

                }

                switch (item.Type)
                {
                    case DbColumnTypes.DbDate:
                    case DbColumnTypes.DbTime:
                    case DbColumnTypes.DbDateTime:
                        sbColumnList.Append("to_char(");
                        sbColumnList.Append(Enquote(item.Name));
                        sbColumnList.Append(",'dd.mm.yyyy hh24:mi:ss')");
                        break;
                    case DbColumnTypes.DbXML:
                        sbColumnList.Append("sys.xmltype.getstringval(");
                        // Unlike the other branches, the XML column name is appended without
                        // Enquote.
                        sbColumnList.Append(item.Name);
                        sbColumnList.Append(") ");
                        break;
                    case DbColumnTypes.DbNumeric:
                    case DbColumnTypes.DbInt:
                    case DbColumnTypes.DbBigInt:
                        sbColumnList.Append("CAST(");
                        sbColumnList.Append(Enquote(item.Name));
                        sbColumnList.Append(" AS VARCHAR2(");
                        // The VARCHAR2 length is twice MaxLength, so MaxLength 10 gives
                        // VARCHAR2(20). A MaxLength of 0 gives a fixed length of 100.
                        if (item.MaxLength == 0)
                        {
                            sbColumnList.Append("100");
                        }
                        else
                        {
                            sbColumnList.Append(item.MaxLength * 2);
                        }
                        sbColumnList.Append("))");
                        break;
                    default:
                        // For other types the driver's original type text is compared
                        // case-insensitively against two TIMESTAMP prefixes. Those columns are
                        // cast to VARCHAR2(50), and every other column is selected by its quoted
                        // name unchanged.
                        if (item.OriginalType.ToLower().StartsWith("TIMESTAMP(6) WITH LOCAL".ToLower())
                            || item.OriginalType.ToLower().StartsWith("TIMESTAMP(0) WITH".ToLower()))
                        {
                            sbColumnList.Append("CAST(");
                            sbColumnList.Append(Enquote(item.Name));
                            sbColumnList.Append(" AS VARCHAR2(50))");
                        }
                        else
                        {
                            sbColumnList.Append(Enquote(item.Name));
                        }
                        break;
                }
            }
            // The qualified name is catalog, schema and table, each quoted and joined by dots,
            // leaving out empty parts. An empty catalog with schema HR and table EMP gives HR.EMP
            // in quotes.
            sbColumnList.Append(" FROM ");
            StringBuilder sbFullName = new StringBuilder();
            if (!string.IsNullOrEmpty(tableInfo.Catalog))
            {
                sbFullName.Append(Enquote(tableInfo.Catalog));
            }
            if (!string.IsNullOrEmpty(tableInfo.Schema))
            {
                if (sbFullName.Length > 0)
                {
                    sbFullName.Append('.');
                }
                sbFullName.Append(Enquote(tableInfo.Schema));
            }

            // The dot before the table name is added only when a catalog or schema was written.
            if (sbFullName.Length > 0)
            {
                sbFullName.Append('.');
            }
            sbFullName.Append(Enquote(tableInfo.Name));
            sbColumnList.Append(sbFullName.ToString());
            sbColumnList.Append(" ");
            // Filter is either empty or starts with " WHERE", so the space above keeps it apart
            // from the table name.
            sbColumnList.Append(tableInfo.Filter);
            return ExecuteReader("SELECT " + sbColumnList.ToString());
        }

        /// <summary>
        /// Builds an Ingres SELECT of quoted column names, qualified like the Oracle builder but
        /// with no type conversion.
        /// </summary>
        private IDataReader GetIngresTextReaderFromTable(DbTableInfo tableInfo, List<DbColumnInfo> columns = null)
        {
            StringBuilder sbColumnList = new StringBuilder();
            if (columns == null)
            {
                columns = new List<DbColumnInfo>();
                foreach (var item in tableInfo.Columns)
                {
                    columns.Add(item);
                }
            }
            foreach (var item in columns)
            {
                // A blank or whitespace-only column name discards the list built so far, selects
                // '*' and stops the loop, so every column is read.
                if (item.Name.Trim().Equals(string.Empty))
                {
                    sbColumnList = new StringBuilder();
                    sbColumnList.Append('*');
                    break;
                }
                if (sbColumnList.Length > 0)
                {
                    sbColumnList.Append(',');
                }
                sbColumnList.Append(Enquote(item.Name));
            }

            sbColumnList.Append(" FROM ");
            StringBuilder sbFullName = new StringBuilder();
            if (!string.IsNullOrEmpty(tableInfo.Catalog))
            {
                sbFullName.Append(Enquote(tableInfo.Catalog));
            }
            if (!string.IsNullOrEmpty(tableInfo.Schema))
            {
                if (sbFullName.Length > 0)
                {
                    sbFullName.Append('.');
                }
                sbFullName.Append(Enquote(tableInfo.Schema));
            }

            if (sbFullName.Length > 0)
            {
                sbFullName.Append('.');
            }
            sbFullName.Append(Enquote(tableInfo.Name));

            sbColumnList.Append(sbFullName.ToString());
            sbColumnList.Append(" ");
            sbColumnList.Append(tableInfo.Filter);
            return ExecuteReader("SELECT " + sbColumnList.ToString());
        }

        /// <summary>
        /// Uses a SQL Server Database built on a Clone of the config only for its
        /// EnquoteNameWithEscape quoting. The query itself still runs through this instance's
        /// ExecuteReader.
        /// </summary>
        private IDataReader GetMsSqlTextReaderFromTable(DbConfig dbConfig, DbTableInfo tableInfo, List<DbColumnInfo> columns = null)
        {
            DbAccess.DbSpecific.SQLServer.Database sqlServer
                = new DbAccess.DbSpecific.SQLServer.Database((DbConfig)dbConfig.Clone());
            StringBuilder sbColumnList = new StringBuilder();
            // Null columns list every table column, like the other servers.
            foreach (var item in columns ?? tableInfo.Columns)
            {
                if (sbColumnList.Length > 0)
                {
                    sbColumnList.Append(',');
                }
                // Column, catalog, schema and table names all pass through the SQL Server escaping
                // quote instead of this class's Enquote.
                sbColumnList.Append(sqlServer.EnquoteNameWithEscape(item.Name));
            }
            sbColumnList.Append(" FROM ");
            StringBuilder sbFullName = new StringBuilder();
            if (!string.IsNullOrEmpty(tableInfo.Catalog))
            {
                sbFullName.Append(sqlServer.EnquoteNameWithEscape(tableInfo.Catalog));
            }
            if (!string.IsNullOrEmpty(tableInfo.Schema))
            {
                if (sbFullName.Length > 0)
                {
                    sbFullName.Append('.');
                }
                sbFullName.Append(sqlServer.EnquoteNameWithEscape(tableInfo.Schema));
            }
            if (sbFullName.Length > 0)
            {
                sbFullName.Append('.');
            }
            sbFullName.Append(sqlServer.EnquoteNameWithEscape(tableInfo.Name));
            sbColumnList.Append(sbFullName.ToString());
            sbColumnList.Append(" ");
            sbColumnList.Append(tableInfo.Filter);
            return ExecuteReader("SELECT " + sbColumnList.ToString());
        }

        /// <summary>
        /// Builds a DB2 SELECT qualified by schema and table only; the catalog is never used.
        /// </summary>
        private IDataReader GetDb2TextReaderFromTable(DbTableInfo tableInfo, List<DbColumnInfo> columns = null)
        {
            StringBuilder sbFullName = new StringBuilder();

            if (!string.IsNullOrEmpty(tableInfo.Schema))
            {
                sbFullName.Append(Enquote(tableInfo.Schema));
            }
            // The dot is added only after a non-empty schema, so a table without a schema is named
            // alone.
            if (sbFullName.Length > 0)
            {
                sbFullName.Append('.');
            }
            sbFullName.Append(Enquote(tableInfo.Name));
            StringBuilder sbColumnList = new StringBuilder();
            if (columns == null)
            {
                columns = new List<DbColumnInfo>();
                foreach (var item in tableInfo.Columns)
                {
                    columns.Add(item);
                }
            }
            foreach (var item in columns)
            {
                if (sbColumnList.Length > 0)
                {
                    sbColumnList.Append(',');
                }
                sbColumnList.Append(Enquote(item.Name));
            }

            sbColumnList.Append(" FROM ");
            sbColumnList.Append(sbFullName.ToString());
            sbColumnList.Append(" ");
            sbColumnList.Append(tableInfo.Filter);
            return ExecuteReader("SELECT " + sbColumnList.ToString());
        }

        /// <summary>
        /// Builds an Informix SELECT that qualifies the table by DbConfig.DbName instead of catalog
        /// or schema. DbName "stores" with table "items" gives stores.items, each part quoted.
        /// </summary>
        private IDataReader GetInformixTextReaderFromTable(DbTableInfo tableInfo, List<DbColumnInfo> columns = null)
        {
            StringBuilder sbColumnList = new StringBuilder();

            if (columns == null)
            {
                columns = new List<DbColumnInfo>();
                foreach (var item in tableInfo.Columns)
                {
                    columns.Add(item);
                }
            }
            foreach (var item in columns)
            {
                // A blank column name, or one equal to "ref" or "database" after trimming and
                // ignoring case, discards the list and selects '*' for the whole table.
                if (item.Name.Trim().Equals(string.Empty) 
                    || item.Name.Trim().ToLower().Equals("ref",System.StringComparison.CurrentCultureIgnoreCase)
                    || item.Name.Trim().ToLower().Equals("database",System.StringComparison.CurrentCultureIgnoreCase))
                {
                    sbColumnList = new StringBuilder();
                    sbColumnList.Append('*');
                    break;
                }
                if (sbColumnList.Length > 0)
                {
                    sbColumnList.Append(',');
                }
                sbColumnList.Append(Enquote(item.Name));
            }

            sbColumnList.Append(" FROM ");
            // When DbName is empty, the table name is used alone.
            if (!string.IsNullOrEmpty(DbConfig.DbName))
            {
                sbColumnList.Append(Enquote(DbConfig.DbName));
                sbColumnList.Append('.');
            }
            sbColumnList.Append(Enquote(tableInfo.Name));

            sbColumnList.Append(" ");
            sbColumnList.Append(tableInfo.Filter);
            return ExecuteReader("SELECT " + sbColumnList.ToString());
        }

        /// <summary>
        /// Reads the connection's "Tables" schema collection and maps its first five fields by
        /// position into DbTableInfo, with an empty string as the last argument.
        /// Field&lt;object&gt; returns null for DBNull, which the ternaries turn into null strings.
        /// </summary>
        private IEnumerable<DbTableInfo> GetAccessTableInfos()
        {
            List<DbTableInfo> info = new List<DbTableInfo>();
            System.Data.DataTable tables = _command.Connection.GetSchema("Tables");
            foreach (System.Data.DataRow row in tables.Rows)
            {
                // workaround for ODBC driver for Access
                // String-Array is not supported properly !!!
                if (row.Field<object>(2) != null
                    && row.Field<object>(3) != null)
                {
                    info.Add(new DbTableInfo(
                        row.Field<object>(0) == null ? null : row.Field<object>(0).ToString(),
                        row.Field<object>(1) == null ? null : row.Field<object>(1).ToString(),
                        row.Field<object>(2) == null ? null : row.Field<object>(2).ToString(),
                        row.Field<object>(3) == null ? null : row.Field<object>(3).ToString(),
                        row.Field<object>(4) == null ? null : row.Field<object>(4).ToString(),
                        ""));
                }
            }

            return info;
        }

        /// <summary>
        /// Maps every row of the "Tables" schema collection in the same positional way as the
        /// Access version, without skipping any row.
        /// </summary>
        private IEnumerable<DbTableInfo> GetInformixTableInfos()
        {
            List<DbTableInfo> info = new List<DbTableInfo>();

            System.Data.DataTable tables = _command.Connection.GetSchema("Tables");
            foreach (System.Data.DataRow row in tables.Rows)
            {
                info.Add(new DbTableInfo(
                    row.Field<object>(0) == null ? null : row.Field<object>(0).ToString(),
                    row.Field<object>(1) == null ? null : row.Field<object>(1).ToString(),
                    row.Field<object>(2) == null ? null : row.Field<object>(2).ToString(),
                    row.Field<object>(3) == null ? null : row.Field<object>(3).ToString(),
                    row.Field<object>(4) == null ? null : row.Field<object>(4).ToString(),
                    ""));
            }
            return info;
        }

        /// <summary>
        /// Maps rows of the "Tables" schema collection like the other variants.
        /// </summary>
        private IEnumerable<DbTableInfo> GetOracleTableInfos()
        {
            List<DbTableInfo> info = new List<DbTableInfo>();
            System.Data.DataTable tables = _command.Connection.GetSchema("Tables");
            foreach (System.Data.DataRow row in tables.Rows)
            {
                // When DbName is set, only rows whose second field matches it ignoring case are
                // kept, so "hr" keeps rows whose second field is "HR". An empty DbName keeps every
                // row.
                if(string.IsNullOrEmpty(DbConfig.DbName) ||
                    (row.Field<object>(1) != null
                    && row.Field<object>(1).ToString().Equals(DbConfig.DbName,System.StringComparison.CurrentCultureIgnoreCase)))
                {
                    info.Add(new DbTableInfo(
                        row.Field<object>(0) == null ? null : row.Field<object>(0).ToString(),
                        row.Field<object>(1) == null ? null : row.Field<object>(1).ToString(),
                        row.Field<object>(2) == null ? null : row.Field<object>(2).ToString(),
                        row.Field<object>(3) == null ? null : row.Field<object>(3).ToString(),
                        row.Field<object>(4) == null ? null : row.Field<object>(4).ToString(),
                        ""));
                }
            }
            return info;
        }
    }
}
