using MediatR;

namespace RenlaRa.Application.Investments.Commands.UpdateSecurityPrice;

/// <summary>
/// Command to update a security's current price.
/// </summary>
public record UpdateSecurityPriceCommand : IRequest<bool>
{
    /// <summary>
    /// Gets the ID of the security to update.
    /// </summary>
    public Guid SecurityId { get; init; }

    /// <summary>
    /// Gets the new price per unit (e.g., shares or grams).
    /// </summary>
    public decimal Price { get; init; }

    /// <summary>
    /// Gets the date of this price (defaults to now if not specified).
    /// </summary>
    public DateTime? PriceDate { get; init; }

    /// <summary>
    /// Gets whether to record this as a price history entry.
    /// </summary>
    public bool RecordHistory { get; init; } = true;
}
