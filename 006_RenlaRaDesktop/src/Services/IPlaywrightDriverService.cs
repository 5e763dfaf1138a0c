using System.Threading;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Manages the on-disk Playwright browser. CheckInstalledAsync never downloads.
/// EnsureInstalledAsync may download and extract, reports status strings, and can be cancelled.
/// </summary>
public interface IPlaywrightDriverService
{
    /// <summary>True when the Playwright browser is installed and ready to use.</summary>
    bool IsInstalled { get; }

    /// <summary>True while a download or extraction is in progress.</summary>
    bool IsDownloading { get; }

    /// <summary>
    /// Checks whether the browser is already installed on disk
    /// without triggering a download.
    /// </summary>
    Task<bool> CheckInstalledAsync(CancellationToken ct = default);

    /// <summary>
    /// Ensures the browser is installed. If already present, returns immediately.
    /// </summary>
    /// <param name="progress">
    /// Reports human-readable status strings.
    /// </param>
    Task EnsureInstalledAsync(IProgress<string>? progress = null, CancellationToken ct = default);
}
