/*
 * MediatR request for fee trends over a date range, optionally limited to one platform, answered
 * with a GetFeeTrendsResult.
 */
using MediatR;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetFeeTrends;

public record GetFeeTrendsQuery : IRequest<GetFeeTrendsResult>
{
    public DateOnly PeriodStart { get; init; }
    public DateOnly PeriodEnd { get; init; }
    public MarketplacePlatform? Platform { get; init; }
    public MarketplaceDateMode DateMode { get; init; }
}
