namespace RenlaRa.Desktop.Services;

/// <summary>
/// Captures the current main window to a PNG file.
/// </summary>
public interface IScreenshotService
{
    /// <summary>
    /// Capture the currently attached main window and write a PNG to the configured screenshot directory.
    /// Returns the saved file path, or null if the directory is unset or capture failed.
    /// </summary>
    /// <param name="screenName">A short slug used in the filename.</param>
    Task<string?> CaptureAsync(string screenName);
}
