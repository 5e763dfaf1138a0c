using System.IO.Compression;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Manages the Playwright node driver used for browser automation.
/// When the driver does not ship with the app, a driver zip is downloaded and
/// extracted on first launch to %AppData%\RenlaRa\playwright-driver\{version}\.
///
/// At runtime the .NET Playwright package looks up the driver via the
/// PLAYWRIGHT_DRIVER_SEARCH_PATH env var, which we set to the version-specific
/// downloaded driver directory.
/// </summary>
public sealed class PlaywrightDriverService : IPlaywrightDriverService
{
    private const string BlobBaseUrl = "https://downloads.example/releases";

    // When set, the .NET Playwright package reads driver files from PATH\.playwright\node\{PLATFORM}\.
    // We set this to the AppData\RenlaRa\playwright-driver\{version}\ directory.
    private const string DriverSearchPathEnvVar = "PLAYWRIGHT_DRIVER_SEARCH_PATH";

    private readonly Microsoft.Extensions.Logging.ILogger<PlaywrightDriverService> _logger;
    private readonly System.Net.Http.IHttpClientFactory _httpClientFactory;
    private volatile bool _isDownloading;

    public PlaywrightDriverService(
        System.Net.Http.IHttpClientFactory httpClientFactory,
        Microsoft.Extensions.Logging.ILogger<PlaywrightDriverService> logger)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    public bool IsInstalled { get; private set; }

    public bool IsDownloading => _isDownloading;

    public async System.Threading.Tasks.Task<bool> CheckInstalledAsync(System.Threading.CancellationToken ct = default)
    {
        await System.Threading.Tasks.Task.CompletedTask;
        IsInstalled = BundledDriverExists() || System.IO.File.Exists(GetDownloadedNodeExePath());
        return IsInstalled;
    }

    public async System.Threading.Tasks.Task EnsureInstalledAsync(
        System.IProgress<string>? progress = null,
        System.Threading.CancellationToken ct = default)
    {
        // 1. Bundled with the app? Nothing to do — the driver already ships in .playwright/node.
        if (BundledDriverExists())
        {
            IsInstalled = true;
            _logger.LogDebug("Playwright driver is bundled with the app; no download needed.");
            return;
        }

        // 2. Already downloaded from a previous launch? Make sure the SearchPath env var
        //    is set (a fresh process launches clean) and we're done.
        if (System.IO.File.Exists(GetDownloadedNodeExePath()))
        {
            ApplyDriverSearchPath();
            IsInstalled = true;
            return;
        }

        // 3. Download + extract. First launch only.
        await DownloadAndExtractAsync(progress, ct);

        // 4. Set the env var so the .NET Playwright client picks up the extracted driver.
        ApplyDriverSearchPath();

        // 5. Verify the install took.
        if (!System.IO.File.Exists(GetDownloadedNodeExePath()))
        {
            throw new System.InvalidOperationException(
                "Browser automation components could not be installed: the Playwright " +
                "driver was downloaded but the expected files are missing after extraction.");
        }

        IsInstalled = true;
    }

    // ── Download + extract ───────────────────────────────────────────────────

