using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>Snapshot of a per-settlement fee ratio that diverges from the trailing average.</summary>
public record FeeAnomalyDto
{
    /// <summary>The marketplace settlement identifier.</summary>
    public required string SettlementId { get; init; } = string.Empty;

    /// <summary>The bank deposit date of the settlement (used for drill-through filtering).</summary>
    public DateOnly? DepositDate { get; init; }

    /// <summary>The fee-to-gross ratio for this settlement.</summary>
    public decimal FeeRatio { get; init; }

    /// <summary>The trailing average fee ratio across the rolling baseline period.</summary>
    public decimal AverageRatio { get; init; }

    /// <summary>The deviation from the average (FeeRatio - AverageRatio).</summary>
    public decimal Deviation { get; init; }

    /// <summary>The marketplace platform.</summary>
    public MarketplacePlatform Platform { get; init; }
}
