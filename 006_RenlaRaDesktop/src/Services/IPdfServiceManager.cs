using System.Threading;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Manages the lifecycle of the local PDF microservice
/// that runs as a localhost HTTP process.
/// </summary>
public interface IPdfServiceManager
{
    /// <summary>True when the user has PDF service enabled in Settings.</summary>
    bool IsEnabled { get; }

    /// <summary>True when the microservice process is running and healthy.</summary>
    bool IsRunning { get; }

    /// <summary>True when the service was enabled but failed to start.</summary>
    bool IsServiceUnavailable { get; }

    /// <summary>Human-readable status message.</summary>
    string StatusMessage { get; }

    /// <summary>
    /// Starts the service if enabled and not already running.
    /// Safe to call multiple times.
    /// </summary>
    Task EnsureRunningAsync(CancellationToken ct = default);

    /// <summary>Stops the service process if running.</summary>
    void Stop();

    /// <summary>
    /// Attempts a lightweight health-check against the running service.
    /// </summary>
    Task<bool> CheckHealthAsync(CancellationToken ct = default);
}
