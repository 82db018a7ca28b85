namespace eBalanceKitResources.Localisation {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um Änderungen hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ResourcesExport {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ResourcesExport() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("eBalanceKitResources.Localisation.ResourcesExport", typeof(ResourcesExport).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string AccountBalances {
            get {
                return ResourceManager.GetString("AccountBalances", resourceCulture);
            }
        }

        public static string AccountDetails {
            get {
                return ResourceManager.GetString("AccountDetails", resourceCulture);
            }
        }

        public static string AccountsWithProof {
            get {
                return ResourceManager.GetString("AccountsWithProof", resourceCulture);
            }
        }

        public static string Additions {
            get {
                return ResourceManager.GetString("Additions", resourceCulture);
            }
        }

        public static string Address {
            get {
                return ResourceManager.GetString("Address", resourceCulture);
            }
        }

        public static string AdjustmentOfIncome {
            get {
                return ResourceManager.GetString("AdjustmentOfIncome", resourceCulture);
            }
        }

        public static string AppropriationProfit {
            get {
                return ResourceManager.GetString("AppropriationProfit", resourceCulture);
            }
        }

        public static string AtLeastOneOption {
            get {
                return ResourceManager.GetString("AtLeastOneOption", resourceCulture);
            }
        }

        public static string Balance {
            get {
                return ResourceManager.GetString("Balance", resourceCulture);
            }
        }

        public static string BalanceListExport {
            get {
                return ResourceManager.GetString("BalanceListExport", resourceCulture);
            }
        }
        
        public static string BalanceListsByFile {
            get {
                return ResourceManager.GetString("BalanceListsByFile", resourceCulture);
            }
        }
        
        public static string BasisData {
            get {
                return ResourceManager.GetString("BasisData", resourceCulture);
            }
        }
        
        public static string BeginnigOfPeriod {
            get {
                return ResourceManager.GetString("BeginnigOfPeriod", resourceCulture);
            }
        }
        
        public static string BusinessManagementAddress {
            get {
                return ResourceManager.GetString("BusinessManagementAddress", resourceCulture);
            }
        }

        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }

        public static string CantExportLocked {
            get {
                return ResourceManager.GetString("CantExportLocked", resourceCulture);
            }
        }

        public static string CantUseTaxonomy {
            get {
                return ResourceManager.GetString("CantUseTaxonomy", resourceCulture);
            }
        }

        public static string ChangesEquityAccounts {
            get {
                return ResourceManager.GetString("ChangesEquityAccounts", resourceCulture);
            }
        }
        
        public static string Codes {
            get {
                return ResourceManager.GetString("Codes", resourceCulture);
            }
        }

        public static string Comment {
            get {
                return ResourceManager.GetString("Comment", resourceCulture);
            }
        }
        
        public static string CompanyExport {
            get {
                return ResourceManager.GetString("CompanyExport", resourceCulture);
            }
        }
        
        public static string CompanyInfo {
            get {
                return ResourceManager.GetString("CompanyInfo", resourceCulture);
            }
        }
        
        public static string Configuration {
            get {
                return ResourceManager.GetString("Configuration", resourceCulture);
            }
        }
        
        public static string Contact {
            get {
                return ResourceManager.GetString("Contact", resourceCulture);
            }
        }
        
        public static string ContingentLiabilities {
            get {
                return ResourceManager.GetString("ContingentLiabilities", resourceCulture);
            }
        }

        public static string Created_by {
            get {
                return ResourceManager.GetString("Created_by", resourceCulture);
            }
        }

        public static string CreatorOfDocument {
            get {
                return ResourceManager.GetString("CreatorOfDocument", resourceCulture);
            }
        }

        public static string DepreciationPeriod {
            get {
                return ResourceManager.GetString("DepreciationPeriod", resourceCulture);
            }
        }

        public static string DeterminationOfTaxableIncome {
            get {
                return ResourceManager.GetString("DeterminationOfTaxableIncome", resourceCulture);
            }
        }

        public static string DeterminationOfTaxableIncomeBusinessPartnership {
            get {
                return ResourceManager.GetString("DeterminationOfTaxableIncomeBusinessPartnership", resourceCulture);
            }
        }

        public static string DeterminationOfTaxableIncomeSpecialCases {
            get {
                return ResourceManager.GetString("DeterminationOfTaxableIncomeSpecialCases", resourceCulture);
            }
        }

        public static string DisclosureCriterions {
            get {
                return ResourceManager.GetString("DisclosureCriterions", resourceCulture);
            }
        }
        
        public static string DocumentIDs {
            get {
                return ResourceManager.GetString("DocumentIDs", resourceCulture);
            }
        }
        
        public static string DocumentInfo {
            get {
                return ResourceManager.GetString("DocumentInfo", resourceCulture);
            }
        }
        
        public static string DocumentRevisions {
            get {
                return ResourceManager.GetString("DocumentRevisions", resourceCulture);
            }
        }

        public static string EndOfPeriod {
            get {
                return ResourceManager.GetString("EndOfPeriod", resourceCulture);
            }
        }

        public static string EndOfPriorYearPeriod {
            get {
                return ResourceManager.GetString("EndOfPriorYearPeriod", resourceCulture);
            }
        }
        
        public static string EquityChangeStatement {
            get {
                return ResourceManager.GetString("EquityChangeStatement", resourceCulture);
            }
        }

        public static string ErrorCreateCSV {
            get {
                return ResourceManager.GetString("ErrorCreateCSV", resourceCulture);
            }
        }

        public static string ExaminationReport {
            get {
                return ResourceManager.GetString("ExaminationReport", resourceCulture);
            }
        }

        public static string Export {
            get {
                return ResourceManager.GetString("Export", resourceCulture);
            }
        }

        public static string ExportBalanceListFileName {
            get {
                return ResourceManager.GetString("ExportBalanceListFileName", resourceCulture);
            }
        }

        public static string ExportCSVError {
            get {
                return ResourceManager.GetString("ExportCSVError", resourceCulture);
            }
        }

        public static string ExportCSVFinancialYear {
            get {
                return ResourceManager.GetString("ExportCSVFinancialYear", resourceCulture);
            }
        }

        public static string ExportCSVHeaderAmount {
            get {
                return ResourceManager.GetString("ExportCSVHeaderAmount", resourceCulture);
            }
        }

        public static string ExportCSVHeaderBalanceList {
            get {
                return ResourceManager.GetString("ExportCSVHeaderBalanceList", resourceCulture);
            }
        }

        public static string ExportCSVHeaderGroup {
            get {
                return ResourceManager.GetString("ExportCSVHeaderGroup", resourceCulture);
            }
        }

        public static string ExportCSVHeaderGroupType {
            get {
                return ResourceManager.GetString("ExportCSVHeaderGroupType", resourceCulture);
            }
        }

        public static string ExportCSVHeaderName {
            get {
                return ResourceManager.GetString("ExportCSVHeaderName", resourceCulture);
            }
        }

        public static string ExportCSVHeaderNumber {
            get {
                return ResourceManager.GetString("ExportCSVHeaderNumber", resourceCulture);
            }
        }

        public static string ExportCSVHeaderSplitted {
            get {
                return ResourceManager.GetString("ExportCSVHeaderSplitted", resourceCulture);
            }
        }

        public static string ExportCSVHeaderTaxonomyID {
            get {
                return ResourceManager.GetString("ExportCSVHeaderTaxonomyID", resourceCulture);
            }
        }

        public static string ExportCSVName {
            get {
                return ResourceManager.GetString("ExportCSVName", resourceCulture);
            }
        }

        public static string ExportDescriptionBalanceList {
            get {
                return ResourceManager.GetString("ExportDescriptionBalanceList", resourceCulture);
            }
        }

        public static string ExportDescriptionCsv {
            get {
                return ResourceManager.GetString("ExportDescriptionCsv", resourceCulture);
            }
        }

        public static string ExportDescriptionFull {
            get {
                return ResourceManager.GetString("ExportDescriptionFull", resourceCulture);
            }
        }

        public static string ExportDescriptionPdf {
            get {
                return ResourceManager.GetString("ExportDescriptionPdf", resourceCulture);
            }
        }

        public static string ExportDescriptionPdfLikeXbrl {
            get {
                return ResourceManager.GetString("ExportDescriptionPdfLikeXbrl", resourceCulture);
            }
        }

        public static string ExportDescriptionXbrl {
            get {
                return ResourceManager.GetString("ExportDescriptionXbrl", resourceCulture);
            }
        }
        
        public static string ExportDescriptionXlsx {
            get {
                return ResourceManager.GetString("ExportDescriptionXlsx", resourceCulture);
            }
        }
        
        public static string ExportedFiles {
            get {
                return ResourceManager.GetString("ExportedFiles", resourceCulture);
            }
        }
        
        public static string ExportedFilesList {
            get {
                return ResourceManager.GetString("ExportedFilesList", resourceCulture);
            }
        }

        public static string ExportError {
            get {
                return ResourceManager.GetString("ExportError", resourceCulture);
            }
        }

        public static string ExportErrorMessage {
            get {
                return ResourceManager.GetString("ExportErrorMessage", resourceCulture);
            }
        }
        
        public static string ExportLabelBalanceList {
            get {
                return ResourceManager.GetString("ExportLabelBalanceList", resourceCulture);
            }
        }
        
        public static string ExportLabelCsv {
            get {
                return ResourceManager.GetString("ExportLabelCsv", resourceCulture);
            }
        }
        
        public static string ExportLabelFull {
            get {
                return ResourceManager.GetString("ExportLabelFull", resourceCulture);
            }
        }

        public static string ExportLabelPdf {
            get {
                return ResourceManager.GetString("ExportLabelPdf", resourceCulture);
            }
        }

        public static string ExportLabelPdfLikeXbrl {
            get {
                return ResourceManager.GetString("ExportLabelPdfLikeXbrl", resourceCulture);
            }
        }
        
        public static string ExportLabelXbrl {
            get {
                return ResourceManager.GetString("ExportLabelXbrl", resourceCulture);
            }
        }
        
        public static string ExportLabelXlsx {
            get {
                return ResourceManager.GetString("ExportLabelXlsx", resourceCulture);
            }
        }

        public static string ExportOf {
            get {
                return ResourceManager.GetString("ExportOf", resourceCulture);
            }
        }

        public static string ExportPdf {
            get {
                return ResourceManager.GetString("ExportPdf", resourceCulture);
            }
        }

        public static string ExportReportAssistent {
            get {
                return ResourceManager.GetString("ExportReportAssistent", resourceCulture);
            }
        }

        public static string ExportSelectReportParts {
            get {
                return ResourceManager.GetString("ExportSelectReportParts", resourceCulture);
            }
        }
        
        public static string ExportSetExportType {
            get {
                return ResourceManager.GetString("ExportSetExportType", resourceCulture);
            }
        }

        public static string ExportSuccess {
            get {
                return ResourceManager.GetString("ExportSuccess", resourceCulture);
            }
        }

        public static string ExportSuccessMessage {
            get {
                return ResourceManager.GetString("ExportSuccessMessage", resourceCulture);
            }
        }

        public static string FileNotExists {
            get {
                return ResourceManager.GetString("FileNotExists", resourceCulture);
            }
        }
        
        public static string FiscalYear {
            get {
                return ResourceManager.GetString("FiscalYear", resourceCulture);
            }
        }
        
        public static string FixedAssets {
            get {
                return ResourceManager.GetString("FixedAssets", resourceCulture);
            }
        }
        
        public static string General {
            get {
                return ResourceManager.GetString("General", resourceCulture);
            }
        }
        
        public static string Geschaftsjahr {
            get {
                return ResourceManager.GetString("Geschaftsjahr", resourceCulture);
            }
        }
        
        public static string Handeksbilanzwert {
            get {
                return ResourceManager.GetString("Handeksbilanzwert", resourceCulture);
            }
        }
        
        public static string IncomeStatement {
            get {
                return ResourceManager.GetString("IncomeStatement", resourceCulture);
            }
        }

        public static string IncomeStatement1 {
            get {
                return ResourceManager.GetString("IncomeStatement1", resourceCulture);
            }
        }
        
        public static string IncomeStatementMicroBilG {
            get {
                return ResourceManager.GetString("IncomeStatementMicroBilG", resourceCulture);
            }
        }

        public static string InsufficientRights {
            get {
                return ResourceManager.GetString("InsufficientRights", resourceCulture);
            }
        }
        
        public static string Listing {
            get {
                return ResourceManager.GetString("Listing", resourceCulture);
            }
        }
        
        public static string MainTitle {
            get {
                return ResourceManager.GetString("MainTitle", resourceCulture);
            }
        }
        
        public static string ManagementReport {
            get {
                return ResourceManager.GetString("ManagementReport", resourceCulture);
            }
        }
        
        public static string MsgCompanyNameMissing {
            get {
                return ResourceManager.GetString("MsgCompanyNameMissing", resourceCulture);
            }
        }

        public static string NoExcelInstalled {
            get {
                return ResourceManager.GetString("NoExcelInstalled", resourceCulture);
            }
        }

        public static string Notes {
            get {
                return ResourceManager.GetString("Notes", resourceCulture);
            }
        }
        
        public static string NotesBelowBalanceSheet {
            get {
                return ResourceManager.GetString("NotesBelowBalanceSheet", resourceCulture);
            }
        }

        public static string NotesRechKredV {
            get {
                return ResourceManager.GetString("NotesRechKredV", resourceCulture);
            }
        }
        
        public static string NtAssGross {
            get {
                return ResourceManager.GetString("NtAssGross", resourceCulture);
            }
        }
        
        public static string NtAssGrossShort {
            get {
                return ResourceManager.GetString("NtAssGrossShort", resourceCulture);
            }
        }
        
        public static string NtAssNet {
            get {
                return ResourceManager.GetString("NtAssNet", resourceCulture);
            }
        }
        
        public static string NtBsInfoLiab {
            get {
                return ResourceManager.GetString("NtBsInfoLiab", resourceCulture);
            }
        }
        
        public static string NtBsInfoReceiv {
            get {
                return ResourceManager.GetString("NtBsInfoReceiv", resourceCulture);
            }
        }

        public static string OpenFolder {
            get {
                return ResourceManager.GetString("OpenFolder", resourceCulture);
            }
        }
        
        public static string OtherInformation {
            get {
                return ResourceManager.GetString("OtherInformation", resourceCulture);
            }
        }
        
        public static string OtherReportElements {
            get {
                return ResourceManager.GetString("OtherReportElements", resourceCulture);
            }
        }
        
        public static string Others {
            get {
                return ResourceManager.GetString("Others", resourceCulture);
            }
        }
        
        public static string ParentCompany {
            get {
                return ResourceManager.GetString("ParentCompany", resourceCulture);
            }
        }
        
        public static string PreviousPeriods {
            get {
                return ResourceManager.GetString("PreviousPeriods", resourceCulture);
            }
        }
        
        public static string ProgressBarInfoForXlsxExport {
            get {
                return ResourceManager.GetString("ProgressBarInfoForXlsxExport", resourceCulture);
            }
        }
        
        public static string ReconciliationNews {
            get {
                return ResourceManager.GetString("ReconciliationNews", resourceCulture);
            }
        }

        public static string ReconciliationOfPriorPeriods {
            get {
                return ResourceManager.GetString("ReconciliationOfPriorPeriods", resourceCulture);
            }
        }
        
        public static string RegistryEntry {
            get {
                return ResourceManager.GetString("RegistryEntry", resourceCulture);
            }
        }
        
        public static string Report {
            get {
                return ResourceManager.GetString("Report", resourceCulture);
            }
        }
        
        public static string ReportBelongsTo {
            get {
                return ResourceManager.GetString("ReportBelongsTo", resourceCulture);
            }
        }
        
        public static string ReportFeatures {
            get {
                return ResourceManager.GetString("ReportFeatures", resourceCulture);
            }
        }

        public static string ReportInfo {
            get {
                return ResourceManager.GetString("ReportInfo", resourceCulture);
            }
        }
        
        public static string ReportingPeriodInfo {
            get {
                return ResourceManager.GetString("ReportingPeriodInfo", resourceCulture);
            }
        }
        
        public static string ReportParts {
            get {
                return ResourceManager.GetString("ReportParts", resourceCulture);
            }
        }

        public static string SelectedExport {
            get {
                return ResourceManager.GetString("SelectedExport", resourceCulture);
            }
        }
        
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        public static string Shareholders {
            get {
                return ResourceManager.GetString("Shareholders", resourceCulture);
            }
        }

        public static string ShowAccounts {
            get {
                return ResourceManager.GetString("ShowAccounts", resourceCulture);
            }
        }
        
        public static string ShowAccountsInGroup {
            get {
                return ResourceManager.GetString("ShowAccountsInGroup", resourceCulture);
            }
        }

        public static string ShowComments {
            get {
                return ResourceManager.GetString("ShowComments", resourceCulture);
            }
        }
        
        public static string ShowMandatoryOnly {
            get {
                return ResourceManager.GetString("ShowMandatoryOnly", resourceCulture);
            }
        }

        public static string ShowNILValues {
            get {
                return ResourceManager.GetString("ShowNILValues", resourceCulture);
            }
        }

        public static string ShowOriginalAccountForSplitted {
            get {
                return ResourceManager.GetString("ShowOriginalAccountForSplitted", resourceCulture);
            }
        }

        public static string ShowReconciliation {
            get {
                return ResourceManager.GetString("ShowReconciliation", resourceCulture);
            }
        }
        
        public static string Steuerbilanzwert {
            get {
                return ResourceManager.GetString("Steuerbilanzwert", resourceCulture);
            }
        }

        public static string Tables {
            get {
                return ResourceManager.GetString("Tables", resourceCulture);
            }
        }
        
        public static string TakeSomeTime {
            get {
                return ResourceManager.GetString("TakeSomeTime", resourceCulture);
            }
        }
        
        public static string TakeSomeTimeCaption {
            get {
                return ResourceManager.GetString("TakeSomeTimeCaption", resourceCulture);
            }
        }
        
        public static string TaxBases {
            get {
                return ResourceManager.GetString("TaxBases", resourceCulture);
            }
        }
        
        public static string TradeBalance {
            get {
                return ResourceManager.GetString("TradeBalance", resourceCulture);
            }
        }
        
        public static string TransfersCommercialCodeToTax {
            get {
                return ResourceManager.GetString("TransfersCommercialCodeToTax", resourceCulture);
            }
        }
        
        public static string TypeHintBool {
            get {
                return ResourceManager.GetString("TypeHintBool", resourceCulture);
            }
        }
        
        public static string TypeHintDate {
            get {
                return ResourceManager.GetString("TypeHintDate", resourceCulture);
            }
        }
        
        public static string TypeHintDecimal {
            get {
                return ResourceManager.GetString("TypeHintDecimal", resourceCulture);
            }
        }
        
        public static string TypeHintInt {
            get {
                return ResourceManager.GetString("TypeHintInt", resourceCulture);
            }
        }
        
        public static string TypeHintText {
            get {
                return ResourceManager.GetString("TypeHintText", resourceCulture);
            }
        }
        
        public static string Überleitung_aktuell {
            get {
                return ResourceManager.GetString("Überleitung_aktuell", resourceCulture);
            }
        }
        
        public static string ValueOfActualYear {
            get {
                return ResourceManager.GetString("ValueOfActualYear", resourceCulture);
            }
        }
        
        public static string Vorperloden {
            get {
                return ResourceManager.GetString("Vorperloden", resourceCulture);
            }
        }

        public static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
    }
}
