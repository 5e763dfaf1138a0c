namespace RenlaRa.Application.AI.Discovery;

/// <summary>
/// Result of category discovery analysis.
/// </summary>
/// <param name="ProposedCategories">Category names proposed by the LLM.</param>
/// <param name="SampleTransactionCount">Number of transactions analyzed.</param>
/// <param name="EstimatedCoverage">Estimated coverage (0-1) that proposed categories would cover the sample.</param>
/// <param name="ErrorMessage">Error message if discovery failed.</param>
public record CategoryDiscoveryResult(
    IReadOnlyList<string> ProposedCategories,
    int SampleTransactionCount,
    decimal EstimatedCoverage,
    string? ErrorMessage = null)
{
    /// <summary>
    /// Whether the discovery was successful.
    /// </summary>
    public bool IsSuccess => ErrorMessage == null && ProposedCategories.Count > 0;
}
