/*
 * DbLongText is the first member, so it is this enum's default (0) value.
 */
namespace DbAccess.Structures
{
    public enum DbColumnTypes
    {
        DbLongText, 
        DbNumeric,
        DbInt,
        DbBigInt,
        DbBool,
        DbText,
        DbDate,
        DbTime,
        DbDateTime,
        DbBinary,
        DbTimeStamp,
        DbXML,
        DbUnknown
    }
}
