/*
 * Creates a SQLite database file in the temp folder, defines a three-column table, inserts two
 * rows and prints every row it reads back. The file is deleted first so each run starts from an
 * empty database, and it is deleted again at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DbAccess.Structures;

namespace Example
{
    /// <summary>001: a SQLite file with one table, written and read back.</summary>
    public static class DbAccessExample
    {
        public static void Run()
        {
            string file = Path.Combine(Path.GetTempPath(), "dbaccess-example.db");
            File.Delete(file);
            // For SQLite, the config's Hostname is the path of the database file.
            using (var db = new DbAccess.DbSpecific.SQLite.Database(new DbConfig("SQLite") { Hostname = file }))
            {
                db.Open();
                db.CreateTable("accounts", new List<DbColumnInfo>
                {
                    new DbColumnInfo { Name = "id", Type = DbColumnTypes.DbInt, IsPrimaryKey = true, AllowDBNull = false },
                    new DbColumnInfo { Name = "name", Type = DbColumnTypes.DbText, MaxLength = 40 },
                    new DbColumnInfo { Name = "balance", Type = DbColumnTypes.DbNumeric },
                });
                // Each DbColumnValues keeps its column names in the order they are set (id, name,
                // balance) for InsertInto.
                var rows = new List<DbColumnValues>();
                foreach (var (id, name, balance) in new[] { (1, "Kasse", 1250.50m), (2, "Bank", 98000m) })
                {
                    var row = new DbColumnValues();
                    row["id"] = id;
                    row["name"] = name;
                    row["balance"] = balance;
                    rows.Add(row);
                }
                db.InsertInto("accounts", rows);
                using (var reader = db.GetReaderForTable("accounts"))
                    while (reader.Read())
                        Console.WriteLine("DbAccess (001): {0} {1} {2}", reader["id"], reader["name"], reader["balance"]);
            }
            File.Delete(file);
        }
    }
}
