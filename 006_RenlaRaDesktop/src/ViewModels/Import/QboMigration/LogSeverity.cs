namespace RenlaRa.Desktop.ViewModels.Import.QboMigration;

/// <summary>
/// Severity of a line in the QuickBooks migration progress log.
/// </summary>
public enum LogSeverity
{
    Info,
    Success,
    Warning,
    Error
}
