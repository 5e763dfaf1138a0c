namespace RenlaRa.Application.RealEstate.DTOs;

/// <summary>
/// Ephemeral result returned by the valuation service after querying market data providers.
/// This DTO is not persisted; it represents a transient computation that may subsequently
/// be stored as a <see cref="PropertyValuationDto"/> via record-valuation commands.
/// </summary>
public record ValuationResultDto
{
    /// <summary>Indicates whether the valuation was computed successfully.</summary>
    public bool                                 Success { get; init; }

    /// <summary>Consensus estimated value derived from all successful signal sources.</summary>
    public decimal                              ConsensusValue { get; init; }

    /// <summary>Individual source estimates that contributed to the consensus value.</summary>
    public IReadOnlyList<ValuationSourceDto>    Sources { get; init; } = Array.Empty<ValuationSourceDto>();

    /// <summary>Confidence level derived from the spread and count of successful sources.</summary>
    public string                               Confidence { get; init; } = "Low";

    /// <summary>Human-readable error description when <see cref="Success"/> is <c>false</c>.</summary>
    public string?                              ErrorMessage { get; init; }
}

/// <summary>
/// Represents a single signal source's estimate of a property's value.
/// </summary>
public record ValuationSourceDto
{
    /// <summary>Display name of the provider that supplied this estimate (for example, "Zillow").</summary>
    public required string    SourceName { get; init; } = string.Empty;

    /// <summary>Estimated value reported by this provider in USD.</summary>
    public required decimal   EstimatedValue { get; init; }

    /// <summary>UTC timestamp when this data was retrieved from the provider.</summary>
    public required DateTime  RetrievedAt { get; init; }
}
