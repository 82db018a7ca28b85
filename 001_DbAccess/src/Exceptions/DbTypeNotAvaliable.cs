using System;

namespace DbAccess.Exceptions
{
    /// <summary>
    /// Thrown when a DbConfig names a DbType that is not one of ConnectionManager.DbTypeNames.
    /// </summary>
    public class DbTypeNotAvaliable : Exception
    {
        public DbTypeNotAvaliable(string dbType) : base("The database type '" + dbType + "' is not available.")
        {
        }
    }
}
