/*
 * Builds file-based OLE DB connection strings: the constructor fixes the Provider key and Hostname
 * is stored as the Data Source entry. Username, Password and DbName ignore writes and read back as
 * null.
 */
using DbAccess.DbSpecific.ADO;

namespace DbAccess.DbSpecific.Access
{
    class DbConfigBuilder : DbConfigBuilderBase
    {
        public DbConfigBuilder() : base()
        {
            Csb["Provider"]= @"Microsoft.Jet.OLEDB.4.0";
        }

        public override string Hostname
        {
            get
            {
                // Returns an empty string rather than null while no Data Source has been set.
                if (Csb.ContainsKey("Data Source"))
                    return (Csb["Data Source"]) as string;
                else
                    return "";
            }
            set { Csb["Data Source"] = value; }
        }

        public override string Username
        {
            get { return null; }
            set { }
        }

        public override string Password
        {
            get { return null; }
            set { }
        }

        public override string DbName
        {
            get { return null; }
            set { }
        }
    }
}
