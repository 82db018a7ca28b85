using System.Collections.Generic;

namespace DbAccess.Structures
{
    /// <summary>
    /// A table as the connection's schema lists it; Filter is raw SQL (with its WHERE) that a
    /// reader appends, and Columns is filled by AddColumnInfos.
    /// </summary>
    public class DbTableInfo
    {
        public DbTableInfo(string catalog, string schema, string name, string type, string description, string filter = "")
        {
            Catalog = catalog;
            Schema = schema;
            Name = name;
            Type = type;
            Description = description;
            Filter = filter;
        }

        public string Catalog { get; set; }
        public string Schema { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public string Filter { get; set; }
        public List<DbColumnInfo> Columns { get; } = new List<DbColumnInfo>();
    }
}
