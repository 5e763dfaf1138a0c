using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Service for looking up merchant IRS tax categories from payee names.
/// Provides high-confidence categorization by matching payee names against
/// IRS NSI Business Master File entries.
/// </summary>
public interface INSIMerchantLookupService
{
    /// <summary>
    /// Indicates whether the underlying NSI data is loaded and ready for lookups.
    /// </summary>
    bool IsReady { get; }

    /// <summary>
    /// Looks up a merchant by payee name. Returns a match result including the
    /// associated tax category, confidence level, and name index signals.
    /// Never throws -- returns a non-matching result on error.
    /// </summary>
    NSIMerchantLookupResult Lookup(string payeeName);

    /// <summary>
    /// Batch lookup for multiple payee names. Returns a dictionary keyed by
    /// the original payee name with the corresponding lookup result.
    /// Returns an empty dictionary if the input is empty.
    /// </summary>
    IReadOnlyDictionary<string, NSIMerchantLookupResult> BatchLookup(
        IEnumerable<string> payeeNames);

    /// <summary>
    /// Rebuilds all in-memory indexes from the underlying NSI merchant list.
    /// Call after NSI data is refreshed to pick up new or corrected entries.
    /// </summary>
    Task RebuildIndexAsync(CancellationToken ct = default);
}
