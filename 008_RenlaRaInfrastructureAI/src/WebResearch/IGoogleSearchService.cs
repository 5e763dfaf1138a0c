using System.Text.Json;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Infrastructure.AI.WebResearch;

/// <summary>
/// Service that uses Google Custom Search API to find business details.
/// </summary>
public interface IGoogleSearchService
{
    /// <summary>
    /// True when the Google Custom Search API is available.
    /// </summary>
    bool IsAvailable { get; }

    /// <summary>
    /// Search Google for a payee name, parse results to extract business details.
    /// </summary>
    Task<PayeeResearchResult> ResearchPayeeAsync(string payeeName, CancellationToken ct = default);

    /// <summary>
    /// Batch research multiple payees with progress reporting.
    /// </summary>
    Task<Dictionary<string, PayeeResearchResult>> ResearchPayeesBatchAsync(
        IEnumerable<string> payeeNames,
        IProgress<(int Current, int Total, string? CurrentPayee)>? progress = null,
        CancellationToken ct = default);
}
