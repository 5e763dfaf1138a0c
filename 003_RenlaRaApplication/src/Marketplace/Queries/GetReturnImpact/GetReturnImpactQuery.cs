/*
 * A MediatR request for return impact between PeriodStart and PeriodEnd under a chosen
 * MarketplaceDateMode, answered with per-platform results.
 */
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetReturnImpact;

public record GetReturnImpactQuery : IRequest<GetReturnImpactResult>
{
    public DateOnly PeriodStart { get; init; }
    public DateOnly PeriodEnd { get; init; }
    public MarketplaceDateMode DateMode { get; init; }
}

public record GetReturnImpactResult
{
    /// <summary>
    /// If this is never set, it is an empty array rather than null.
    /// </summary>
    public IReadOnlyList<ReturnImpactDto> Platforms { get; init; } = Array.Empty<ReturnImpactDto>();
}
