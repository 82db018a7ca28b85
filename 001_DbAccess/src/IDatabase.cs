using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using AV.Log;
using DbAccess.Structures;

namespace DbAccess
{
    /// <summary>
    /// Central database contract; every connection, command, transaction and DDL helper goes
    /// through it. Callers own the instance and must dispose it, and holders can listen to Disposed
    /// to drop their reference.
    /// </summary>
    public interface IDatabase : IDatabaseViewPart, IDisposable
    {
        /// <summary>
        /// called if database is disposed
        /// </summary>
        event EventHandler Disposed;

        /// <summary>
        /// Object-to-table mapping that works against this same database instance.
        /// </summary>
        IDbMapping DbMapping { get; }
        IDbConnection Connection { get; }
        DbConfig DbConfig { get; }
        string ConnectionString  { get; }
        /// <summary>
        /// The quote characters are engine-specific, so build identifiers through Enquote rather
        /// than hard-coding a quote character.
        /// </summary>
        char QuoteStart { get; }
        char QuoteEnd { get; }
        bool IsOpen { get; }

        /// <summary>
        /// Liefert eine bereits bestehende Datenbankverbindung
        /// </summary>
        IDbConnection GetDbConnection();

        /// <summary>
        /// Erstellt einen leeren DbCommand
        /// </summary>
        IDbCommand GetDbCommand();

        /// <summary>
        /// Erstellt einen DbAdapter
        /// </summary>
        IDbDataAdapter GetDbAdapter();

        /// <summary>
        /// Eröffnet eine Datenbankverbindung
        /// </summary>
        void Open();

        /// <summary>
        /// Schließt die eröffnete Datenbankverbindung
        /// </summary>
        void Close();

        /// <summary>
        /// Cancels the current database operation abruptly by calling IDbCommand.Cancel()
        /// </summary>
        void CancelCommand();

        /// <summary>
        /// Callers that pass no level get Serializable, the strictest isolation. Match each
        /// BeginTransaction with CommitTransaction or RollbackTransaction, and use HasTransaction
        /// to see whether one is open.
        /// </summary>
        void BeginTransaction(IsolationLevel isolationlevel = IsolationLevel.Serializable);
        void CommitTransaction();
        void RollbackTransaction();

        bool HasTransaction();

        /// <summary>
        /// fuehrt ein sql aus und gibt einen Datareader zurueck
        /// </summary>
        IDataReader ExecuteReader(string sql);
        /// <summary>
        /// fuehrt eine sql aus und gibt einen Datareader zurueck
        /// </summary>
        IDataReader ExecuteReader(string sql, CommandBehavior behavior);

        /// <summary>
        /// Execute a sql select and return the result in an IDataReader
        /// </summary>
        /// <returns>
        /// return an IDataReader for direct access to the table content,
        /// the rows are ordered by the given columns
        /// </returns>
        IDataReader GetTextReaderFromTable(DbTableInfo tableInfo, List<DbColumnInfo> columns = null);

        int ExecuteNonQuery(string sql);
        /// <summary>
        /// The result is a plain object, so check for both null (no row) and DBNull (SQL NULL)
        /// before casting.
        /// </summary>
        object ExecuteScalar (string sql);

        /// <summary>
        /// Change the actual database / catalog
        /// </summary>
        void ChangeDatabase(string dbName);
        /// <summary>
        /// fuehrt ein sql "create database $dbName" aus. >> nicht in view aufnehmen, das SDB DB-Schema statt Schemata enthaelt
        /// </summary>
        void CreateDatabase(string dbName);
        /// <summary>
        /// fuehrt ein sql "create database $dbName if not exists" aus.
        /// </summary>
        void CreateDatabaseIfNotExists(string dbName);
        /// <summary>
        /// fuehrt ein sql "drop database $dbName" aus.
        /// </summary>
        void DropDatabase(string dbName);
        /// <summary>
        /// fuehrt ein sql "drop database $dbName if exists" aus.
        /// </summary>
        void DropDatabaseIfExists(string dbName);
        /// <summary>
        /// fuehrt ein sql "drop table $tableName" aus.
        /// </summary>
        void DropTable(string tableName);
        /// <summary>
        /// fuehrt ein sql "drop table $tableName if exists" aus.
        /// </summary>
        void DropTableIfExists(string tableName);
        /// <summary>
        /// fuehrt ein sql "drop table $db.$tableName" aus.
        /// </summary>
        void DropTable(string dbName, string tableName);
        /// <summary>
        /// fuehrt ein sql "drop table $db.$tableName if exists" aus.
        /// </summary>
        void DropTableIfExists(string dbName, string tableName);

