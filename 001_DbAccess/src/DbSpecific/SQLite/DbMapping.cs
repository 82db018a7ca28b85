/*
 * Turns attributed CLR properties into a SQLite CREATE TABLE statement. GenerateCreateTableCommand
 * walks the column map and reduces each property type to a type name: it unwraps nullables, treats
 * mapped entity types as integer keys and enums as integers. It passes that name to
 * GetColumnDefinition for the column text. It then appends the primary key, unique and foreign key
 * clauses built by the other overrides, each followed by a comma, and trims the last comma before
 * closing the parenthesis. Entity-typed columns whose key has no matching foreign key also add an
 * entry to the caller's indizes dictionary.
 */
using System;
using System.Text;
using System.Reflection;
using System.Collections.Generic;

namespace DbAccess.DbSpecific.SQLite {
    public class DbMapping : DbMappingBase {

        public DbMapping(IDatabase database) : base(database) { }

        /// <summary>
        /// Maps a CLR type name to a SQLite storage class; any name not listed throws
        /// NotImplementedException.
        /// </summary>
        protected override string GetColumnDefinition(string typeName, DbColumnAttribute dbColumn, PropertyInfo pi) {
            // The column text starts with the quoted name and a space. For example, a non-null
            // Int32 column Id with AutoIncrement yields the quoted Id plus " INTEGER NOT NULL
            // PRIMARY KEY AUTOINCREMENT".
            string newColumn = Database.Enquote(dbColumn.Name) + " ";
            switch (typeName) {
                case "DateTime":
                case "String":
                    newColumn += "TEXT";
                    break;
                case "TimeSpan":
                case "UInt32":
                case "UInt64":
                case "DbMappingKey":
                case "Enum":
                case "Int32":
                case "Int64":
                case "Boolean":
                    newColumn += "INTEGER";
                    break;
                case "Float":
                case "Double":
                case "Decimal":
                    newColumn += "NUMERIC";
                    break;
                case "Byte[]":
                    newColumn += "BLOB";
                    break;
                default:
                    // The message uses the property's own type name rather than typeName, so a
                    // nullable property reports "Nullable`1".
                    throw new NotImplementedException("The type '" + pi.PropertyType.Name + "' is not implemented for the chosen IDatabase implementation.");
            }
            if (!dbColumn.AllowDbNull) {
                newColumn += " NOT NULL";
            }
            // This inline PRIMARY KEY is what makes GenerateCreateTableCommand skip the
            // table-level primary key clause.
            if (dbColumn.AutoIncrement) {
                newColumn += " PRIMARY KEY AUTOINCREMENT";
            }
            return newColumn;
        }

        protected override string GetUniqueKeyConstraint(string uniqueKeyName, List<string> columns) {
            // The constraint is emitted without its name; each quoted column gets a trailing
            // comma, and the last one is removed below.
            string uq = "UNIQUE (";
            foreach (string column in columns) {
                uq += Database.Enquote(column) + ",";
            }
            uq = uq.Remove(uq.Length - 1, 1);
            uq += ")";
            return uq;
        }

        protected override string GetForeignKeyConstraint(string fkeyName, List<KeyValuePair<string, DbForeignKeyAttribute>> columns) {
            string fkc = "FOREIGN KEY (";
            foreach (KeyValuePair<string, DbForeignKeyAttribute> c in columns) {
                fkc += Database.Enquote(c.Key) + ","; //SQLite kennt keine benannten FK-Constraints
            }
            fkc = fkc.Remove(fkc.Length - 1, 1);
            // columns must be non-empty: the referenced table and both cascade options come from
            // the first entry only.
            fkc += ") REFERENCES " + Database.Enquote(columns[0].Value.BaseTable) + "(";
            // Referenced columns are listed in the same order as the local ones, so the pairs
            // match by position.
            foreach (KeyValuePair<string, DbForeignKeyAttribute> c in columns) {
                fkc += Database.Enquote(c.Value.BaseColumn) + ",";
            }
            fkc = fkc.Remove(fkc.Length - 1, 1);
            fkc += ")";
            if (columns[0].Value.CascadeOnDelete) {
                fkc += " ON DELETE CASCADE";
            }
            if (columns[0].Value.CascadeOnUpdate) {
                fkc += " ON UPDATE CASCADE";
            }
            return fkc;
        }

