/*
 * Turns mapped CLR property types into MySQL column definitions and uses them for table creation
 * and schema changes. GetColumnDefinition picks a SQL type from the CLR type name, follows
 * DbMappingKey properties to the primary key type of the referenced class, and appends nullability
 * and auto-increment flags. GenerateCreateTableCommand reuses the base statement and can add an
 * engine clause. AddColumn wraps a definition in an ALTER TABLE and runs it at once through the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Reflection;


namespace DbAccess.DbSpecific.MySQL
{
    public class DbMapping : DbMappingBase
    {
        #region construction
        public DbMapping(IDatabase database) : base(database)
        { }
        #endregion


        #region methods
        /// <summary>
        /// Result is the quoted name, a space, the MySQL type, then optional NOT NULL and
        /// AUTO_INCREMENT.
        /// </summary>
        protected override string GetColumnDefinition(string typeName, DbColumnAttribute dbColumn, PropertyInfo pi)
        {
            var cdef = Database.Enquote(dbColumn.Name) + " ";
            switch (typeName)
            {
                case "String":
                    // A zero length is written back to the attribute itself, so the caller's
                    // DbColumnAttribute keeps Length 64 afterwards.
                    if (dbColumn.Length == 0) dbColumn.Length = 64;
                    // Example: Length 256 gives VARCHAR(256), 300 gives TEXT and 70000 gives
                    // LONGTEXT.
                    if (dbColumn.Length <= 256) cdef += "VARCHAR(" + dbColumn.Length + ")"; // up to 256 chars
                    else if (dbColumn.Length <= 65536) cdef += "TEXT"; // up to 64k chars
                    else cdef += "LONGTEXT"; // up to 4,294,967,296 chars!!! :-)
                    break;

                case "Enum":
                case "Int32":
                    cdef += "INT";
                    break;

                case "UInt32":
                    cdef += "INT UNSIGNED";
                    break;

                case "Int64":
                case "TimeSpan":
                    cdef += "BIGINT";
                    break;

                case "UInt64":
                    cdef += "BIGINT UNSIGNED";
                    break;

                case "Boolean":
                    cdef += "TINYINT(1)";
                    break;

                case "Double":
                    cdef += "double";
                    break;

                case "Decimal":
                    cdef += "decimal(20,2)";
                    break;

                case "DateTime":
                    cdef += "DATETIME";
                    break;

                case "Byte[]":
                    // Blob limits use strict less-than: the default 255 gives TINYBLOB, 256 gives
                    // BLOB and 65536 gives LONGBLOB.
                    if (dbColumn.Length == 0) dbColumn.Length = 255;
                    if (dbColumn.Length < 256) cdef += "TINYBLOB";
                    else if (dbColumn.Length < 65536) cdef += "BLOB";
                    else cdef += "LONGBLOB";
                    break;

                case "DbMappingKey":
                    // get the type of the referenced class
                    PropertyInfo piPk = GetPrimaryKeyProperty(pi.PropertyType);
                    // The recursive call uses the key property's type name, so the column gets the
                    // same SQL type as the referenced primary key and still gains the flags there.
                    return GetColumnDefinition(piPk.PropertyType.Name, dbColumn, pi);

                default:
                    // The message uses the property's type name when a PropertyInfo is given,
                    // otherwise the raw type name.
                    throw new NotImplementedException("The type '" +
                          (pi == null ? typeName : pi.PropertyType.Name) +
                          "' is not implemented for the chosen IDatabase implementation.");

            }

            if (!dbColumn.AllowDbNull) cdef += " NOT NULL";

            if (dbColumn.AutoIncrement) cdef += " AUTO_INCREMENT";

            return cdef;
        }
        #endregion


        #region methods
        protected override string GenerateCreateTableCommand(Type type, string tableName, Dictionary<DbColumnAttribute, PropertyInfo> columns,
                                                                    List<string> primaryKeyColumns, Dictionary<string, List<string>> indizes, Dictionary<string, List<string>> uniqueKeys,
                                                                    Dictionary<string, List<KeyValuePair<string, DbForeignKeyAttribute>>> foreignKeys)
        {
            // The engine clause is appended only when the type's table attribute exists and sets
            // ForceInnoDb.
            var statement = base.GenerateCreateTableCommand(type, tableName, columns, primaryKeyColumns, indizes, uniqueKeys, foreignKeys);
            var dbTable = GetTableAttribute(type);
            if (dbTable != null && dbTable.ForceInnoDb)
                statement += " ENGINE = InnoDb";
            return statement;
        }


        public override void AddColumn(string table, string typeName, DbColumnAttribute dbColumn, PropertyInfo pi, string afterColumn = null, string defaultValue = null, string additionalFlags = null)
        {
            // Optional parts become empty strings, so unused slots leave extra spaces. The default
            // value is inserted verbatim, and "FIRST" is emitted bare while any other column name
            // is quoted after AFTER.
            var sqlStatement = string.Format("ALTER TABLE {0} ADD COLUMN {1} {2} {3} {4}",
                                             Database.Enquote(table),
                                             GetColumnDefinition(typeName, dbColumn, pi),
                                             additionalFlags == null ? string.Empty : " " + additionalFlags,
                                             defaultValue == null ? string.Empty : " DEFAULT " + defaultValue,
                                             afterColumn == null ? string.Empty : afterColumn.Equals("FIRST") ? "FIRST" : " AFTER " + Database.Enquote(afterColumn)
                                             );
            // The statement runs immediately, and nothing here catches a failure.
            Database.ExecuteNonQuery(sqlStatement);
        }
        #endregion
    }
}
