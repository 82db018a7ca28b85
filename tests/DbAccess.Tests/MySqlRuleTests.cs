/*
 * Checks how the MySQL access layer turns values into SQL and back. Each type in TypedValues is
 * inserted through InsertInto and read back through DbValueToString, and inline literals are built
 * with GetValueString. CSV loading, schema errors and the packet size limit are checked on the
 * live connection from MySqlTestBase.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using DbAccess.Exceptions;
using DbAccess.Structures;
using MySql.Data.Types;
using Xunit;

namespace DbAccess.Tests
{
    public class MySqlRuleTests : MySqlTestBase
    {
        /// <summary>
        /// Each row gives a column type, a value to insert and the string DbValueToString is
        /// expected to make of it. A blob becomes hex, a DateTime keeps whole seconds with its 750
        /// ms gone, a TimeSpan of 1.5 s becomes 15000000 ticks, a DECIMAL(10,2) is padded to 1.50,
        /// and null becomes NULL.
        /// </summary>
        public static IEnumerable<object[]> TypedValues => new[]
        {
            new object[] { "VARCHAR(20)", "a'b\\c", "a'b\\c" },
            new object[] { "BLOB", new byte[] { 1, 2, 255 }, "0102FF" },
            new object[] { "DATETIME", new DateTime(2024, 5, 6, 7, 8, 9, 750), "2024-05-06 07:08:09" },
            new object[] { "DATETIME", new MySqlDateTime(new DateTime(2024, 5, 6, 7, 8, 9)), "2024-05-06 07:08:09" },
            new object[] { "BIGINT", TimeSpan.FromSeconds(1.5), "15000000" },
            new object[] { "DECIMAL(10,2)", 1.5m, "1.50" },
            new object[] { "DOUBLE", 2.25, "2.25" },
            new object[] { "TINYINT(1)", true, "1" },
            new object[] { "INT", (int?)null, "NULL" },
            new object[] { "VARCHAR(40)", Guid.Empty, Guid.Empty.ToString() },
        };

        /// <summary>
        /// Each type takes its own branch of GetValueString when written and of DbValueToString
        /// when read back (dates come back as MySqlDateTime, since zero dates are allowed).
        /// </summary>
        [Theory]
        [MemberData(nameof(TypedValues))]
        public void ValuesRoundTripThroughInsertInto(string columnType, object value, string expected)
        {
            Db.ExecuteNonQuery("CREATE TABLE v (x " + columnType + ")");
            Db.InsertInto("v", Row(("x", value)));
            using (var reader = Db.ExecuteReader("SELECT x FROM v"))
            {
                Assert.True(reader.Read());
                Assert.Equal(expected, Db.DbValueToString(reader.GetValue(0)));
            }
        }

        /// <summary>Under a culture with a decimal comma a float is still written with a point, inline and in a row.</summary>
        [Fact]
        public void FloatKeepsItsPointUnderADecimalCommaCulture()
        {
            using (new GermanCulture())
            {
                // In de-DE, 2.5 formats as 2,5, and SELECT 2,5 would return 2 as its first column,
                // so getting 2.5 back shows the literal uses a point.
                Assert.Equal(2.5, Convert.ToDouble(Db.ExecuteScalar("SELECT " + Db.GetValueString(2.5f)), CultureInfo.InvariantCulture));
                Db.ExecuteNonQuery("CREATE TABLE f (x DOUBLE)");
                Db.InsertInto("f", Row(("x", 2.5f)));
                Assert.Equal(2.5, Convert.ToDouble(Db.ExecuteScalar("SELECT x FROM f")));
            }
        }

        [Theory]
        [InlineData("a'b\\c")]
        public void InlineStringLiteralsAreEscaped(string text)
        {
            Assert.Equal(text, Db.ExecuteScalar("SELECT " + Db.GetValueString(text)));
        }

        [Theory]
        [InlineData("utf-8")]
        [InlineData("iso-8859-1")]
        [InlineData("windows-1252")]
        public void LoadCSVDataReadsTheFileInItsEncoding(string encoding)
        {
            Db.ExecuteNonQuery("CREATE TABLE csv (city VARCHAR(20), zip VARCHAR(5)) CHARACTER SET utf8mb4");
            string file = Path.GetTempFileName();
            // iso-8859-1 and windows-1252 both get a Latin1 file, which holds ö and ß the same way
            // in both. UTF-8 is written without a byte order mark, so only the Encoding setting
            // tells LoadCSVData how to read the bytes.
            File.WriteAllText(file, "Köln|50667\r\nGießen|35390\r\n", encoding == "utf-8" ? new UTF8Encoding(false) : Encoding.Latin1);
            try { Db.LoadCSVData(new CsvInformation { FileName = file, TableName = "csv", Encoding = encoding, FieldSeperator = "|", LineSeperator = "\r\n" }); }
            finally { File.Delete(file); }
            // Ordered by city, Gießen sorts before Köln, and the intact umlauts show that the
            // encoding was applied.
            Assert.Equal(new[] { "Gießen 35390", "Köln 50667" }, Db.GetColumnStringValues("SELECT CONCAT(city, ' ', zip) FROM csv ORDER BY city"));
        }

        [Fact]
        public void GetColumnInfosOfAMissingTableThrows()
        {
            Assert.ThrowsAny<Exception>(() => Db.GetColumnInfos("missing"));
        }

        [Fact]
        public void SchemaListWrapsItsError()
        {
            Db.Close();
            // With the connection closed the call fails and the error is wrapped with this prefix;
            // Db is opened again before the test ends.
            Assert.StartsWith("Could not get schema list: ", Assert.Throws<Exception>(() => Db.GetSchemaList()).Message);
            Db.Open();
        }

        [Fact]
        public void StatementAboveMaxAllowedPacketThrowsPacketSizeException()
        {
            long max = Convert.ToInt64(Db.ExecuteScalar("SELECT @@max_allowed_packet"));
            // The statement is one character longer than the server limit, so the specific
            // MySqlPacketSizeException is expected rather than a general error.
            Assert.Throws<MySqlPacketSizeException>(() => Db.ExecuteNonQuery("SELECT '" + new string('x', (int)max + 1) + "'"));
        }
    }
}
