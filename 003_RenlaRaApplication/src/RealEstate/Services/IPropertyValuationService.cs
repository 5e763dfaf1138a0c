using RenlaRa.Application.RealEstate.DTOs;

namespace RenlaRa.Application.RealEstate.Services;

/// <summary>
/// Service for fetching property valuations from external providers (AVMs, public records).
/// </summary>
public interface IPropertyValuationService
{
    /// <summary>
    /// Fetches a property valuation for the given address from configured providers.
    /// Returns null if no providers are configured or all providers fail.
    /// </summary>
    Task<ValuationResultDto?> GetValuationAsync(
        string address,
        string city,
        string state,
        string zip,
        decimal? purchasePrice = null,
        CancellationToken ct = default);

    /// <summary>
    /// Indicates whether any valuation provider is configured and available.
    /// </summary>
    bool IsAvailable { get; }
}