        /// <summary>
        /// Delete a procedure if it exists (db engine is MySQL)
        /// use ClearComplexCommandTextInDatabaseBase() before use (delimiters)!
        ///</summary>
        void DropProcedureIfExists(string procedureName);
        /// <summary>
        /// Same as the single-name overload but for a named database instead of the current one, so
        /// the same delimiter caveat applies.
        /// </summary>
        void DropProcedureIfExists(string dbName, string procedureName);

        /// <summary>
        /// fuehrt ein sql "truncate table $db.$tableName" aus.
        /// </summary>
        void ClearTable(string tableName);
        /// <summary>
        /// Empties a table in a named database rather than the current one.
        /// </summary>
        void ClearTable(string dbName, string tableName);

        void RenameTable(string tableName, string newName);
        void RenameTable(string dbName, string tableName, string newName);
        /// <summary>
        /// Copies the table definition under a new name; the name does not promise that rows are
        /// copied.
        /// </summary>
        void CopyTableStructure(string tableName, string newName);
        void CopyTableStructure(string dbName, string tableName, string newName);
        /// <summary>
        /// This overload allows the copy to be placed in a different database from the source.
        /// </summary>
        void CopyTableStructure(string dbName, string tableName, string newDbName, string newName);

        /// <summary>
        /// Returns SQL text only and executes nothing; the caller runs it, for example with
        /// ExecuteNonQuery.
        /// </summary>
        string GetInsertIntoQuery(string tableName, DbColumnValues values);
        /// <summary>
        /// The filter selects the rows the generated statement will change; the text is returned
        /// and not executed.
        /// </summary>
        string GetUpdateQuery(string tableName, DbColumnValues values, string filter);
        void CopyValuesTree(int oldDocId, int newDocId);
        void CopyRights(int level, int oldId, int newId);
        /// <summary>
        /// Create a copy of the given financial year under the new appraisal
        /// </summary>
        void UpdateFinancialYear(int financialYearId, int newDocId);

        /// <summary>
        /// Builds one statement text for all rows; info may be left null.
        /// </summary>
        string GetInsertIntoQuery(string tableName, IEnumerable<DbColumnValues> valuesCollection, Dictionary<string, DbColumnInfo> info = null);
        /// <summary>
        /// Clears the DB-savvy command text that is already prepared by a call to
        /// InsertInto, UpdateTable etc.
        /// Can be used to empty the string after sending it with ExecutNonQuery
        /// Attention: If you add procedures or parameters to your command, you
        /// don't want to call this function!
        /// </summary>
        void ClearComplexCommandTextInDatabaseBase();

        /// <summary>
        /// Liefert die SQL Querys, die nicht ausgeführt werden konnten
        /// z.B. per InsertInto
        /// </summary>
        List<string> SqlQueryList { get; set; }

        /// <summary>
        /// Queries that cannot be run are collected in SqlQueryList instead of being dropped.
        /// </summary>
        void InsertInto(string tableName, DbColumnValues values);
        void InsertInto(string dbName, string tableName, DbColumnValues values);
        void InsertInto(string tableName, IEnumerable<DbColumnValues> values, Dictionary<string, DbColumnInfo> info = null);
        /// <summary>
        /// Es  wird ein effizienteres InsertInto (bei fast 10.000 Insert-Datensaetzen)
        /// durchgefuehrt
        /// </summary>
        void InsertInto(string dbName, string tableName, IEnumerable<DbColumnValues> values, Dictionary<string, DbColumnInfo> info = null);
        void Delete(string tableName, DbColumnValues values);
        void Delete(string dbName, string tableName, DbColumnValues values);
        /// <summary>
        /// Loescht Datensaetze aus einer Tabelle
        /// </summary>
        /// <param name="tableName">Tabellenname</param>
        /// <param name="filter">Loeschkriterium</param>
        void Delete(string tableName, string filter);
        /// <summary>
        /// Loescht Datensaetze aus einer Tabelle
        /// </summary>
        /// <param name="dbName">DB Name</param>
        /// <param name="tableName">Tabellenname</param>
        /// <param name="filter">Loeschkriterium</param>
        void Delete(string dbName, string tableName, string filter);
        void ReplaceInto(string tableName, DbColumnValues values);
        void ReplaceInto(string dbName, string tableName, DbColumnValues values);
        /// <summary>
        /// Only rows matching the filter are changed.
        /// </summary>
        void Update(string tableName, DbColumnValues values, string filter);
        void Update(string dbName, string tableName, DbColumnValues values, string filter);

