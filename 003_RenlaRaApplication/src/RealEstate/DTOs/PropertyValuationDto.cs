using RenlaRa.Domain.RealEstate;

namespace RenlaRa.Application.RealEstate.DTOs;

/// <summary>
/// Response DTO for a persisted <see cref="PropertyValuation"/> aggregate.
/// </summary>
public record PropertyValuationDto
{
    /// <summary>Unique identifier of the valuation.</summary>
    public required Guid                                    Id { get; init; }

    /// <summary>Identifier of the property account this valuation belongs to.</summary>
    public required Guid                                    AccountId { get; init; }

    /// <summary>Date the valuation is as-of.</summary>
    public required DateOnly                                ValuationDate { get; init; }

    /// <summary>Consensus estimated value of the property.</summary>
    public required decimal                                 ConsensusValue { get; init; }

    /// <summary>ISO 4217 currency code of the valuation.</summary>
    public          string                                  CurrencyCode { get; init; } = "USD";

    /// <summary>Method used to derive the valuation (stored as string for portability).</summary>
    public          string                                  Method { get; init; } = string.Empty;

    /// <summary>Confidence level of the valuation (stored as string for portability).</summary>
    public          string                                  Confidence { get; init; } = string.Empty;

    /// <summary>Individual signal sources feeding the consensus value.</summary>
    public          IReadOnlyList<ValuationSourceDto>       Sources { get; init; } = Array.Empty<ValuationSourceDto>();

    /// <summary>Optional free-form notes attached to this valuation snapshot.</summary>
    public          string?                                 Notes { get; init; }

    /// <summary>UTC timestamp when this valuation was originally persisted.</summary>
    public required DateTime                                CreatedAt { get; init; }

    /// <summary>Maps a domain <see cref="PropertyValuation"/> aggregate to its DTO projection.</summary>
    public static PropertyValuationDto FromDomain(PropertyValuation v)
        => new()
        {
            Id             = v.Id.Value,
            AccountId      = v.AccountId.Value,
            ValuationDate  = v.ValuationDate,
            ConsensusValue = v.ConsensusValue.Amount,
            CurrencyCode   = v.ConsensusValue.Currency.Code,
            Method         = v.Method.ToString(),
            Confidence     = v.Confidence.ToString(),
            Sources        = v.Sources.Select(s => new ValuationSourceDto
                             {
                                 SourceName     = s.SourceName,
                                 EstimatedValue = s.EstimatedValue,
                                 RetrievedAt    = s.RetrievedAt
                             }).ToList(),
            Notes          = v.Notes,
            CreatedAt      = v.CreatedAt
        };
}