        protected override string GenerateCreateTableCommand(Type type, string tableName, Dictionary<DbColumnAttribute, PropertyInfo> columns, List<string> primaryKeyColumns, Dictionary<string, List<string>> indizes, Dictionary<string, List<string>> uniqueKeys, Dictionary<string, List<KeyValuePair<string, DbForeignKeyAttribute>>> foreignKeys) {
            StringBuilder builder = new StringBuilder("CREATE TABLE " + Database.Enquote(tableName) + "(");
            foreach (DbColumnAttribute dbColumn in columns.Keys) {
                PropertyInfo pi = columns[dbColumn];
                Type t = columns[dbColumn].PropertyType;
                // A nullable type is recognised by its generic name first and then matched by
                // exact comparison against each supported nullable.
                if (t.Name.Equals("Nullable`1")) { // int? OR DateTime? ...
                    if (t.Equals(typeof(DateTime?))) {
                        builder.Append(GetColumnDefinition("DateTime", dbColumn, pi) + ",");
                    } else if (t.Equals(typeof(int?))) {
                        builder.Append(GetColumnDefinition("Int32", dbColumn, pi) + ",");
                    } else if (t.Equals(typeof(long?))) {
                        builder.Append(GetColumnDefinition("Int64", dbColumn, pi) + ",");
                    } else if (t.Equals(typeof(uint?))) {
                        builder.Append(GetColumnDefinition("UInt32", dbColumn, pi) + ",");
                    } else if (t.Equals(typeof(ulong?))) {
                        builder.Append(GetColumnDefinition("UInt64", dbColumn, pi) + ",");
                    } else if (t.Equals(typeof(bool?))) {
                        builder.Append(GetColumnDefinition("Boolean", dbColumn, pi) + ",");
                    } else if (t.Equals(typeof(float?))) {
                        builder.Append(GetColumnDefinition("Float", dbColumn, pi) + ",");
                    } else if (t.Equals(typeof(double?))) {
                        builder.Append(GetColumnDefinition("Double", dbColumn, pi) + ",");
                    } else if (t.Equals(typeof(decimal?))) {
                        builder.Append(GetColumnDefinition("Decimal", dbColumn, pi) + ",");
                    } else if (t.Equals(typeof(TimeSpan?))) {
                        builder.Append(GetColumnDefinition("TimeSpan", dbColumn, pi) + ",");
                    } else {
                        // Any other nullable type is resolved through the base class's
                        // GetColumnTypeName.
                        builder.Append(GetColumnDefinition(GetColumnTypeName(t), dbColumn, pi) + ",");
                    }
                } else if (IsDbMapping(t)) { // ...ist ein DbMapping
                    // A property whose type is itself a mapped entity is stored as that entity's
                    // key in an INTEGER column.
                    builder.Append(GetColumnDefinition("DbMappingKey", dbColumn, pi) + ",");
                   
                    PropertyInfo pk = null;
                    // The search includes non-public instance properties, and the first property
                    // carrying DbPrimaryKeyAttribute wins.
                    foreach (PropertyInfo info in t.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)) {
                        Attribute[] attrs = Attribute.GetCustomAttributes(info);
                        foreach (Attribute attr in attrs) {
                            if (attr is DbPrimaryKeyAttribute) {
                                pk = info;
                                break;
                            }
                        }
                        if (pk != null) break;
                    }
                    
                    string pkName = null;

                    // The key's column name comes from the DbColumnAttribute on that property;
                    // pkName stays null if there is none.
                    Attribute[] pkAttrs = Attribute.GetCustomAttributes(pk);
                    foreach (Attribute attr in pkAttrs) {
                        if (attr is DbColumnAttribute) {
                            pkName = ((DbColumnAttribute)attr).Name;
                            break;
                        }
                    }

                    bool found = false;
                    // Scans every foreign key group for a local column whose name equals the
                    // referenced key's column name.
                    foreach (List<KeyValuePair<string, DbForeignKeyAttribute>> fk in foreignKeys.Values) {
                    
                            foreach (KeyValuePair<string, DbForeignKeyAttribute> kvp in fk) {
                                if (kvp.Key == pkName) {
                                    found = true;
                                    break;
                                }
                            }
                            if (found) break;
                    }

                    if (!found) {
                        // The index is added to the caller's dictionary. For example, table orders
                        // with column customer gives the key "fki_orders_customer". Dictionary.Add
                        // throws if that key already exists.
                        indizes.Add("fki_" + tableName + "_" + dbColumn.Name, new List<string>() { dbColumn.Name });
                    }
                } else if (columns[dbColumn].PropertyType.BaseType == typeof(Enum)) {
                    builder.Append(GetColumnDefinition("Enum", dbColumn, pi) + ",");
                } else {
                    // Otherwise the CLR type name picks the storage class, for example "String"
                    // becomes TEXT.
                    builder.Append(GetColumnDefinition(pi.PropertyType.Name, dbColumn, pi) + ",");
                }
            }
            // The check is a plain text search over everything built so far, which catches an
            // AUTOINCREMENT column's inline key.
            if (!builder.ToString().Contains("PRIMARY KEY")) {  // allow "Autoincrement" to be the primary key...
                builder.Append(GetPrimaryKeyContraint(primaryKeyColumns) + ",");
            }
            // Constraints follow all column definitions: primary key first, then unique keys, then
            // foreign keys.
            foreach (string uqName in uniqueKeys.Keys) {
                builder.Append(GetUniqueKeyConstraint(uqName, uniqueKeys[uqName]) + ",");
            }
            foreach (string fkName in foreignKeys.Keys) {
                builder.Append(GetForeignKeyConstraint(fkName, foreignKeys[fkName]) + ",");
            }
            // Drops the comma after whichever part came last, whether that is a column or a
            // constraint.
            builder.Remove(builder.Length - 1, 1).Append(")");



            return builder.ToString();
        }
    }
}
