namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Interface for CUDA acceleration service that manages optional GPU-accelerated AI processing.
/// </summary>
public interface ICudaAccelerationService
{
    /// <summary>
    /// Whether CUDA acceleration is installed and ready to use.
    /// </summary>
    bool IsInstalled { get; }

    /// <summary>
    /// Whether a download is currently in progress.
    /// </summary>
    bool IsDownloading { get; }

    /// <summary>
    /// Checks if CUDA acceleration is installed.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>True if installed, false otherwise.</returns>
    Task<bool> CheckInstalledAsync(CancellationToken ct = default);

    /// <summary>
    /// Downloads and installs CUDA acceleration.
    /// </summary>
    /// <param name="progress">Progress reporter (0.0 to 1.0).</param>
    /// <param name="ct">Cancellation token.</param>
    Task DownloadAndInstallAsync(IProgress<double>? progress = null, CancellationToken ct = default);

    /// <summary>
    /// Gets the installation path for CUDA files.
    /// </summary>
    string GetInstallPath();
}
