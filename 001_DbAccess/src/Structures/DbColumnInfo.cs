namespace DbAccess.Structures
{
    /// <summary>
    /// Engine-neutral description of one table column, read by the introspection members and
    /// written by CreateTable. Filter_1 and Filter_2 are conditions a reader applies to the column.
    /// </summary>
    public class DbColumnInfo
    {
        public string Name { get; set; }
        public DbColumnTypes Type { get; set; } = DbColumnTypes.DbUnknown;
        public string OriginalType { get; set; }
        public int MaxLength { get; set; }
        public int NumericScale { get; set; }
        public bool AllowDBNull { get; set; } = true;
        public bool IsPrimaryKey { get; set; }
        public bool AutoIncrement { get; set; }
        public string DefaultValue { get; set; }
        public bool HasDefaultValue { get { return DefaultValue != null; } }
        public bool IsUnsigned { get; set; }
        public string Comment { get; set; }
        public int OrdinalPosition { get; set; }
        public bool IsIdentity { get; set; }
        public string Filter_1 { get; set; }
        public string Filter_2 { get; set; }
    }
}
