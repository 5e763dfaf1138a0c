namespace RenlaRa.Desktop.Services;

/// <summary>
/// Service for checking and applying application updates via Velopack.
/// </summary>
public interface IUpdateService
{
    /// <summary>
    /// Checks for a newer version.
    /// Returns a result with Error field set on failure.
    /// </summary>
    Task<UpdateCheckResult> CheckForUpdatesAsync();

    /// <summary>
    /// Downloads the update package in the background.
    /// Reports progress via the callback parameter (0-100).
    /// </summary>
    Task DownloadUpdateAsync(Action<int>? progressCallback = null);

    /// <summary>
    /// Applies the downloaded update and restarts the application.
    /// Only call when <see cref="IsDownloaded"/> is true.
    /// </summary>
    void ApplyUpdateAndRestart();

    /// <summary>
    /// True if a newer version has been found by <see cref="CheckForUpdatesAsync"/>.
    /// </summary>
    bool IsUpdateAvailable { get; }

    /// <summary>
    /// True if the update package has been downloaded and is ready to apply.
    /// </summary>
    bool IsDownloaded { get; }

    /// <summary>
    /// Latest version string from the most recent check.
    /// Null if no check has been performed.
    /// </summary>
    string? LatestVersion { get; }

    /// <summary>
    /// Current installed version.
    /// </summary>
    string CurrentVersion { get; }

    /// <summary>
    /// True if the app is running as a Velopack-installed version.
    /// </summary>
    bool IsInstalled { get; }
}
