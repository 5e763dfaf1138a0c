using System;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Interface for managing AI model availability and Python service lifecycle.
/// </summary>
public interface IAIStatusManager
{
    /// <summary>
    /// Get current AI status snapshot
    /// </summary>
    AIStatusSnapshot GetCurrentStatus();

    /// <summary>
    /// Get detailed Python AI service status
    /// </summary>
    Task<PythonServiceStatus> GetPythonServiceStatusAsync();

    /// <summary>
    /// Ensure the local model is downloaded.
    /// </summary>
    Task EnsureLocalModelDownloadedAsync();

    /// <summary>
    /// Event raised when download progress changes
    /// </summary>
    event EventHandler<ModelDownloadProgressEventArgs>? DownloadProgressChanged;

    /// <summary>
    /// Event raised when download completes
    /// </summary>
    event EventHandler<ModelDownloadCompletedEventArgs>? DownloadCompleted;

    /// <summary>
    /// Event raised when AI availability changes
    /// </summary>
    event EventHandler? AIAvailabilityChanged;

    /// <summary>
    /// True when AI is available.
    /// </summary>
    bool IsAIAvailable { get; }
}
