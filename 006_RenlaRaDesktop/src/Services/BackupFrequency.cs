namespace RenlaRa.Desktop.Services;

/// <summary>
/// Backup frequency options
/// </summary>
public enum BackupFrequency
{
    /// <summary>
    /// Daily is member zero, so a default value means a daily schedule.
    /// </summary>
    Daily,
    Weekly,
    Monthly
}
