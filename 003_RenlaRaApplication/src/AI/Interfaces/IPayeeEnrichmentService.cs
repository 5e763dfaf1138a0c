using RenlaRa.Application.AI.DTOs;

namespace RenlaRa.Application.AI.Interfaces;

/// <summary>
/// Service that uses cloud AI to look up context about a payee/vendor.
/// </summary>
public interface IPayeeEnrichmentService
{
    /// <summary>
    /// Enrich a payee/vendor name with AI-powered context.
    /// Caches results to avoid duplicate API calls for the same payee.
    /// </summary>
    Task<PayeeEnrichmentResult> EnrichPayeeAsync(string payeeName, CancellationToken ct = default);

    /// <summary>
    /// Indicates whether enrichment is available (cloud AI provider configured).
    /// </summary>
    bool IsAvailable { get; }
}
