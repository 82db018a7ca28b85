/*
 * Assembles an Oracle connection string with an inline DESCRIPTION from separately set parts.
 * Nothing is computed until ConnectionString is read. At that point the parts are combined, with
 * optional pieces left out when empty.
 */
using System.Linq;

namespace DbAccess.DbSpecific.Oracle
{
    public class OracleStringBuilder
    {
        public string DataSource { get; set;}
        public string UserID { get; set;}
        public string Password { get; set; }
        public string Port { get; set; }
        public string ConnectionTimeout { get; set; }
        public string SID { get; set; }
        public string ServiceName { get; set; }

        public string ConnectionString
        {
            get
            {
                var port = Port;
                var source = DataSource;
                var arr = DataSource.Split(':');
                if (arr.Length != 1) // välj portnummer och server/alias addresser
                {
                    // "dbhost:1521" gives port "1521" and source "dbhost". "a:b:1521" keeps "a:b"
                    // as the source. The last segment always replaces Port.
                    port = arr.Last();
                    source = "";
                    for (var i = 0; i < arr.Length - 1; i++)
                    {
                        if(!string.IsNullOrEmpty(source))
                            source += ":";
                        source += arr[i];
                    }
                }

                // An empty or non-numeric timeout leaves 0, which omits both timeout settings. A
                // positive value is used, as written, for Connection Lifetime and for Connection
                // Timeout.
                var timeout = 0;
                int.TryParse(ConnectionTimeout, out timeout);

                // SID and SERVICE_NAME are each added only when non-empty, so both can appear
                // together. Pooling is always on, with an increment of 10.
                return
                    $"User Id={UserID}; Password={Password}; POOLING=true; {(timeout > 0 ? "Connection Lifetime=" + ConnectionTimeout + ";Connection Timeout=" + ConnectionTimeout + "; " : string.Empty)}incr pool size=10; Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={source}){(!string.IsNullOrEmpty(port) ? "(PORT=" + port + ")" : string.Empty)})(CONNECT_DATA={(!string.IsNullOrEmpty(SID) ? "(SID=" + SID + ")" : string.Empty)}{(!string.IsNullOrEmpty(ServiceName) ? "\n(SERVICE_NAME=" + ServiceName + ")" : string.Empty)}));";
            }
        }
    }
}
