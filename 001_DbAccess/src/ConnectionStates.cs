namespace DbAccess
{
    /// <summary>
    /// Enum for describing the database connection status
    /// </summary>
    public enum ConnectionStates
    {
        /// <summary>
        /// Database connection is closed or lost
        /// </summary>
        Offline,

        /// <summary>
        /// trying to connect
        /// </summary>
        Connecting,

        /// <summary>
        /// Database is connected
        /// </summary>
        Online
    }
}
