using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Service for downloading, parsing, caching, and querying IRS NSI Business Master Files.
/// </summary>
public interface INSIDataService
{
    /// <summary>
    /// Checks if data is already loaded.
    /// </summary>
    bool IsLoaded { get; }

    /// <summary>
    /// When the data was last refreshed, or null if never loaded.
    /// </summary>
    DateTime? LastRefreshed { get; }

    /// <summary>
    /// Initializes the NSI data: loads cache if available, otherwise downloads and parses.
    /// </summary>
    Task InitializeAsync(CancellationToken ct = default);

    /// <summary>
    /// Refreshes NSI data from the IRS. If <paramref name="force"/> is false,
    /// uses cached data when newer than 30 days.
    /// </summary>
    /// <returns>True if new data was downloaded, false if cached data was used.</returns>
    Task<bool> RefreshAsync(bool force = false, CancellationToken ct = default);

    /// <summary>
    /// Returns all parsed NSI merchant entries. Returns empty list if data is not loaded.
    /// Used by the diagnostic view to show raw NSI entries.
    /// </summary>
    IReadOnlyList<NSIMerchantEntry> GetAllMerchants();
}
