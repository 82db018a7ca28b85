/*
 * Maps the shared DbConfigBuilderBase properties onto one Oracle connection-string builder. Each
 * setter writes straight into that builder, and ConnectionString reads back the text the builder
 * assembles from whatever was set before the read.
 */
using System;
using Oracle.ManagedDataAccess.Client;

namespace DbAccess.DbSpecific.Oracle
{
    /// <summary>
    /// Build DbConfig for create Database Connection
    /// </summary>
    internal class DbConfigBuilder : DbConfigBuilderBase
    {
        private readonly OracleStringBuilder _csb = new OracleStringBuilder();
        /// <summary>
        /// Port is also kept here as a nullable int, because the builder holds it only as text; the
        /// getter returns this field, not the builder's value.
        /// </summary>
        private int? _Port;

        public override string Hostname
        {
            get
            {
                return _csb.DataSource;
            }

            set
            {
                _csb.DataSource = value;
            }
        }

        public override string Username
        {
            get
            {
                return _csb.UserID;
            }

            set
            {
                _csb.UserID = value;
            }
        }

        public override string Password
        {
            get
            {
                return _csb.Password;
            }

            set
            {
                _csb.Password = value;
            }
        }

        public override string SID
        {
            get
            {
                return _csb.SID;
            }

            set
            {
                _csb.SID = value;
            }
        }
        public override string ServiceName
        {
            get
            {
                return _csb.ServiceName;
            }

            set
            {
                _csb.ServiceName = value;
            }
        }

        public override string ConnectionString
        {
            get
            {
                return _csb.ConnectionString;
            }
        }

        public override int? Port
        {
            get
            {
                return _Port;
            }

            set
            {
                _Port = value;
                // A null port clears the builder's port to string.Empty rather than leaving the
                // previous text; e.g. 1521 is written as "1521".
                _csb.Port = (_Port != null) ? Port.Value.ToString() : string.Empty;
            }
        }

        public override int ConnectionTimeout
        {
            get
            {
                // The timeout is held as text; Convert.ToInt32 reads an unset (null) value as 0
                // and throws FormatException on text that is not an integer.
                return Convert.ToInt32(_csb.ConnectionTimeout);
            }

            set
            {
                _csb.ConnectionTimeout = value.ToString();
            }
        }
    }
}
