/*
 * Downloads and installs a CUDA native library bundle into a per-user folder for the current OS
 * and reports whether it is present. CheckInstalledAsync looks for one platform-specific library
 * file and stores the answer in IsInstalled. DownloadAndInstallAsync streams a zip to a temp file
 * with progress, clears the install folder, extracts the archive and checks again, while a flag
 * rejects calls made during a download. Failures other than cancellation reach the caller as
 * InvalidOperationException.
 */
using System.Net.Http;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;

namespace RenlaRa.Desktop.Services;

public class CudaAccelerationService : ICudaAccelerationService
{
    private const string BlobBaseUrl = "https://downloads.example/releases";
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<CudaAccelerationService> _logger;
    private volatile bool _isDownloading;

    public CudaAccelerationService(IHttpClientFactory httpClientFactory, ILogger<CudaAccelerationService> logger)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    public bool IsInstalled { get; private set; }
    public bool IsDownloading => _isDownloading;

    public async Task<bool> CheckInstalledAsync(CancellationToken ct = default)
    {
        // The check is one synchronous File.Exists; this await completes immediately.
        await Task.CompletedTask;
        var installPath = GetInstallPath();
        var cudaLibraryName = GetPrimaryCudaLibraryName();
        var cudaFilePath = Path.Combine(installPath, cudaLibraryName);
        IsInstalled = File.Exists(cudaFilePath);

        _logger.LogDebug("CUDA installed check: {Path} -> {Exists}", cudaFilePath, IsInstalled);
        return IsInstalled;
    }

    public async Task DownloadAndInstallAsync(IProgress<double>? progress = null, CancellationToken ct = default)
    {
        if (_isDownloading)
        {
            throw new InvalidOperationException("A CUDA download is already in progress.");
        }

        _isDownloading = true;
        try
        {
            var rid = GetRuntimeIdentifier();
            // The URL embeds the runtime identifier, so an unsupported OS requests an
            // "unsupported" path.
            var downloadUrl = $"{BlobBaseUrl}/cuda/stable/{rid}/cuda12-libs.zip";
            var installPath = GetInstallPath();

            _logger.LogInformation("Starting CUDA download from {Url} to {Path}", downloadUrl, installPath);
            // Progress goes 0, then download percentages, then 99 before extraction and 100 after
            // it.
            progress?.Report(0);

            Directory.CreateDirectory(installPath);
            // A Guid in "N" format gives each download its own temp file name.
            var tempZipPath = Path.Combine(Path.GetTempPath(), $"renlara-cuda-{Guid.NewGuid():N}.zip");

            try
            {
                using var httpClient = _httpClientFactory.CreateClient();
                httpClient.Timeout = TimeSpan.FromMinutes(30);

                // ResponseHeadersRead lets the body stream to disk instead of being buffered in
                // memory.
                using var response = await httpClient.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead, ct);
                response.EnsureSuccessStatusCode();

                var totalBytes = response.Content.Headers.ContentLength;
                _logger.LogInformation("CUDA zip size: {Size} bytes", totalBytes);

                await using (var contentStream = await response.Content.ReadAsStreamAsync(ct))
                await using (var fileStream = new FileStream(tempZipPath, FileMode.Create, FileAccess.Write, FileShare.None, 81920))
                {
                    var buffer = new byte[81920];
                    long totalRead = 0;
                    int bytesRead;

                    while ((bytesRead = await contentStream.ReadAsync(buffer, ct)) > 0)
                    {
                        await fileStream.WriteAsync(buffer.AsMemory(0, bytesRead), ct);
                        totalRead += bytesRead;

                        // With no usable Content-Length, no percentages are reported while
                        // downloading. Example: 200,000,000 total bytes and 50,000,000 read gives
                        // 25.0.
                        if (totalBytes > 0)
                        {
                            var percent = (double)totalRead / totalBytes.Value * 100.0;
                            progress?.Report(percent);
                        }
                    }

                    _logger.LogInformation("CUDA download complete: {Bytes} bytes", totalRead);
                }

                progress?.Report(99);

                if (Directory.Exists(installPath))
                {
                    // Only top-level files are removed; a file that cannot be deleted is logged
                    // and later overwritten by extraction.
                    foreach (var file in Directory.GetFiles(installPath))
                    {
                        try { File.Delete(file); }
                        catch (Exception ex) { _logger.LogWarning(ex, "Could not delete old CUDA file: {File}", file); }
                    }
                }

                ZipFile.ExtractToDirectory(tempZipPath, installPath, overwriteFiles: true);
                _logger.LogInformation("CUDA libs extracted to {Path}", installPath);

                progress?.Report(100);

                // Installation counts as successful only if the platform library file now exists.
                IsInstalled = await CheckInstalledAsync(ct);
                if (!IsInstalled)
                {
                    throw new InvalidOperationException($"CUDA installation verification failed. Expected sentinel file not found at {installPath}");
                }

                _logger.LogInformation("CUDA GPU acceleration installed successfully. Restart required to activate.");
            }
            finally
            {
                // The temp zip is removed whether the install succeeded or failed.
                try { if (File.Exists(tempZipPath)) File.Delete(tempZipPath); }
                catch { }
            }
        }
        catch (OperationCanceledException)
        {
            _logger.LogInformation("CUDA download was cancelled.");
            throw;
        }
        catch (HttpRequestException ex)
        {
            _logger.LogError(ex, "Failed to download CUDA libraries. Check network connectivity.");
            throw new InvalidOperationException("Failed to download CUDA libraries. Please check your internet connection and try again.", ex);
        }
        catch (Exception ex) when (ex is not InvalidOperationException and not OperationCanceledException)
        {
            // The filter lets this method's own InvalidOperationExceptions, such as the
            // verification failure, and cancellations pass through without being wrapped again.
            _logger.LogError(ex, "Unexpected error during CUDA installation.");
            throw new InvalidOperationException($"CUDA installation failed: {ex.Message}", ex);
        }
        finally
        {
            // Cleared on every outcome so a later download can start.
            _isDownloading = false;
        }
    }

    /// <summary>
    /// Builds ApplicationData/RenlaRa/runtimes/{rid}/native/cuda12; on Windows the rid is win-x64.
    /// </summary>
    public string GetInstallPath()
    {
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var rid = GetRuntimeIdentifier();
        return Path.Combine(appData, "RenlaRa", "runtimes", rid, "native", "cuda12");
    }

    private static string GetRuntimeIdentifier()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return "win-x64";
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            return "linux-x64";
        return "unsupported";
    }

    /// <summary>
    /// An unrecognized OS falls back to the Windows library name.
    /// </summary>
    private static string GetPrimaryCudaLibraryName()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return "ggml-cuda.dll";
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            return "libggml-cuda.so";
        return "ggml-cuda.dll";
    }
}
