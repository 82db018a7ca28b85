/*
 * Holds the shared base for the MySQL engine tests and the tests for connections, raw SQL,
 * transactions and row writes. MySqlTestBase connects with no database, creates one with a random
 * name, points both the configuration and the session at it, and drops it again in Dispose. xUnit
 * builds a new test-class instance for each test, so every test gets a database of its own. The
 * base also builds a configuration from environment variables, creates the people table, and turns
 * (column, value) pairs into DbColumnValues rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DbAccess.Structures;
using Xunit;
using MySqlDatabase = DbAccess.DbSpecific.MySQL.Database;

namespace DbAccess.Tests
{
    /// <summary>
    /// Each test works in its own throwaway database on the MariaDB server that .ci/run starts;
    /// DBACCESS_MYSQL_HOST, _PORT, _USER and _PASSWORD point it elsewhere.
    /// </summary>
    public abstract class MySqlTestBase : IDisposable
    {
        /// <summary>
        /// The prefix "dbaccess_t" plus the first 10 hex digits of a new GUID gives a 20-character
        /// name that differs for each test instance.
        /// </summary>
        protected readonly string DbName = "dbaccess_t" + Guid.NewGuid().ToString("N").Substring(0, 10);
        protected readonly MySqlDatabase Db;

        protected MySqlTestBase()
        {
            // Connects with no database named, because the test database does not exist yet.
            Db = new MySqlDatabase(NewConfig(null));
            Db.Open();
            Db.CreateDatabase(DbName);
            // The configuration and the live session are both pointed at the new database, so any
            // member that reads DbConfig.DbName agrees with unqualified SQL.
            Db.DbConfig.DbName = DbName;
            Db.ChangeDatabase(DbName);
        }

        protected static DbConfig NewConfig(string dbName)
        {
            // Reads each setting from DBACCESS_MYSQL_ plus the given suffix, falling back to the
            // local default when the variable is unset.
            string Env(string name, string fallback) => Environment.GetEnvironmentVariable("DBACCESS_MYSQL_" + name) ?? fallback;
            return new DbConfig("MySQL")
            {
                Hostname = Env("HOST", "127.0.0.1"),
                Port = int.Parse(Env("PORT", "3306")),
                Username = Env("USER", "dbaccess"),
                Password = Env("PASSWORD", "dbaccess"),
                DbName = dbName
            };
        }

        protected void CreatePeople()
        {
            // The people table has an auto-increment id, a nullable name, age and note, and is
            // shared by most row and structure tests.
            Db.ExecuteNonQuery("CREATE TABLE people (id INT NOT NULL AUTO_INCREMENT PRIMARY KEY, name VARCHAR(40), age INT, note TEXT)");
        }

        /// <summary>
        /// Turns tuples such as ("name", "a"), ("age", 1) into a row; null values are stored as
        /// given.
        /// </summary>
        protected static DbColumnValues Row(params (string, object)[] values)
        {
            var row = new DbColumnValues();
            foreach (var (column, value) in values) row[column] = value;
            return row;
        }

        public void Dispose()
        {
            // The drop runs in try and Dispose in finally, so the connection is released even when
            // the drop throws.
            try { Db.DropDatabaseIfExists(DbName); } finally { Db.Dispose(); }
        }
    }

    public class MySqlConnectionTests : MySqlTestBase
    {
        [Fact]
        public void OpenCloseReconnectAndTestConnection()
        {
            Assert.True(Db.IsOpen);
            Db.Close();
            Assert.False(Db.IsOpen);
            // After Close, Reconnect reports success with true and leaves the connection open
            // again.
            Assert.True(Db.Reconnect());
            Assert.True(Db.IsOpen);
            Assert.True(Db.TestConnection());
        }

        [Fact]
        public void TestConnectionIsFalseForAWrongPassword()
        {
            // Points at an existing database with a wrong password, so the only reason for failure
            // is the login.
            var config = NewConfig(DbName);
            config.Password = "wrong";
            using (var db = new MySqlDatabase(config))
            {
                // Both checks report failure as false instead of throwing; this instance is never
                // opened.
                Assert.False(db.TestConnection());
                Assert.False(db.Reconnect());
            }
        }
    }

    public class MySqlSqlTests : MySqlTestBase
    {
        [Fact]
        public void ExecuteNonQueryReaderAndScalar()
        {
            CreatePeople();
            // ExecuteNonQuery returns the affected-row count, 2 for the two inserted rows.
            Assert.Equal(2, Db.ExecuteNonQuery("INSERT INTO people (name, age) VALUES ('Ann', 30), ('Bob', 40)"));
            // Converted because the numeric type the server returns for SUM is not fixed by the
            // test.
            Assert.Equal(70L, Convert.ToInt64(Db.ExecuteScalar("SELECT SUM(age) FROM people")));
            using (var reader = Db.ExecuteReader("SELECT name FROM people ORDER BY id"))
            {
                Assert.True(reader.Read());
                Assert.Equal("Ann", reader.GetString(0));
            }
        }

        [Fact]
        public void GetDataTableWithAndWithoutLimit()
        {
            CreatePeople();
            Db.ExecuteNonQuery("INSERT INTO people (name) VALUES ('a'), ('b'), ('c')");
            Assert.Equal(3, Db.GetDataTable("SELECT * FROM people").Rows.Count);
            // The second argument caps the rows read, so 2 of the 3.
            Assert.Equal(2, Db.GetDataTable("SELECT * FROM people", 2).Rows.Count);
        }

        [Fact]
        public void GetColumnValuesAndStringValues()
        {
            CreatePeople();
            Db.ExecuteNonQuery("INSERT INTO people (name, age) VALUES ('a', 1), (NULL, 2)");
            // Values come back as the boxed column type, INT as int; ToArray turns the result into
            // an array for the comparison.
            Assert.Equal(new object[] { 1, 2 }, Db.GetColumnValues("SELECT age FROM people ORDER BY id").ToArray());
            // A NULL name becomes a null string.
            Assert.Equal(new[] { "a", null }, Db.GetColumnStringValues("SELECT name FROM people ORDER BY id"));
        }

        [Fact]
        public void TransactionsCommitAndRollBack()
        {
            // InnoDB is needed because MySQL's MyISAM engine ignores rollback.
            Db.ExecuteNonQuery("CREATE TABLE t (v INT) ENGINE=InnoDB");
            Db.BeginTransaction();
            Assert.True(Db.HasTransaction());
            Db.ExecuteNonQuery("INSERT INTO t VALUES (1)");
            // Undoes the insert of 1, so only 2 from the second transaction remains.
            Db.RollbackTransaction();
            Db.BeginTransaction();
            Db.ExecuteNonQuery("INSERT INTO t VALUES (2)");
            Db.CommitTransaction();
            // Committing ends the transaction, so HasTransaction is false again.
            Assert.False(Db.HasTransaction());
            Assert.Equal(new[] { "2" }, Db.GetColumnStringValues("SELECT v FROM t"));
        }

        [Fact]
        public void FailedStatementIsWrappedWithItsSql()
        {
            // Failures are rethrown as a plain Exception whose message includes the failing SQL.
            var ex = Assert.Throws<Exception>(() => Db.ExecuteNonQuery("DELETE FROM missing_table"));
            Assert.Contains("DELETE FROM missing_table", ex.Message);
            Assert.Throws<Exception>(() => Db.ExecuteScalar("SELECT * FROM missing_table"));
            Assert.Throws<Exception>(() => Db.ExecuteReader("SELECT * FROM missing_table"));
        }
    }

    public class MySqlRowTests : MySqlTestBase
    {
        [Fact]
        public void InsertIntoOneRowAndGetLastInsertId()
        {
            CreatePeople();
            // The apostrophe in O'Neil must reach the row unchanged.
            Db.InsertInto("people", Row(("name", "O'Neil"), ("age", 5)));
            // The first row of a fresh table gets id 1, which GetLastInsertId reports.
            Assert.Equal(1, Db.GetLastInsertId());
            Assert.Equal("O'Neil", Db.ExecuteScalar("SELECT name FROM people WHERE id = 1"));
        }

        [Fact]
        public void InsertIntoManyRows()
        {
            CreatePeople();
            // The second row's null age is stored as SQL NULL, which the IS NULL count below
            // finds.
            Db.InsertInto("people", new[] { Row(("name", "a"), ("age", 1)), Row(("name", "b"), ("age", null)) });
            Assert.Equal(2L, Db.CountTable("people"));
            Assert.Equal(1L, Db.CountTableWithFilter(DbName, "people", "age IS NULL"));
        }

        [Fact]
        public void ReplaceIntoOverwritesTheRowWithTheSameKey()
        {
            CreatePeople();
            Db.InsertInto("people", Row(("id", 7), ("name", "old")));
            // Same key 7, so the row is replaced and one row with name new remains.
            Db.ReplaceInto("people", Row(("id", 7), ("name", "new")));
            Assert.Equal(new[] { "new" }, Db.GetColumnStringValues("SELECT name FROM people"));
        }

        [Fact]
        public void UpdateAndDelete()
        {
            CreatePeople();
            Db.InsertInto("people", new[] { Row(("name", "a"), ("age", 1)), Row(("name", "b"), ("age", 2)) });
            // The third argument is a raw WHERE condition.
            Db.Update("people", Row(("age", 9)), "name = 'a'");
            Assert.Equal(9, Db.ExecuteScalar("SELECT age FROM people WHERE name = 'a'"));
            // Delete has two forms: by column values, here name = 'b', or by a condition string,
            // as on the next line.
            Db.Delete("people", Row(("name", "b")));
            Db.Delete("people", "age = 9");
            Assert.Equal(0L, Db.CountTable("people"));
        }

        [Fact]
        public void GetInsertIntoAndUpdateQueriesRunOnTheCommand()
        {
            CreatePeople();
            // The query text comes from the engine's builder and is run through the same Db; the
            // Clear call that follows resets what the builder left on the command before the next
            // statement.
            Db.ExecuteNonQuery(Db.GetInsertIntoQuery("people", Row(("name", "q"), ("age", 3))));
            Db.ClearComplexCommandTextInDatabaseBase();
            string update = Db.GetUpdateQuery("people", Row(("name", "r")), "age = 3");
            // Values appear as ?p_N placeholders, not inline, with the column in backquotes.
            Assert.Contains("`name`=?p_0", update);
            Db.ExecuteNonQuery(update);
            Db.ClearComplexCommandTextInDatabaseBase();
            Assert.Equal("r", Db.ExecuteScalar("SELECT name FROM people"));
        }

        [Fact]
        public void FailedRowStatementIsKeptInSqlQueryList()
        {
            CreatePeople();
            // An unknown column makes the insert fail; ThrowsAny accepts any exception type.
            Assert.ThrowsAny<Exception>(() => Db.InsertInto("people", Row(("nope", 1))));
            // The failing statement is kept: SqlQueryList holds exactly one entry, and it names
            // the bad column.
            Assert.Single(Db.SqlQueryList);
            Assert.Contains("nope", Db.SqlQueryList[0]);
        }

    }
}
