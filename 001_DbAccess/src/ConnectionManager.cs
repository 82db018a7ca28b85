namespace DbAccess
{
    /// <summary>
    /// The known database types. Each name is a folder under DbSpecific, whose DbConfigBuilder and
    /// DbMapping are found by reflection from it, so the names are case-sensitive.
    /// </summary>
    public static class ConnectionManager
    {
        public static readonly string[] DbTypeNames = { "MySQL", "SQLite", "SQLServer", "Oracle", "GenericODBC", "Access", "ADO", "DAO" };
    }
}

// Imported by the MySQL engine.
namespace DbAccess.QueryBuilder { }
