/*
 * Tests whether one row of an ADO schema recordset belongs to a given table by comparing its
 * catalog, schema and name fields case-insensitively.
 */
using System;
using System.Data;
using System.Resources;
using log4net;
using DbAccess.Exceptions;
using DbAccess.Structures;
using DbAccess.Attributes;
using ADODB;
using System.Data.OleDb;

namespace DbAccess.DbSpecific.ADO
{
    public partial class AdoConnection : IDbConnection
    {
        /// <summary>
        /// Each non-empty part of the table info filters rows, and an empty part matches anything,
        /// so a table with only a name matches that name in every schema.
        /// </summary>
        private bool IsValidColumn(_Recordset recordSet, DbTableInfo table)
        {
            bool isvalid = true;
            if (!string.IsNullOrEmpty(table.Catalog) && (recordSet.Fields["TABLE_CATALOG"].Value == null || !recordSet.Fields["TABLE_CATALOG"].Value.ToString().Equals(table.Catalog, StringComparison.InvariantCultureIgnoreCase)))
            {
                isvalid = false;
            }

            if (!string.IsNullOrEmpty(table.Schema) && (recordSet.Fields["TABLE_SCHEMA"].Value == null || !recordSet.Fields["TABLE_SCHEMA"].Value.ToString().Equals(table.Schema, StringComparison.InvariantCultureIgnoreCase)))
            {
                isvalid = false;
            }

            if (!string.IsNullOrEmpty(table.Name) && (recordSet.Fields["TABLE_NAME"].Value == null || !recordSet.Fields["TABLE_NAME"].Value.ToString().Equals(table.Name, StringComparison.InvariantCultureIgnoreCase)))
            {
                isvalid = false;
            }

            // Example: with Schema "dbo", Name "Users" and no catalog, a row with "DBO" and
            // "users" passes.
            return isvalid;
        }
    }
}
