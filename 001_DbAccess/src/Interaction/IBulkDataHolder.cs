/*
 * Bundles bulk copy inputs: source reader, batch size, target schema and table, column infos, and
 * a SqlClient rows-copied progress callback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DbAccess.Structures;

namespace DbAccess.Interaction
{
    public interface IBulkDataHolder
    {
        IDataReader Reader { get; set; }
        int BatchSize { get; set; }

        string TableSchema { get; set; }
        string TableName { get; set; }

        SqlRowsCopiedEventHandler Progress { get; set; }
        IEnumerable<DbColumnInfo> ColumnInfos { get; set; }
    }
}
