/*
 * Runs SQL through the SQLite engine: the connection lifecycle, raw statements, DataTable and
 * column reads, transactions, inserts, and replace, update and delete built from DbColumnValues.
 * It also covers generated query text and the record kept of a failing statement. Each test uses
 * its own TempSqlite, or a database on a path whose directory is never created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using DbAccess.Structures;
using Xunit;
using static DbAccess.Tests.TempSqlite;

namespace DbAccess.Tests
{
    public class SQLiteSqlTests
    {
        [Fact]
        public void OpenCloseReconnectAndTestConnection()
        {
            using var s = new TempSqlite();
            Assert.True(s.Db.IsOpen);
            s.Db.Close();
            Assert.False(s.Db.IsOpen);
            // TestConnection succeeds on a closed engine but leaves it closed; only Reconnect
            // opens it again.
            Assert.True(s.Db.TestConnection());
            Assert.False(s.Db.IsOpen);
            Assert.True(s.Db.Reconnect());
            Assert.True(s.Db.IsOpen);
        }

        [Fact]
        public void UnreachableFileFailsTestConnectionAndOpen()
        {
            // The GUID-named directory is never created, so the file cannot be opened or created.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "missing", "x.db");
            using var db = new DbSpecific.SQLite.Database(new DbConfig("SQLite") { Hostname = path });
            Assert.False(db.TestConnection());
            Assert.False(db.Reconnect());
            Assert.ThrowsAny<Exception>(() => db.Open());
        }

        [Fact]
        public void ConfigChangedBeforeOpenIsUsed()
        {
            using var s = new TempSqlite();
            var other = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            s.Db.Close();
            // For SQLite, Hostname holds the file path. Changing it while closed makes the next
            // Open create the file at the new path.
            s.Db.DbConfig.Hostname = other;
            s.Db.Open();
            s.Db.ExecuteNonQuery("CREATE TABLE x (a INTEGER)");
            s.Db.Close();
            Assert.True(File.Exists(other));
            File.Delete(other);
        }

        [Fact]
        public void ExecuteNonQueryReaderAndScalar()
        {
            using var s = new TempSqlite().WithTable();
            // ExecuteNonQuery returns the affected row count: a two-row VALUES list gives 2.
            Assert.Equal(2, s.Db.ExecuteNonQuery("INSERT INTO t (id, name) VALUES (1, 'a'), (2, 'b')"));
            using (IDataReader r = s.Db.ExecuteReader("SELECT name FROM t ORDER BY id"))
            {
                Assert.True(r.Read());
                Assert.Equal("a", r.GetString(0));
            }
            // COUNT(*) comes back as a 64-bit integer, hence 2L.
            Assert.Equal(2L, s.Db.ExecuteScalar("SELECT COUNT(*) FROM t"));
        }

        [Theory]
        [InlineData(0, 3)]
        [InlineData(2, 2)]
        public void GetDataTableHonoursLimit(int limit, int rows)
        {
            using var s = new TempSqlite().WithTable();
            s.Db.ExecuteNonQuery("INSERT INTO t (id) VALUES (1), (2), (3)");
            // Limit 0 picks the overload without a limit. Limit 2 cuts the three rows to two,
            // while the column count stays at 3.
            var table = limit == 0 ? s.Db.GetDataTable("SELECT * FROM t") : s.Db.GetDataTable("SELECT * FROM t", limit);
            Assert.Equal(rows, table.Rows.Count);
            Assert.Equal(3, table.Columns.Count);
        }

        [Fact]
        public void ColumnValuesAndStringValues()
        {
            using var s = new TempSqlite().WithTable();
            s.Db.ExecuteNonQuery("INSERT INTO t (id, name) VALUES (1, 'a'), (2, NULL)");
            // SQLite integers come back as long, and the NULL name comes back as a null string.
            Assert.Equal(new object[] { 1L, 2L }, s.Db.GetColumnValues("SELECT id FROM t ORDER BY id"));
            Assert.Equal(new[] { "a", null }, s.Db.GetColumnStringValues("SELECT name FROM t ORDER BY id"));
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public void TransactionCommitsOrRollsBack(bool commit, long count)
        {
            using var s = new TempSqlite().WithTable();
            s.Db.BeginTransaction();
            Assert.True(s.Db.HasTransaction());
            s.Db.InsertInto("t", Row("id", 1));
            if (commit) s.Db.CommitTransaction(); else s.Db.RollbackTransaction();
            Assert.False(s.Db.HasTransaction());
            // After a rollback the inserted row is gone, so the count is 0; after a commit it is
            // 1.
            Assert.Equal(count, s.Db.CountTable("t"));
        }

        [Fact]
        public void InsertOneAndManyRowsWithBoundText()
        {
            using var s = new TempSqlite().WithTable();
            // The apostrophe in O'Brien must survive intact. GetLastInsertId reports 1, the id of
            // this first row.
            s.Db.InsertInto("t", Row("id", 1, "name", "O'Brien", "amount", 1.5m));
            Assert.Equal(1, s.Db.GetLastInsertId());
            s.Db.InsertInto("t", new[] { Row("id", 2, "name", "b"), Row("id", 3, "name", null) });
            // An empty row list is accepted and inserts nothing.
            s.Db.InsertInto("t", new List<DbColumnValues>());
            Assert.Equal(new[] { "O'Brien", "b", null }, s.Db.GetColumnStringValues("SELECT name FROM t ORDER BY id"));
            Assert.Equal(1.5, Convert.ToDouble(s.Db.ExecuteScalar("SELECT amount FROM t WHERE id = 1")));
        }

        [Fact]
        public void ReplaceUpdateAndDelete()
        {
            using var s = new TempSqlite().WithTable();
            s.Db.InsertInto("t", new[] { Row("id", 1, "name", "a"), Row("id", 2, "name", "b"), Row("id", 3, "name", null) });
            // ReplaceInto overwrites row 1, and Update changes row 2 through a raw WHERE text.
            s.Db.ReplaceInto("t", Row("id", 1, "name", "r"));
            s.Db.Update("t", Row("name", "u"), "id = 2");
            // Deleting by a null name removes row 3, so a null in the match set has to select rows
            // whose name is NULL.
            s.Db.Delete("t", Row("name", null));
            Assert.Equal(new[] { "r", "u" }, s.Db.GetColumnStringValues("SELECT name FROM t ORDER BY id"));
            // The row-values overload and the WHERE-text overload each remove one row, leaving
            // none.
            s.Db.Delete("t", Row("id", 1, "name", "r"));
            s.Db.Delete("t", "id = 2");
            Assert.Equal(0, s.Db.CountTable("t"));
        }

        [Fact]
        public void GeneratedQueriesRunOnTheSameCommand()
        {
            using var s = new TempSqlite().WithTable();
            // Each Get*Query call only builds SQL text, which ExecuteNonQuery then runs;
            // ClearComplexCommandTextInDatabaseBase is called after each run.
            s.Db.ExecuteNonQuery(s.Db.GetInsertIntoQuery("t", Row("id", 1, "name", "a")));
            s.Db.ClearComplexCommandTextInDatabaseBase();
            s.Db.ExecuteNonQuery(s.Db.GetInsertIntoQuery("t", new[] { Row("id", 2, "name", "b"), Row("id", 3, "name", "c") }));
            s.Db.ClearComplexCommandTextInDatabaseBase();
            // The filter id > 1 changes rows 2 and 3 to "x" and leaves row 1 as "a".
            s.Db.ExecuteNonQuery(s.Db.GetUpdateQuery("t", Row("name", "x"), "id > 1"));
            s.Db.ClearComplexCommandTextInDatabaseBase();
            Assert.Equal(new[] { "a", "x", "x" }, s.Db.GetColumnStringValues("SELECT name FROM t ORDER BY id"));
        }

        [Fact]
        public void FailedStatementIsKeptInSqlQueryList()
        {
            using var s = new TempSqlite().WithTable();
            s.Db.InsertInto("t", Row("id", 1));
            // id 1 already exists, so the second insert fails on the primary key.
            Assert.ThrowsAny<Exception>(() => s.Db.InsertInto("t", Row("id", 1, "name", "dup")));
            // SqlQueryList holds only the failed statement, not the earlier successful insert:
            // identifiers in backticks, the id inlined as '1', and the text value bound as ?.
            Assert.Equal("INSERT INTO `t` (`id`,`name`) VALUES ('1', ?)", Assert.Single(s.Db.SqlQueryList));
            // The engine stays usable after the failure, and the next insert goes through.
            s.Db.InsertInto("t", Row("id", 2, "name", "next"));
            Assert.Equal("next", s.Db.ExecuteScalar("SELECT name FROM t WHERE id = 2"));
        }
    }
}
