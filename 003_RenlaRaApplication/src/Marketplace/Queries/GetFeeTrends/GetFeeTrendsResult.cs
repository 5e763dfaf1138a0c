/*
 * Result of GetFeeTrendsQuery, holding fee cards, a per-platform comparison and a summary.
 */
using RenlaRa.Application.Marketplace.DTOs;

namespace RenlaRa.Application.Marketplace.Queries.GetFeeTrends;

public record GetFeeTrendsResult
{
    /// <summary>
    /// Defaults keep all three properties non-null if left unset.
    /// </summary>
    public IReadOnlyList<FeeTrendCardDto> FeeCards { get; init; } = [];
    public IReadOnlyList<PlatformFeeComparisonDto> PlatformComparison { get; init; } = [];
    public FeeTrendsSummaryDto Summary { get; init; } = new();
}