        /// <summary>
        /// erstellt ein DataTable und liefert es zurueck
        /// </summary>
        DataTable GetDataTable(string sql);
        /// <summary>
        /// erstellt ein DataTable und liefert es zurueck
        /// </summary>
        DataTable GetDataTable(string sql, int limit); 

        /// <summary>
        /// erstellt einen sql-Wert für string
        /// '' -> NULL !
        /// </summary>
        string GetSqlString(string value);

        /// <summary>
        /// erstellt einen sql-Array für Stringliste
        /// </summary>
        string GetSqlColumnString(List<string> columnNames);
        
        void ModifyColumn(string tableName, string columnName, DbColumnInfo columnInfo);
        /// <summary>
        /// Wrapper fuer DbMapping zur Erstellung eines primary key mit Autoinkrement.
        /// </summary>
        void AddAutoIncrementPrimaryColumn(string tableName, string columnName);
        string[] GetIndexNames(string tableName);
        string[] GetIndexNames(string dbName, string tableName);
        /// <summary>
        /// Wrapper fuer DbMapping zur Erstellung eines primary key mit Autoinkrement.
        /// </summary>
        void AddAutoIncrementPrimaryColumn(string dbName, string tableName, string columnName);

        /// <summary>
        /// Wraps a single name in QuoteStart and QuoteEnd.
        /// </summary>
        string Enquote(string name);
        /// <summary>
        /// Use this variant when the name itself may contain a quote character.
        /// </summary>
        string EnquoteNameWithEscape(string name);
        /// <summary>
        /// Produces a database-qualified table name for statements that cross databases.
        /// </summary>
        string Enquote(string dbName, string tableName);

        List <object> GetColumnValues(string sql);
        List<string> GetColumnStringValues(string sql); 

        /// <summary>
        /// Reports connectivity as a bool; see Reconnect to restore a lost connection.
        /// </summary>
        bool TestConnection();
        /// <summary>
        /// closes the connection, opens it again and sets u set db settings that were not set by
        /// the old connection but are important for this application
        /// </summary>
        bool Reconnect();

        /// <summary>
        /// Liefert einen DataReader fuer eine Tabelle
        /// </summary>
        IDataReader GetReaderForTable(string tableName, string filter="");
        /// <summary>
        /// Liefert einen DataReader fuer eine Tabelle
        /// </summary>
        IDataReader GetReaderForTable(string dbName, string tableName, string filter = "");
        /// <summary>
        /// Liefert einen DataReader fuer eine Tabelle mit nur wenigen Spalten
        /// </summary>
        IDataReader GetTextReaderForTable(string tableName, List <string> columnNames, string filter = "");
        /// <summary>
        /// Liefert einen DataReader fuer eine Tabelle mit nur wenigen Spalten
        /// </summary>
        IDataReader GetTextReaderForTable(string dbName, string tableName, List<string> columnNames, string filter = "");

        string ReplaceSpecialChars(string value);

        string GetValueString(object value);

        void RenameColumn(string tableName, string oldName, string newName);

        /// <summary>
        /// create an index on table-columns
        /// </summary>
        /// <param name="tableName">the table that you want to create the index on</param>
        /// <param name="indexName">the name of the index</param>
        /// <param name="columns">the columns to be indexed</param>
        void CreateIndex(string tableName, string indexName,
            IEnumerable<string> columns);
        void CreateIndex(string tableName, string indexName,
            IEnumerable<string> columns, int indexLength);
        void CreateIndex(string dbName, string tableName, string indexName,
            IEnumerable<string> columns);

        /// <summary>
        /// Liefert die angegebene DB-Spalte als ein StringValue zurueck.
        /// </summary>
        string DbValueToString(object dbValue);

        /// <summary>
        /// Konviertiert ein StringValue in den Typ des DbColoumnTypes.
        /// </summary>
        object StringToDbValue(string value, DbColumnTypes type);

