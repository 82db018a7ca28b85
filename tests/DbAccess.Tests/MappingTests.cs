/*
 * Exercises the attribute-driven object mapping against a temporary SQLite database, where classes
 * marked with DbTable, DbColumn and key attributes become tables that IDbMapping creates, saves,
 * loads, deletes and drops. Most tests start from Open, which creates the group and item tables
 * and saves one group. That group therefore has key 1, and items reference it through the group_id
 * column. Saving writes generated keys back into the objects. Loading converts each column to its
 * property type and fills references lazily unless asked otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbAccess.Structures;
using Xunit;

namespace DbAccess.Tests
{
    [DbTable("group", Description = "Groups")]
    public class MapGroup
    {
        /// <summary>
        /// AutoIncrement with AllowDbNull false makes this the generated key that Save writes back
        /// after an insert.
        /// </summary>
        [DbColumn("id", AllowDbNull = false, AutoIncrement = true), DbPrimaryKey] public int Id { get; set; }
        /// <summary>
        /// The unique key on name makes a second group with the same name fail to insert, which the
        /// failed-statement test relies on.
        /// </summary>
        [DbColumn("name", Length = 40), DbUniqueKey("uq_group_name")] public string Name { get; set; }
    }

    public enum MapKind { Plain, Special }

    [DbTable("item")]
    public class MapItem
    {
        [DbColumn("id", AllowDbNull = false, AutoIncrement = true), DbPrimaryKey] public long Id { get; set; }
        [DbColumn("name"), DbIndex("ix_item_name")] public string Name { get; set; }
        [DbColumn("amount")] public decimal Amount { get; set; }
        [DbColumn("stock")] public int? Stock { get; set; }
        [DbColumn("kind")] public MapKind Kind { get; set; }
        [DbColumn("done")] public bool Done { get; set; }
        [DbColumn("added")] public DateTime Added { get; set; }
        [DbColumn("duration")] public TimeSpan Duration { get; set; }
        /// <summary>
        /// A property typed as a mapped class is stored as the referenced object's key in group_id,
        /// and the table definition turns it into a foreign key with an index.
        /// </summary>
        [DbColumn("group_id")] public MapGroup Group { get; set; }
    }

    /// <summary>A key the caller sets (no auto-increment) and no table attribute name.</summary>
    [DbTable]
    public class MapCode
    {
        /// <summary>
        /// There is no AutoIncrement, so the caller's value is the key, and saving an object with
        /// an existing code replaces that row instead of adding one.
        /// </summary>
        [DbColumn("code", AllowDbNull = false), DbPrimaryKey] public string Code { get; set; }
        [DbColumn("text")] public string Text { get; set; }
    }

    [DbTable("extra")]
    public class MapExtra
    {
        [DbColumn("id", AllowDbNull = false, AutoIncrement = true), DbPrimaryKey] public int Id { get; set; }
        /// <summary>
        /// Covers nullable enum and nullable float properties, which the item class does not.
        /// </summary>
        [DbColumn("kind")] public MapKind? Kind { get; set; }
        [DbColumn("ratio")] public float? Ratio { get; set; }
    }

    public class MappingTests
    {
        /// <summary>Both tables, with the group "Tools" saved.</summary>
        private static (TempSqlite, IDbMapping, MapGroup) Open()
        {
            var s = new TempSqlite();
            s.Db.DbMapping.CreateTableIfNotExists<MapGroup>();
            s.Db.DbMapping.CreateTableIfNotExists<MapItem>();
            var group = new MapGroup { Name = "Tools" };
            s.Db.DbMapping.Save(group);
            return (s, s.Db.DbMapping, group);
        }

        /// <summary>
        /// Added is a fixed time, so the DateTime round trip can be compared exactly.
        /// </summary>
        private static MapItem Item(string name, decimal amount, MapGroup group, int? stock = null) =>
            new MapItem { Name = name, Amount = amount, Group = group, Stock = stock, Added = new DateTime(2024, 1, 31, 13, 5, 0) };

        [Fact]
        public void CreateTableMakesColumnsKeysAndIndexesAndDropRemovesIt()
        {
            var (s, m, _) = Open();
            using (s)
            {
                // Open already created this table, so this call checks that an existing table is
                // accepted without error.
                m.CreateTableIfNotExists<MapItem>();
                Assert.Equal(new[] { "id", "name", "amount", "stock", "kind", "done", "added", "duration", "group_id" }, s.Db.GetColumnNames("item"));
                Assert.True(s.Db.IsIndexExisting("item", new List<string> { "name" }));
                Assert.True(s.Db.IsIndexExisting("item", new List<string> { "group_id" }));
                string sql = m.GetCreateTableSqlStatement(typeof(MapItem));
                // The generated SQLite statement backtick-quotes names and turns the Group
                // property into a reference to group.id.
                Assert.Contains("FOREIGN KEY (`group_id`) REFERENCES `group`(`id`)", sql);
                Assert.Contains("`id` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT", sql);
                // The explicit DbIndex comes first, then the index added for the foreign key,
                // named fki_ plus table and column: fki_item_group_id.
                Assert.Equal("`ix_item_name` (`name`), `fki_item_group_id` (`group_id`)", m.GetIndicesValuePair(typeof(MapItem)));
                m.DropTableIfExists<MapItem>();
                // Dropping twice shows that a table that is already gone is no error.
                m.DropTableIfExists<MapItem>();
                Assert.False(s.Db.TableExists("item"));
            }
        }

        [Fact]
        public void NullableEnumAndFloatGetTheirColumns()
        {
            using var s = new TempSqlite();
            var m = s.Db.DbMapping;
            m.CreateTableIfNotExists<MapExtra>();
            Assert.Equal(new[] { "id", "kind", "ratio" }, s.Db.GetColumnNames("extra"));
            m.Save(new MapExtra { Kind = MapKind.Special, Ratio = 0.5f });
            var back = m.Load<MapExtra>(1);
            Assert.Equal((MapKind.Special, 0.5f), (back.Kind, back.Ratio));
        }

        [Fact]
        public void NamesAndDescriptionComeFromTheAttributesAndAddColumnAppends()
        {
            var (s, m, _) = Open();
            using (s)
            {
                // MapCode's DbTable gives no name, so the class name is used, and GetColumnName
                // maps the property name Group to its column group_id.
                Assert.Equal(("group", "Groups", "MapCode", "group_id"), (m.GetTableName<MapGroup>(), m.GetTableDescription<MapGroup>(), m.GetTableName<MapCode>(), m.GetColumnName<MapItem>("Group")));
                // The new column goes after id and name, at the end of the table.
                m.AddColumn("group", "String", new DbColumnAttribute("note"), null);
                Assert.Equal(new[] { "id", "name", "note" }, s.Db.GetColumnNames("group"));
            }
        }

        [Fact]
        public void SaveInsertsReadsBackTheKeyAndUpdatesOnTheSecondSave()
        {
            var (s, m, group) = Open();
            using (s)
            {
                var items = new[] { Item("Saw", 20m, group, 4), Item("Hammer's", 12.99m, group) };
                m.Save(typeof(MapItem), items);
                // Keys come back in array order, 1 for Saw and 2 for Hammer's, and the group keeps
                // the key 1 it got in Open.
                Assert.Equal(new[] { 1L, 2L }, items.Select(i => i.Id));
                Assert.Equal(1, group.Id);

                items[1].Stock = 3;
                items[1].Kind = MapKind.Special;
                m.Save(items[1]);
                // There are still two rows, so the second save of an object that has a key updated
                // it instead of inserting; the apostrophe in Hammer's also survives.
                Assert.Equal(2L, s.Db.CountTable("item"));
                var loaded = m.Load<MapItem>(2L);
                Assert.Equal(("Hammer's", 12.99m, 3, MapKind.Special), (loaded.Name, loaded.Amount, loaded.Stock, loaded.Kind));
            }
        }

        [Fact]
        public void LoadFiltersSortsAndConvertsEveryColumnType()
        {
            var (s, m, group) = Open();
            using (s)
            {
                var saw = Item("Saw", 20.5m, group, 4);
                saw.Done = true;
                saw.Duration = TimeSpan.FromSeconds(90);
                m.Save(typeof(MapItem), new[] { saw, Item("Axe", 30m, null), Item("Nail", 0.1m, group) });

                // With a filter and a sort, Nail (0.1) fails amount > 1, and the rest sort by name
                // to Axe, Saw.
                Assert.Equal(new[] { "Axe", "Saw" }, m.LoadSorted<MapItem>("amount > 1", "name").Select(i => i.Name));
                // With a single argument the text is the sort order: amounts 30, 20.5 and 0.1 give
                // Axe, Saw, Nail.
                Assert.Equal(new[] { "Axe", "Saw", "Nail" }, m.LoadSorted<MapItem>("amount DESC").Select(i => i.Name));
                Assert.Equal(3, m.Load<MapItem>().Count);
                var back = m.Load<MapItem>("name = 'Saw'").Single();
                // Each column type round-trips: decimal, nullable int, bool, DateTime, TimeSpan,
                // and the enum left at its default Plain.
                Assert.Equal((20.5m, 4, true, saw.Added, saw.Duration, MapKind.Plain), (back.Amount, back.Stock, back.Done, back.Added, back.Duration, back.Kind));
                Assert.Null(m.Load<MapItem>("name = 'Axe'").Single().Stock);
                // A key with no row gives null rather than an exception.
                Assert.Null(m.Load<MapItem>(99));
            }
        }

        [Fact]
        public void ReferencesLoadLazilyByKeyUnlessLazyLoadIsIgnored()
        {
            var (s, m, group) = Open();
            using (s)
            {
                m.Save(typeof(MapItem), new[] { Item("Saw", 1m, group), Item("Axe", 2m, group), Item("Loose", 3m, null) });

                var lazy = m.LoadSorted<MapItem>("id");
                // A lazily loaded reference is a MapGroup holding only the key 1, with Name not
                // filled, and a null group_id gives a null reference.
                Assert.Equal((1, null), (lazy[0].Group.Id, lazy[0].Group.Name));
                Assert.Null(lazy[2].Group);

                var eager = m.Load<MapItem>("group_id IS NOT NULL", true);
                Assert.All(eager, i => Assert.Equal("Tools", i.Group.Name));
                // With lazy loading ignored, the group is read in full, and both items get the
                // same MapGroup instance for key 1.
                Assert.Same(eager[0].Group, eager[1].Group);
            }
        }

        [Fact]
        public void CollectedQueriesKeepTheirValuesAsParametersUntilTheyRun()
        {
            var (s, m, _) = Open();
            using (s)
            {
                var first = Item("First", 1m, null);
                m.Save(first);
                first.Name = "O'Brien";
                var added = Item("Second; DROP TABLE item", 2m, null);
                // CreateSqlQueries only collects statements, nothing is written yet: an UPDATE for
                // first, which has key 1, and an INSERT for added.
                m.CreateSqlQueries(typeof(MapItem), new[] { first, added });
                Assert.Equal(2, m.SqlQueries.Count);
                Assert.StartsWith("UPDATE", m.SqlQueries[0]);
                // Neither the apostrophe nor the injected text appears in the SQL, so the values
                // travel as parameters kept with each collected statement.
                Assert.DoesNotContain(m.SqlQueries, sql => sql.Contains("O'Brien") || sql.Contains("DROP"));

                // Run in reverse, the INSERT goes before the UPDATE, and the insert still sets
                // added.Id, here 2 because first already holds 1.
                foreach (var sql in m.SqlQueries.AsEnumerable().Reverse()) m.CallExecuteNonQuery(sql);
                Assert.Equal(2L, added.Id);
                Assert.Equal(new[] { "O'Brien", "Second; DROP TABLE item" }, m.LoadSorted<MapItem>("id").Select(i => i.Name));
            }
        }

        [Fact]
        public void DeleteByKeyFilterAndTemplateAndExistsValue()
        {
            var (s, m, _) = Open();
            using (s)
            {
                var items = new[] { Item("A", 1m, null), Item("B", 2m, null, 5), Item("C", 3m, null), Item("D", 4m, null) };
                m.Save(typeof(MapItem), items);
                // Delete by key removes A, the filter removes D (4 > 3.5), and the template, which
                // has no key, removes the row whose values match C.
                m.Delete(items[0]);
                m.Delete<MapItem>("amount > 3.5");
                var template = Item("C", 3m, null);
                m.DeleteTemplate(template);
                Assert.False(m.ExistsValue(typeof(MapItem), "name = 'A'"));
                Assert.False(m.ExistsValue(typeof(MapItem), "name = 'C'"));
                Assert.True(m.ExistsValue(typeof(MapItem), "name = 'B'"));
                // B was saved with Stock 5 while this template's Stock is null, so it matches no
                // row and B stays, which ExistsValue with a null filter (any row at all) confirms.
                template.Name = "B";
                template.Amount = 2m;
                m.DeleteTemplate(template);
                Assert.True(m.ExistsValue(typeof(MapItem), null));
            }
        }

        [Fact]
        public void KeySetByTheCallerIsInsertedThenUpdated()
        {
            using var s = new TempSqlite();
            var m = s.Db.DbMapping;
            m.CreateTableIfNotExists<MapCode>();
            Assert.True(s.Db.TableExists("MapCode"));
            // The second save with code x replaces text one with two instead of adding a row, and
            // y is inserted, leaving two rows.
            m.Save(new MapCode { Code = "x", Text = "one" });
            m.Save(new MapCode { Code = "x", Text = "two" });
            m.Save(new MapCode { Code = "y", Text = "three" });
            Assert.Equal(new[] { "two", "three" }, m.LoadSorted<MapCode>("code").Select(c => c.Text));
        }

        [Fact]
        public void SetTableNameIsUsedByEveryStatement()
        {
            using var s = new TempSqlite();
            var m = s.Db.DbMapping;
            // The name is set before CreateTableIfNotExists, so the table, the insert, the load
            // and the quoted name all use codes2.
            m.SetTableName<MapCode>("codes2");
            m.CreateTableIfNotExists<MapCode>();
            m.Save(new MapCode { Code = "a" });
            Assert.Equal(1L, s.Db.CountTable("codes2"));
            Assert.Single(m.Load<MapCode>());
            Assert.Equal("`codes2`", m.GetEnquotedTableName(new MapCode()));
        }

        [Fact]
        public void FailedStatementIsKeptInSqlQueryListAndThrown()
        {
            var (s, m, _) = Open();
            using (s)
            {
                m.Save(new MapGroup { Name = "Same" });
                // The unique name makes this INSERT fail, and the exception reaches the caller.
                Assert.ThrowsAny<Exception>(() => m.Save(new MapGroup { Name = "Same" }));
                // SqlQueryList holds exactly one statement, the failed one, and none of the
                // successful ones before it.
                Assert.Single(s.Db.SqlQueryList);
                Assert.Equal(2, m.Load<MapGroup>().Count);
                // A later save still works, so the failure leaves the mapping usable.
                m.Save(new MapGroup { Name = "Other" });
                Assert.Equal(3, m.Load<MapGroup>().Count);
            }
        }

        /// <summary>
        /// The SQLite definitions are: DbText ignores its length 20, DbBigInt becomes INTEGER with
        /// its default, DbNumeric stays NUMERIC, and DbDateTime is stored as TEXT.
        /// </summary>
        [Theory]
        [InlineData(DbColumnTypes.DbText, 20, false, null, "`c` TEXT NOT NULL")]
        [InlineData(DbColumnTypes.DbBigInt, 0, true, "0", "`c` INTEGER DEFAULT 0")]
        [InlineData(DbColumnTypes.DbNumeric, 0, true, null, "`c` NUMERIC")]
        [InlineData(DbColumnTypes.DbDateTime, 0, true, null, "`c` TEXT")]
        public void ColumnDefinitionFromColumnInfoUsesTheEngineTypes(DbColumnTypes type, int length, bool nullable, string defaultValue, string expected)
        {
            using var s = new TempSqlite();
            var info = new DbColumnInfo { Name = "c", Type = type, MaxLength = length, AllowDBNull = nullable, DefaultValue = defaultValue };
            Assert.Equal(expected, s.Db.DbMapping.GetColumnDefinitionFromColumnInfo(info));
        }
    }
}
