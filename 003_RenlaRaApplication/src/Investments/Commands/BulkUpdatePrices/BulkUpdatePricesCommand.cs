using MediatR;
using RenlaRa.Application.Investments.DTOs;

namespace RenlaRa.Application.Investments.Commands.BulkUpdatePrices;

/// <summary>
/// Command to update prices for multiple securities at once.
/// </summary>
public record BulkUpdatePricesCommand : IRequest<int>
{
    /// <summary>
    /// An empty list is valid and yields a count of zero with no save.
    /// </summary>
    public List<UpdatePriceRequest> Prices { get; init; } = new();
    /// <summary>
    /// Used only when an item has no date of its own; when null, the handler falls back to the
    /// current UTC time.
    /// </summary>
    public DateTime? PriceDate { get; init; }
}
