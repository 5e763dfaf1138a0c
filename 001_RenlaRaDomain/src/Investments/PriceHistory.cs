/*
 * Holds one dated price record for a security. Both factories give it a new id and pass the
 * security and close price through the private constructor, which checks them. Create adds only a
 * source. CreateOHLC also sets open, high and low prices and an optional volume. These optional
 * fields have private setters and are filled by an object initializer after the constructor's
 * checks have passed.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments;

/// <summary>
/// Represents a historical price record for a security.
/// </summary>
public class PriceHistory : Entity<PriceHistoryId>
{
    public SecurityId SecurityId { get; private set; } = default!;
    public DateTime PriceDate { get; private set; }
    public Money ClosePrice { get; private set; } = default!;
    public Money? OpenPrice { get; private set; }
    public Money? HighPrice { get; private set; }
    public Money? LowPrice { get; private set; }
    public long? Volume { get; private set; }
    public string? Source { get; private set; }

    private PriceHistory() { }

    private PriceHistory(
        PriceHistoryId id,
        SecurityId securityId,
        DateTime priceDate,
        Money closePrice) : base(id)
    {
        Guard.NotNull(securityId, nameof(securityId));
        // Both a null and an empty security id are rejected, so a record always points at a real
        // security.
        Guard.Require(!securityId.IsEmpty, "Security ID cannot be empty.");
        Guard.NotNull(closePrice, nameof(closePrice));
        Guard.Require(closePrice.IsNonNegative, "Close price cannot be negative.");

        SecurityId = securityId;
        PriceDate = priceDate;
        ClosePrice = closePrice;
    }

    public static PriceHistory Create(
        SecurityId securityId,
        DateTime priceDate,
        Money closePrice,
        string? source = null)
    {
        // The initializer runs after the constructor, so Source is set on an object that has
        // already passed validation.
        return new PriceHistory(PriceHistoryId.New(), securityId, priceDate, closePrice)
        {
            Source = source
        };
    }

    public static PriceHistory CreateOHLC(
        SecurityId securityId,
        DateTime priceDate,
        Money openPrice,
        Money highPrice,
        Money lowPrice,
        Money closePrice,
        long? volume = null,
        string? source = null)
    {
        // Open, high, low and volume are set here without the constructor's non-negative check,
        // which covers only the close price.
        return new PriceHistory(PriceHistoryId.New(), securityId, priceDate, closePrice)
        {
            OpenPrice = openPrice,
            HighPrice = highPrice,
            LowPrice = lowPrice,
            Volume = volume,
            Source = source
        };
    }
}
