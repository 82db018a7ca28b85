/*
 * Supplies DbConfigBuilderBase with an ODBC connection-string builder through Csb, and
 * ConnectionString reads and writes that builder's text directly, so keys parsed from an assigned
 * string become visible through Csb.
 */
using System.Data.Common;
using System.Data.Odbc;
using DbAccess.Structures;


namespace DbAccess.DbSpecific.GenericODBC
{
    class DbConfigBuilder : DbConfigBuilderBase
    {

        private OdbcConnectionStringBuilder _csb = new OdbcConnectionStringBuilder();

        protected override DbConnectionStringBuilder Csb
        {
            get
            {
                return _csb;
            }
        }

        public override string ConnectionString
        {
            get
            {
                return _csb.ConnectionString;
            }
            set
            {
                _csb.ConnectionString = value;
            }
        }
    }
}
