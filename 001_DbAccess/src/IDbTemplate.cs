/*
 * Declares read-only template data for a database server: file name, user-defined flag, quote
 * strings and connection parameters, each with name, value, caption, type and ordinal.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace DbAccess
{
    public interface IDbTemplate
    {
        string Filename { get; }
        bool IsUserDefined { get; }
        string ServerName { get; }

        string QuoteLeft { get; }
        string QuoteRight { get; }

        IEnumerable<IConnectionStringParam> Params { get; } 
    }

    public interface IConnectionStringParam
    {
        event PropertyChangedEventHandler PropertyChanged;
        string Name { get; }
        object Value { get; set; }
        string Caption { get; set; }
        ConnectionStringParamType Type { get; }
        int Ordinal { get; }

    }
}
