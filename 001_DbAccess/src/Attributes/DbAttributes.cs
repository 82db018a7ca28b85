using System;

namespace DbAccess
{
    /// <summary>
    /// Marks a class as mapped to a table; Name defaults to the class name. ForceInnoDb makes the
    /// MySQL mapping create the table with the InnoDB engine.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class DbTableAttribute : Attribute
    {
        public DbTableAttribute() { }
        public DbTableAttribute(string name) { Name = name; }

        public string Name { get; set; }
        public string Description { get; set; }
        public bool ForceInnoDb { get; set; }
    }

    /// <summary>
    /// Maps a property to a column. Length 0 lets the mapping choose a default length.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DbColumnAttribute : Attribute
    {
        public DbColumnAttribute(string name) { Name = name; }

        public string Name { get; set; }
        public int Length { get; set; }
        public bool AllowDbNull { get; set; } = true;
        public bool AutoIncrement { get; set; }
    }

    /// <summary>
    /// Marks the property that holds the primary key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DbPrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>
    /// Makes the column a foreign key to BaseColumn of BaseTable.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DbForeignKeyAttribute : Attribute
    {
        public DbForeignKeyAttribute(string baseTable, string baseColumn)
        {
            BaseTable = baseTable;
            BaseColumn = baseColumn;
        }

        public string BaseTable { get; set; }
        public string BaseColumn { get; set; }
        public bool CascadeOnDelete { get; set; }
        public bool CascadeOnUpdate { get; set; }
    }

    /// <summary>
    /// Puts the column into the index of that name; the columns that share a name form one index.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class DbIndexAttribute : Attribute
    {
        public DbIndexAttribute(string name) { Name = name; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Puts the column into the unique key of that name; the columns that share a name form one key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class DbUniqueKeyAttribute : Attribute
    {
        public DbUniqueKeyAttribute(string name) { Name = name; }

        public string Name { get; set; }
    }
}

// Imported by the ADO pieces; the attributes themselves live in DbAccess.
namespace DbAccess.Attributes { }