        /// <summary>
        /// Returns the statement text for creating a table from a selection in another table;
        /// nothing is executed here.
        /// </summary>
        string PrepareCreateFromSelect (string dbNameFrom, string tableNameFrom, string selection, string dbNameCreate, string tableNameCreate);

        /// <summary>
        /// create a empty table with the given columns
        /// </summary>
        void CreateTable(string tableName, IEnumerable<DbColumnInfo> fields, string engine = "");
        /// <summary>
        /// create a empty table with the given columns in the given database
        /// </summary>
        void CreateTable(string database, string tableName, IEnumerable<DbColumnInfo> fields,string engine="");

        /// <summary>
        /// create a empty table with the given columns
        /// </summary>
        void CreateTableIfNotExists(string tableName, IEnumerable<DbColumnInfo> fields, string engine = "");
        /// <summary>
        /// create a empty table with the given columns in the given database
        /// </summary>
        void CreateTableIfNotExists(string database, string tableName, IEnumerable<DbColumnInfo> fields, string engine = "");

        /// <summary>
        /// Lädt eine CSV-Datei in eine bereits angelegte Tabelle.
        /// </summary>
        void LoadCSVData(CsvInformation info);

        /// <summary>
        /// Lists the tables of a named database; the parameterless overload in IDatabaseViewPart
        /// covers the current one.
        /// </summary>
        List<string> GetTableList(string dbName);

        List<string> GetSchemaList();

        /// <summary>
        /// Liefert alle Name und Spaltennamen der Tabelle(n) zurück.
        /// </summary>
        IEnumerable<DbTableInfo> GetTableInfos();

        /// <summary>
        /// Setzt ColumnNames und ColumnInfos für eine Tabelle
        /// </summary>
        void AddColumnInfos(DbTableInfo table);

        int GetColumnCount(string tableName);

        List<DbColumnInfo> GetColumnInfos(string tableName);
        List<DbColumnInfo> GetColumnInfos(string dbName, string tableName);
        
        /// <summary>
        /// Row counts are long because tables can exceed the int range.
        /// </summary>
        long CountTable(string tableName);
        long CountTable(string dbName, string tableName);
        /// <summary>
        /// Schema and catalog are passed separately because some engines distinguish the two
        /// levels.
        /// </summary>
        long CountTableWithFilter(string schema, string catalog, string name, string filter);
        long CountTableWithFilter(string dbName, string tableName, string filter);
        /// <summary>
        /// Counts the distinct combinations of the given columns among the rows matching the
        /// filter.
        /// </summary>
        long CountDistinctedTableWithFilter(string dbName, string tableName, List<string> columnsForDistinct, string filter);

        bool DatabaseExists(string dbName);
        /// <summary>
        /// check if the given table exists in the given database 
        /// </summary>
        bool TableExists(string dbName, string tableName);
        /// <summary>
        /// check if the given procedure exists
        /// </summary>
        bool ProcedureExists(string procedureName);
        /// <summary>
        /// check if the given procedure exists
        /// </summary>
        bool ProcedureExists(string dbName, string procedureName);

        /// <summary>
        /// Call this directly after the insert, on the same connection, before any other statement
        /// runs. The id is returned as int, so values beyond the int range cannot be represented.
        /// </summary>
        int GetLastInsertId();

        /// <summary>
        /// Returns an engine-specific substring expression as text for use inside SQL; it does not
        /// run anything.
        /// </summary>
        string FunctionSubstring(string value, int startindex, int length);

        /// <summary>
        /// Calls a stored procedure
        /// </summary>
        /// <param name="commandText">the name of the procedure</param>
        /// <param name="parameters">Name and parameters of the procedure</param>
        object CallProcedure(string commandText, Dictionary<string, object> parameters);

        /// <summary>
        /// Liefert die Definition einer Procedure als SQL-Command.
        /// </summary>
        string GetProcedureDefinition(string dbName, string procedureName);

        List<string> GetProcedures(string dbName);

        /// <summary>
        /// Looks up an index by its columns instead of by its name.
        /// </summary>
        bool IsIndexExisting(string table, List<string> columns);
        bool IsIndexExisting(string database, string table, List<string> columns);

        /// <summary>
        /// CommandTimeout ist bei Standardberechnungen nicht ausreichend.
        /// Zu Beginn die Lade- und Berechnemethoden aufrufen.
        /// </summary>
        void SetHighTimeout();
    }
}
