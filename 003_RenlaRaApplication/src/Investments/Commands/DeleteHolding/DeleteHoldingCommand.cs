using MediatR;

namespace RenlaRa.Application.Investments.Commands.DeleteHolding;

/// <summary>
/// Command for deleting a holding.
/// </summary>
/// <param name="HoldingId">The holding's unique identifier</param>
public record DeleteHoldingCommand(Guid HoldingId) : IRequest<bool>;
