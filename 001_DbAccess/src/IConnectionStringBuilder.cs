/*
 * Declares an editable connection string contract: the full string, a list of named parameters,
 * plus driver and DSN, with PropertyChanged notification for changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace DbAccess
{
    public interface IConnectionStringBuilder
    {
        event PropertyChangedEventHandler PropertyChanged;
        string ConnectionString { get; set; }
        IEnumerable<IConnectionStringParam> Params { get; }

        string Driver { get; set; }
        string Dsn { get; set; }

        /// <summary>
        /// When omitted, caption defaults to null and the parameter type to String.
        /// </summary>
        void AddParam(string paramName, string caption = null, ConnectionStringParamType type = ConnectionStringParamType.String);
        void SetTemplateParams(IEnumerable<IConnectionStringParam> templateParams);
    }

    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public enum ConnectionStringParamType
    {
        String,
        Integer,
        Boolean,
        Password
    }
}
