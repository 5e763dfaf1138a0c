namespace RenlaRa.Desktop.Services;

/// <summary>
/// Severity of a notification.
/// </summary>
public enum NotificationSeverity
{
    Info,
    Success,
    Warning,
    Error
}
/// <summary>
/// Ordered by severity so a minimum level compares numerically. With Information (2), Verbose and
/// Debug are dropped.
/// </summary>
public enum LogLevel
{
    Verbose = 0,
    Debug = 1,
    Information = 2,
    Warning = 3,
    Error = 4,
    Fatal = 5,
    /// <summary>A log line whose level could not be read.</summary>
    Unknown = 6
}
public enum PageOrientation
{
    Portrait,
    Landscape
}
public enum PaperSize
{
    Letter,      // 216 × 279 mm (US standard)
    Legal,       // 216 × 356 mm
    A4,          // 210 × 297 mm (World standard)
    A3           // 297 × 420 mm
}
public enum PageMargins
{
    Normal,
    Narrow,
    Wide,
    None
}
public enum PrintScalingMode
{
    ShrinkToFit,
    FitColumnsOnOnePage,
    FitSheetOnOnePage,
    NoScaling
}
public enum OperationState
{
    Running,
    Completed,
    Failed,
    Cancelled
}
public enum UIDensity
{
    Compact,
    Comfortable,
    Spacious
}
public enum TransactionSaveMode
{
    /// <summary>New row saves automatically when focus leaves the row.</summary>
    AutoSaveOnRowChange,
    /// <summary>New row waits for explicit save.</summary>
    ConfirmEachRow
}
/// <summary>
/// Each level adds to the one before, so declaration order defines what is sent; keep the order.
/// </summary>
public enum TelemetryLevel
{
    /// <summary>Nothing is sent.</summary>
    Off,
    /// <summary>App version string + OS type only. NEVER financial data.</summary>
    Essential,
    /// <summary>Essential + categorized exception types.</summary>
    CrashReports,
    /// <summary>CrashReports + feature/tier/import-type counters. No finance values.</summary>
    UsageAnalytics,
    /// <summary>The level at which anonymous feature events are sent (the telemetry service's on/off switch).</summary>
    Anonymous = UsageAnalytics
}
