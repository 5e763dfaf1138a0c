namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Extracts factual payee/entity names from raw transaction descriptions using an LLM,
/// with a persistent cache. Preserves location/branch identifiers (a common-infix department
/// store's shopping centre, a grocer's supermarket branch, or an ATM operator's venue)
/// so one code path serves household and sole-proprietor brand granularity.
/// </summary>
public interface IFriendlyNameExtractor
{
    /// <summary>
    /// Extracts the factual payee name from a single raw transaction description.
    /// Results are cached for future use.
    /// </summary>
    Task<string> ExtractFriendlyNameAsync(string rawDescription, CancellationToken ct = default);

    /// <summary>
    /// Batch extraction: extracts friendly names for multiple descriptions.
    /// Processes uncached descriptions in chunks of 15.
    /// </summary>
    /// <param name="rawDescriptions">Raw descriptions to process.</param>
    /// <param name="progress">Optional progress reporter (completed chunks, total chunks, current description).</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Dictionary mapping each raw description to its friendly name.</returns>
    Task<Dictionary<string, string>> ExtractFriendlyNamesAsync(
        IReadOnlyList<string> rawDescriptions,
        IProgress<(int completed, int total, string description)>? progress = null,
        CancellationToken ct = default);
}
