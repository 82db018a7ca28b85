/*
 * Declares a mapping between .NET types and database tables. It covers table and column naming,
 * creating and dropping tables, loading typed lists, and saving, deleting and existence checks for
 * objects. Generic members take the type as T, while the others take a Type or an entity instance.
 */
using System;
using System.Collections.Generic;
using DbAccess.Structures;

namespace DbAccess
{
    public interface IDbMapping
    {
        bool IsDbMapping(Type type);
        void SetTableName<T>(string tableName);
        string GetTableName<T>();
        string GetTableName(Type type);
        string GetEnquotedTableName(Type type);
        string GetEnquotedTableName(object entity);
        string GetTableDescription<T>();

        string GetColumnName<T>(string propertyName);
        void CreateTableIfNotExists<T>();
        string GetCreateTableSqlStatement(Type T);
        string GetIndicesValuePair(Type T);
        string GetColumnDefinitionFromColumnInfo(DbColumnInfo columnInfo);
        void DropTableIfExists<T>();

        /// <summary>
        /// The new() constraint requires every loaded type to have a public parameterless
        /// constructor.
        /// </summary>
        List<T> Load<T>() where T : new();
        List<T> LoadSorted<T>(string orderColumns) where T : new();
        List<T> Load<T>(string filter, bool ignoreLazyLoad = false) where T : new();
        List<T> LoadSorted<T>(string filter, string orderColumns) where T : new();
        /// <summary>
        /// A string argument binds to the filter overload rather than this one, because string to
        /// string beats string to object; other id values bind here.
        /// </summary>
        T Load<T>(object id) where T : new();

        void Save(object obj);
        void CreateSqlQueries(object obj);
        void CreateSqlQueries(Type type, System.Collections.IEnumerable objects);
        List<string> SqlQueries { get; set; }
        void CallExecuteNonQuery(string sql);

        void Save(Type type, System.Collections.IEnumerable objects);

        void Delete<T>(string filter);
        void Delete(object obj);

        void DeleteTemplate(object obj);

        bool ExistsValue(Type type, string filter);

        void AddColumn(string table, string typeName, DbColumnAttribute dbColumn,
            System.Reflection.PropertyInfo pi, string afterColumn = null , string defaultValue = null, string additionalFlags=null);

    }
}
