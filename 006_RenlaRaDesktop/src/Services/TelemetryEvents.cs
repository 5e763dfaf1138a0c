namespace RenlaRa.Desktop.Services;

/// <summary>
/// Event names and segment keys for Countly analytics must always be named constants /
/// references to enums, never inline strings, so no event name, even a benign one like
/// "dashboard_viewed", could ever accidentally carry interpolated runtime data.
/// </summary>
public static class TelemetryEvents
{
    /// <summary>
    /// Values are the wire names on the analytics server; renaming one splits its history into two
    /// events.
    /// </summary>
    public const string DashboardViewed = "dashboard_viewed";
    public const string ReportGenerated = "report_generated";
    public const string TransactionCreated = "transaction_created";
    public const string ImportCompleted = "import_completed";
    public const string AiCategorizationUsed = "ai_categorization";
    public const string BackupCreated = "backup_created";
    public const string PdfStatementParsed = "pdf_parsed";
    public const string BankSyncCompleted = "bank_sync";
    public const string InvoiceCreated = "invoice_created";
    public const string BudgetViewed = "budget_viewed";
    public const string SettingsOpened = "settings_opened";
    public const string ThemeChanged = "theme_changed";
    public const string SessionStart = "session_start";
    public const string SessionEnd = "session_end";

    public const string ImportTypeCsv = "csv";
    public const string ImportTypeOfx = "ofx";
    public const string ImportTypeQif = "qif";
    public const string ImportTypeQbo = "qbo";

    /// <summary>
    /// Ordinal equality, so "CSV" or " csv" are rejected rather than sent.
    /// </summary>
    public static bool IsValidImportType(string importType) =>
        importType == ImportTypeCsv
        || importType == ImportTypeOfx
        || importType == ImportTypeQif
        || importType == ImportTypeQbo;

    public static bool IsValidAiTier(int tier)
    {
        // Accepts 1 through 4 inclusive; 0 and 5 are rejected.
        return tier is >= 1 and <= 4;
    }
}
