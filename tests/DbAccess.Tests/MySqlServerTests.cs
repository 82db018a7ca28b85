/*
 * Tests the MySQL engine's server-level operations against a live server. Covered are creating,
 * switching and dropping databases; running the database-qualified table and row overloads on a
 * second database; stored procedures; altering columns; session timeouts; repairing mis-decoded
 * text; and several routines that copy or update rows in tables the tests build themselves. Each
 * test starts with Db already on a fresh, empty database from MySqlTestBase, so unqualified SQL
 * lands there and is dropped with it. A test that needs a second database names it DbName plus
 * "_b" and drops that itself in a finally block, because the base drops only its own database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DbAccess.Structures;
using log4net.Appender;
using Xunit;

namespace DbAccess.Tests
{
    public class MySqlServerTests : MySqlTestBase
    {
        [Fact]
        public void CreateChangeAndDropDatabases()
        {
            // Deriving the second name from DbName keeps it as unique as the random per-test name,
            // so concurrent test instances never share it.
            string other = DbName + "_b";
            try
            {
                Assert.False(Db.DatabaseExists(other));
                Db.CreateDatabase(other);
                // Runs right after CreateDatabase to show that the IfNotExists form is a quiet
                // no-op on a database that already exists.
                Db.CreateDatabaseIfNotExists(other);
                Assert.True(Db.DatabaseExists(other));
                Assert.Contains(other, Db.GetSchemaList());
                Db.ChangeDatabase(other);
                // SELECT DATABASE() asks the server for the session's current schema, so this
                // proves ChangeDatabase switched the live session and not only a setting.
                Assert.Equal(other, Db.ExecuteScalar("SELECT DATABASE()"));
                // Returns to the test's own database before dropping the other one; MySQL leaves a
                // session with no current database when that database is dropped.
                Db.ChangeDatabase(DbName);
                Db.DropDatabase(other);
                // A second drop of the now-missing database checks that the IfExists form does not
                // throw.
                Db.DropDatabaseIfExists(other);
                Assert.False(Db.DatabaseExists(other));
            }
            finally { Db.DropDatabaseIfExists(other); }
        }

        [Fact]
        public void DbTableOverloadsWorkInAnotherDatabase()
        {
            string other = DbName + "_b";
            // k is an INT primary key that must not be NULL; v is a text column of at most 20
            // characters.
            var fields = new List<DbColumnInfo> { new DbColumnInfo { Name = "k", Type = DbColumnTypes.DbInt, MaxLength = 11, IsPrimaryKey = true, AllowDBNull = false },
                                                  new DbColumnInfo { Name = "v", Type = DbColumnTypes.DbText, MaxLength = 20 } };
            // Created outside the try, so a failed create leaves nothing for the finally block to
            // drop.
            Db.CreateDatabase(other);
            try
            {
                Db.CreateTable(other, "kv", fields);
                Assert.True(Db.TableExists(other, "kv"));
                // The unqualified overload looks in the current database, where kv does not exist,
                // which shows the qualified overload really used the other database.
                Assert.False(Db.TableExists("kv"));
                Assert.Equal(new[] { "kv" }, Db.GetTableList(other));
                // The writes trace to one row: (1,a) and (2,b) are inserted, ReplaceInto turns key
                // 2 into (2,c), Update sets key 1 to d, and Delete removes key 2, leaving (1,d)
                // for the reader below.
                Db.InsertInto(other, "kv", Row(("k", 1), ("v", "a")));
                Db.InsertInto(other, "kv", new[] { Row(("k", 2), ("v", "b")) });
                Db.ReplaceInto(other, "kv", Row(("k", 2), ("v", "c")));
                Db.Update(other, "kv", Row(("v", "d")), "k = 1");
                Db.Delete(other, "kv", Row(("k", 2)));
                // An empty filter string reads the whole table without a WHERE condition.
                using (var reader = Db.GetReaderForTable(other, "kv", ""))
                {
                    Assert.True(reader.Read());
                    Assert.Equal("d", reader["v"]);
                }
                Assert.Equal(new[] { "k", "v" }, Db.GetColumnNames(other, "kv"));
                // Index 1 is v, declared as DbText, and it must read back as the same abstract
                // type.
                Assert.Equal(DbColumnTypes.DbText, Db.GetColumnInfos(other, "kv")[1].Type);
                Db.CreateIndex(other, "kv", "ix_v", new[] { "v" });
                Assert.Contains("ix_v", Db.GetIndexNames(other, "kv"));
                Assert.True(Db.IsIndexExisting(other, "kv", new List<string> { "v" }));
                // The copy kv2 is renamed to kv3 and dropped further down, so once kv is dropped
                // too the table list of the other database is empty.
                Db.CopyTableStructure(other, "kv", "kv2");
                Db.RenameTable(other, "kv2", "kv3");
                Db.ClearTable(other, "kv");
                // CountTable returns a long, hence 0L.
                Assert.Equal(0L, Db.CountTable(other, "kv"));
                Db.DropTableIfExists(other, "kv3");
                Db.DropTable(other, "kv");
                Assert.Empty(Db.GetTableList(other));
            }
            finally { Db.DropDatabaseIfExists(other); }
        }

        [Fact]
        public void GetTableListOfAMissingDatabaseThrows()
        {
            // A missing database surfaces as a plain Exception whose message has a fixed prefix;
            // Assert.Throws requires exactly that type and not a subclass.
            Assert.StartsWith("Could not get table list: ", Assert.Throws<Exception>(() => Db.GetTableList(DbName + "_none")).Message);
        }

        [Fact]
        public void Procedures()
        {
            // The procedure is created with raw SQL in the current database, which both the
            // unqualified and the database-qualified ProcedureExists must find.
            Db.ExecuteNonQuery("CREATE PROCEDURE add_one(IN x INT) SELECT x + 1 AS y");
            Assert.True(Db.ProcedureExists("add_one"));
            Assert.True(Db.ProcedureExists(DbName, "add_one"));
            Assert.Equal(new[] { "add_one" }, Db.GetProcedures(DbName));
            // The definition comes back as a complete CREATE statement that ends with the
            // procedure body, not as the body alone.
            string definition = Db.GetProcedureDefinition(DbName, "add_one");
            Assert.StartsWith("CREATE ", definition);
            Assert.EndsWith("SELECT x + 1 AS y", definition);
            // The parameter x is passed by name with value 41, and the single value the procedure
            // selects, 41 + 1 = 42, is returned; Convert.ToInt64 keeps the check independent of
            // the integer type the server reports.
            Assert.Equal(42L, Convert.ToInt64(Db.CallProcedure("add_one", new Dictionary<string, object> { { "x", 41 } })));
            Db.DropProcedureIfExists("add_one");
            // The procedure is already gone by now, so this checks that the qualified IfExists
            // overload is quiet on a missing procedure.
            Db.DropProcedureIfExists(DbName, "add_one");
            Assert.False(Db.ProcedureExists("add_one"));
        }

        [Fact]
        public void ModifyColumnAndAddAutoIncrementPrimaryColumn()
        {
            // The table starts with no key, so the auto-increment column added later becomes its
            // only primary key.
            Db.ExecuteNonQuery("CREATE TABLE m (name VARCHAR(10), amount INT)");
            Db.ExecuteNonQuery("INSERT INTO m (name, amount) VALUES ('a', 1), ('b', 2)");
            // Renames amount to total and changes its type in one step; the assertion pins that
            // MaxLength 12 with scale 2 reads back as decimal(10,2).
            Db.ModifyColumn("m", "amount", new DbColumnInfo { Name = "total", Type = DbColumnTypes.DbNumeric, MaxLength = 12, NumericScale = 2 });
            Assert.Equal(("total", "decimal(10,2)"), (Db.GetColumnInfos("m")[1].Name, Db.GetColumnInfos("m")[1].OriginalType));
            // Numbers the existing rows: a gets 1 and b gets 2, and the converted amounts show as
            // 1.00 and 2.00 in the concatenated values checked next.
            Db.AddAutoIncrementPrimaryColumn("m", "id");
            Assert.Equal(new[] { "1:a:1.00", "2:b:2.00" }, Db.GetColumnStringValues("SELECT CONCAT_WS(':', id, name, total) FROM m ORDER BY id"));
            Db.ExecuteNonQuery("CREATE TABLE m2 (v INT)");
            // The database-qualified overload; the next assertion reads the new column at index 0,
            // so the column is placed first in the table.
            Db.AddAutoIncrementPrimaryColumn(DbName, "m2", "id");
            Assert.True(Db.GetColumnInfos("m2")[0].AutoIncrement);
            // Table m already has the auto-increment primary key id, so a second one is refused
            // with a plain Exception.
            Assert.Throws<Exception>(() => Db.AddAutoIncrementPrimaryColumn("m", "id2"));
        }

        [Fact]
        public void PrepareCreateFromSelectGivesARunnableStatement()
        {
            CreatePeople();
            Db.ExecuteNonQuery("INSERT INTO people (name, age) VALUES ('a', 1), ('b', 2)");
            // Returns the CREATE … SELECT text without running it, as the next assertion shows,
            // and keeps computed expressions such as age * 2 AS twice as columns.
            string sql = Db.PrepareCreateFromSelect(DbName, "people", "name, age * 2 AS twice", DbName, "derived");
            Assert.False(Db.TableExists("derived"));
            Db.ExecuteNonQuery(sql);
            // The ages 1 and 2 become 2 and 4 in the derived table.
            Assert.Equal(new[] { "2", "4" }, Db.GetColumnStringValues("SELECT twice FROM derived ORDER BY twice"));
        }

        [Fact]
        public void SetHighTimeoutRaisesTheSessionTimeouts()
        {
            // Both session network timeouts must read 99999 afterwards; ToString is used because
            // the server's variable type is not fixed by the test.
            Db.SetHighTimeout();
            Assert.Equal("99999", Db.ExecuteScalar("SELECT @@session.net_write_timeout").ToString());
            Assert.Equal("99999", Db.ExecuteScalar("SELECT @@session.net_read_timeout").ToString());
        }

        [Fact]
        public void ReplaceSpecialCharsRepairsUtf8ReadAsLatin1()
        {
            string text = "Äpfel Öl Übermaß schön müde Bär";
            // Encoding as UTF-8 and decoding as Latin-1 turns each non-ASCII letter into two
            // characters, and ReplaceSpecialChars must map them back to the original text.
            Assert.Equal(text, Db.ReplaceSpecialChars(Encoding.Latin1.GetString(Encoding.UTF8.GetBytes(text))));
            // Text that is already correct must pass through unchanged.
            Assert.Equal(text, Db.ReplaceSpecialChars(text));
        }

        [Fact]
        public void CopyValuesTreeCopiesBothTablesWithTheirTree()
        {
            // Both value tables get the same tree in document 1: root 5, child 7 under 5, and leaf
            // 9 under 7, plus row 100 in document 2, which must not be copied.
            foreach (var table in new[] { "values_gaap", "values_gcd" })
            {
                Db.ExecuteNonQuery("CREATE TABLE " + table + " (id INT PRIMARY KEY, parent_id INT NULL, document_id INT, elem_id INT, value VARCHAR(20), cb_value_other VARCHAR(20), " +
                                   "supress_warning_messages TINYINT, auto_computation_enabled TINYINT, send_account_balances TINYINT, comment TEXT)");
                Db.ExecuteNonQuery("INSERT INTO " + table + " (id, parent_id, document_id, elem_id, value) VALUES (5, NULL, 1, 50, 'root'), (7, 5, 1, 70, 'child'), (9, 7, 1, 90, 'leaf'), (100, NULL, 2, 1, 'other')");
            }
            // Copies the tree of document 1 into document 3 in both tables.
            Db.CopyValuesTree(1, 3);
            // New ids continue from MAX(id) = 100 in descending order of the old ids: 9 becomes
            // 101, 7 becomes 102 and 5 becomes 103. Parents are remapped to match, so the leaf
            // points to 102, the child to 103 and the root stays NULL, while elem_id and value are
            // kept.
            foreach (var table in new[] { "values_gaap", "values_gcd" })
                Assert.Equal(new[] { "101:102:90:leaf", "102:103:70:child", "103::50:root" },
                             Db.GetColumnStringValues("SELECT CONCAT_WS(':', id, IFNULL(parent_id, ''), elem_id, value) FROM " + table + " WHERE document_id = 3 ORDER BY id"));
        }

        [Fact]
        public void CopyRightsCopiesTheRightsOfOneLevel()
        {
            Db.ExecuteNonQuery("CREATE TABLE rights (id INT PRIMARY KEY, role_id INT, content_type INT, ref_id INT, rights INT)");
            // The columns are id, role_id, content_type, ref_id and rights; only rows 1 and 2 have
            // content_type 2 and ref_id 4. Row 3 differs in content_type and row 4 in ref_id.
            Db.ExecuteNonQuery("INSERT INTO rights VALUES (1, 10, 2, 4, 7), (2, 11, 2, 4, 3), (3, 10, 1, 4, 1), (4, 12, 2, 5, 1)");
            // Copies the content_type 2 rights from ref_id 4 to ref_id 6. MAX(id) is 4, yet the
            // new ids are 6 and 7, with role 11 taking 6 and role 10 taking 7, so id 5 is skipped.
            Db.CopyRights(2, 4, 6);
            // New ids follow MAX(id) ranked among all rights of the level, so they may leave gaps.
            Assert.Equal(new[] { "6:11:6:3", "7:10:6:7" }, Db.GetColumnStringValues("SELECT CONCAT_WS(':', id, role_id, ref_id, rights) FROM rights WHERE ref_id = 6 ORDER BY id"));
        }

        [Fact]
        public void UpdateFinancialYearSetsTheDocumentsYear()
        {
            Db.ExecuteNonQuery("CREATE TABLE documents (id INT PRIMARY KEY, financial_year_id INT)");
            Db.ExecuteNonQuery("INSERT INTO documents VALUES (1, 2020), (2, 2020)");
            // The arguments are the year and then the document id, so only document 2 moves to
            // 2021.
            Db.UpdateFinancialYear(2021, 2);
            Assert.Equal(new[] { "2020", "2021" }, Db.GetColumnStringValues("SELECT financial_year_id FROM documents ORDER BY id"));
        }

        [Fact]
        public void LoadCSVDataLogsItsCommandThroughAVLog()
        {
            var appender = new MemoryAppender();
            // Attaches an in-memory appender to the log4net repository of the assembly that holds
            // the MySQL Database type, so that class's log output can be inspected afterwards.
            log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(DbAccess.DbSpecific.MySQL.Database).Assembly), appender);
            Db.ExecuteNonQuery("CREATE TABLE csv (name VARCHAR(40))");
            string file = Path.GetTempFileName();
            // Two lines with no header and no column list, which the load must turn into two rows.
            File.WriteAllText(file, "a\nb\n");
            // The temp file is deleted in finally even if the load throws.
            try { Db.LoadCSVData(new CsvInformation { FileName = file, TableName = "csv" }); }
            finally { File.Delete(file); }
            // Keeps only events from the logger named after the MySQL Database type, so messages
            // from other classes cannot satisfy the assertions.
            var messages = appender.GetEvents().Where(e => e.LoggerName == typeof(DbAccess.DbSpecific.MySQL.Database).FullName).Select(e => e.RenderedMessage).ToList();
            Assert.Contains(messages, m => m.Contains("Command: LOAD DATA LOCAL INFILE"));
            // The logged affected-row count must match the two lines of the file.
            Assert.Contains(messages, m => m.Contains("ExecuteNonQuery Result: 2"));
        }
    }
}
