/*
 * Turns reflected column metadata into an Oracle CREATE TABLE statement.
 * GenerateCreateTableCommand walks each column, picks an Oracle type for it through
 * GetColumnDefinition, and then appends the primary key, unique and foreign key constraints built
 * by the other overrides. Column names are enquoted through Database. A property whose type is
 * another mapped class gets the column type of that class's primary key. Unless a foreign key
 * entry already names that key column, it also adds an index entry to the caller's indizes
 * dictionary, so the caller sees that change after the call. Generated and unique constraint names
 * are cut to 29 characters.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DbAccess.DbSpecific.Oracle
{
    public class DbMapping : DbMappingBase
    {
        private Random _random = new Random();

        #region Constructors

        /// <summary>
        /// The only constructor
        /// </summary>
        /// <param name="database"></param>
        public DbMapping(IDatabase database)
            : base(database)
        {
        }

        #endregion

        #region Private methods

        
        
        //uniqueKeyName is limited to 29 chars maximum
        protected override string GetUniqueKeyConstraint(string uniqueKeyName, List<string> columns)
        {
            // One UNIQUE constraint over all the columns, under the given name. An empty column
            // list leaves sql empty and the Remove below throws.
            string sql = string.Empty;

            foreach (string column in columns)
            {
                //if the uniquKeyName is too long
                if (uniqueKeyName.Length > 29)
                {
                    // A 35-character name keeps its first 29 characters. The check runs on every
                    // pass of the loop, but it only changes the name on the first pass.
                    uniqueKeyName = uniqueKeyName.Substring(0, 29);
                }

                //create the string
                sql += Database.Enquote(column) + ",";
            }

            //remove last comma
            sql = "CONSTRAINT " + uniqueKeyName + " UNIQUE(" + sql.Remove(sql.Length - 1, 1) + ")";
    
            return sql;
        }

        /// <summary>
        /// One PRIMARY KEY constraint over all the columns, under a fresh random name. An empty
        /// list throws on the Remove below.
        /// </summary>
        protected override string GetPrimaryKeyContraint(List<string> columns)
        {
            string sql = string.Empty;

            foreach (string column in columns)
            {
                sql += Database.Enquote(column) + ",";
            }

            // For two columns this gives CONSTRAINT pk_... PRIMARY KEY(a,b), with each name as
            // Enquote returns it. The trailing comma from the loop is removed first.
            sql = "CONSTRAINT " + GenerateConstraintString() + " PRIMARY KEY(" + sql.Remove(sql.Length - 1, 1) + ")";

            return sql;
        }

        //Limit length of constraints in Oracle to 29 chars - remove hyphens from guid
        private string GenerateConstraintString()
        {
            // Format "N" gives 32 hex digits with no hyphens, so the id starts at 3 + 32 = 35
            // characters.
            string id = "pk_" + Guid.NewGuid().ToString("N");

            // With 35 characters this branch is always taken, leaving "pk_" plus the first 26 hex
            // digits. Each call yields a new name.
            if (id.Length > 29)
            {
                id = id.Substring(0, 29);
            }

            return id;
        }

        /// <summary>
        /// Builds one FOREIGN KEY constraint from the given name, used as passed without enquoting
        /// or shortening, and from the entries' column names.
        /// </summary>
        protected override string GetForeignKeyConstraint(string fkeyName, List<KeyValuePair<string,DbForeignKeyAttribute>> columns)
        {
            string sql = string.Empty;
            string baseColumns = string.Empty;

            foreach (KeyValuePair<string, DbForeignKeyAttribute> prop in columns)
            {
                // The referenced table comes from the first entry; columns and base columns pair
                // up by position.
                sql += Database.Enquote(prop.Key) + ",";
                baseColumns += Database.Enquote(prop.Value.BaseColumn) + ",";
            }
            // An entry CustId referring to Customer.Id gives CONSTRAINT name FOREIGN KEY (CustId)
            // REFERENCES Customer(Id), with each name as Enquote returns it.
            sql = "CONSTRAINT " + fkeyName + " FOREIGN KEY (" + sql.Remove(sql.Length - 1, 1) + ") REFERENCES " + Database.Enquote(columns[0].Value.BaseTable) + "(" + baseColumns.Remove(baseColumns.Length - 1, 1) + ")";

            // The cascade option comes from the first entry. Oracle has no ON UPDATE clause, so
            // CascadeOnUpdate is not written.
            if (columns[0].Value.CascadeOnDelete)
            {
                sql += " ON DELETE CASCADE";
            }

            return sql;
        }
        

        /// <summary>
        /// Order of output: one definition per column, then a primary key constraint if the text so
        /// far lacks "PRIMARY KEY", then unique keys, then foreign keys, each followed by a comma.
        /// The last comma is then dropped.
        /// </summary>
        protected override string GenerateCreateTableCommand(Type type, string tableName, Dictionary<DbColumnAttribute, System.Reflection.PropertyInfo> columns, List<string> primaryKeyColumns,
            Dictionary<string, List<string>> indizes, Dictionary<string, List<string>> uniqueKeys, Dictionary<string, List<KeyValuePair<string, DbForeignKeyAttribute>>> foreignKeys)
        {
            var sql= new StringBuilder("CREATE TABLE " + Database.Enquote(tableName) + "(");
   
            foreach (DbColumnAttribute dbColumn in columns.Keys)
            {
                var pi = columns[dbColumn];
                //get the underlying type of the property
                Type propertyType = columns[dbColumn].PropertyType;

                //if nullable
                if (propertyType.Name.Equals("Nullable`1"))
                {
                    // Nullable value types map to the same column type as their underlying type.
                    if (propertyType.Equals(typeof(Nullable<DateTime>)))
                    {
                        sql.Append(GetColumnDefinition("DateTime", dbColumn, pi) + ",");
                    }
                    else if (propertyType.Equals(typeof(Nullable<Int32>)))
                    {
                        sql.Append(GetColumnDefinition("Int32", dbColumn, pi) + ",");
                    }
                    else if (propertyType.Equals(typeof(Nullable<Int64>)))
                    {
                        sql.Append(GetColumnDefinition("Int64", dbColumn, pi) + ",");
                    }
                    else if (propertyType.Equals(typeof(Nullable<UInt32>)))
                    {
                        sql.Append(GetColumnDefinition("UInt32", dbColumn, pi) + ",");
                    }
                    else if (propertyType.Equals(typeof(Nullable<UInt64>)))
                    {
                        sql.Append(GetColumnDefinition("UInt64", dbColumn, pi) + ",");
                    }
                    else if (propertyType.Equals(typeof(Nullable<Boolean>)))
                    {
                        sql.Append(GetColumnDefinition("Boolean", dbColumn, pi) + ",");
                    }
                    else if (propertyType.Equals(typeof(Nullable<Single>)))
                    {
                        sql.Append(GetColumnDefinition("Single", dbColumn, pi) + ",");
                    }
                    else if (propertyType.Equals(typeof(Nullable<Double>)))
                    {
                        sql.Append(GetColumnDefinition("Double", dbColumn, pi) + ",");
                    }
                    else if (propertyType.Equals(typeof(Nullable<Decimal>)))
                    {
                        sql.Append(GetColumnDefinition("Decimal", dbColumn, pi) + ",");
                    }
                    else if (propertyType.Equals(typeof(Nullable<TimeSpan>)))
                    {
                        sql.Append(GetColumnDefinition("TimeSpan", dbColumn, pi) + ",");
                    }
                    else
                    {
                        // Any other Nullable<T>, for example one over an enum, is passed through
                        // GetColumnTypeName to get its type key.
                        sql.Append(GetColumnDefinition(GetColumnTypeName(propertyType), dbColumn, pi) + ",");
                    }
                }
                else if (IsDbMapping(propertyType))
                {
                    // The "DbMappingKey" key makes GetColumnDefinition use the type of the
                    // referenced class's primary key.
                    sql.Append(GetColumnDefinition("DbMappingKey", dbColumn, pi) + ",");

                    System.Reflection.PropertyInfo subTypePrimaryKeyProp = null;

                    // Non-public instance properties are searched too. The first property carrying
                    // DbPrimaryKeyAttribute wins: the inner break leaves the attribute loop and
                    // the outer break stops the property scan.
                    foreach (System.Reflection.PropertyInfo subTypeProp in propertyType.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                    {
                        foreach (Attribute attrib in Attribute.GetCustomAttributes(subTypeProp))
                        {
                            if (attrib is DbPrimaryKeyAttribute)
                            {
                                subTypePrimaryKeyProp = subTypeProp;
                                break;
                            }
                        }
                        if (subTypePrimaryKeyProp != null)
                        {
                            break;
                        }
                    }

                    string subTypeColumnName = null;

                    // Attribute.GetCustomAttributes throws ArgumentNullException if no primary key
                    // property was found above.
                    foreach (Attribute attrib in Attribute.GetCustomAttributes(subTypePrimaryKeyProp))
                    {
                        if (attrib is DbColumnAttribute)
                        {
                            // This stays null if the key property has no DbColumnAttribute.
                            subTypeColumnName = ((DbColumnAttribute)attrib).Name;
                            break;
                        }
                    }

                    bool foreignKeyAlreadySet = false;

                    // Compares the referenced key's column name with every column of every foreign
                    // key entry, and stops at the first match.
                    foreach (var attrib in foreignKeys.Values)
                    {
                        foreach (var item in attrib)
                        {
                            if (item.Key == subTypeColumnName)
                            {
                                foreignKeyAlreadySet= true;
                                break;
                            }
                        }
                        if (foreignKeyAlreadySet)
                        {
                            break;
                        }
                    }

                    //Create index for navigation property
                    if (!foreignKeyAlreadySet)
                    {
                        // For table Order and column CustomerId the key is "fki_Order_CustomerId".
                        // Dictionary.Add throws if that key is already present.
                        indizes.Add("fki_" + tableName + "_" + dbColumn.Name, new List<string>() { dbColumn.Name });
                    }
                }

                else if (columns[dbColumn].PropertyType.BaseType == typeof(Enum))
                {
                    sql.Append(GetColumnDefinition("Enum", dbColumn, pi) + ",");
                }
                else
                {
                    // Here the key is the CLR type name, for example "String" or "Byte[]". A name
                    // with no case in GetColumnDefinition throws NotImplementedException.
                    sql.Append(GetColumnDefinition(pi.PropertyType.Name, dbColumn, pi) + ",");
                }
            }

            //if no primary key given, make default constraint
            if ((!sql.ToString().Contains("PRIMARY KEY")))
            {
                sql.Append(GetPrimaryKeyContraint(primaryKeyColumns) + ",");
            }

            //Set Unique Keys
            foreach (string uniqueKey in uniqueKeys.Keys)
            {
                sql.Append(GetUniqueKeyConstraint(uniqueKey, uniqueKeys[uniqueKey]) + ",");
            }

            foreach (string foreignKey in foreignKeys.Keys)
            {
                sql.Append(GetForeignKeyConstraint(foreignKey, foreignKeys[foreignKey]) + ",");
            }

            //Remove last comma, insert closing parenthesis, setting of table space
            sql.Remove(sql.Length - 1, 1).Append(") INITRANS 5 ");

            return sql.ToString();
        }

        /// <summary>
        /// Returns the enquoted column name, the Oracle type chosen by typeName, and NOT NULL when
        /// the attribute disallows nulls.
        /// </summary>
        protected override string GetColumnDefinition(string typeName, DbColumnAttribute dbColumn, System.Reflection.PropertyInfo pi)
        {
            string sql = Database.Enquote(dbColumn.Name) + " ";

            switch (typeName)
            {
                //for Enum
                case "Enum":
                    sql +="NUMBER";
                    break;
                case "String":
                    if (dbColumn.Length == 0)
                    {
                        // A length of 0 counts as unset. The default of 64 is written back into
                        // the attribute itself, so later readers of dbColumn.Length see 64.
                        dbColumn.Length = 64;
                    }
                    // A length of 100 gives VARCHAR2(100). Any length above 256, such as 300,
                    // gives CLOB.
                    if (dbColumn.Length <= 256)
                    {
                        sql += "VARCHAR2(" + dbColumn.Length + ")";
                    }
                    else if (dbColumn.Length <= 65536)
                    {
                        sql += "CLOB";
                    }
                    else
                    {
                        sql += "CLOB";
                    }

                    break;
                    
                // The largest value of either type, 2147483647 or 4294967295, has 10 digits, which
                // NUMBER(10,0) holds.
                case "Int32":
                    sql += "NUMBER(10,0)";
                    break;
                case "UInt32":
                    sql += "NUMBER(10,0)";
                    break;
                // Int64.MaxValue, 9223372036854775807, has 19 digits.
                case "Int64":
                    sql += "NUMBER(19,0)";
                    break;
                case "UInt64":
                    sql += "NUMBER(19,0)";
                    break;
                case "Boolean":
                    // Stored as a single digit, 0 or 1.
                    sql += "NUMBER(1,0)";
                    break;
                case "Single":
                case "Double":
                    sql += "FLOAT";
                    break;
                case "Decimal":
                    // Keeps 24 significant digits, two of them after the decimal point.
                    sql += "DECIMAL(24,2)";
                    break;
                case "DateTime":
                    sql += "TIMESTAMP";
                    break;
                case "TimeSpan":
                    // TimeSpan uses the same 19-digit integer column as Int64.
                    sql += "NUMBER(19,0)";
                    break;
                case "Byte[]":
                    sql += "BLOB";
                    break;
                //DbMapping type 
                case "DbMappingKey":
                    // Recurses with the referenced key's type name, so an Int32 key gives
                    // NUMBER(10,0). The recursive call already adds NOT NULL, so this case returns
                    // at once to avoid adding it twice.
                    var propType = GetPrimaryKeyProperty(pi.PropertyType);
                    string realType = propType.PropertyType.Name;
                    return GetColumnDefinition(realType, dbColumn, pi);
                default:
                    // The message shows the property's type name when pi is given, and the type
                    // key otherwise.
                    throw new NotImplementedException("The type '" + ((pi == null) ? typeName : pi.PropertyType.Name) + "' is not implemented for the chosen IDatabase implementation.");
            }

            //set not null if not allowd by attribute
            if (!dbColumn.AllowDbNull)
            {
                // The spaces around NOT NULL let the caller append a comma directly.
                sql += " NOT NULL ";
            }

            return sql;
        }
        
        #endregion
    }
}
