using MediatR;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Application.Marketplace.DTOs;

namespace RenlaRa.Application.Marketplace.Queries.GetSkuProfitability;

/// <summary>Query to retrieve SKU-level profitability metrics for a date range.</summary>
public record GetSkuProfitabilityQuery : IRequest<GetSkuProfitabilityResult>
{
    public DateOnly PeriodStart { get; init; }
    public DateOnly PeriodEnd { get; init; }
    public MarketplacePlatform? Platform { get; init; }
    /// <summary>
    /// Posting-date mode applies when the caller does not set DateMode.
    /// </summary>
    public MarketplaceDateMode DateMode { get; init; } = MarketplaceDateMode.SaleDate;
}

/// <summary>
/// Products is never null; it defaults to an empty list when nothing is set.
/// </summary>
public record GetSkuProfitabilityResult
{
    public IReadOnlyList<SkuProfitabilityDto> Products { get; init; } = Array.Empty<SkuProfitabilityDto>();

    /// <summary>Indicates whether any COGS data is available, enabling COGS-adjusted margin columns.</summary>
    public bool HasCogs { get; init; }
}
