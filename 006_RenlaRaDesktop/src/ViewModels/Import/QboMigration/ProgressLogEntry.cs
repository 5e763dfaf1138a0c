/*
 * Holds one unchangeable progress log line with its message, time and severity.
 */
namespace RenlaRa.Desktop.ViewModels.Import.QboMigration;

public class ProgressLogEntry
{
    public required string Message { get; init; }
    public DateTime Timestamp { get; init; }
    public LogSeverity Severity { get; init; }

    /// <summary>
    /// Shows the time on a 24-hour clock, without the date.
    /// </summary>
    public string TimestampText => Timestamp.ToString("HH:mm:ss");
}
