namespace RenlaRa.Desktop.Services;

/// <summary>
/// Result of checking for updates, containing the update version if available.
/// </summary>
public record UpdateCheckResult(string? Version, bool IsAvailable);
