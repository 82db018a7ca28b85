using System.Collections.Generic;

namespace DbAccess
{
    /// <summary>
    /// Read-only part of IDatabase for table and column lookups; overloads without dbName use the
    /// current database.
    /// </summary>
    public interface IDatabaseViewPart
    {
        List<string> GetTableList();
        bool TableExists(string tableName);
        /// <summary>
        /// Liefert die Spaltennamen einer angegebenen Tabelle. 
        /// Dabei wird der Quoteliterator nicht umschlossen.
        /// </summary>
        /// <param name="tableName">Der Name der gewünschten Tabelle.</param>
        /// <returns>Eine Liste mit Spaltennamen ist eine leere Liste.</returns>
        List<string> GetColumnNames(string tableName);
        List<string> GetColumnNames(string dbName, string tableName);
    }
}
