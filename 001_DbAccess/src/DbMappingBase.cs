using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DbAccess.Structures;

namespace DbAccess
{
    /// <summary>
    /// Generic class-to-table mapping on one database. Classes carry DbTableAttribute, their
    /// properties DbColumnAttribute, DbPrimaryKeyAttribute, DbForeignKeyAttribute, DbIndexAttribute
    /// and DbUniqueKeyAttribute. The engines override the column types and constraint syntax of
    /// their SQL dialect.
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

        /// <summary>
        /// A statement built for an object: its parameters, and the object whose auto-increment key
        /// is read back after the insert.
        /// </summary>
        private class MappingQuery
        {
            public string Sql;
            public DbParameter[] Parameters;
            public object NewEntity;
            public PropertyInfo KeyProperty;
        }

        // The statements CreateSqlQueries collected, with their parameters, until they are run.
        private readonly List<MappingQuery> _pendingQueries = new List<MappingQuery>();

        private DatabaseBase Db { get { return (DatabaseBase)Database; } }

        private static DbColumnAttribute GetColumnAttribute(PropertyInfo pi)
        {
            return (DbColumnAttribute)Attribute.GetCustomAttribute(pi, typeof(DbColumnAttribute));
        }

        /// <summary>
        /// The properties carrying DbColumnAttribute, in declaration order.
        /// </summary>
        private static Dictionary<DbColumnAttribute, PropertyInfo> GetColumns(Type type)
        {
            var columns = new Dictionary<DbColumnAttribute, PropertyInfo>();
            foreach (var pi in type.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
            {
                var column = GetColumnAttribute(pi);
                if (column != null) columns.Add(column, pi);
            }
            return columns;
        }

        public string GetColumnName<T>(string propertyName)
        {
            var pi = typeof(T).GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            return GetColumnAttribute(pi)?.Name;
        }

        private static void AddToGroup(Dictionary<string, List<string>> groups, string name, string column)
        {
            if (!groups.TryGetValue(name, out List<string> columns)) groups[name] = columns = new List<string>();
            columns.Add(column);
        }

        /// <summary>
        /// Gathers the keys from the attributes and lets GenerateCreateTableCommand build the
        /// statement; a property of a mapped class is a foreign key to that class's primary key.
        /// indizes receives the indexes, including those GenerateCreateTableCommand adds.
        /// </summary>
        private string GetCreateTableStatement(Type type, Dictionary<string, List<string>> indizes)
        {
            string tableName = GetTableName(type);
            var columns = GetColumns(type);
            var primaryKeyColumns = new List<string>();
            var uniqueKeys = new Dictionary<string, List<string>>();
            var foreignKeys = new Dictionary<string, List<KeyValuePair<string, DbForeignKeyAttribute>>>();
            foreach (var column in columns)
            {
                var pi = column.Value;
                if (Attribute.IsDefined(pi, typeof(DbPrimaryKeyAttribute))) primaryKeyColumns.Add(column.Key.Name);
                foreach (DbIndexAttribute index in Attribute.GetCustomAttributes(pi, typeof(DbIndexAttribute))) AddToGroup(indizes, index.Name, column.Key.Name);
                foreach (DbUniqueKeyAttribute uniqueKey in Attribute.GetCustomAttributes(pi, typeof(DbUniqueKeyAttribute))) AddToGroup(uniqueKeys, uniqueKey.Name, column.Key.Name);
                var foreignKey = (DbForeignKeyAttribute)Attribute.GetCustomAttribute(pi, typeof(DbForeignKeyAttribute));
                if (foreignKey == null && IsDbMapping(pi.PropertyType))
                    foreignKey = new DbForeignKeyAttribute(GetTableName(pi.PropertyType), GetColumnAttribute(GetPrimaryKeyProperty(pi.PropertyType)).Name);
                if (foreignKey != null)
                    foreignKeys.Add("fk_" + tableName + "_" + column.Key.Name, new List<KeyValuePair<string, DbForeignKeyAttribute>> { new KeyValuePair<string, DbForeignKeyAttribute>(column.Key.Name, foreignKey) });
            }
            return GenerateCreateTableCommand(type, tableName, columns, primaryKeyColumns, indizes, uniqueKeys, foreignKeys);
        }

        public string GetCreateTableSqlStatement(Type T)
        {
            return GetCreateTableStatement(T, new Dictionary<string, List<string>>());
        }

        /// <summary>
        /// The indexes the table gets, as "name (columns)" pairs separated by commas.
        /// </summary>
        public string GetIndicesValuePair(Type T)
        {
            var indizes = new Dictionary<string, List<string>>();
            GetCreateTableStatement(T, indizes);
            return string.Join(", ", indizes.Select(index => Database.Enquote(index.Key) + " (" + string.Join(",", index.Value.Select(Database.Enquote)) + ")"));
        }

        /// <summary>
        /// Creates the table, then its indexes.
        /// </summary>
        public void CreateTableIfNotExists<T>()
        {
            if (Database.TableExists(GetTableName<T>())) return;
            var indizes = new Dictionary<string, List<string>>();
            Database.ExecuteNonQuery(GetCreateTableStatement(typeof(T), indizes));
            foreach (var index in indizes) Database.CreateIndex(GetFullTableName(typeof(T)), index.Key, index.Value);
        }

        public void DropTableIfExists<T>()
        {
            Database.DropTableIfExists(GetTableName<T>());
        }

        /// <summary>
        /// The engine's definition of a column read from a table (name, type, NULL, AUTO_INCREMENT),
        /// followed by its default value. The type is the column's own OriginalType (with its length
        /// and scale) where one was read, else the engine's type for DbColumnInfo.Type.
        /// </summary>
        public string GetColumnDefinitionFromColumnInfo(DbColumnInfo columnInfo)
        {
            string typeName;
            switch (columnInfo.Type)
            {
                case DbColumnTypes.DbInt: typeName = columnInfo.IsUnsigned ? "UInt32" : "Int32"; break;
                case DbColumnTypes.DbBigInt: typeName = columnInfo.IsUnsigned ? "UInt64" : "Int64"; break;
                case DbColumnTypes.DbBool: typeName = "Boolean"; break;
                case DbColumnTypes.DbNumeric: typeName = "Decimal"; break;
                case DbColumnTypes.DbDate:
                case DbColumnTypes.DbDateTime:
                case DbColumnTypes.DbTimeStamp: typeName = "DateTime"; break;
                case DbColumnTypes.DbTime: typeName = "TimeSpan"; break;
                case DbColumnTypes.DbBinary: typeName = "Byte[]"; break;
                default: typeName = "String"; break;
            }
            var dbColumn = new DbColumnAttribute(columnInfo.Name) { Length = columnInfo.MaxLength, AllowDbNull = columnInfo.AllowDBNull, AutoIncrement = columnInfo.AutoIncrement };
            string definition = GetColumnDefinition(typeName, dbColumn, null);
            if (!string.IsNullOrEmpty(columnInfo.OriginalType))
                definition = Database.Enquote(columnInfo.Name) + " " + columnInfo.OriginalType + definition.Substring(GetColumnDefinition(typeName, new DbColumnAttribute(columnInfo.Name) { Length = columnInfo.MaxLength }, null).Length);
            return definition + (columnInfo.HasDefaultValue ? " DEFAULT " + columnInfo.DefaultValue : "");
        }

        /// <summary>
        /// A value read from the database in the type of the property: nullable types by their
        /// underlying type, enums from their number, TimeSpans from their ticks.
        /// </summary>
        private static object ToPropertyValue(object value, Type type)
        {
            if (value == null || value is DBNull) return null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (type == typeof(TimeSpan)) return new TimeSpan(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value a property writes: a mapped object by its key, an enum by its number.
        /// </summary>
        private object ToDbValue(PropertyInfo pi, object obj)
        {
            object value = pi.GetValue(obj);
            if (value == null) return null;
            if (IsDbMapping(value.GetType())) return GetPrimaryKeyProperty(value.GetType()).GetValue(value);
            if (value is Enum) return Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            return value;
        }

        /// <summary>
        /// "key column = placeholder", the key bound as a parameter on the database's command.
        /// </summary>
        private string GetKeyFilter(Type type, object key)
        {
            return Database.Enquote(GetColumnAttribute(GetPrimaryKeyProperty(type)).Name) + "=" + Db.GetParameterString(key);
        }

        public List<T> Load<T>() where T : new()
        {
            return LoadSorted<T>(null, null);
        }

        public List<T> LoadSorted<T>(string orderColumns) where T : new()
        {
            return LoadSorted<T>(null, orderColumns);
        }

        public List<T> Load<T>(string filter, bool ignoreLazyLoad = false) where T : new()
        {
            return Load(typeof(T), filter, null, !ignoreLazyLoad, new Dictionary<Tuple<Type, object>, object>()).Cast<T>().ToList();
        }

        public List<T> LoadSorted<T>(string filter, string orderColumns) where T : new()
        {
            return Load(typeof(T), filter, orderColumns, true, new Dictionary<Tuple<Type, object>, object>()).Cast<T>().ToList();
        }

        /// <summary>
        /// The object with that key, or null.
        /// </summary>
        public T Load<T>(object id) where T : new()
        {
            return Load(typeof(T), GetKeyFilter(typeof(T), id), null, true, new Dictionary<Tuple<Type, object>, object>()).Cast<T>().FirstOrDefault();
        }

        /// <summary>
        /// Reads the rows (filter and orderColumns are SQL), then fills the properties of mapped
        /// classes through their keys: lazily an object holding only its key, else the object
        /// loaded from its table. loaded holds the objects of this call by type and key.
        /// </summary>
        private List<object> Load(Type type, string filter, string orderColumns, bool lazy, Dictionary<Tuple<Type, object>, object> loaded)
        {
            var columns = GetColumns(type).ToList();
            string sql = "SELECT " + string.Join(",", columns.Select(column => Database.Enquote(column.Key.Name))) + " FROM " + GetEnquotedTableName(type) +
                         (string.IsNullOrEmpty(filter) ? "" : " WHERE " + filter) + (string.IsNullOrEmpty(orderColumns) ? "" : " ORDER BY " + orderColumns);
            var rows = new List<object[]>();
            try
            {
                using (IDataReader reader = Database.ExecuteReader(sql))
                {
                    while (reader.Read())
                    {
                        var row = new object[columns.Count];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            finally
            {
                Database.ClearComplexCommandTextInDatabaseBase();
            }

            var keyProperty = GetPrimaryKeyProperty(type);
            var objects = new List<object>();
            foreach (var row in rows)
            {
                object obj = Activator.CreateInstance(type, true);
                for (int i = 0; i < columns.Count; i++)
                {
                    if (!IsDbMapping(columns[i].Value.PropertyType)) columns[i].Value.SetValue(obj, ToPropertyValue(row[i], columns[i].Value.PropertyType));
                }
                if (keyProperty != null) loaded[Tuple.Create(type, keyProperty.GetValue(obj))] = obj;
                objects.Add(obj);
            }
            // The referenced objects are read once the reader is closed.
            for (int r = 0; r < rows.Count; r++)
            {
                for (int i = 0; i < columns.Count; i++)
                {
                    if (IsDbMapping(columns[i].Value.PropertyType) && !(rows[r][i] is DBNull))
                        columns[i].Value.SetValue(objects[r], GetReference(columns[i].Value.PropertyType, rows[r][i], lazy, loaded));
                }
            }
            return objects;
        }

        private object GetReference(Type type, object key, bool lazy, Dictionary<Tuple<Type, object>, object> loaded)
        {
            var keyProperty = GetPrimaryKeyProperty(type);
            key = ToPropertyValue(key, keyProperty.PropertyType);
            if (loaded.TryGetValue(Tuple.Create(type, key), out object obj)) return obj;
            if (!lazy) return Load(type, GetKeyFilter(type, key), null, false, loaded).FirstOrDefault();
            obj = Activator.CreateInstance(type, true);
            keyProperty.SetValue(obj, key);
            return loaded[Tuple.Create(type, key)] = obj;
        }

        /// <summary>
        /// INSERT for an object without a key or whose key is not in the table yet (an unset
        /// auto-increment key is left to the database), else UPDATE by the key. The values stay
        /// bound on the database's command.
        /// </summary>
        private MappingQuery CreateSqlQuery(Type type, object obj)
        {
            var keyProperty = GetPrimaryKeyProperty(type);
            object key = keyProperty?.GetValue(obj);
            bool newKey = keyProperty != null && GetColumnAttribute(keyProperty).AutoIncrement &&
                          (key == null || key.Equals(Activator.CreateInstance(key.GetType())));
            bool insert = keyProperty == null || newKey || !ExistsKey(type, key);
            var values = new DbColumnValues();
            foreach (var column in GetColumns(type))
            {
                if (column.Value != keyProperty || insert && !newKey) values[column.Key.Name] = ToDbValue(column.Value, obj);
            }
            string sql = insert
                ? Database.GetInsertIntoQuery(GetFullTableName(type), values)
                : Database.GetUpdateQuery(GetFullTableName(type), values, null) + " WHERE " + GetKeyFilter(type, key);
            return new MappingQuery { Sql = sql, NewEntity = newKey ? obj : null, KeyProperty = keyProperty };
        }

        private bool ExistsKey(Type type, object key)
        {
            return ExistsValue(type, GetKeyFilter(type, key));
        }

        /// <summary>
        /// Runs a statement with the values bound for it; a statement that fails is kept in the
        /// database's SqlQueryList. An auto-increment key is read back into the new object.
        /// </summary>
        private void Execute(MappingQuery query)
        {
            Db.ExecuteRowStatement(query.Sql);
            if (query.NewEntity != null) query.KeyProperty.SetValue(query.NewEntity, ToPropertyValue(Database.GetLastInsertId(), query.KeyProperty.PropertyType));
        }

        public void Save(object obj)
        {
            Save(obj.GetType(), new[] { obj });
        }

        public void Save(Type type, System.Collections.IEnumerable objects)
        {
            foreach (object obj in objects) Execute(CreateSqlQuery(type, obj));
        }

        public void CreateSqlQueries(object obj)
        {
            CreateSqlQueries(obj.GetType(), new[] { obj });
        }

        /// <summary>
        /// Adds the INSERT or UPDATE of each object to SqlQueries; its values are kept for
        /// CallExecuteNonQuery.
        /// </summary>
        public void CreateSqlQueries(Type type, System.Collections.IEnumerable objects)
        {
            foreach (object obj in objects)
            {
                var query = CreateSqlQuery(type, obj);
                query.Parameters = Db.Parameters.Cast<DbParameter>().ToArray();
                Database.ClearComplexCommandTextInDatabaseBase();
                SqlQueries.Add(query.Sql);
                _pendingQueries.Add(query);
            }
        }

        /// <summary>
        /// Runs one statement; one from CreateSqlQueries gets its values bound again.
        /// </summary>
        public void CallExecuteNonQuery(string sql)
        {
            var query = _pendingQueries.FirstOrDefault(pending => pending.Sql == sql) ?? new MappingQuery { Sql = sql, Parameters = new DbParameter[0] };
            _pendingQueries.Remove(query);
            foreach (var parameter in query.Parameters) Db.Parameters.Add(parameter);
            Execute(query);
        }

        public void Delete<T>(string filter)
        {
            Database.Delete(GetFullTableName(typeof(T)), filter);
        }

        /// <summary>
        /// Deletes the row with the object's key.
        /// </summary>
        public void Delete(object obj)
        {
            var keyProperty = GetPrimaryKeyProperty(obj.GetType());
            var values = new DbColumnValues();
            values[GetColumnAttribute(keyProperty).Name] = keyProperty.GetValue(obj);
            Database.Delete(GetFullTableName(obj.GetType()), values);
        }

        /// <summary>
        /// Deletes the rows that equal the object in every column but the key (NULL matches NULL).
        /// </summary>
        public void DeleteTemplate(object obj)
        {
            var keyProperty = GetPrimaryKeyProperty(obj.GetType());
            var values = new DbColumnValues();
            foreach (var column in GetColumns(obj.GetType()))
            {
                if (column.Value != keyProperty) values[column.Key.Name] = ToDbValue(column.Value, obj);
            }
            Database.Delete(GetFullTableName(obj.GetType()), values);
        }

        /// <summary>
        /// True when a row matches the filter (SQL; empty for any row).
        /// </summary>
        public bool ExistsValue(Type type, string filter)
        {
            try
            {
                return Convert.ToInt64(Database.ExecuteScalar("SELECT COUNT(*) FROM " + GetEnquotedTableName(type) + (string.IsNullOrEmpty(filter) ? "" : " WHERE " + filter))) > 0;
            }
            finally
            {
                Database.ClearComplexCommandTextInDatabaseBase();
            }
        }
        #endregion
    }
}
