namespace RenlaRa.Infrastructure.Licensing.Configuration;

/// <summary>
/// Configuration options for the licensing system.
/// </summary>
public sealed class LicensingOptions
{
    /// <summary>
    /// The configuration section name.
    /// </summary>
    public const string SectionName = "Licensing";

    /// <summary>
    /// Gets or sets the license server URL.
    /// </summary>
    public string ServerUrl { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the public key for license validation.
    /// </summary>
    public string PublicKey { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the number of days between license check-ins.
    /// </summary>
    public int CheckInIntervalDays { get; set; } = 7;

    /// <summary>
    /// Gets or sets the grace period in days after a failed check-in.
    /// </summary>
    public int GracePeriodDays { get; set; } = 14;

    /// <summary>
    /// Gets or sets the trial duration in days.
    /// </summary>
    public int TrialDurationDays { get; set; } = 30;

    /// <summary>
    /// Gets or sets the HTTP timeout in seconds for server requests.
    /// </summary>
    public int HttpTimeoutSeconds { get; set; } = 30;

    /// <summary>
    /// Gets or sets whether offline mode is allowed when the server is unreachable.
    /// </summary>
    public bool AllowOfflineOperation { get; set; } = true;

    /// <summary>
    /// Gets or sets the folder that holds the stored license; empty means the settings folder.
    /// </summary>
    public string StorageDirectory { get; set; } = string.Empty;
}
