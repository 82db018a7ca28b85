/*
 * Tests table structure on the MySQL engine. Covered are creating tables from DbColumnInfo lists
 * and reading the columns back, the error raised for a table that already exists, clearing,
 * renaming, copying and dropping tables, and creating and finding indexes. Also covered are how
 * MySQL column types map back onto DbColumnTypes, counting with filters, readers over tables, and
 * loading CSV files. Every test runs in the empty database that MySqlTestBase creates for it, so
 * table lists and counts start from nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DbAccess.Structures;
using Xunit;

namespace DbAccess.Tests
{
    public class MySqlStructureTests : MySqlTestBase
    {
        /// <summary>
        /// Builds a new list on each call, so every CreateTable gets its own column objects: an
        /// auto-increment INT key, a 30-character text column, a numeric(12,2) column defaulting to
        /// "0", and a datetime.
        /// </summary>
        private static List<DbColumnInfo> Columns() => new List<DbColumnInfo>
        {
            new DbColumnInfo { Name = "id", Type = DbColumnTypes.DbInt, MaxLength = 11, IsPrimaryKey = true, AllowDBNull = false, AutoIncrement = true },
            new DbColumnInfo { Name = "label", Type = DbColumnTypes.DbText, MaxLength = 30 },
            new DbColumnInfo { Name = "amount", Type = DbColumnTypes.DbNumeric, MaxLength = 12, NumericScale = 2, DefaultValue = "0" },
            new DbColumnInfo { Name = "booked", Type = DbColumnTypes.DbDateTime },
        };

        [Fact]
        public void CreateTableFromColumnInfos()
        {
            Db.CreateTable("items", Columns());
            // Must pass quietly because items already exists.
            Db.CreateTableIfNotExists("items", Columns());
            // The database-qualified overload with an explicit storage engine creates a second
            // table.
            Db.CreateTableIfNotExists(DbName, "more", Columns(), "InnoDB");
            // Sorted before comparing because the test does not rely on the order of GetTableList.
            Assert.Equal(new[] { "items", "more" }, Db.GetTableList().OrderBy(t => t));
            var amount = Db.GetColumnInfos("items").Single(c => c.Name == "amount");
            Assert.Equal(DbColumnTypes.DbNumeric, amount.Type);
            Assert.Equal(2, amount.NumericScale);
            Assert.Equal(12, amount.MaxLength);
            // The default "0" reads back formatted to the column's scale of 2, as "0.00".
            Assert.Equal("0.00", amount.DefaultValue);
        }

        [Fact]
        public void CreateTableOfAnExistingTableNamesIt()
        {
            Db.CreateTable("items", Columns());
            // A second CreateTable of the same name throws a plain Exception.
            var ex = Assert.Throws<Exception>(() => Db.CreateTable("items", Columns()));
            // The message begins with a fixed German prefix that names the table in backquotes.
            Assert.StartsWith("Fehler beim Erzeugen der Tabelle `items`", ex.Message);
        }

        [Fact]
        public void DropClearRenameAndCopyTables()
        {
            CreatePeople();
            Db.ExecuteNonQuery("INSERT INTO people (name) VALUES ('a')");
            // Copies the columns only: people has one row, but the copy counts 0 and has the same
            // column names.
            Db.CopyTableStructure("people", "people_copy");
            Assert.Equal(0L, Db.CountTable("people_copy"));
            Assert.Equal(Db.GetColumnNames("people"), Db.GetColumnNames("people_copy"));
            Db.ClearTable("people");
            Assert.Equal(0L, Db.CountTable("people"));
            Db.RenameTable("people", "persons");
            // The lookup with the name in capitals still finds persons, so TableExists does not
            // depend on letter case here.
            Assert.True(Db.TableExists("PERSONS"));
            Assert.False(Db.TableExists("people"));
            Db.DropTable("persons");
            Db.DropTableIfExists("people_copy");
            // The second call hits a table that is already gone and must not throw.
            Db.DropTableIfExists("people_copy");
            Assert.Empty(Db.GetTableList(DbName));
        }

        [Fact]
        public void CreateIndexGetIndexNamesAndIsIndexExisting()
        {
            CreatePeople();
            Db.CreateIndex("people", "ix_name_age", new[] { "name", "age" });
            // The trailing 10 is a prefix length; MySQL can index a TEXT column such as note only
            // on a prefix.
            Db.CreateIndex("people", "ix_note", new[] { "note" }, 10);
            // PRIMARY comes from the id key; Distinct is applied because an index name can be
            // listed more than once.
            Assert.Equal(new[] { "PRIMARY", "ix_name_age", "ix_note" }, Db.GetIndexNames("people").Distinct());
            // Matches an index whose columns are exactly the given set, regardless of case and
            // order, so {AGE, name} finds ix_name_age.
            Assert.True(Db.IsIndexExisting("people", new List<string> { "AGE", "name" }));
            // name alone matches nothing: it is only one of the two columns of ix_name_age.
            Assert.False(Db.IsIndexExisting("people", new List<string> { "name" }));
        }

        [Fact]
        public void GetColumnNamesAndInfos()
        {
            Db.ExecuteNonQuery("CREATE TABLE c (id INT NOT NULL AUTO_INCREMENT PRIMARY KEY, name VARCHAR(40) DEFAULT 'x', at DATETIME, d DATE, blobby LONGBLOB, body TEXT, big BIGINT, ts TIMESTAMP NULL)");
            Assert.Equal(new[] { "id", "name", "at", "d", "blobby", "body", "big", "ts" }, Db.GetColumnNames("c"));
            var infos = Db.GetColumnInfos("c").ToDictionary(c => c.Name);
            Assert.True(infos["id"].IsPrimaryKey && infos["id"].AutoIncrement && !infos["id"].AllowDBNull);
            // VARCHAR(40) DEFAULT 'x' reads back as DbText with length 40, default "x", and
            // nullable.
            Assert.Equal((DbColumnTypes.DbText, 40, "x", true), (infos["name"].Type, infos["name"].MaxLength, infos["name"].DefaultValue, infos["name"].AllowDBNull));
            // TIMESTAMP maps to DbDateTime like DATETIME, LONGBLOB maps to DbBinary, and TEXT maps
            // to DbLongText, whereas VARCHAR maps to DbText.
            Assert.Equal(new[] { DbColumnTypes.DbDateTime, DbColumnTypes.DbDate, DbColumnTypes.DbBinary, DbColumnTypes.DbLongText, DbColumnTypes.DbBigInt, DbColumnTypes.DbDateTime },
                         new[] { "at", "d", "blobby", "body", "big", "ts" }.Select(n => infos[n].Type));
            Assert.Equal(8, Db.GetColumnCount("c"));
        }

        [Fact]
        public void GetTableInfosWithAddColumnInfos()
        {
            Db.ExecuteNonQuery("CREATE TABLE c (id INT UNSIGNED NOT NULL, name VARCHAR(40) COMMENT 'the name', amount DECIMAL(10,2))");
            // GetTableInfos lists tables beyond this database; the test does not fix whether the
            // driver reports the database as catalog or as schema, so either one is accepted.
            var table = Db.GetTableInfos().Single(t => t.Name == "c" && (t.Catalog == DbName || t.Schema == DbName));
            // Fills table.Columns in place from the server, in column order.
            Db.AddColumnInfos(table);
            var columns = table.Columns.ToDictionary(c => c.Name);
            Assert.Equal(new[] { "id", "name", "amount" }, table.Columns.Select(c => c.Name));
            Assert.False(columns["id"].AllowDBNull);
            Assert.True(columns["name"].AllowDBNull);
            // The column comment lands in Comment, and OrdinalPosition counts from 1, so name, the
            // second column, is 2.
            Assert.Equal((DbColumnTypes.DbText, 40, "the name", 2), (columns["name"].Type, columns["name"].MaxLength, columns["name"].Comment, columns["name"].OrdinalPosition));
            Assert.Equal((DbColumnTypes.DbNumeric, 2), (columns["amount"].Type, columns["amount"].NumericScale));
            // This overload takes schema, catalog and table separately; the new table is empty, so
            // even a true filter counts 0.
            Assert.Equal(0L, Db.CountTableWithFilter(table.Schema, table.Catalog, table.Name, "id > 0"));
            // The reader over the empty table yields no rows.
            using (var reader = Db.GetTextReaderFromTable(table)) Assert.False(reader.Read());
        }

        [Fact]
        public void CountTablesWithFilters()
        {
            CreatePeople();
            // Four rows: (a,1), (a,1), (a,2) and (b,2).
            Db.ExecuteNonQuery("INSERT INTO people (name, age) VALUES ('a', 1), ('a', 1), ('a', 2), ('b', 2)");
            Assert.Equal(4L, Db.CountTable(DbName, "people"));
            // age = 2 matches (a,2) and (b,2).
            Assert.Equal(2L, Db.CountTableWithFilter(DbName, "people", "age = 2"));
            // The distinct (name, age) pairs are (a,1), (a,2) and (b,2), so 3; an empty filter
            // means no condition.
            Assert.Equal(3L, Db.CountDistinctedTableWithFilter(DbName, "people", new List<string> { "name", "age" }, ""));
            // Among the age 1 rows the only distinct name is a, so 1.
            Assert.Equal(1L, Db.CountDistinctedTableWithFilter(DbName, "people", new List<string> { "name" }, "age = 1"));
        }

        [Fact]
        public void ReadersForTables()
        {
            CreatePeople();
            Db.ExecuteNonQuery("INSERT INTO people (name, age) VALUES ('a', 1), ('b', 2)");
            // The filter string becomes the condition, so only b, with age 2, is read.
            using (var reader = Db.GetReaderForTable("people", "age = 2"))
            {
                Assert.True(reader.Read());
                Assert.Equal("b", reader["name"]);
                Assert.False(reader.Read());
            }
            using (var reader = Db.GetTextReaderForTable(DbName, "people", new List<string> { "age", "name" }))
            {
                Assert.True(reader.Read());
                // The column list sets both which columns come back and their order, so the reader
                // has 2 fields and age comes first.
                Assert.Equal((2, "age"), (reader.FieldCount, reader.GetName(0)));
            }
        }

        [Fact]
        public void LoadCSVDataThroughLocalInfile()
        {
            Db.ExecuteNonQuery("CREATE TABLE csv (name VARCHAR(40), city VARCHAR(40), company VARCHAR(10))");
            string file = Path.GetTempFileName();
            // The header line comes first, and a quoted field keeps its own semicolon, so "Ann;
            // Jr" stays one value; Köln checks that a non-ASCII letter survives the load.
            File.WriteAllText(file, "name;city\n\"Ann; Jr\";Köln\nBob;Bonn\n");
            try
            {
                // IgnoreLines skips the header, CsvColumns maps the two file fields to name and
                // city, and CompanyIDfield with CompanyIDValue fills company with C1 on every
                // loaded row.
                Db.LoadCSVData(new CsvInformation { FileName = file, Database = DbName, TableName = "csv", OptionallyEnclosedBy = "\"", IgnoreLines = 1,
                                                    CsvColumns = new List<string> { "name", "city" }, CompanyIDfield = "company", CompanyIDValue = "C1" });
            }
            finally { File.Delete(file); }
            Assert.Equal(new[] { "Ann; Jr|Köln|C1", "Bob|Bonn|C1" }, Db.GetColumnStringValues("SELECT CONCAT_WS('|', name, city, company) FROM csv ORDER BY name"));
        }
    }
}
