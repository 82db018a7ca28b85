/*
 * Checks the Oracle SQL that needs no server: the CREATE TABLE text built from the attributes on
 * OraLine, the connection descriptor DbConfig builds from a service name or a SID, and the
 * literals GetValueString writes. Open builds an engine from a config with host, port and service
 * name. The tests read only the strings that the engine and config return.
 */
using System;
using System.Text.RegularExpressions;
using DbAccess.Structures;
using Xunit;

namespace DbAccess.Tests
{
    public enum OraKind { Plain, Special }

    /// <summary>
    /// Mapping whose attributes cover three key kinds: two DbPrimaryKey properties that should form
    /// one composite key, two properties sharing one unique key name, and a cascading foreign key
    /// on GroupId.
    /// </summary>
    [DbTable("ora_line")]
    public class OraLine
    {
        /// <summary>
        /// OrderNo and LineNo both carry DbPrimaryKey, and the test expects one PRIMARY KEY clause
        /// listing them in declaration order.
        /// </summary>
        [DbColumn("order_no", AllowDbNull = false), DbPrimaryKey] public int OrderNo { get; set; }
        [DbColumn("line_no", AllowDbNull = false), DbPrimaryKey] public int LineNo { get; set; }
        /// <summary>
        /// Sku and Lot share the name uq_ora_line_sku, so they are expected in a single UNIQUE
        /// constraint rather than two.
        /// </summary>
        [DbColumn("sku", Length = 20), DbUniqueKey("uq_ora_line_sku")] public string Sku { get; set; }
        [DbColumn("lot"), DbUniqueKey("uq_ora_line_sku")] public int Lot { get; set; }
        /// <summary>
        /// The nullable float is expected as FLOAT and the nullable enum as NUMBER, the same as for
        /// non-nullable double and int-backed values.
        /// </summary>
        [DbColumn("weight")] public float? Weight { get; set; }
        [DbColumn("kind")] public OraKind? Kind { get; set; }
        [DbColumn("ratio")] public double Ratio { get; set; }
        /// <summary>
        /// Both cascade flags are set, but the test below asserts that only ON DELETE CASCADE
        /// reaches the DDL.
        /// </summary>
        [DbColumn("group_id"), DbForeignKey("ora_group", "id", CascadeOnDelete = true, CascadeOnUpdate = true)] public int GroupId { get; set; }
    }

    /// <summary>The Oracle engine where no server is needed: the mapping's DDL, the connection string and inline literals.</summary>
    public class OracleTests
    {
        /// <summary>
        /// Each test disposes the engine it opens through a using declaration.
        /// </summary>
        private static DbSpecific.Oracle.Database Open() => new(new DbConfig("Oracle") { Hostname = "host", Port = 1521, ServiceName = "orcl" });

        [Fact]
        public void CreateTableHasOneConstraintPerKeyAndAColumnPerProperty()
        {
            using var db = Open();
            string sql = db.DbMapping.GetCreateTableSqlStatement(typeof(OraLine));
            // Counting the matches catches one clause per key property: with two marked
            // properties, a second PRIMARY KEY would make the count 2.
            Assert.Single(Regex.Matches(sql, "PRIMARY KEY"));
            Assert.Contains(" PRIMARY KEY(\"order_no\",\"line_no\")", sql);
            Assert.Contains("CONSTRAINT uq_ora_line_sku UNIQUE(\"sku\",\"lot\"),", sql);
            // The constraint name follows fk_<table>_<column>, and the closing parenthesis shows
            // this constraint ends the statement.
            Assert.Contains("CONSTRAINT fk_ora_line_group_id FOREIGN KEY (\"group_id\") REFERENCES \"ora_group\"(\"id\") ON DELETE CASCADE)", sql);
            Assert.DoesNotContain("ON UPDATE", sql);
            Assert.Contains("\"weight\" FLOAT,", sql);
            Assert.Contains("\"kind\" NUMBER,", sql);
            Assert.Contains("\"ratio\" FLOAT,", sql);
        }

        [Fact]
        public void ConnectionStringNamesOnlyTheSidOrServiceNameThatIsSet()
        {
            // The two configs differ only in whether ServiceName or SID is set.
            string service = new DbConfig("Oracle") { Hostname = "host", Port = 1521, ServiceName = "orcl" }.ConnectionString;
            string sid = new DbConfig("Oracle") { Hostname = "host", Port = 1521, SID = "ORCL" }.ConnectionString;
            // The service form has a newline before SERVICE_NAME, while the SID form below has
            // none, so each expectation pins its own layout.
            Assert.Contains("(HOST=host)(PORT=1521))(CONNECT_DATA=\n(SERVICE_NAME=orcl)))", service);
            Assert.DoesNotContain("SID", service);
            Assert.Contains("(CONNECT_DATA=(SID=ORCL)))", sid);
        }

        /// <summary>
        /// The 3.5f case expects a dot even though German formatting uses a decimal comma, and the
        /// DateTime expects a TO_TIMESTAMP call with its format mask.
        /// </summary>
        public static TheoryData<object, string> Values => new()
        {
            { true, "1" }, { false, "0" }, { 3.5f, "'3.5'" },
            { new DateTime(2024, 1, 31, 13, 5, 0), "TO_TIMESTAMP('2024-01-31 13:05:00','YYYY.MM.DD HH24:MI:SS')" }
        };

        [Theory]
        [MemberData(nameof(Values))]
        public void LiteralsUnderGermanCultureAreSql(object value, string expected)
        {
            using var db = Open();
            // GetValueString runs inside the GermanCulture scope that the test name refers to.
            using (new GermanCulture())
                Assert.Equal(expected, db.GetValueString(value));
        }
    }
}
