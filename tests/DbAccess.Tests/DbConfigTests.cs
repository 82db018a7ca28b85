/*
 * Checks how DbConfig builds its connection string for each database type from one set of host,
 * user, password, database name and port. It also checks that the SQL Server Database reads these
 * settings back out of a connection string it is given. Unknown type names must be refused both
 * through the constructor and through the DbType setter.
 */
using DbAccess.Exceptions;
using DbAccess.Structures;
using Xunit;

namespace DbAccess.Tests
{
    public class DbConfigTests
    {
        [Theory]
        [InlineData("MySQL", "server=host;user id=user;password=pw;database=db;port=3307")]
        [InlineData("SQLite", "data source=host;password=pw")]
        [InlineData("SQLServer", "Server=host;UID=user;PWD=pw;DATABASE=db")]
        [InlineData("Oracle", "User Id=user; Password=pw;")]
        [InlineData("Oracle", "(HOST=host)(PORT=3307)")]
        [InlineData("GenericODBC", "Server=host;UID=user;PWD=pw;DATABASE=db")]
        [InlineData("ADO", "Server=host;UID=user;PWD=pw;DATABASE=db")]
        [InlineData("Access", "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=host")]
        public void ConnectionStringPerDbType(string dbType, string expected)
        {
            // Port 3307 appears only in the MySQL and Oracle expectations, and the SQLite string
            // uses the host as its data source.
            var config = new DbConfig(dbType) { Hostname = "host", Username = "user", Password = "pw", DbName = "db", Port = 3307 };
            Assert.Contains(expected, config.ConnectionString);
        }

        [Fact]
        public void SqlServerTakesTheSettingsFromItsConnectionString()
        {
            using var db = new DbSpecific.SQLServer.Database("Data Source=sqlhost;Initial Catalog=db;User ID=user;Password=pw");
            Assert.Equal(("sqlhost", "user", "pw", "db"), (db.DbConfig.Hostname, db.DbConfig.Username, db.DbConfig.Password, db.DbConfig.DbName));
        }

        [Theory]
        [InlineData("Postgres")]
        [InlineData("sqlite")]
        public void UnknownDbTypeIsRefused(string dbType)
        {
            var ex = Assert.Throws<DbTypeNotAvaliable>(() => new DbConfig(dbType));
            Assert.Contains(dbType, ex.Message);
            Assert.Throws<DbTypeNotAvaliable>(() => new DbConfig { DbType = dbType });
        }
    }
}
