using System.Data.Common;

namespace DbAccess
{
   /// <summary>
   /// Stores each setting as a key in one generic DbConnectionStringBuilder, so the string it
   /// returns uses these literal key names. A derived builder can override Csb or the properties to
   /// use its own keys.
   /// </summary>
   internal class DbConfigBuilderBase 
    {
        /// <summary>
        /// The connection string builder, used for constructing the connection string.
        /// </summary>
        protected virtual DbConnectionStringBuilder Csb { get { return this._csb; } }

        /// <summary>
        /// The hostname
        /// </summary>
        public virtual string Hostname
        {
            get
            {
                // Returns null when the key is absent or when the stored value is not a string,
                // for example after it was parsed from a ConnectionString.
                return Csb.ContainsKey("Server") ? Csb["Server"] as string : null;
            }
            set
            {
                // Setting null removes the key from the builder instead of storing an empty value.
                Csb["Server"] = value;
            }
        }

        /// <summary>
        /// The username
        /// </summary>
        public virtual string Username
        {
            get
            {
                return Csb.ContainsKey("UID") ? Csb["UID"] as string : null;
            }
            set
            {
                Csb["UID"] = value;
            }
        }

        /// <summary>
        /// The pass word
        /// </summary>
        public virtual string Password
        {
            get
            {
                return Csb.ContainsKey("PWD") ? Csb["PWD"] as string : null;
            }
            set
            {
                Csb["PWD"] = value;
            }
        }

        /// <summary>
        /// The name of the database to use on connect
        /// </summary>
        public virtual string DbName
        {
            get
            {
                return Csb.ContainsKey("DATABASE") ? Csb["DATABASE"] as string : null;
            }
            set
            {
                Csb["DATABASE"] = value;
            }
        }

        /// <summary>
        /// Specify a particular port.
        /// </summary>
        public virtual int? Port
        {
            get
            {
                // Port is not part of the generic string. Values that are set are dropped, and
                // reading it always gives null.
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the connection timeout.
        /// </summary>
        /// <value>
        /// The connection timeout.
        /// </value>
        public virtual int ConnectionTimeout
        {
            get
            {
                // -1 means no timeout is kept. Values that are set are ignored.
                return -1;
            }
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the dsn.
        /// </summary>
        /// <value>
        /// The dsn.
        /// </value>
        public virtual string DSN
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the SID.
        /// </summary>
        /// <value>
        /// The SID.
        /// </value>
        public virtual string SID
        {
            get
            {
                return Csb.ContainsKey("SID") ? Csb["SID"] as string : null;
            }
            set
            {
                Csb["SID"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the service.
        /// </summary>
        /// <value>
        /// The name of the service.
        /// </value>
        public virtual string ServiceName
        {
            get
            {
                return Csb.ContainsKey("SERVICE_NAME") ? Csb["SERVICE_NAME"] as string : null;
            }
            set
            {
                Csb["SERVICE_NAME"] = value;
            }
        }


        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <value>
        /// The connection string.
        /// </value>
        public virtual string ConnectionString
        {
            get
            {
                return Csb.ConnectionString;
            }
            set
            {
                // Replaces every key at once, so values set earlier through the properties are
                // lost. Whatever keys the new string holds are what the getters then see.
                Csb.ConnectionString = value;
            }
        }

        /// <summary>
        /// Created once per instance. Every property reads and writes this same object unless Csb
        /// is overridden.
        /// </summary>
        private DbConnectionStringBuilder _csb = new DbConnectionStringBuilder();

    }
}
