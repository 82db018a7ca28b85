/*
 * Exercises SQLite schema operations of the DbAccess engine on a throwaway file: creating,
 * copying, renaming, clearing and dropping tables, finding indexes by column set, reading column
 * and table metadata, counting with filters, opening readers and loading CSV files. Each test
 * builds and disposes its own TempSqlite, usually with the three-column table t from WithTable, so
 * no state passes between tests. Row builds the name/value sets given to InsertInto.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DbAccess.Structures;
using Xunit;
using static DbAccess.Tests.TempSqlite;

namespace DbAccess.Tests
{
    public class SQLiteSchemaTests
    {
        [Fact]
        public void CreateTableIfNotExistsKeepsExistingTable()
        {
            using var s = new TempSqlite().WithTable();
            s.Db.InsertInto("t", Row("id", 1));
            // The requested definition has a different column, yet t keeps its three columns and
            // its one row, so an existing table is left untouched.
            s.Db.CreateTableIfNotExists("t", new[] { new DbColumnInfo { Name = "other", Type = DbColumnTypes.DbText } });
            Assert.Equal(new[] { "id", "name", "amount" }, s.Db.GetColumnNames("t"));
            Assert.Equal(1, s.Db.CountTable("t"));
        }

        [Fact]
        public void AutoIncrementColumnNumbersTheRows()
        {
            using var s = new TempSqlite();
            // The integer primary key is marked AutoIncrement, so the two inserts that give only a
            // name get ids 1 and 2.
            s.Db.CreateTable("a", new[] { new DbColumnInfo { Name = "id", Type = DbColumnTypes.DbInt, IsPrimaryKey = true, AllowDBNull = false, AutoIncrement = true },
                                          new DbColumnInfo { Name = "name", Type = DbColumnTypes.DbText } });
            s.Db.InsertInto("a", new[] { Row("name", "x"), Row("name", "y") });
            // GetColumnStringValues returns text, so the ids are compared as "1" and "2".
            Assert.Equal(new[] { "1", "2" }, s.Db.GetColumnStringValues("SELECT id FROM a ORDER BY id"));
        }

        [Fact]
        public void DropClearRenameAndCopyStructure()
        {
            using var s = new TempSqlite().WithTable();
            s.Db.InsertInto("t", Row("id", 1));
            // t holds one row when its structure is copied, but the copy is expected to have the
            // same three columns and no rows.
            s.Db.CopyTableStructure("t", "copy");
            Assert.Equal(0, s.Db.CountTable("copy"));
            Assert.Equal(new[] { "id", "name", "amount" }, s.Db.GetColumnNames("copy"));
            s.Db.RenameTable("t", "renamed");
            s.Db.ClearTable("renamed");
            Assert.Equal(0, s.Db.CountTable("renamed"));
            s.Db.DropTable("copy");
            // copy was dropped on the line before, so DropTableIfExists must accept a missing
            // table, while plain DropTable on a missing table throws below.
            s.Db.DropTableIfExists("copy");
            s.Db.DropTableIfExists("renamed");
            Assert.Empty(s.Db.GetTableList());
            Assert.ThrowsAny<Exception>(() => s.Db.DropTable("renamed"));
        }

        /// <summary>
        /// "AMOUNT,name" matches the index though the order and case differ; "name" alone does not,
        /// because the index covers two columns; "id", which is the primary key but has no created
        /// index, is expected to be found too.
        /// </summary>
        [Theory]
        [InlineData("AMOUNT,name", true)]
        [InlineData("name", false)]
        [InlineData("id", true)]
        public void IndexesAreFoundByTheirColumns(string columns, bool exists)
        {
            using var s = new TempSqlite().WithTable();
            s.Db.CreateIndex("t", "ix_name_amount", new[] { "name", "amount" });
            Assert.Contains("ix_name_amount", s.Db.GetIndexNames("t"));
            Assert.Equal(exists, s.Db.IsIndexExisting("t", columns.Split(',').ToList()));
        }

        [Fact]
        public void TableListAndExistence()
        {
            using var s = new TempSqlite().WithTable().WithTable("u");
            Assert.Equal(new[] { "t", "u" }, s.Db.GetTableList().OrderBy(n => n));
            // The table was created as "t", so the lookup must ignore case.
            Assert.True(s.Db.TableExists("T"));
            Assert.False(s.Db.TableExists("v"));
        }

        [Fact]
        public void ColumnInfosDescribeTheTable()
        {
            using var s = new TempSqlite().WithTable();
            var columns = s.Db.GetColumnInfos("t");
            Assert.Equal(3, s.Db.GetColumnCount("t"));
            Assert.Equal(new[] { "id", "name", "amount" }, columns.Select(c => c.Name));
            Assert.True(columns[0].IsPrimaryKey);
            Assert.False(columns[0].AllowDBNull);
            Assert.True(columns[1].AllowDBNull);
            Assert.Equal(DbColumnTypes.DbText, columns[1].Type);
            // OriginalType keeps the declared "TEXT", although WithTable gave name a MaxLength of
            // 20.
            Assert.Equal("TEXT", columns[1].OriginalType);
        }

        [Fact]
        public void TableInfosGetColumnsAndReadersFromThem()
        {
            using var s = new TempSqlite().WithTable();
            s.Db.InsertInto("t", new[] { Row("id", 1, "name", "a"), Row("id", 2, "name", "b") });
            var table = s.Db.GetTableInfos().Single(info => info.Name == "t");
            // GetTableInfos returns the table without columns; AddColumnInfos fills table.Columns,
            // which the reader below needs.
            s.Db.AddColumnInfos(table);
            Assert.Equal(new[] { "id", "name", "amount" }, table.Columns.Select(c => c.Name));
            // This overload takes schema, catalog and name separately, and its filter has no WHERE
            // keyword.
            Assert.Equal(1, s.Db.CountTableWithFilter(table.Schema, table.Catalog, table.Name, "id > 1"));
            // Unlike the count filter, Filter here includes the WHERE keyword.
            table.Filter = "WHERE id > 1";
            // Skip(1).Take(1) selects only the name column, so ordinal 0 of the reader is name and
            // the id 2 row yields "b".
            using var reader = s.Db.GetTextReaderFromTable(table, table.Columns.Skip(1).Take(1).ToList());
            Assert.True(reader.Read());
            Assert.Equal("b", reader.GetString(0));
            Assert.False(reader.Read());
        }

        [Fact]
        public void CountsWithFiltersAndDistinct()
        {
            using var s = new TempSqlite().WithTable();
            s.Db.InsertInto("t", new[] { Row("id", 1, "name", "a"), Row("id", 2, "name", "a"), Row("id", 3, "name", "b") });
            Assert.Equal(3, s.Db.CountTable("t"));
            Assert.Equal(2, s.Db.CountTableWithFilter(null, "t", "name = 'a'"));
            // An empty filter counts all three rows.
            Assert.Equal(3, s.Db.CountTableWithFilter(null, "t", ""));
            // The distinct names are {a, b}, so the count is 2; with id < 3 only "a" remains,
            // giving 1.
            Assert.Equal(2, s.Db.CountDistinctedTableWithFilter(null, "t", new List<string> { "name" }, ""));
            Assert.Equal(1, s.Db.CountDistinctedTableWithFilter(null, "t", new List<string> { "name" }, "id < 3"));
        }

        [Fact]
        public void ReadersForTable()
        {
            using var s = new TempSqlite().WithTable();
            s.Db.InsertInto("t", new[] { Row("id", 1, "name", "a"), Row("id", 2, "name", "b") });
            // The filter is passed without WHERE, and the reader returns all three columns of t.
            using (var reader = s.Db.GetReaderForTable("t", "id = 2"))
            {
                Assert.Equal(3, reader.FieldCount);
                Assert.True(reader.Read());
                Assert.Equal("b", reader["name"]);
                Assert.False(reader.Read());
            }
            // With one column named, the text reader's FieldCount is 1.
            using (var reader = s.Db.GetTextReaderForTable("t", new List<string> { "name" }))
            {
                Assert.Equal(1, reader.FieldCount);
                Assert.True(reader.Read());
            }
        }

        /// <summary>
        /// The first case gives no CsvColumns, so fields fill id, name and amount in order; it also
        /// checks a separator inside quotes ("a;b") and doubled quotes turning into one. The second
        /// case uses CRLF and maps only id and name.
        /// </summary>
        [Theory]
        [InlineData(null, "1;\"a;b\";2.5\n2;\"say \"\"hi\"\"\";3\n", new[] { "a;b", "say \"hi\"" })]
        [InlineData("id,name", "1;x\r\n2;y", new[] { "x", "y" })]
        public void LoadCsvIntoExistingTable(string csvColumns, string body, string[] names)
        {
            using var s = new TempSqlite().WithTable();
            // The company column is added so that CompanyIDfield has a target, and the test
            // expects it set to C1 on every loaded row.
            s.Db.ExecuteNonQuery("ALTER TABLE t ADD COLUMN company TEXT");
            var file = Path.GetTempFileName();
            // The header line uses the same line separator as the body, and IgnoreLines = 1 makes
            // the loader skip it.
            string lines = body.Contains("\r\n") ? "\r\n" : "\n";
            File.WriteAllText(file, "header line" + lines + body);
            s.Db.LoadCSVData(new CsvInformation
            {
                FileName = file, TableName = "t", FieldSeperator = ";", OptionallyEnclosedBy = "\"", IgnoreLines = 1,
                LineSeperator = lines, CsvColumns = csvColumns?.Split(',').ToList(),
                CompanyIDfield = "company", CompanyIDValue = "C1"
            });
            File.Delete(file);
            Assert.Equal(names, s.Db.GetColumnStringValues("SELECT name FROM t ORDER BY id"));
            Assert.Equal(new[] { "C1", "C1" }, s.Db.GetColumnStringValues("SELECT company FROM t"));
        }
    }
}
