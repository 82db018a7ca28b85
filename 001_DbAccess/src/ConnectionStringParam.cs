/*
 * Holds one named, captioned and ordered setting of a connection-string template, and tells
 * listeners through PropertyChanged whenever its Value is replaced by a different one.
 */
using System.ComponentModel;

namespace DbAccess
{
    /// <summary>
    /// One named value of an ODBC connection-string template; a new Value raises PropertyChanged.
    /// </summary>
    public class ConnectionStringParam : IConnectionStringParam
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        public string Caption { get; set; }
        public ConnectionStringParamType Type { get; set; }
        public int Ordinal { get; set; }

        private object _value;
        public object Value
        {
            get { return _value; }
            set
            {
                // object.Equals counts two nulls or two equal boxed values as unchanged, so no
                // event is raised for them.
                if (Equals(_value, value)) return;
                _value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            }
        }
    }
}
