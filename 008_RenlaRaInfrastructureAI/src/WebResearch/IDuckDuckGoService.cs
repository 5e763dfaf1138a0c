using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Infrastructure.AI.WebResearch;

/// <summary>
/// Service that uses DuckDuckGo's Instant Answer API to get direct factual answers about payees.
/// </summary>
public interface IDuckDuckGoService
{
    /// <summary>
    /// True when the DuckDuckGo API is accessible.
    /// </summary>
    bool IsAvailable { get; }

    /// <summary>
    /// Query DuckDuckGo's Instant Answer API for a specific payee.
    /// </summary>
    Task<PayeeResearchResult> ResearchPayeeAsync(string payeeName, CancellationToken ct = default);

    /// <summary>
    /// Research multiple payees with progress reporting.
    /// </summary>
    Task<Dictionary<string, PayeeResearchResult>> ResearchPayeesBatchAsync(
        IEnumerable<string> payeeNames,
        IProgress<(int Current, int Total, string? CurrentPayee)>? progress = null,
        CancellationToken ct = default);
}
