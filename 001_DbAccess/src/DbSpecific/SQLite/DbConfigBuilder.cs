/*
 * Adapts the generic configuration properties to a SQLiteConnectionStringBuilder: Hostname maps to
 * the data source, Password and ConnectionString pass straight through, and Username and DbName
 * are not stored at all.
 */
using System.Data.SQLite;
using System.Data.Common;

namespace DbAccess.DbSpecific.SQLite {
    internal class DbConfigBuilder : DbConfigBuilderBase {
        public override string Hostname {
            get {
                return _csb.DataSource;
            }
            set {
                _csb.DataSource = value;
            }
        }
        /// <summary>
        /// Always reads null, and any assigned value is discarded, so it never reaches
        /// ConnectionString.
        /// </summary>
        public override string Username {
            get {
                return null;
            }
            set {

            }
        }
        public override string Password {
            get {
                return _csb.Password;
            }
            set {
                _csb.Password = value;
            }
        }
        public override string DbName {
            get {
                return null;
            }
            set {

            }
        }
        public override string ConnectionString {
            get {
                return _csb.ConnectionString;
            }
            set {
                _csb.ConnectionString = value;
            }
        }


        /// <summary>
        /// All stored settings live here, so assigning ConnectionString replaces what Hostname and
        /// Password set earlier.
        /// </summary>
        private SQLiteConnectionStringBuilder _csb = new SQLiteConnectionStringBuilder();
    }
}
