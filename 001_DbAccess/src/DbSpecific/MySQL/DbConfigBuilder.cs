/*
 * Maps the generic connection settings (host, user, password, database, port, timeout) onto one
 * MySqlConnectionStringBuilder held in _csb, so each property reads and writes that builder
 * directly and ConnectionString returns the assembled string. Assigning ConnectionString re-parses
 * the whole string and replaces values set earlier through the other properties.
 */
using System.Data.Common;
using MySql.Data.MySqlClient;


namespace DbAccess.DbSpecific.MySQL
{
    internal class DbConfigBuilder : DbConfigBuilderBase
    {
        #region construction
        #endregion


        #region properties
        /// <summary>
        /// Zero dates are allowed, user variables may appear in SQL text and LoadCSVData may send
        /// a local file (LOAD DATA LOCAL INFILE); a ConnectionString assignment replaces these flags too.
        /// </summary>
        private MySqlConnectionStringBuilder _csb = new MySqlConnectionStringBuilder
        {
            AllowZeroDateTime = true,
            AllowUserVariables = true,
            AllowLoadLocalInfile = true
        };


        public override string Hostname
        {
            get => _csb.Server;
            set => _csb.Server = value;
        }


        public override string Username
        {
            get => _csb.UserID;
            set => _csb.UserID = value;
        }


        public override string Password
        {
            get => _csb.Password;
            set => _csb.Password = value;
        }


        public override string DbName
        {
            get => _csb.Database;
            set => _csb.Database = value;
        }


        public override int? Port
        {
            // The getter never yields null, because the builder's uint port is always cast to an
            // int.
            get => (int)_csb.Port;
            // Assigning null throws InvalidOperationException from value.Value instead of clearing
            // the port.
            set => _csb.Port = (uint)value.Value;
        }


        public override int ConnectionTimeout
        {
            get => (int)_csb.ConnectionTimeout;
            // The builder stores the timeout as uint, so the int is cast on the way in and out.
            set => _csb.ConnectionTimeout = (uint)value;
        }


        public override string ConnectionString
        {
            get => _csb.ConnectionString;
            set => _csb.ConnectionString = value;
        }
        #endregion


        #region methods
        #endregion
    }
}
