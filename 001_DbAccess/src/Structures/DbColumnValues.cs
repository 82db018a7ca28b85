using System.Collections.Generic;

namespace DbAccess.Structures
{
    /// <summary>
    /// One row to write: the column names in the order they are set, and a value for each.
    /// </summary>
    public class DbColumnValues
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public List<string> Columns { get; } = new List<string>();

        public object this[string column]
        {
            get { return _values[column]; }
            set
            {
                if (!_values.ContainsKey(column)) Columns.Add(column);
                _values[column] = value;
            }
        }
    }
}
