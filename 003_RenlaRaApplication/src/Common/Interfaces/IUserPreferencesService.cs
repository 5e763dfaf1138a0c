namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Provides access to user and system preferences. Backed by the database.
/// </summary>
public interface IUserPreferencesService
{
    /// <summary>
    /// Raised when a preference changes so that dependent views can refresh.
    /// </summary>
    event EventHandler<PreferencesChangedEventArgs>? PreferencesChanged;

    // Currency & Formatting
    string DefaultCurrency { get; set; }
    /// <summary>
    /// This is the stored setting; the format service reads it again on refresh.
    /// </summary>
    string DateFormat { get; set; }
    DayOfWeek FirstDayOfWeek { get; set; }
    /// <summary>
    /// Month number that starts the fiscal year, where 1 is January.
    /// </summary>
    int FiscalYearStartMonth { get; set; }

    // Defaults
    Guid? DefaultAccountId { get; set; }

    // View Mode Persistence
    ViewMode CurrentViewMode { get; set; }

    // AI Settings
    bool EnableAICategorization { get; set; }
    /// <summary>
    /// Threshold used to decide whether an AI category suggestion is accepted.
    /// </summary>
    int AIConfidenceThreshold { get; set; }
    bool AllowAnonymizedData { get; set; }
    bool IncludeMerchantNames { get; set; }
    bool IncludeAmounts { get; set; }

    // Advanced Settings
    bool UnlockReconciledTransactions { get; set; }

    // Backup Scheduling
    bool AutoBackupEnabled { get; set; }
    /// <summary>
    /// Auto-backup runs every this many days, and only this many backups are kept.
    /// </summary>
    int BackupFrequencyDays { get; set; }
    int BackupRetentionCount { get; set; }

    // Lifecycle
    Task LoadAsync(CancellationToken ct = default);
    /// <summary>
    /// Values only persist once SaveAsync is called.
    /// </summary>
    Task ReloadAsync(CancellationToken ct = default);
    Task SaveAsync(CancellationToken ct = default);
    Task ResetToDefaultsAsync(CancellationToken ct = default);

    // Generic Access
    T GetPreference<T>(string key, T defaultValue = default!);
    /// <summary>
    /// Generic access through string keys, for preferences without a typed property.
    /// </summary>
    void SetPreference<T>(string key, T value);
}

/// <summary>
/// View mode options for filtering transactions.
/// </summary>
public enum ViewMode
{
    All,
    Personal,
    Business
}
