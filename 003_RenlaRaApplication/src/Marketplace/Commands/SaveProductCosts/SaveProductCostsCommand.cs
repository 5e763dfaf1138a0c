using MediatR;
using RenlaRa.Application.Marketplace.DTOs;

namespace RenlaRa.Application.Marketplace.Commands.SaveProductCosts;

/// <summary>
/// Upserts product cost records. Accepts a batch.
/// </summary>
public record SaveProductCostsCommand : IRequest<Unit>
{
    /// <summary>
    /// Defaults to an empty list, so a command without costs still runs the handler and saves
    /// nothing.
    /// </summary>
    public IReadOnlyList<ProductCostUpdateDto> Costs { get; init; } = Array.Empty<ProductCostUpdateDto>();
}
