/*
 * Maps the nested Account class to a SQLite table through attributes and creates the table when it
 * is missing. It then saves two objects and prints those matching a filter, sorted by name. The
 * temp file is deleted before and after the run.
 */
using System;
using System.IO;
using DbAccess;
using DbAccess.Structures;

namespace Example
{
    /// <summary>001: a class mapped to a SQLite table, objects saved and loaded back.</summary>
    public static class DbMappingExample
    {
        [DbTable("account", Description = "Ledger accounts")]
        public class Account
        {
            /// <summary>
            /// Id is not set on the saved objects, and AutoIncrement leaves it to the database.
            /// </summary>
            [DbColumn("id", AllowDbNull = false, AutoIncrement = true), DbPrimaryKey] public int Id { get; set; }
            [DbColumn("name", Length = 40)] public string Name { get; set; }
            [DbColumn("balance")] public decimal Balance { get; set; }
            [DbColumn("closed")] public DateTime? Closed { get; set; }
        }

        public static void Run()
        {
            string file = Path.Combine(Path.GetTempPath(), "dbmapping-example.db");
            File.Delete(file);
            using (var db = new DbAccess.DbSpecific.SQLite.Database(new DbConfig("SQLite") { Hostname = file }))
            {
                db.Open();
                db.DbMapping.CreateTableIfNotExists<Account>();
                db.DbMapping.Save(typeof(Account), new[] { new Account { Name = "Kasse", Balance = 1250.50m }, new Account { Name = "Bank", Balance = 98000m, Closed = new DateTime(2024, 12, 31) } });
                // Both balances are positive, so both accounts pass "balance > 0". Kasse's null
                // Closed prints as an empty date.
                foreach (var account in db.DbMapping.LoadSorted<Account>("balance > 0", "name"))
                    Console.WriteLine("DbMapping (001): {0} {1} {2} {3:yyyy-MM-dd}", account.Id, account.Name, account.Balance, account.Closed);
            }
            File.Delete(file);
        }
    }
}
