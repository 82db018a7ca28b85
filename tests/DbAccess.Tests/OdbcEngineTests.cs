/*
 * Runs the SQLite and MySQL engines with UseODBC on, both through the same RunJobs sequence, and
 * checks how DbConfig writes the connection string in ODBC mode. Row comes from TempSqlite and is
 * called with alternating column names and values. The MySQL test gets its own temporary database
 * from OdbcMariaDb; the SQLite test uses a temporary file.
 */
using System;
using System.Data.Odbc;
using System.IO;
using DbAccess.Structures;
using Xunit;
using static DbAccess.Tests.TempSqlite;

namespace DbAccess.Tests
{
    /// <summary>The SQLite and MySQL engines with UseODBC set, on the unixODBC drivers "SQLite3" and "MariaDB Unicode".</summary>
    public class OdbcEngineTests
    {
        /// <summary>What both engines run through the ODBC objects: SQL, rows of inlined values, existence checks.</summary>
        private static void RunJobs(IDatabase db)
        {
            db.Open();
            // An OdbcConnection shows that UseODBC made the engine use the ODBC objects instead of
            // its own client.
            Assert.IsType<OdbcConnection>(db.Connection);
            db.ExecuteNonQuery("CREATE TABLE items (id INTEGER PRIMARY KEY, amount DOUBLE)");
            db.InsertInto("items", Row("id", 1, "amount", 1.5));
            db.InsertInto("items", new[] { Row("id", 2, "amount", 2.5), Row("id", 3, "amount", 3.5) });
            Assert.Equal(3, db.GetDataTable("SELECT * FROM items").Rows.Count);
            // Amounts 2.5 and 3.5 are above 2, so 2; the schema argument comes from the
            // configuration.
            Assert.Equal(2, db.CountTableWithFilter(db.DbConfig.DbName, "items", "amount > 2"));
            Assert.True(db.TableExists("items"));
            Assert.False(db.TableExists("missing"));
            Assert.Equal(new[] { "id", "amount" }, db.GetColumnNames("items"));
        }

        [Fact]
        public void SQLiteEngineWithUseOdbc()
        {
            // The file name gets a fresh GUID, so test runs never share a file.
            string file = Path.Combine(Path.GetTempPath(), "odbc_" + Guid.NewGuid().ToString("N") + ".db");
            try
            {
                // The using declaration ends with the try block, so the connection is closed
                // before finally deletes the file.
                using var db = new DbSpecific.SQLite.Database(new DbConfig("SQLite") { UseODBC = true, ConnectionString = "Driver=SQLite3;Database=" + file });
                RunJobs(db);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void MySQLEngineWithUseOdbcOnMariaDb()
        {
            // Declared before db, so db is disposed first and the database is dropped only after
            // the connection closes.
            using var maria = new OdbcMariaDb();
            // The connection string holds only the driver and port; the host, user, password and
            // database set below are added to it.
            var config = new DbConfig("MySQL") { UseODBC = true, ConnectionString = "Driver={MariaDB Unicode};Port=" + OdbcMariaDb.Port };
            config.Hostname = OdbcMariaDb.Host;
            config.Username = OdbcMariaDb.User;
            config.Password = OdbcMariaDb.Password;
            config.DbName = maria.DbName;
            using var db = new DbSpecific.MySQL.Database(config);
            RunJobs(db);
            db.ExecuteNonQuery("CREATE PROCEDURE p_items() SELECT COUNT(*) FROM items");
            Assert.True(db.ProcedureExists("p_items"));
            Assert.True(db.ProcedureExists(maria.DbName, "p_items"));
            Assert.False(db.ProcedureExists("p_missing"));
            // Checks that SetHighTimeout also works over the ODBC connection.
            db.SetHighTimeout();
            Assert.Equal("99999", db.ExecuteScalar("SELECT @@session.net_read_timeout").ToString());
        }

        /// <summary>With UseODBC set, the settings are written under the keys the ODBC drivers read, also in a clone; unset, the engine's own keys return.</summary>
        [Theory]
        [InlineData("MySQL", "user id=u")]
        [InlineData("SQLite", "data source=h")]
        public void UseOdbcWritesTheOdbcKeys(string dbType, string nativeKey)
        {
            // With UseODBC set, each setting is stored under the key the ODBC drivers read.
            var config = new DbConfig(dbType) { UseODBC = true, Hostname = "h", Username = "u", Password = "p", DbName = "d" };
            var odbc = new OdbcConnectionStringBuilder("Server=h;UID=u;PWD=p;DATABASE=d");
            // EquivalentTo compares key-value pairs regardless of order, so only content is
            // checked.
            Assert.True(odbc.EquivalentTo(new OdbcConnectionStringBuilder(config.ConnectionString)));
            // A clone must keep the ODBC keys.
            Assert.True(odbc.EquivalentTo(new OdbcConnectionStringBuilder(((DbConfig)config.Clone()).ConnectionString)));
            config.UseODBC = false;
            // Host and user are set again after UseODBC is turned off, so they are rewritten under
            // the engine's own key names, such as "user id" for MySQL or "data source" for SQLite.
            config.Hostname = "h";
            config.Username = "u";
            Assert.Contains(nativeKey, config.ConnectionString);
        }
    }
}
