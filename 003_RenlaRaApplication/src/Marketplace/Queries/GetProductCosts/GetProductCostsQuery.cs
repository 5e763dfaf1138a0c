/*
 * MediatR request with an optional marketplace platform filter, answered by a result whose product
 * cost list starts empty rather than null.
 */
using MediatR;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Queries.GetProductCosts;

public record GetProductCostsQuery : IRequest<GetProductCostsResult>
{
    public MarketplacePlatform? Platform { get; init; }
}

public record GetProductCostsResult
{
    public IReadOnlyList<ProductCostEntryDto> Products { get; init; } = Array.Empty<ProductCostEntryDto>();
}
