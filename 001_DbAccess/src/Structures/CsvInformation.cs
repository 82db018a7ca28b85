using System.Collections.Generic;

namespace DbAccess.Structures
{
    /// <summary>
    /// Describes a CSV file for LoadCSVData. CsvColumns names the target column of each field
    /// (null: the table's columns in order); CompanyIDValue, when set, is written to CompanyIDfield
    /// of every row.
    /// </summary>
    public class CsvInformation
    {
        public string FileName { get; set; }
        public string Database { get; set; }
        public string TableName { get; set; }
        public string Encoding { get; set; } = "utf-8";
        public string FieldSeperator { get; set; } = ";";
        public string OptionallyEnclosedBy { get; set; }
        public string LineSeperator { get; set; } = "\n";
        public int IgnoreLines { get; set; }
        public List<string> CsvColumns { get; set; }
        public string CompanyIDValue { get; set; }
        public string CompanyIDfield { get; set; }
    }
}