    private async System.Threading.Tasks.Task DownloadAndExtractAsync(
        System.IProgress<string>? progress,
        System.Threading.CancellationToken ct)
    {
        if (_isDownloading)
            throw new System.InvalidOperationException("A Playwright driver download is already in progress.");

        _isDownloading = true;
        try
        {
            var runtimeId = GetRuntimeIdentifier();
            var driverVersion = GetDriverVersion();
            var zipUrl = $"{BlobBaseUrl}/playwright/stable/{runtimeId}/playwright-driver-{driverVersion}.zip";

            var driversRoot = GetDriversRoot();
            _logger.LogInformation(
                "Downloading Playwright driver {Version} from {Url}",
                driverVersion, zipUrl);
            progress?.Report("Preparing browser automation (one-time setup)...");

            System.IO.Directory.CreateDirectory(driversRoot);
            var tempZipPath = System.IO.Path.Combine(
                System.IO.Path.GetTempPath(), $"renlara-playwright-{System.Guid.NewGuid():N}.zip");

            try
            {
                using var httpClient = _httpClientFactory.CreateClient();
                httpClient.Timeout = System.TimeSpan.FromMinutes(20);

                using var response = await httpClient.GetAsync(zipUrl, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, ct);
                if (!response.IsSuccessStatusCode)
                {
                    throw new System.InvalidOperationException(
                        $"Could not download browser automation components (HTTP {(int)response.StatusCode} " +
                        $"for driver {driverVersion}). Please try again later or check your internet connection.");
                }

                var totalBytes = response.Content.Headers.ContentLength;
                await using var contentStream = await response.Content.ReadAsStreamAsync(ct);
                await using (var fileStream = new System.IO.FileStream(
                    tempZipPath, System.IO.FileMode.Create, System.IO.FileAccess.Write,
                    System.IO.FileShare.None, bufferSize: 81920))
                {
                    var buffer = new byte[81920];
                    long totalRead = 0;
                    int bytesRead;
                    var lastReportedPercent = -1;

                    while ((bytesRead = await contentStream.ReadAsync(buffer, ct)) > 0)
                    {
                        await fileStream.WriteAsync(buffer.AsMemory(0, bytesRead), ct);
                        totalRead += bytesRead;

                        if (totalBytes is > 0)
                        {
                            var percent = (int)((double)totalRead / totalBytes.Value * 100);
                            if (percent != lastReportedPercent)
                            {
                                lastReportedPercent = percent;
                                progress?.Report(
                                    $"Downloading browser automation components (one-time, ~100 MB)... {percent}%");
                            }
                        }
                    }

                    _logger.LogInformation("Playwright driver download complete: {Bytes} bytes", totalRead);
                }

                progress?.Report("Extracting browser automation components...");

                // The zip holds a `.playwright/node/{PLATFORM}/...` hierarchy. Extract it under
                // driversRoot so the final path is exactly what the .NET Playwright client looks
                // for under PLAYWRIGHT_DRIVER_SEARCH_PATH.
                var extractedPath = System.IO.Path.Combine(driversRoot, ".playwright");
                if (System.IO.Directory.Exists(extractedPath))
                {
                    try { System.IO.Directory.Delete(extractedPath, recursive: true); }
                    catch (System.Exception ex) { _logger.LogWarning(ex, "Could not remove stale Playwright driver dir"); }
                }

                System.IO.Compression.ZipFile.ExtractToDirectory(
                    tempZipPath, driversRoot, overwriteFiles: true);

                _logger.LogInformation("Playwright driver extracted to {Path}", driversRoot);
            }
            finally
            {
                // Best-effort cleanup — safe to leak the temp file if the process is killed.
                try { if (System.IO.File.Exists(tempZipPath)) System.IO.File.Delete(tempZipPath); }
                catch { }
            }
        }
        catch (System.OperationCanceledException)
        {
            _logger.LogInformation("Playwright driver download was cancelled.");
            throw;
        }
        catch (System.Net.Http.HttpRequestException ex)
        {
            _logger.LogError(ex, "Failed to download Playwright driver.");
            throw new System.InvalidOperationException(
                "Could not download browser automation components. " +
                "Please check your internet connection and try again.", ex);
        }
        finally
        {
            _isDownloading = false;
        }
    }

    private void ApplyDriverSearchPath()
    {
        System.Environment.SetEnvironmentVariable(
            DriverSearchPathEnvVar,
            GetDriversRoot());
        _logger.LogDebug("Set {Var} to {Path}", DriverSearchPathEnvVar, GetDriversRoot());
    }

    // ── Path helpers ─────────────────────────────────────────────────────────

    /// <summary>True when the driver ships with the app itself.</summary>
    private static bool BundledDriverExists()
    {
        var baseDir = System.AppContext.BaseDirectory;
        var nodePath = System.IO.Path.Combine(
            baseDir, ".playwright", "node", GetPlatformDir(), GetNodeExeName());
        return System.IO.File.Exists(nodePath);
    }

    /// <summary>Absolute path of the user-writable driver directory.</summary>
    private static string GetDriversRoot()
    {
        var appData = System.Environment.GetFolderPath(
            System.Environment.SpecialFolder.ApplicationData);
        return System.IO.Path.Combine(appData, "RenlaRa", "playwright-driver", GetDriverVersion());
    }

    /// <summary>Expected full path of node.exe/node after download+extract.</summary>
    private static string GetDownloadedNodeExePath()
    {
        var driversRoot = GetDriversRoot();
        return System.IO.Path.Combine(
            driversRoot, ".playwright", "node", GetPlatformDir(), GetNodeExeName());
    }

    private static string GetDriverVersion()
    {
        var version = typeof(Microsoft.Playwright.Playwright).Assembly.GetName().Version;
        if (version is not null)
            return $"{version.Major}.{version.Minor}.{version.Build}";

        return "unknown";
    }

    /// <summary>Subpath under .playwright/node/ where node.exe lives for this OS/arch.</summary>
    private static string GetPlatformDir()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return "win32_x64";
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            return RuntimeInformation.OSArchitecture == System.Runtime.InteropServices.Architecture.Arm64
                ? "darwin-arm64" : "darwin-x64";
        // Linux
        return RuntimeInformation.OSArchitecture == System.Runtime.InteropServices.Architecture.Arm64
            ? "linux-arm64" : "linux-x64";
    }

    private static string GetNodeExeName() =>
        RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "node.exe" : "node";

    /// <summary>.NET runtime identifier that matches the download URL scheme.</summary>
    private static string GetRuntimeIdentifier()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return "win-x64";
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            return RuntimeInformation.OSArchitecture == System.Runtime.InteropServices.Architecture.Arm64
                ? "osx-arm64" : "osx-x64";
        return RuntimeInformation.OSArchitecture == System.Runtime.InteropServices.Architecture.Arm64
            ? "linux-arm64" : "linux-x64";
    }
}
