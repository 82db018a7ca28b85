/*
 * Runs the mapping against MySQL through the shared connection Db from MySqlTestBase. Two related
 * classes are created, saved, loaded lazily and eagerly, updated, deleted and dropped. A class
 * with one property per supported type is checked for the column types MySQL reports and for a
 * lossless round trip. RenameColumn and AddColumn are checked to keep a column's definition and to
 * place a new column where asked.
 */
using System;
using System.Linq;
using Xunit;

namespace DbAccess.Tests
{
    /// <summary>
    /// ForceInnoDb makes the table use the InnoDB engine, which SHOW CREATE TABLE confirms below.
    /// </summary>
    [DbTable("customers", ForceInnoDb = true)]
    public class MyCustomer
    {
        [DbColumn("id", AllowDbNull = false, AutoIncrement = true), DbPrimaryKey] public int Id { get; set; }
        [DbColumn("name", Length = 40, AllowDbNull = false), DbUniqueKey("uq_name")] public string Name { get; set; }
        [DbColumn("age"), DbIndex("ix_age")] public int? Age { get; set; }
    }

    [DbTable("orders", ForceInnoDb = true)]
    public class MyOrder
    {
        [DbColumn("id", AllowDbNull = false, AutoIncrement = true), DbPrimaryKey] public int Id { get; set; }
        [DbColumn("customer_id")] public MyCustomer Customer { get; set; }
        [DbColumn("amount")] public decimal Amount { get; set; }
    }

    public enum MyColor { Red, Green }

    [DbTable("typed")]
    public class MyTyped
    {
        /// <summary>
        /// There is no AutoIncrement, so the test sets the key itself, 1L &lt;&lt; 40, which is
        /// beyond the int range.
        /// </summary>
        [DbColumn("id", AllowDbNull = false), DbPrimaryKey] public long Id { get; set; }
        [DbColumn("memo", Length = 300)] public string Memo { get; set; }
        /// <summary>
        /// Length 70000 is reported as longtext, while length 300 gives text.
        /// </summary>
        [DbColumn("huge", Length = 70000)] public string Huge { get; set; }
        [DbColumn("flag")] public bool Flag { get; set; }
        [DbColumn("span")] public TimeSpan Span { get; set; }
        [DbColumn("at")] public DateTime At { get; set; }
        [DbColumn("color")] public MyColor Color { get; set; }
        [DbColumn("count")] public uint Count { get; set; }
        [DbColumn("big")] public ulong Big { get; set; }
        [DbColumn("ratio")] public double Ratio { get; set; }
        [DbColumn("data")] public byte[] Data { get; set; }
    }

    public class MySqlMappingTests : MySqlTestBase
    {
        [Fact]
        public void MapsTwoRelatedClasses()
        {
            var map = Db.DbMapping;
            map.CreateTableIfNotExists<MyCustomer>();
            map.CreateTableIfNotExists<MyOrder>();
            // Creating orders a second time is accepted without error.
            map.CreateTableIfNotExists<MyOrder>();
            // The second column of the single row from SHOW CREATE TABLE holds the statement text.
            string create = Convert.ToString(Db.GetDataTable("SHOW CREATE TABLE orders").Rows[0][1]);
            Assert.Contains("ENGINE=InnoDB", create);
            Assert.Contains("FOREIGN KEY (`customer_id`) REFERENCES `customers` (`id`)", create);
            Assert.True(Db.IsIndexExisting("customers", new System.Collections.Generic.List<string> { "age" }));

            var ann = new MyCustomer { Name = "Ann", Age = 30 };
            var customers = new[] { ann, new MyCustomer { Name = "Bob" }, new MyCustomer { Name = "Cid", Age = 50 } };
            map.Save(typeof(MyCustomer), customers);
            Assert.Equal(new[] { 1, 2, 3 }, customers.Select(c => c.Id));
            map.Save(new MyOrder { Customer = ann, Amount = 12.5m });

            // Bob has no age, so Ann (30) and Cid (50) remain, and sorting by name descending
            // gives Cid, Ann.
            Assert.Equal(new[] { "Cid", "Ann" }, map.LoadSorted<MyCustomer>("age IS NOT NULL", "name DESC").Select(c => c.Name));
            Assert.Null(map.Load<MyCustomer>(2).Age);
            var lazy = map.Load<MyOrder>("amount > 10").Single();
            // Lazy loading fills only the customer's key, leaving Name null.
            Assert.Equal((1, null, 12.5m), (lazy.Customer.Id, lazy.Customer.Name, lazy.Amount));
            Assert.Equal("Ann", map.Load<MyOrder>("amount > 10", true).Single().Customer.Name);

            ann.Age = 31;
            map.Save(ann);
            Assert.Equal(31, map.Load<MyCustomer>(1).Age);
            Assert.Equal(3, map.Load<MyCustomer>().Count);

            map.Delete(customers[1]);
            Assert.False(map.ExistsValue(typeof(MyCustomer), "name = 'Bob'"));
            // A second Ann breaks uq_name, and the mapping throws a plain Exception, since
            // Assert.Throws needs the exact type; the failed INSERT is kept in SqlQueryList.
            Assert.Throws<Exception>(() => map.Save(new MyCustomer { Name = "Ann" }));
            Assert.Contains(Db.SqlQueryList, sql => sql.StartsWith("INSERT INTO `customers`"));
            map.Delete<MyOrder>("amount > 10");
            map.DropTableIfExists<MyOrder>();
            Assert.False(Db.TableExists("orders"));
        }

