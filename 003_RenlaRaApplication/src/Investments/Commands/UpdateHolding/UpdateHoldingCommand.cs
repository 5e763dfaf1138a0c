using MediatR;

namespace RenlaRa.Application.Investments.Commands.UpdateHolding;

/// <summary>
/// Command to update a holding's details.
/// </summary>
public record UpdateHoldingCommand : IRequest<bool>
{
    public Guid HoldingId { get; init; }
    public Guid? AccountId { get; init; }
    public Guid? SecurityId { get; init; }
    /// <summary>
    /// Shares and CostBasis are non-nullable, so an omitted value arrives as 0 instead of null.
    /// </summary>
    public decimal Shares { get; init; }
    public decimal CostBasis { get; init; }
}
