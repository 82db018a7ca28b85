// Stand-in for the enums of ADODB (Microsoft's COM data library, not available here): only the
// members the ADO adapter names. DataTypeEnum carries the OLE DB DBTYPE codes, which the schema
// rowsets report in DATA_TYPE.
namespace ADODB
{
    public enum CursorLocationEnum { adUseServer }

    public enum CursorTypeEnum { adOpenUnspecified, adOpenStatic }

    public enum LockTypeEnum { adLockUnspecified, adLockOptimistic }

    public enum CommandTypeEnum { adCmdText }

    public enum SchemaEnum
    {
        adSchemaTables, adSchemaColumns, adSchemaColumnPrivileges, adSchemaColumnsDomainUsage,
        adSchemaConstraintColumnUsage, adSchemaDimensions, adSchemaKeyColumnUsage, adSchemaMembers,
        adSchemaProcedureColumns, adSchemaSQLLanguages, adSchemaStatistics, adSchemaViewColumnUsage
    }

    public enum DataTypeEnum
    {
        adEmpty = 0, adSmallInt = 2, adInteger = 3, adSingle = 4, adDouble = 5, adDate = 7,
        adBoolean = 11, adVariant = 12, adDecimal = 14, adTinyInt = 16, adUnsignedTinyInt = 17,
        adUnsignedSmallInt = 18, adUnsignedInt = 19, adBigInt = 20, adUnsignedBigInt = 21, adGUID = 72,
        adBinary = 128, adChar = 129, adWChar = 130, adNumeric = 131, adDBDate = 133, adDBTime = 134,
        adDBTimeStamp = 135
    }
}

namespace ADOX
{
    // ADOX is only imported by the adapter; this keeps the namespace in existence.
    internal static class Catalog { }
}
