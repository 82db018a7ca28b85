using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DbAccess.Structures;

namespace DbAccess
{
    /// <summary>
    /// Generic class-to-table mapping on one database. Classes carry DbTableAttribute, their
    /// properties DbColumnAttribute, DbPrimaryKeyAttribute and DbForeignKeyAttribute. The engines
    /// override the column types and constraint syntax of their SQL dialect.
    /// </summary>
    public abstract class DbMappingBase : IDbMapping
    {
        protected DbMappingBase(IDatabase database)
        {
            Database = database;
        }

        protected IDatabase Database { get; }

        #region table names
        private readonly Dictionary<Type, string> _tableNames = new Dictionary<Type, string>();

        public bool IsDbMapping(Type type)
        {
            return GetTableAttribute(type) != null;
        }

        protected DbTableAttribute GetTableAttribute(Type type)
        {
            return (DbTableAttribute)Attribute.GetCustomAttribute(type, typeof(DbTableAttribute));
        }

        public void SetTableName<T>(string tableName)
        {
            _tableNames[typeof(T)] = tableName;
        }

        public string GetTableName<T>()
        {
            return GetTableName(typeof(T));
        }

        /// <summary>
        /// A name set by SetTableName, else the table attribute's Name, else the class name.
        /// </summary>
        public string GetTableName(Type type)
        {
            if (_tableNames.TryGetValue(type, out string name)) return name;
            var table = GetTableAttribute(type);
            return string.IsNullOrEmpty(table?.Name) ? type.Name : table.Name;
        }

        /// <summary>
        /// The name statements use for the table; SQL Server puts it in the dbo schema.
        /// </summary>
        protected virtual string GetFullTableName(Type type)
        {
            return GetTableName(type);
        }

        public string GetEnquotedTableName(Type type)
        {
            return Database.Enquote(GetFullTableName(type));
        }

        public string GetEnquotedTableName(object entity)
        {
            return GetEnquotedTableName(entity.GetType());
        }

        public string GetTableDescription<T>()
        {
            return GetTableAttribute(typeof(T))?.Description;
        }

        /// <summary>
        /// The property marked with DbPrimaryKeyAttribute, or null.
        /// </summary>
        protected PropertyInfo GetPrimaryKeyProperty(Type type)
        {
            return type.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(pi => Attribute.IsDefined(pi, typeof(DbPrimaryKeyAttribute)));
        }
        #endregion

        #region create table
        /// <summary>
        /// Column definition in standard SQL for a type name: a CLR type name, "Enum", or
        /// "DbMappingKey" for a reference to a mapped class, typed like that class's primary key.
        /// </summary>
        protected virtual string GetColumnDefinition(string typeName, DbColumnAttribute dbColumn, PropertyInfo pi)
        {
            string type;
            switch (typeName)
            {
                case "String": type = dbColumn.Length > 0 && dbColumn.Length <= 4000 ? "VARCHAR(" + dbColumn.Length + ")" : dbColumn.Length > 4000 ? "TEXT" : "VARCHAR(64)"; break;
                case "Enum":
                case "Int32":
                case "UInt32": type = "INTEGER"; break;
                case "TimeSpan":
                case "Int64":
                case "UInt64": type = "BIGINT"; break;
                case "Boolean": type = "SMALLINT"; break;
                case "Float":
                case "Single":
                case "Double": type = "DOUBLE PRECISION"; break;
                case "Decimal": type = "DECIMAL(20,2)"; break;
                case "DateTime": type = "TIMESTAMP"; break;
                case "Byte[]": type = "BLOB"; break;
                case "DbMappingKey":
                    return GetColumnDefinition(GetPrimaryKeyProperty(pi.PropertyType).PropertyType.Name, dbColumn, pi);
                default:
                    throw new NotImplementedException("The type '" + (pi == null ? typeName : pi.PropertyType.Name) + "' is not implemented for the chosen IDatabase implementation.");
            }
            return Database.Enquote(dbColumn.Name) + " " + type + (dbColumn.AllowDbNull ? "" : " NOT NULL");
        }

        /// <summary>
        /// The type name GetColumnDefinition is asked for: nullable types by their underlying type,
        /// mapped classes as DbMappingKey, enums as Enum.
        /// </summary>
        protected string GetColumnTypeName(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (IsDbMapping(type)) return "DbMappingKey";
            if (type.IsEnum) return "Enum";
            return type.Name;
        }

