/*
 * Test fixture that puts a SQLite engine on a GUID-named file in the temp directory and opens it
 * in the constructor. Dispose disposes the engine and then deletes the file. WithTable returns the
 * same instance so that calls chain, and Row turns alternating name/value arguments into
 * DbColumnValues.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DbAccess.Structures;
using SQLiteDatabase = DbAccess.DbSpecific.SQLite.Database;

namespace DbAccess.Tests
{
    /// <summary>An open SQLite engine on a fresh temporary file, deleted afterwards.</summary>
    public sealed class TempSqlite : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance keeps tests from sharing a database file.
        /// </summary>
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".db");
        public readonly SQLiteDatabase Db;

        public TempSqlite()
        {
            Db = new SQLiteDatabase(new DbConfig("SQLite") { Hostname = Path });
            Db.Open();
        }

        /// <summary>Table t(id INTEGER primary key, name TEXT, amount NUMERIC).</summary>
        public TempSqlite WithTable(string table = "t")
        {
            Db.CreateTable(table, new List<DbColumnInfo>
            {
                new DbColumnInfo { Name = "id", Type = DbColumnTypes.DbInt, IsPrimaryKey = true, AllowDBNull = false },
                new DbColumnInfo { Name = "name", Type = DbColumnTypes.DbText, MaxLength = 20 },
                new DbColumnInfo { Name = "amount", Type = DbColumnTypes.DbNumeric },
            });
            return this;
        }

        public static DbColumnValues Row(params object[] pairs)
        {
            var row = new DbColumnValues();
            // Even positions are cast to column names and odd positions are their values;
            // Row("id", 1, "name", "a") gives {id: 1, name: "a"}. An odd count runs past the array
            // end on the last name.
            for (int i = 0; i < pairs.Length; i += 2) row[(string)pairs[i]] = pairs[i + 1];
            return row;
        }

        public void Dispose()
        {
            // The engine is disposed before File.Delete removes its file.
            Db.Dispose();
            File.Delete(Path);
        }
    }
}
