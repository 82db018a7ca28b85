/*
 * Tests the ADO database adapter against a temporary SQLite file reached through the unixODBC
 * driver, and in one test against MariaDB. xUnit builds a new instance for each test, so each test
 * gets its own file, seeded with an items table of three rows and a notes table of one row. The
 * adapter is opened in the constructor, and Dispose closes it and then deletes the file. Most
 * tests read back through ExecuteReader or CountTableWithFilter and compare against the seeded
 * values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using DbAccess;
using DbAccess.Structures;
using Xunit;
using AdoDatabase = DbAccess.DbSpecific.ADO.Database;

namespace DbAccess.Tests
{
    /// <summary>
    /// The ADO adapter on a SQLite file, through the ADODB stand-in and the unixODBC driver "SQLite3".
    /// </summary>
    public class AdoTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name gives each test instance its own database file, so tests never see
        /// each other's rows.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "ado_" + Guid.NewGuid().ToString("N") + ".db");
        private readonly AdoDatabase _db;

        public AdoTests()
        {
            // The rows are seeded over a plain ODBC connection rather than through the adapter,
            // and that connection is closed before the adapter opens the file. The notes row sets
            // only id and small, so text and big are NULL. In items, made is set only on row 1 and
            // data is NULL on every row.
            using (var conn = new OdbcConnection("Driver={SQLite3};Database=" + _file))
            {
                conn.Open();
                foreach (var sql in new[] {
                    "CREATE TABLE items (id INTEGER NOT NULL, name VARCHAR(20) NOT NULL, price DOUBLE, made DATETIME, data BLOB, flag BOOLEAN)",
                    "CREATE TABLE notes (id INTEGER, text VARCHAR(50), big BIGINT, small SMALLINT)",
                    "INSERT INTO notes (id, small) VALUES (7, 5)",
                    "INSERT INTO items VALUES (1, 'a', 1.5, '2020-01-02 03:04:05', NULL, 1), (2, 'b', 2.5, NULL, NULL, 0), (3, 'c', 3.5, NULL, NULL, 1)" })
                    new OdbcCommand(sql, conn).ExecuteNonQuery();
            }
            // The adapter is already open when each test starts, which
            // OpensOnConstructionThenClosesAndReopens checks.
            _db = Open();
        }

        /// <summary>
        /// Without a template the config is given null;
        /// TemplateQuotesNamesAndInformixDropsCatalogAndSchema passes one to change quoting.
        /// </summary>
        private AdoDatabase Open(IDbTemplate template = null)
        {
            return new AdoDatabase(new DbConfig("ADO", template) { ConnectionString = "Driver=SQLite3;Database=" + _file });
        }

        public void Dispose()
        {
            _db.Dispose();
            File.Delete(_file);
        }

        /// <summary>
        /// Single throws unless exactly one table has the name. Columns are filled in only after
        /// AddColumnInfos.
        /// </summary>
        private DbTableInfo Table(string name)
        {
            var table = _db.GetTableInfos().Single(t => t.Name == name);
            _db.AddColumnInfos(table);
            return table;
        }

        /// <summary>
        /// The reader is disposed even if Read throws, and each row array is sized to the
        /// FieldCount at that row.
        /// </summary>
        private static List<object[]> ReadAll(IDataReader reader)
        {
            var rows = new List<object[]>();
            using (reader)
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            return rows;
        }

        [Fact]
        public void OpensOnConstructionThenClosesAndReopens()
        {
            Assert.True(_db.IsOpen);
            _db.Close();
            Assert.False(_db.IsOpen);
            _db.Open();
            Assert.True(_db.IsOpen);
            // A count of 3 after reopening shows the new connection still reaches the seeded rows.
            Assert.Equal(3L, _db.CountTableWithFilter(null, null, "items", null));
        }

        [Fact]
        public void GetTableInfosListsBothTables()
        {
            var tables = _db.GetTableInfos().ToList();
            Assert.Equal(new[] { "items", "notes" }, tables.Select(t => t.Name).OrderBy(n => n));
        }

        [Fact]
        public void AddColumnInfosReadsNamesTypesAndLimits()
        {
            var columns = Table("items").Columns;
            Assert.Equal(new[] { "id", "name", "price", "made", "data", "flag" }, columns.Select(c => c.Name));
            // Each SQL type is expected to map to one column type; BIGINT in notes, its third
            // column, is checked separately as DbBigInt.
            Assert.Equal(new[] { DbColumnTypes.DbInt, DbColumnTypes.DbText, DbColumnTypes.DbNumeric, DbColumnTypes.DbDateTime,
                                 DbColumnTypes.DbBinary, DbColumnTypes.DbBool }, columns.Select(c => c.Type));
            Assert.Equal(DbColumnTypes.DbBigInt, Table("notes").Columns[2].Type);
            var name = columns[1];
            Assert.Equal(20, name.MaxLength);
            Assert.False(name.AllowDBNull);
            Assert.True(columns[2].AllowDBNull);
            // The name column is the second, so the ordinal position counts from 1. OriginalType
            // is compared as the string "129".
            Assert.Equal(2, name.OrdinalPosition);
            Assert.Equal("129", name.OriginalType);
        }

        /// <summary>
        /// A null filter adds no WHERE, giving all 3 rows; "id &gt; 1" keeps rows 2 and 3, giving
        /// 2.
        /// </summary>
        [Theory]
        [InlineData("id > 1", 2)]
        [InlineData(null, 3)]
        public void CountTableWithFilterPutsTheConditionAfterWhere(string filter, long expected)
        {
            Assert.Equal(expected, _db.CountTableWithFilter(null, null, "items", filter));
        }

        [Fact]
        public void ExecuteReaderReadsEveryRowOnce()
        {
            // A reader that has not been read yet is expected to report no fields.
            using (var unread = _db.ExecuteReader("SELECT id FROM items")) Assert.Equal(0, unread.FieldCount);
            var rows = ReadAll(_db.ExecuteReader("SELECT id, name, price FROM items ORDER BY id"));
            // Assert.Equal compares the arrays element by element, so the types must match too: id
            // comes back as int and price as double.
            Assert.Equal(new object[] { 1, "a", 1.5 }, rows[0]);
            Assert.Equal(new[] { 1, 2, 3 }, rows.Select(r => (int)r[0]));
        }

        [Fact]
        public void ExecuteReaderOnAnEmptyResultReadsNothing()
        {
            Assert.Empty(ReadAll(_db.ExecuteReader("SELECT id FROM items WHERE id > 99")));
        }

        [Fact]
        public void GetTextReaderFromTableSelectsTheGivenColumnsWithTheRawFilter()
        {
            var items = Table("items");
            // The filter is appended as written, so it carries its own WHERE and ORDER BY; id >= 2
            // leaves b and c.
            items.Filter = "WHERE id >= 2 ORDER BY id";
            Assert.Equal(new[] { "b", "c" }, ReadAll(_db.GetTextReaderFromTable(items, items.Columns.Where(c => c.Name == "name").ToList())).Select(r => (string)r[0]));
            // With no column list every column is read: 6 fields on each of the 2 filtered rows.
            var all = ReadAll(_db.GetTextReaderFromTable(items));
            Assert.Equal(2, all.Count);
            Assert.Equal(6, all[0].Length);
        }

        [Fact]
        public void IndexersIsDBNullAndGetCharsReadTheValuesOfTheCurrentRow()
        {
            using (var reader = _db.ExecuteReader("SELECT id, name, made FROM items WHERE id = 2"))
            {
                Assert.True(reader.Read());
                Assert.Equal(2, reader[0]);
                Assert.Equal("b", reader["name"]);
                Assert.False(reader.IsDBNull(1));
                // Row 2 has no made value, so field 2 is NULL while name is not.
                Assert.True(reader.IsDBNull(2));
                var chars = new char[1];
                // One character is copied from offset 0 of the field into position 0 of the
                // buffer.
                Assert.Equal(1, reader.GetChars(1, 0, chars, 0, 1));
                Assert.Equal('b', chars[0]);
            }
        }

        [Theory]
        [InlineData("GetByte", "SELECT small FROM notes", 5)]
        [InlineData("GetInt32", "SELECT small FROM notes", 5)]
        [InlineData("GetFloat", "SELECT small FROM notes", 5)]
        [InlineData("GetInt64", "SELECT id FROM notes", 7)]
        [InlineData("GetDecimal", "SELECT id FROM notes", 7)]
        [InlineData("GetDouble", "SELECT id FROM notes", 7)]
        [InlineData("GetDecimal", "SELECT price FROM items WHERE id = 1", 1.5)]
        public void TypedGettersConvertTheValuesOfTheTypesTheyAccept(string getter, string sql, double expected)
        {
            using (var reader = _db.ExecuteReader(sql))
            {
                Assert.True(reader.Read());
                // The getter is found by name on IDataRecord and called on field 0. Its result is
                // turned into a double, so the small value 5, read by GetByte, GetInt32 or
                // GetFloat, compares equal to 5.0.
                Assert.Equal(expected, Convert.ToDouble(typeof(IDataRecord).GetMethod(getter).Invoke(reader, new object[] { 0 })));
            }
        }

        [Fact]
        public void OnMariaDbNextResultGoesOnToTheNextResultFromItsFirstRow()
        {
            using var maria = new OdbcMariaDb();
            using (var conn = new OdbcConnection(maria.ConnectionString))
            {
                conn.Open();
                new OdbcCommand("CREATE TABLE n (t TINYINT UNSIGNED, f FLOAT)", conn).ExecuteNonQuery();
                new OdbcCommand("INSERT INTO n VALUES (7, 2.5)", conn).ExecuteNonQuery();
            }
            // The connection string gets an extra OPTION value appended. The batch below returns
            // two result sets: one row of 'x', then the one row of n.
            using var db = new AdoDatabase(new DbConfig("ADO") { ConnectionString = maria.ConnectionString + ";OPTION=67108864" });
            using var reader = db.ExecuteReader("SELECT 'x'; SELECT t, f FROM n");
            Assert.True(reader.Read());
            // NextResult is called after reading only the first row of the first set. It must
            // still land on the second set, whose single row is then read, and after it there is
            // neither another row nor another set.
            Assert.True(reader.NextResult());
            Assert.True(reader.Read());
            Assert.Equal(7, reader.GetInt16(0));
            Assert.Equal(2.5, reader.GetDouble(1));
            Assert.False(reader.Read());
            Assert.False(reader.NextResult());
        }

        [Fact]
        public void ConstructionOnAnUnreachableDatabaseThrowsItsError()
        {
            // The constructor opens the connection, so the driver's OdbcException comes out of
            // new.
            Assert.Throws<OdbcException>(() => new AdoDatabase(new DbConfig("ADO") { ConnectionString = "Driver=SQLite3;Database=/nonexistent/dir/x.db" }));
        }

        [Fact]
        public void ExecuteScalarGivesTheFirstField()
        {
            Assert.Equal(3.5, Convert.ToDouble(_db.ExecuteScalar("SELECT MAX(price) FROM items")));
        }

        [Fact]
        public void CountOnAMissingTableShowsTheDialogAndThrows()
        {
            var error = new StringWriter();
            var old = Console.Error;
            // Console.Error is swapped in so the test can read what is written there, and the
            // finally block puts it back whether or not the assertion passes.
            Console.SetError(error);
            try
            {
                var e = Assert.Throws<Exception>(() => _db.CountTableWithFilter(null, null, "missing", "id = 1"));
                Assert.StartsWith("Error while counting table (missing): ", e.Message);
            }
            finally
            {
                Console.SetError(old);
            }
            // The SQL written to the error output shows the table unquoted and the filter placed
            // after WHERE.
            Assert.Contains("SELECT COUNT(*) FROM missing WHERE id = 1", error.ToString());
        }

        [Theory]
        [InlineData(false, null, "items")]
        [InlineData(true, null, "\"items\"")]
        [InlineData(true, "Informix", "\"items\"")]
        public void TemplateQuotesNamesAndInformixDropsCatalogAndSchema(bool withTemplate, string serverName, string quoted)
        {
            // Quoting follows the template: none without one, double quotes with one. Only
            // ServerName "Informix" lets the count succeed while naming a catalog and schema that
            // do not exist. With a null server name it throws, with or without a template.
            using (var db = Open(withTemplate ? new Template { ServerName = serverName, QuoteLeft = "\"", QuoteRight = "\"" } : null))
            {
                Assert.Equal(quoted, db.Enquote("items"));
                if (serverName == null)
                    Assert.ThrowsAny<Exception>(() => db.CountTableWithFilter("nosuch", null, "items", null));
                else
                    Assert.Equal(3L, db.CountTableWithFilter("nosuch", "nocatalog", "items", null));
            }
        }

        /// <summary>
        /// A minimal IDbTemplate; the tests set only ServerName and the two quote strings.
        /// </summary>
        private class Template : IDbTemplate
        {
            public string Filename { get; set; }
            public bool IsUserDefined { get; set; }
            public string ServerName { get; set; }
            public string QuoteLeft { get; set; }
            public string QuoteRight { get; set; }
            public IEnumerable<IConnectionStringParam> Params { get; set; }
        }
    }
}
