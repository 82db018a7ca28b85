/*
 * Keeps connection settings in an ODBC connection-string builder, which the base class reaches
 * through Csb; ConnectionString reads and writes that builder's string directly.
 */
using System.Data.Common;

namespace DbAccess.DbSpecific.ADO
{
    class DbConfigBuilder : DbConfigBuilderBase
    {
        private System.Data.Odbc.OdbcConnectionStringBuilder _csb = new System.Data.Odbc.OdbcConnectionStringBuilder();

        protected override DbConnectionStringBuilder Csb
        {
            get { return _csb; }
        }

        public override string ConnectionString
        {
            get { return _csb.ConnectionString; }
            set { _csb.ConnectionString = value; }
        }
    }
}
