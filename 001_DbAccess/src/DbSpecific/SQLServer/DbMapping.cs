using System;
using System.Collections.Generic;
using System.Reflection;

namespace DbAccess.DbSpecific.SQLServer
{
    /// <summary>
    ///   the MS SQL Server impementation
    /// </summary>
    public class DbMapping : DbMappingBase
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref = "DbMapping" /> class.
        /// </summary>
        /// <param name = "database">The database.</param>
        public DbMapping(IDatabase database) : base(database)
        {
        }

        /// <summary>
        ///   Gets the full name of the table.
        /// </summary>
        /// <param name = "type">The type.</param>
        protected override string GetFullTableName(Type type)
        {
            // Every mapped table is placed in the dbo schema.
            return "dbo." + GetTableName(type);
        }

        /// <summary>
        /// Gets the column definition.
        /// </summary>
        /// <remarks>
        /// http://msdn.microsoft.com/en-us/library/ms182776.aspx
        /// http://www.w3schools.com/sql/sql_datatypes.asp
        /// </remarks>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="dbColumn">The db column.</param>
        /// <param name="pi">The pi.</param>
        /// <exception cref="System.NotImplementedException"></exception>
        protected override string GetColumnDefinition(string typeName, DbColumnAttribute dbColumn, PropertyInfo pi)
        {
            string sql = Database.Enquote(dbColumn.Name) + " ";

            switch (typeName)
            {
                case "String":
                    // A length of 0 means unset. It is replaced by 64, and that value is written
                    // back into the attribute, so later reads of dbColumn.Length see 64 too.
                    if (dbColumn.Length == 0)
                        dbColumn.Length = 64;
                    // Lengths up to 256 become VARCHAR of that size. For example, 300 gives TEXT,
                    // with no size.
                    if (dbColumn.Length <= 256)
                        sql += "VARCHAR(" + dbColumn.Length + ")";
                    else
                        sql += "TEXT";
                    break;

                case "UInt32":
                    sql += "INT UNSIGNED";
                    break;

                case "UInt64":
                    sql += "BIGINT UNSIGNED";
                    break;

                case "Byte[]":
                    sql += "image";
                    break;

                case "Int32":
                    sql += "INT";
                    break;

                case "Int64":
                    sql += "BIGINT";
                    break;

                case "DateTime":
                    sql += "DATETIME";
                    break;

                // TimeSpan has no matching column type here, so it is stored as a BIGINT.
                case "TimeSpan":
                    sql += "BIGINT";
                    break;

                case "Boolean":
                    sql += "TINYINT";
                    break;

                case "Decimal":
                    sql += "decimal(20,2)";
                    break;

                case "Double":
                    sql += "double";
                    break;

                // Keys and enums are stored as their INT values.
                case "DbMappingKey":
                case "Enum":
                    sql += "INT";
                    break;

                // Any type not listed stops table creation with an exception that names the
                // property type.
                default:
                    throw new System.NotImplementedException("The type '" + pi.PropertyType.Name + "' is not implemented for the chosen IDatabase implementation.");
            }

            // A column is nullable unless the attribute says otherwise.
            if (dbColumn.AllowDbNull == false)
                sql += " NOT NULL";

            // IDENTITY is appended after NOT NULL, so an auto-increment column ends as "INT NOT
            // NULL IDENTITY".
            if (dbColumn.AutoIncrement)
                sql += " IDENTITY";

            return sql;
        }

        /// <summary>
        /// Gets the unique key constraint.
        /// </summary>
        /// <param name="uniqueKeyName">Name of the unique key.</param>
        /// <param name="columns">The columns.</param>
        protected override string GetUniqueKeyConstraint(string uniqueKeyName, List<string> columns)
        {
            {
                string sql = "UNIQUE (";

                foreach (string s in columns)
                    sql += Database.Enquote(s) + ",";
                // Each name is followed by a comma, so the last character is dropped to remove the
                // trailing one. For example, a and b build "UNIQUE ([a],[b]," and this leaves
                // "UNIQUE ([a],[b]". columns should not be empty, or the opening parenthesis would
                // be removed instead.
                sql = sql.Remove(sql.Length - 1, 1);

                sql += ")";
                return sql;
            }
        }

        /// <summary>
        /// Gets the foreign key constraint.
        /// </summary>
        /// <param name="fkeyName">Name of the fkey.</param>
        /// <param name="columns">The columns.</param>
        protected override string GetForeignKeyConstraint(string fkeyName, List<KeyValuePair<string, DbForeignKeyAttribute>> columns)
        {
            string sql = "FOREIGN KEY (";

            foreach (KeyValuePair<string, DbForeignKeyAttribute> s in columns)
                sql += Database.Enquote(s.Key) + ",";

            // This removes the trailing comma from the local column list.
            sql = sql.Remove(sql.Length - 1, 1);
            // The referenced table comes from the first entry only, so every entry in columns
            // should name the same BaseTable. An empty list makes columns[0] throw.
            sql += ") REFERENCES " + Database.Enquote(columns[0].Value.BaseTable) + "(";

            foreach (KeyValuePair<string, DbForeignKeyAttribute> s in columns)
                sql += Database.Enquote(s.Value.BaseColumn) + ",";

            // This removes the trailing comma from the referenced column list.
            sql = sql.Remove(sql.Length - 1, 1);

            sql += ")";

            // The cascade flags are also read from the first entry only. Flags set on later
            // entries are ignored.
            if (columns[0].Value.CascadeOnDelete)
                sql += " ON DELETE CASCADE";
            if (columns[0].Value.CascadeOnUpdate)
                sql += " ON UPDATE CASCADE";

            return sql;
        }

        /// <summary>
        /// Adds a new column to a table.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="dbColumn">The db column.</param>
        /// <param name="pi">The pi.</param>
        /// <param name="afterColumn">The after column.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="additionalFlags">The additional flags.</param>
        public override void AddColumn(string table, string typeName, DbColumnAttribute dbColumn, PropertyInfo pi, string afterColumn = null, string defaultValue = null, string additionalFlags = null)
        {
            // Each optional part brings its own leading space, so the format's separators add
            // extra blanks, and empty parts leave trailing blanks. The default value is inserted
            // as written, so text values must carry their own quotes.
            string sql = string.Format("ALTER TABLE {0} ADD {1} {2} {3}", Database.Enquote(table), GetColumnDefinition(typeName, dbColumn, pi),
                additionalFlags == null ? string.Empty : " " + additionalFlags, defaultValue == null ? string.Empty : " DEFAULT " + defaultValue);
            Database.ExecuteNonQuery(sql);
        }
    }
}
