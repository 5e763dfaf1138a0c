using MediatR;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.DeletePriceHistory;

/// <summary>
/// Command to delete all price history for a security.
/// </summary>
public record DeletePriceHistoryCommand : IRequest<int>
{
    /// <summary>
    /// The ID of the security.
    /// </summary>
    public required SecurityId SecurityId { get; init; }
}