        /// <summary>
        /// CREATE TABLE with the columns, then the primary, unique and foreign key constraints.
        /// Indexes are made by the caller after this statement has run.
        /// </summary>
        protected virtual string GenerateCreateTableCommand(Type type, string tableName, Dictionary<DbColumnAttribute, PropertyInfo> columns,
            List<string> primaryKeyColumns, Dictionary<string, List<string>> indizes, Dictionary<string, List<string>> uniqueKeys,
            Dictionary<string, List<KeyValuePair<string, DbForeignKeyAttribute>>> foreignKeys)
        {
            var parts = columns.Select(column => GetColumnDefinition(GetColumnTypeName(column.Value.PropertyType), column.Key, column.Value)).ToList();
            if (primaryKeyColumns.Count > 0) parts.Add(GetPrimaryKeyContraint(primaryKeyColumns));
            parts.AddRange(uniqueKeys.Select(uq => GetUniqueKeyConstraint(uq.Key, uq.Value)));
            parts.AddRange(foreignKeys.Select(fk => GetForeignKeyConstraint(fk.Key, fk.Value)));
            return "CREATE TABLE " + Database.Enquote(tableName) + " (" + string.Join(",", parts) + ")";
        }

        protected virtual string GetPrimaryKeyContraint(List<string> columns)
        {
            return "PRIMARY KEY (" + string.Join(",", columns.Select(Database.Enquote)) + ")";
        }

        protected virtual string GetUniqueKeyConstraint(string uniqueKeyName, List<string> columns)
        {
            return "CONSTRAINT " + Database.Enquote(uniqueKeyName) + " UNIQUE (" + string.Join(",", columns.Select(Database.Enquote)) + ")";
        }

        /// <summary>
        /// The referenced table and the cascade flags come from the first entry; columns and base
        /// columns pair up by position.
        /// </summary>
        protected virtual string GetForeignKeyConstraint(string fkeyName, List<KeyValuePair<string, DbForeignKeyAttribute>> columns)
        {
            var first = columns[0].Value;
            return "CONSTRAINT " + Database.Enquote(fkeyName) + " FOREIGN KEY (" + string.Join(",", columns.Select(c => Database.Enquote(c.Key))) + ") REFERENCES " +
                   Database.Enquote(first.BaseTable) + " (" + string.Join(",", columns.Select(c => Database.Enquote(c.Value.BaseColumn))) + ")" +
                   (first.CascadeOnDelete ? " ON DELETE CASCADE" : "") + (first.CascadeOnUpdate ? " ON UPDATE CASCADE" : "");
        }

        /// <summary>
        /// ALTER TABLE ... ADD COLUMN; afterColumn is a MySQL placement and is not used here.
        /// </summary>
        public virtual void AddColumn(string table, string typeName, DbColumnAttribute dbColumn, PropertyInfo pi, string afterColumn = null, string defaultValue = null, string additionalFlags = null)
        {
            Database.ExecuteNonQuery("ALTER TABLE " + Database.Enquote(table) + " ADD COLUMN " + GetColumnDefinition(typeName, dbColumn, pi) +
                                     (defaultValue == null ? "" : " DEFAULT " + defaultValue) + (additionalFlags == null ? "" : " " + additionalFlags));
        }
        #endregion

        #region object mapping
        public List<string> SqlQueries { get; set; } = new List<string>();

        public string GetColumnName<T>(string propertyName) { throw new NotImplementedException(); }
        public void CreateTableIfNotExists<T>() { throw new NotImplementedException(); }
        public string GetCreateTableSqlStatement(Type T) { throw new NotImplementedException(); }
        public string GetIndicesValuePair(Type T) { throw new NotImplementedException(); }
        public string GetColumnDefinitionFromColumnInfo(DbColumnInfo columnInfo) { throw new NotImplementedException(); }
        public void DropTableIfExists<T>() { throw new NotImplementedException(); }
        public List<T> Load<T>() where T : new() { throw new NotImplementedException(); }
        public List<T> LoadSorted<T>(string orderColumns) where T : new() { throw new NotImplementedException(); }
        public List<T> Load<T>(string filter, bool ignoreLazyLoad = false) where T : new() { throw new NotImplementedException(); }
        public List<T> LoadSorted<T>(string filter, string orderColumns) where T : new() { throw new NotImplementedException(); }
        public T Load<T>(object id) where T : new() { throw new NotImplementedException(); }
        public void Save(object obj) { throw new NotImplementedException(); }
        public void CreateSqlQueries(object obj) { throw new NotImplementedException(); }
        public void CreateSqlQueries(Type type, System.Collections.IEnumerable objects) { throw new NotImplementedException(); }
        public void CallExecuteNonQuery(string sql) { throw new NotImplementedException(); }
        public void Save(Type type, System.Collections.IEnumerable objects) { throw new NotImplementedException(); }
        public void Delete<T>(string filter) { throw new NotImplementedException(); }
        public void Delete(object obj) { throw new NotImplementedException(); }
        public void DeleteTemplate(object obj) { throw new NotImplementedException(); }
        public bool ExistsValue(Type type, string filter) { throw new NotImplementedException(); }
        #endregion
    }
}
