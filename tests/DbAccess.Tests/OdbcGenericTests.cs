/*
 * Tests the GenericODBC engine against MariaDB and SQLite through unixODBC drivers. The optional
 * template's server name chooses the quote characters and the per-server SQL for column filters
 * and table qualification. OdbcTemplate builds those templates, OdbcMariaDb creates and drops a
 * temporary MariaDB database over a raw ODBC connection, and SqliteFile builds a small SQLite
 * file. Rows are compared as comma-joined strings formatted in the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using DbAccess.Structures;
using Xunit;
using static DbAccess.Tests.TempSqlite;
using OdbcDatabase = DbAccess.DbSpecific.GenericODBC.Database;

namespace DbAccess.Tests
{
    /// <summary>A connection-string template as a caller hands it in: server name and quote characters.</summary>
    public class OdbcTemplate : IDbTemplate
    {
        public OdbcTemplate(string serverName, string quoteLeft, string quoteRight)
        {
            ServerName = serverName;
            QuoteLeft = quoteLeft;
            QuoteRight = quoteRight;
        }

        /// <summary>
        /// A template with no file, marked user-defined, and with no extra connection-string
        /// parameters.
        /// </summary>
        public string Filename => null;
        public bool IsUserDefined => true;
        public string ServerName { get; }
        public string QuoteLeft { get; }
        public string QuoteRight { get; }
        public IEnumerable<IConnectionStringParam> Params => Enumerable.Empty<IConnectionStringParam>();

        public static OdbcTemplate For(string serverName)
        {
            // null means no template at all; "MySQL" quotes names with backquotes, and any other
            // name, such as "SQLite", uses double quotes.
            return serverName == null ? null : serverName == "MySQL" ? new OdbcTemplate(serverName, "`", "`") : new OdbcTemplate(serverName, "\"", "\"");
        }
    }

    /// <summary>
    /// A fresh database on the MariaDB named by DBACCESS_MYSQL_HOST/_PORT/_USER/_PASSWORD (default: this
    /// machine, dbaccess/dbaccess), reached through unixODBC's "MariaDB Unicode" driver; dropped afterwards.
    /// </summary>
    public sealed class OdbcMariaDb : IDisposable
    {
        /// <summary>
        /// The prefix "odbc_" plus 12 hex digits of a new GUID names each instance's database.
        /// </summary>
        public readonly string DbName = "odbc_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        private static string Env(string name, string fallback) => Environment.GetEnvironmentVariable("DBACCESS_MYSQL_" + name) ?? fallback;
        /// <summary>
        /// Static readonly, so the environment is read once and every instance uses the same
        /// settings.
        /// </summary>
        public static readonly string Host = Env("HOST", "127.0.0.1"), Port = Env("PORT", "3306"), User = Env("USER", "dbaccess"), Password = Env("PASSWORD", "dbaccess");
        /// <summary>
        /// Has no Database key, so it reaches the server itself, which creating and dropping a
        /// database requires; ConnectionString below adds the database.
        /// </summary>
        public static string Server => "Driver={MariaDB Unicode};Server=" + Host + ";Port=" + Port + ";UID=" + User + ";PWD=" + Password;
        public string ConnectionString => Server + ";Database=" + DbName;

        /// <summary>
        /// The database exists as soon as the object is constructed.
        /// </summary>
        public OdbcMariaDb() { Run("CREATE DATABASE " + DbName); }

        /// <summary>
        /// IF EXISTS keeps Dispose quiet if the database is already gone.
        /// </summary>
        public void Dispose() { Run("DROP DATABASE IF EXISTS " + DbName); }

        private static void Run(string sql)
        {
            // Every call opens a connection of its own, and the using declaration closes it on
            // return.
            using var connection = new OdbcConnection(Server);
            connection.Open();
            new OdbcCommand(sql, connection).ExecuteNonQuery();
        }
    }

    public class OdbcGenericTests
    {
        /// <summary>
        /// Disposes the reader after the last row.
        /// </summary>
        private static List<string> ReadAll(IDataReader reader)
        {
            var rows = new List<string>();
            using (reader)
                while (reader.Read())
                    rows.Add(string.Join(",", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture))));
            return rows;
        }

        [Theory]
        [InlineData(null)]
        [InlineData("MySQL")]
        public void OpenSqlRowsAndIntrospectionOnMariaDb(string serverName)
        {
            using var maria = new OdbcMariaDb();
            using var db = new OdbcDatabase(new DbConfig("GenericODBC", OdbcTemplate.For(serverName)) { ConnectionString = maria.ConnectionString });
            db.Open();
            Assert.IsType<OdbcConnection>(db.Connection);
            // With no template QuoteStart is a space, so names are left unquoted; the MySQL
            // template gives a backquote.
            Assert.Equal(serverName == null ? ' ' : '`', db.QuoteStart);
            Assert.True(db.DatabaseExists(maria.DbName));
            // The database already exists, so this must do nothing.
            db.CreateDatabaseIfNotExists(maria.DbName);
            db.ExecuteNonQuery("CREATE TABLE items (id INTEGER PRIMARY KEY, name VARCHAR(20), amount DECIMAL(10,2))");
            db.InsertInto("items", Row("id", 1, "name", "a", "amount", 1.25m));
            db.InsertInto("items", new[] { Row("id", 2, "name", "b", "amount", 2.5m), Row("id", 3, "name", "c", "amount", null) });

            // DECIMAL(10,2) keeps two decimals, so 2.5 reads back as 2.50.
            Assert.Equal(new[] { "1,a,1.25", "2,b,2.50", "3,c," }, ReadAll(db.ExecuteReader("SELECT id, name, amount FROM items ORDER BY id")));
            Assert.Equal(new[] { "id", "name", "amount" }, db.GetColumnNames("items"));
            // The MariaDB driver reports the database as the catalog, which is what this lookup
            // matches on.
            var table = db.GetTableInfos().Single(t => t.Name == "items" && t.Catalog == maria.DbName);
            db.AddColumnInfos(table);
            Assert.Equal(new[] { DbColumnTypes.DbInt, DbColumnTypes.DbText, DbColumnTypes.DbNumeric }, table.Columns.Select(c => c.Type));
            Assert.True(table.Columns[0].IsPrimaryKey);
            // OrdinalPosition counts from 1.
            Assert.Equal(new[] { 1, 2, 3 }, table.Columns.Select(c => c.OrdinalPosition));
            // ids 2 and 3 pass the filter id > 1.
            Assert.Equal(2, db.CountTableWithFilter(table.Schema, table.Catalog, table.Name, "id > 1"));
            db.ExecuteNonQuery("CREATE PROCEDURE add_one(IN x INT) SELECT x + 1");
            // x is passed by name, and the procedure's single selected value, 41 + 1, is returned.
            Assert.Equal(42L, Convert.ToInt64(db.CallProcedure("add_one", new Dictionary<string, object> { { "x", 41 } })));
        }

        /// <summary>Table items(id, name, amount) with rows 1..4 in a SQLite file, reached through the driver "SQLite3".</summary>
        private static string SqliteFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "odbc_" + Guid.NewGuid().ToString("N") + ".db");
            using var connection = new OdbcConnection("Driver=SQLite3;Database=" + file);
            connection.Open();
            // Created through a raw ODBC connection, which is closed on return so the engine opens
            // the file afresh.
            new OdbcCommand("CREATE TABLE items (id INTEGER, name VARCHAR(20), amount DOUBLE)", connection).ExecuteNonQuery();
            new OdbcCommand("INSERT INTO items VALUES (1, 'a', 1.5), (2, 'b', 2.5), (3, 'c', 3.5), (4, 'd', 4.5)", connection).ExecuteNonQuery();
            return file;
        }

        private static OdbcDatabase OpenSqlite(string file, string serverName)
        {
            // Returns an opened engine, which the caller must dispose.
            var db = new OdbcDatabase(new DbConfig("GenericODBC", OdbcTemplate.For(serverName)) { ConnectionString = "Driver=SQLite3;Database=" + file });
            db.Open();
            return db;
        }

        /// <summary>Without a template the column filters are not applied; with one they become the WHERE clause.</summary>
        [Theory]
        [InlineData(null, new[] { "1,a", "2,b", "3,c", "4,d" })]
        [InlineData("SQLite", new[] { "2,b", "3,c" })]
        [InlineData("MsSQL", new[] { "2,b", "3,c" })]
        public void TextReaderFromTableWithChosenColumnsAndFilters(string serverName, string[] expected)
        {
            string file = SqliteFile();
            try
            {
                using var db = OpenSqlite(file, serverName);
                Assert.Equal(new[] { "id", "name", "amount" }, db.GetColumnNames("items"));
                Assert.Equal(new[] { "id", "name", "amount" }, db.GetColumnInfos("items").Select(c => c.Name));
                var table = db.GetTableInfos().Single(t => t.Name == "items");
                db.AddColumnInfos(table);
                // Filters are set on id and on amount; amount is not among the two columns read
                // below, yet its filter still applies when a template is given.
                table.Columns[0].Filter_1 = "> 1";
                table.Columns[2].Filter_2 = "< 4";
                // With a template the condition is id > 1 and amount < 4, which leaves rows 2
                // (2.5) and 3 (3.5); row 1 fails on id and row 4 (4.5) on amount. Without a
                // template all four rows come back, each as id and name only.
                Assert.Equal(expected, ReadAll(db.GetTextReaderFromTable(table, table.Columns.Take(2).ToList())));
            }
            finally { File.Delete(file); }
        }

        /// <summary>Informix counts without schema and catalog, DB2 without the catalog; other servers qualify with both.</summary>
        [Theory]
        [InlineData("Informix", true)]
        [InlineData("DB2", true)]
        [InlineData("Access", false)]
        public void CountTableWithFilterQualifiesPerServer(string serverName, bool counts)
        {
            string file = SqliteFile();
            try
            {
                using var db = OpenSqlite(file, serverName);
                // The catalog "elsewhere" does not exist; Informix and DB2 leave it out, so the
                // query reaches items, and amount > 2 with id < 4 counts rows 2 and 3.
                if (counts) Assert.Equal(2, db.CountTableWithFilter(null, "elsewhere", "items", "amount > 2 AND id < 4"));
                else Assert.Throws<OdbcException>(() => db.CountTableWithFilter(null, "elsewhere", "items", "id > 0"));
            }
            finally { File.Delete(file); }
        }
    }
}
