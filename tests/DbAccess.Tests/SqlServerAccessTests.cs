/*
 * Checks that the SQL Server and Access engines write bool, double, float and decimal values as
 * the same SQL literals under German culture. Both results are compared as one tuple, so a single
 * assertion covers both engines.
 */
using DbAccess.Structures;
using Xunit;

namespace DbAccess.Tests
{
    /// <summary>The SQL Server and Access engines where no server is needed: the literals they write into statements.</summary>
    public class SqlServerAccessTests
    {
        /// <summary>
        /// Subclass that exposes the GetValueString overload taking a parameter name and a running
        /// parameter count, starting the count at 0.
        /// </summary>
        private class AccessDb : DbSpecific.Access.Database
        {
            public AccessDb() : base(new DbConfig("Access")) { }
            public string Literal(object value) { int paramCount = 0; return GetValueString("p_0", value, ref paramCount); }
        }

        /// <summary>
        /// Whether double, float or decimal, 3.5 must be written with a dot and in quotes.
        /// </summary>
        public static TheoryData<object, string> Values => new() { { true, "1" }, { false, "0" }, { 3.5, "'3.5'" }, { 3.5f, "'3.5'" }, { 3.5m, "'3.5'" } };

        [Theory]
        [MemberData(nameof(Values))]
        public void LiteralsUnderGermanCultureAreSql(object value, string expected)
        {
            using var sqlServer = new DbSpecific.SQLServer.Database("Data Source=host;Initial Catalog=db");
            var access = new AccessDb();
            using (new GermanCulture())
                Assert.Equal((expected, expected), (sqlServer.GetValueString(value), access.Literal(value)));
        }
    }
}
