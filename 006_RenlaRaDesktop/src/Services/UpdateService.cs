/*
 * Wraps the Velopack update manager so the app can check a channel- and platform-specific feed for
 * a newer release, download it, and then apply it and restart. The three steps must run in order:
 * CheckForUpdatesAsync stores the found release in _pendingUpdate and sets the public flags,
 * DownloadUpdateAsync needs that pending release plus the auto-download setting, and
 * ApplyUpdateAndRestart needs IsDownloaded. GetOrCreateManager caches one manager per channel and
 * rebuilds it when the channel setting changes. Check and version lookups log failures and fall
 * back to null or defaults, while download and apply failures are rethrown as
 * InvalidOperationException.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Velopack;
using Velopack.Locators;
using Velopack.Sources;

namespace RenlaRa.Desktop.Services;

public class UpdateService : IUpdateService
{
    private readonly IDesktopSettingsService _settings;
    private readonly ILogger<UpdateService> _logger;
    /// <summary>
    /// Cached manager, reused only while the channel setting still equals _lastChannel.
    /// </summary>
    private UpdateManager? _updateManager;
    /// <summary>
    /// Release found by the last check; null means there is nothing to download or apply.
    /// </summary>
    private UpdateInfo? _pendingUpdate;
    private string? _lastChannel;

    public UpdateService(
        IDesktopSettingsService settings,
        ILogger<UpdateService> logger)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public bool IsUpdateAvailable { get; private set; }
    public bool IsDownloaded { get; private set; }
    public string? LatestVersion { get; private set; }

    public string CurrentVersion
    {
        get
        {
            try
            {
                var manager = GetOrCreateManager();
                if (manager?.IsInstalled == true)
                {
                    return manager.CurrentVersion?.ToString() ?? "0.0.0";
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Could not retrieve current version from Velopack");
            }

            return typeof(UpdateService).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
        }
    }

    public bool IsInstalled
    {
        get
        {
            try
            {
                // Reports false when the manager could not be built, as well as when the app is
                // not a Velopack install.
                return GetOrCreateManager()?.IsInstalled == true;
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Could not check if app is installed via Velopack");
                return false;
            }
        }
    }

    public async Task<UpdateCheckResult?> CheckForUpdatesAsync()
    {
        // This early return leaves _pendingUpdate and the flags exactly as the previous check set
        // them.
        if (!_settings.AutoCheckUpdates)
        {
            _logger.LogDebug("Auto-check updates is disabled, skipping update check");
            return null;
        }

        try
        {
            var manager = GetOrCreateManager();
            if (manager is not { IsInstalled: true })
            {
                _logger.LogDebug("App is not installed via Velopack, skipping update check");
                return null;
            }

            _logger.LogInformation("Checking for updates on channel: {Channel}", _settings.UpdateChannel);

            // A null result means the feed has no release newer than the installed one.
            _pendingUpdate = await manager.CheckForUpdatesAsync();

            // Guard against a feed/build skew that publishes the *currently
            // installed* build again: Velopack builds the apply plan only from
            // the full package, so it downloads the same bytes it just applied,
            // "applies" over the same folder and relaunches — infinite loop.
            if (_pendingUpdate is not null)
            {
                var targetVersion = _pendingUpdate.TargetFullRelease.Version.ToString();
                var targetBuild = ExtractBuildNumber(targetVersion);
                // Revision is the fourth version part, or -1 when no assembly version is found,
                // which turns the guard below off.
                var runningBuild = typeof(UpdateService).Assembly.GetName().Version?.Revision ?? -1;

                if (targetBuild is { } tb && runningBuild >= 0 && tb <= runningBuild)
                {
                    _logger.LogInformation(
                        "Ignoring update {Target} (build {TargetBuild}): not newer than the running build {RunningBuild} — avoids re-apply loop",
                        targetVersion, tb, runningBuild);
                    _pendingUpdate = null;
                    IsUpdateAvailable = false;
                    IsDownloaded = false;
                    // The check time is recorded even though the release was ignored.
                    _settings.LastUpdateCheck = DateTime.UtcNow;
                    return null;
                }
            }

            if (_pendingUpdate is not null)
            {
                var latestVersion = _pendingUpdate.TargetFullRelease.Version.ToString();
                LatestVersion = latestVersion;
                IsUpdateAvailable = true;
                IsDownloaded = false;

                // A skipped version still sets LatestVersion and IsUpdateAvailable. However, it
                // returns null and does not update LastUpdateCheck.
                if (!string.IsNullOrEmpty(_settings.SkippedVersion) &&
                    _settings.SkippedVersion == latestVersion)
                {
                    _logger.LogInformation(
                        "Update {Version} is available but user has skipped it",
                        latestVersion);
                    return null;
                }

                _settings.LastUpdateCheck = DateTime.UtcNow;

                _logger.LogInformation("Update available: {Version}", latestVersion);
                return new UpdateCheckResult(latestVersion, true);
            }
            else
            {
                _settings.LastUpdateCheck = DateTime.UtcNow;

                _logger.LogInformation("No updates available, app is up to date");
                return null;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Update check failed");
            return null;
        }
    }

    /// <summary>
    /// Needs a prior successful check, because without _pendingUpdate it returns at once.
    /// </summary>
    public async Task DownloadUpdateAsync(Action<int>? progressCallback = null)
    {
        if (_pendingUpdate is null)
        {
            _logger.LogWarning("No pending update to download");
            return;
        }

        if (!_settings.AutoDownloadUpdates)
        {
            _logger.LogDebug("Auto-download updates is disabled, skipping download");
            return;
        }

        try
        {
            var manager = GetOrCreateManager();
            if (manager is not { IsInstalled: true })
            {
                _logger.LogWarning("Cannot download update: app is not installed via Velopack");
                return;
            }

            _logger.LogInformation("Downloading update {Version}...", LatestVersion);

            // The lambda tolerates a null callback, so progress is simply discarded when no caller
            // listens.
            await manager.DownloadUpdatesAsync(_pendingUpdate, progress => progressCallback?.Invoke(progress));

            // Set only after the download finishes, and ApplyUpdateAndRestart refuses to run until
            // it is true.
            IsDownloaded = true;

            _logger.LogInformation(
                "Update {Version} downloaded successfully",
                LatestVersion);
        }
        catch (Exception ex)
        {
            // Unlike the check, download failures reach the caller, wrapped with the version in
            // the message.
            throw new InvalidOperationException($"Failed to download update {LatestVersion}", ex);
        }
    }

    public void ApplyUpdateAndRestart()
    {
        if (_pendingUpdate is null || !IsDownloaded)
        {
            _logger.LogWarning("Cannot apply update: no downloaded update available");
            return;
        }

        try
        {
            var manager = GetOrCreateManager();
            if (manager is not { IsInstalled: true })
            {
                _logger.LogWarning("Cannot apply update: app is not installed via Velopack");
                return;
            }

            _logger.LogInformation("Applying update {Version} and restarting...", LatestVersion);

            // Hands the downloaded release to Velopack, which applies it and relaunches the app.
            manager.ApplyUpdatesAndRestart(_pendingUpdate);
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Failed to apply update and restart", ex);
        }
    }

    /// <summary>
    /// Pulls a build number out of a version string. Version strings may be
    /// build-tagged ("1.0.0-build.440") or plain ("1.0.0.440").
    /// </summary>
    internal static int? ExtractBuildNumber(string? version)
    {
        // Returns null for empty input and for strings that fit neither form.
        if (string.IsNullOrEmpty(version)) return null;

        // Build-tagged form: "1.0.0-build.440"
        var channelMatch = Regex.Match(version, @"build\.(\d+)");
        // The "build.N" pattern may appear anywhere and its first match wins. A number too large
        // for int fails TryParse and falls through to the plain form.
        if (channelMatch.Success && int.TryParse(channelMatch.Groups[1].Value, out var n))
            return n;

        // Plain form: 1.0.0.440 — trailing revision is the build number
        var plainMatch = Regex.Match(version, @"^\d+\.\d+\.\d+\.(\d+)");
        if (plainMatch.Success && int.TryParse(plainMatch.Groups[1].Value, out var m))
            return m;

        return null;
    }

    private UpdateManager? GetOrCreateManager()
    {
        // A null channel setting is treated as "stable", both for the cache key and for the feed
        // path.
        var channel = _settings.UpdateChannel ?? "stable";
        if (_updateManager != null && _lastChannel == channel)
        {
            return _updateManager;
        }

        try
        {
            // Any OS that is neither Windows nor Linux is treated as macOS.
            var platform = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(
                System.Runtime.InteropServices.OSPlatform.Windows)
                ? "win"
                : System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(
                    System.Runtime.InteropServices.OSPlatform.Linux)
                    ? "linux"
                    : "osx";
            // For example, "stable/win" selects the stable Windows feed.
            var urlPath = $"{channel}/{platform}";

            var updateUrl = $"https://updates.example/releases/velopack/{urlPath}";
            var source = new SimpleWebSource(updateUrl);
            _updateManager = new UpdateManager(source);
            _lastChannel = channel;
            return _updateManager;
        }
        catch (Exception ex)
        {
            // On failure the previously cached manager and _lastChannel stay as they were, and the
            // caller receives null.
            _logger.LogWarning(ex, "Failed to create UpdateManager for channel: {Channel}", channel);
            return null;
        }
    }
}
