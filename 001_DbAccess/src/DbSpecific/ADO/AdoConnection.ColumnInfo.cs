/*
 * Converts the current row of an ADO recordset holding column schema data into a DbColumnInfo,
 * copying the named fields and mapping the numeric DATA_TYPE code, kept as text, onto a
 * DbColumnTypes category.
 */
using System;
using System.Data;
using ADODB;
using DbAccess.Structures;
using log4net;
namespace DbAccess.DbSpecific.ADO
{
    public partial class AdoConnection : IDbConnection
    {
        /// <summary>
        /// Reads only the row the recordset is positioned on and does not move it, so the caller
        /// handles iteration. A field that is null or whose text is empty gets a default: null, 0
        /// or false.
        /// </summary>
        private DbColumnInfo GetColumnInfo(_Recordset recordSet)
        {
            DbColumnInfo dbColumnInfo = new DbColumnInfo();
            // An empty COLUMN_NAME gives Name null rather than an empty string.
            dbColumnInfo.Name = (recordSet.Fields["COLUMN_NAME"].Value == null || string.IsNullOrEmpty(recordSet.Fields["COLUMN_NAME"].Value.ToString())) ? null : recordSet.Fields["COLUMN_NAME"].Value.ToString();
            dbColumnInfo.OriginalType = (recordSet.Fields["DATA_TYPE"].Value == null || string.IsNullOrEmpty(recordSet.Fields["DATA_TYPE"].Value.ToString())) ? null : recordSet.Fields["DATA_TYPE"].Value.ToString();
            // int.Parse throws FormatException on non-numeric text, and a missing length becomes
            // 0, so an absent value and a real zero look the same.
            dbColumnInfo.MaxLength = (recordSet.Fields["CHARACTER_MAXIMUM_LENGTH"].Value == null || string.IsNullOrEmpty(recordSet.Fields["CHARACTER_MAXIMUM_LENGTH"].Value.ToString())) ? 0 : int.Parse(recordSet.Fields["CHARACTER_MAXIMUM_LENGTH"].Value.ToString());
            dbColumnInfo.NumericScale = (recordSet.Fields["NUMERIC_SCALE"].Value == null || string.IsNullOrEmpty(recordSet.Fields["NUMERIC_SCALE"].Value.ToString())) ? 0 : int.Parse(recordSet.Fields["NUMERIC_SCALE"].Value.ToString());
            // bool.Parse accepts "True" or "False" in any case and throws on anything else,
            // including "YES" or "1".
            dbColumnInfo.AllowDBNull = (recordSet.Fields["IS_NULLABLE"].Value == null || string.IsNullOrEmpty(recordSet.Fields["IS_NULLABLE"].Value.ToString())) ? false : bool.Parse(recordSet.Fields["IS_NULLABLE"].Value.ToString());
            dbColumnInfo.Comment = (recordSet.Fields["DESCRIPTION"].Value == null || string.IsNullOrEmpty(recordSet.Fields["DESCRIPTION"].Value.ToString())) ? null : recordSet.Fields["DESCRIPTION"].Value.ToString();
            dbColumnInfo.OrdinalPosition = (recordSet.Fields["ORDINAL_POSITION"].Value == null || string.IsNullOrEmpty(recordSet.Fields["ORDINAL_POSITION"].Value.ToString())) ? 0 : int.Parse(recordSet.Fields["ORDINAL_POSITION"].Value.ToString());
            // Matching compares strings, so a DATA_TYPE of 3 arrives as "3" and lands in DbInt.
            switch (dbColumnInfo.OriginalType)
            {
            case "3":
            case "16":
            case "17":
                dbColumnInfo.Type = DbColumnTypes.DbInt;
                break;
            case "4":
            case "5":
            case "131":
                dbColumnInfo.Type = DbColumnTypes.DbNumeric;
                break;
            case "11":
                dbColumnInfo.Type = DbColumnTypes.DbBool;
                break;
            case "20":
                dbColumnInfo.Type = DbColumnTypes.DbBigInt;
                break;
            case "128":
                dbColumnInfo.Type = DbColumnTypes.DbBinary;
                break;
            case "129":
            case "130":
                dbColumnInfo.Type = DbColumnTypes.DbText;
                break;
            case "133":
            case "135":
                dbColumnInfo.Type = DbColumnTypes.DbDateTime;
                break;
            // Unlisted codes and a null OriginalType both end here as DbUnknown.
            default:
                dbColumnInfo.Type = DbColumnTypes.DbUnknown;
                break;
            }
            return dbColumnInfo;
        }
    }
}