        [Fact]
        public void MySqlColumnTypesAndValuesRoundTrip()
        {
            Db.DbMapping.CreateTableIfNotExists<MyTyped>();
            // The expected MySQL types follow the property order: long and TimeSpan both become
            // bigint(20), the enum becomes int(11), uint and ulong become unsigned, and byte[]
            // becomes tinyblob.
            Assert.Equal(new[] { "bigint(20)", "text", "longtext", "tinyint(1)", "bigint(20)", "datetime", "int(11)", "int(10) unsigned", "bigint(20) unsigned", "double", "tinyblob" },
                         Db.GetColumnInfos("typed").Select(c => c.OriginalType));
            // uint.MaxValue and ulong.MaxValue only fit the unsigned columns, and TimeSpan 1.5 s
            // must come back exactly.
            var typed = new MyTyped { Id = 1L << 40, Memo = "m", Huge = "h", Flag = true, Span = TimeSpan.FromSeconds(1.5), At = new DateTime(2024, 5, 6, 7, 8, 9),
                                      Color = MyColor.Green, Count = uint.MaxValue, Big = ulong.MaxValue, Ratio = 0.25, Data = new byte[] { 1, 2, 3 } };
            Db.DbMapping.Save(typed);
            var read = Db.DbMapping.Load<MyTyped>(typed.Id);
            Assert.Equal((typed.Memo, typed.Huge, true, typed.Span, typed.At, MyColor.Green, uint.MaxValue, ulong.MaxValue, 0.25),
                         (read.Memo, read.Huge, read.Flag, read.Span, read.At, read.Color, read.Count, read.Big, read.Ratio));
            // The arrays are compared on their own because the tuple comparison would use
            // reference equality for them.
            Assert.Equal(typed.Data, read.Data);
        }

        /// <summary>
        /// RenameColumn rebuilds the definition through the mapping, with the column's own type.
        /// </summary>
        [Fact]
        public void RenameColumnKeepsItsDefinition()
        {
            Db.ExecuteNonQuery("CREATE TABLE m (name VARCHAR(10) NOT NULL, amount DECIMAL(10,2), day DATE, note TEXT)");
            Db.ExecuteNonQuery("INSERT INTO m VALUES ('a', 1.25, '2024-01-02', REPEAT('x', 114))");
            // Each rename covers another kind of definition: a NOT NULL varchar, a decimal with
            // precision and scale, a date, and a text column holding data.
            foreach (var (from, to) in new[] { ("name", "title"), ("amount", "sum"), ("day", "dated"), ("note", "remark") }) Db.RenameColumn("m", from, to);
            Assert.Equal(new[] { "varchar(10)", "decimal(10,2)", "date", "text" }, Db.GetColumnInfos("m").Select(c => c.OriginalType));
            var title = Db.GetColumnInfos("m")[0];
            Assert.Equal(("title", false), (title.Name, title.AllowDBNull));
            // Renaming a column that does not exist throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Db.RenameColumn("m", "missing", "x"));
        }

        [Fact]
        public void AddColumnPlacesTheColumn()
        {
            Db.ExecuteNonQuery("CREATE TABLE a (x INT, y INT)");
            // The position argument FIRST puts the column before x, while a column name puts it
            // after that column.
            Db.DbMapping.AddColumn("a", "String", new DbColumnAttribute("first"), null, "FIRST");
            // The column is not null with default 7 and placed after x, so the insert below, which
            // names only x, gets 7 in mid.
            Db.DbMapping.AddColumn("a", "Int32", new DbColumnAttribute("mid") { AllowDbNull = false }, null, "x", "7");
            Db.ExecuteNonQuery("INSERT INTO a (x) VALUES (1)");
            Assert.Equal(new[] { "first", "x", "mid", "y" }, Db.GetColumnNames("a"));
            // The boxed result of ExecuteScalar equals the int 7, so the column comes back as
            // Int32.
            Assert.Equal(7, Db.ExecuteScalar("SELECT mid FROM a"));
        }
    }
}
