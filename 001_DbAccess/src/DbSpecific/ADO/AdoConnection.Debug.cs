/*
 * Writes a diagnostic text file that counts how many rows the ADO connection's OpenSchema returns
 * for one table under a series of schema kinds. The file goes to C:\ and is named after the table.
 * It starts with a "table;enum;count" header. Each schema query is restricted by the table's
 * catalog, schema and name, and its rows are counted by walking the recordset to EOF. One
 * unrestricted column query also dumps every column it sees. Every query after the first sits in
 * its own try block, so a schema kind that throws simply leaves out its line and the method
 * carries on with the next.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using ADODB;


namespace DbAccess.DbSpecific.ADO
{
    public partial class AdoConnection : IDbConnection
    {
        /// <summary>
        /// Relies on the Connection member already holding an open ADODB connection, since
        /// OpenSchema is called on it straight away.
        /// </summary>
        private void Debug(DbAccess.Structures.DbTableInfo table)
        {
            // Passing false overwrites any earlier file for this table instead of appending. The
            // table name is concatenated into the path as it stands, so a table "Orders" writes
            // C:\Orders.txt.
            using var file = new StreamWriter(@"C:\" + table.Name + ".txt", false);
            file.WriteLine("table;enum;count");
            int count = 0;
            // Empty catalog or schema become null, which leaves that restriction open. For
            // example, Catalog "", Schema "dbo" and Name "Orders" give {null, "dbo", "Orders"}.
            // This first query is outside any try block, so if it throws, the exception leaves the
            // method and the using declaration still disposes the writer.
            var r = this.Connection.OpenSchema(SchemaEnum.adSchemaColumns, new object[] { String.IsNullOrEmpty(table.Catalog) ? null : table.Catalog, String.IsNullOrEmpty(table.Schema) ? null : table.Schema, table.Name });
            // The count is got by stepping through the recordset one row at a time until EOF, not
            // by reading a row-count property.
            while (r.EOF == false)
            {
                count++;
                r.MoveNext();
            }
            // Enum ToString yields the member name, so a line reads like
            // "Orders;adSchemaColumns;12".
            file.WriteLine(table.Name + ";" + SchemaEnum.adSchemaColumns.ToString() + ";" + count);
            try
            {
                count = 0;
                // Three nulls place no restriction at all, so this recordset holds columns from
                // every table the provider exposes, not just the given one.
                r = this.Connection.OpenSchema(SchemaEnum.adSchemaColumns, new object[] {
                null,
                null,
                null});
                while (r.EOF == false)
                {
                    count++;
                    // Each of the four fields falls back to an empty string when its value is null
                    // or prints as empty. That gives lines such as ";dbo;Orders;Id", using the
                    // same separator as the count lines around them.
                    file.WriteLine((r.Fields["TABLE_CATALOG"].Value == null || String.IsNullOrEmpty(r.Fields["TABLE_CATALOG"].Value.ToString()) ? String.Empty : r.Fields["TABLE_CATALOG"].Value.ToString()) + ";" +
                        (r.Fields["TABLE_SCHEMA"].Value == null || String.IsNullOrEmpty(r.Fields["TABLE_SCHEMA"].Value.ToString()) ? String.Empty : r.Fields["TABLE_SCHEMA"].Value.ToString()) + ";" +
                        (r.Fields["TABLE_NAME"].Value == null || String.IsNullOrEmpty(r.Fields["TABLE_NAME"].Value.ToString()) ? String.Empty : r.Fields["TABLE_NAME"].Value.ToString()) + ";" +
                        (r.Fields["COLUMN_NAME"].Value == null || String.IsNullOrEmpty(r.Fields["COLUMN_NAME"].Value.ToString()) ? String.Empty : r.Fields["COLUMN_NAME"].Value.ToString()));
                    r.MoveNext();
                }

                // This writes a second adSchemaColumns line for the same table name, but its count
                // is the total across all tables from the unrestricted query above.
                file.WriteLine(table.Name + ";" + SchemaEnum.adSchemaColumns.ToString() + ";" + count);
            }
            catch (Exception )
            {
                
            }
            // From here on, each block resets count and reuses the recordset variable r, so a
            // failing OpenSchema only skips its own line.
            try
            {
                count = 0;
                r = this.Connection.OpenSchema(SchemaEnum.adSchemaColumnPrivileges, new object[] { String.IsNullOrEmpty(table.Catalog) ? null : table.Catalog, String.IsNullOrEmpty(table.Schema) ? null : table.Schema, table.Name });
                while (r.EOF == false)
                {
                    count++;
                    r.MoveNext();
                }
                file.WriteLine(table.Name + ";" + SchemaEnum.adSchemaColumnPrivileges.ToString() + ";" + count);
            }
            catch (Exception)
            {
                // Swallowing the exception is what lets the later schema queries still run when
                // this provider rejects column privileges.
                ;
            }
            try
            {
                count = 0;
                r = this.Connection.OpenSchema(SchemaEnum.adSchemaColumnsDomainUsage, new object[] { String.IsNullOrEmpty(table.Catalog) ? null : table.Catalog, String.IsNullOrEmpty(table.Schema) ? null : table.Schema, table.Name });
                while (r.EOF == false)
                {
                    count++;
                    r.MoveNext();
                }
                file.WriteLine(table.Name + ";" + SchemaEnum.adSchemaColumnsDomainUsage.ToString() + ";" + count);
            }
            catch (Exception)
            {
                ;
            }
            try
            {
                count = 0;
                // The constraint-column-usage restrictions begin with table catalog, schema and
                // name, so this counts constrained columns of the given table.
                r = this.Connection.OpenSchema(SchemaEnum.adSchemaConstraintColumnUsage, new object[] { String.IsNullOrEmpty(table.Catalog) ? null : table.Catalog, String.IsNullOrEmpty(table.Schema) ? null : table.Schema, table.Name });
                while (r.EOF == false)
                {
                    count++;
                    r.MoveNext();
                }
                file.WriteLine(table.Name + ";" + SchemaEnum.adSchemaConstraintColumnUsage.ToString() + ";" + count);
            }
            catch (Exception)
            {
                ;
            }
            try
            {
                count = 0;
                r = this.Connection.OpenSchema(SchemaEnum.adSchemaDimensions, new object[] { String.IsNullOrEmpty(table.Catalog) ? null : table.Catalog, String.IsNullOrEmpty(table.Schema) ? null : table.Schema, table.Name });
                while (r.EOF == false)
                {
                    count++;
                    r.MoveNext();
                }
                file.WriteLine(table.Name + ";" + SchemaEnum.adSchemaDimensions.ToString() + ";" + count);
            }
            catch (Exception)
            {
                ;
            }
            try
            {
                count = 0;
                // Restrictions are positional, and for key column usage the first three are the
                // constraint's catalog, schema and name. The table name therefore filters on
                // constraint name here.
                r = this.Connection.OpenSchema(SchemaEnum.adSchemaKeyColumnUsage, new object[] {
                String.IsNullOrEmpty(table.Catalog) ? null : table.Catalog,
                String.IsNullOrEmpty(table.Schema) ? null : table.Schema,                
                table.Name});
                while (r.EOF == false)
                {
                    count++;
                    r.MoveNext();
                }
                file.WriteLine(table.Name + ";" + SchemaEnum.adSchemaKeyColumnUsage.ToString() + ";" + count);
            }
            catch (Exception)
            {
                ;
            }
            try
            {
                count = 0;
                // For adSchemaTables the count is normally 0 or 1, depending on whether the table
                // is visible under the given catalog and schema.
                r = this.Connection.OpenSchema(SchemaEnum.adSchemaTables, new object[] {
                String.IsNullOrEmpty(table.Catalog) ? null : table.Catalog,
                String.IsNullOrEmpty(table.Schema) ? null : table.Schema,                
                table.Name });
                while (r.EOF == false)
                {
                    count++;
                    r.MoveNext();
                }
                file.WriteLine(table.Name + ";" + SchemaEnum.adSchemaTables.ToString() + ";" + count);
            }
            catch (Exception)
            {
                ;
            }
            try
            {
                count = 0;
                // For view column usage the third restriction is the view name, so rows appear
                // only when the given name belongs to a view.
                r = this.Connection.OpenSchema(SchemaEnum.adSchemaViewColumnUsage, new object[] { String.IsNullOrEmpty(table.Catalog) ? null : table.Catalog, String.IsNullOrEmpty(table.Schema) ? null : table.Schema, table.Name });
                while (r.EOF == false)
                {
                    count++;
                    r.MoveNext();
                }
                file.WriteLine(table.Name + ";" + SchemaEnum.adSchemaViewColumnUsage.ToString() + ";" + count);
            }
            catch (Exception)
            {
                ;
            }

            try
            {
                count = 0;
                // Statistics restrictions are table catalog, schema and name, matching the order
                // used here.
                r = this.Connection.OpenSchema(SchemaEnum.adSchemaStatistics, new object[] {
                String.IsNullOrEmpty(table.Catalog) ? null : table.Catalog,
                String.IsNullOrEmpty(table.Schema) ? null : table.Schema,                
                table.Name});
                while (r.EOF == false)
                {
                    count++;
                    r.MoveNext();
                }
                file.WriteLine(table.Name + ";" + SchemaEnum.adSchemaStatistics.ToString() + ";" + count);
            }
            catch (Exception)
            {
                ;
            }
            try
            {
                count = 0;
                r = this.Connection.OpenSchema(SchemaEnum.adSchemaSQLLanguages, new object[] {
                String.IsNullOrEmpty(table.Catalog) ? null : table.Catalog,
                String.IsNullOrEmpty(table.Schema) ? null : table.Schema,                
                table.Name});
                while (r.EOF == false)
                {
                    count++;
                    r.MoveNext();
                }
                file.WriteLine(table.Name + ";" + SchemaEnum.adSchemaSQLLanguages.ToString() + ";" + count);
            }
            catch (Exception)
            {
                ;
            }
            try
            {
                count = 0;
                // For procedure columns the third restriction is the procedure name, so this
                // counts columns of a procedure that shares the table's name.
                r = this.Connection.OpenSchema(SchemaEnum.adSchemaProcedureColumns, new object[] {
                String.IsNullOrEmpty(table.Catalog) ? null : table.Catalog,
                String.IsNullOrEmpty(table.Schema) ? null : table.Schema,
                table.Name});
                while (r.EOF == false)
                {
                    count++;
                    r.MoveNext();
                }
                file.WriteLine(table.Name + ";" + SchemaEnum.adSchemaProcedureColumns.ToString() + ";" + count);
            }
            catch (Exception)
            {
                ;
            }
            try
            {
                count = 0;
                r = this.Connection.OpenSchema(SchemaEnum.adSchemaMembers, new object[] {
                String.IsNullOrEmpty(table.Catalog) ? null : table.Catalog,
                String.IsNullOrEmpty(table.Schema) ? null : table.Schema,                
                table.Name});
                while (r.EOF == false)
                {
                    count++;
                    r.MoveNext();
                }
                file.WriteLine(table.Name + ";" + SchemaEnum.adSchemaMembers.ToString() + ";" + count);
            }
            catch (Exception)
            {
                ;
            }

            // Closing flushes the remaining lines to disk. The later disposal by the using
            // declaration then has nothing left to do.
            file.Close();
        }
    }
}
