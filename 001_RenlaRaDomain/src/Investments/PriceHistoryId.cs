using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments;

/// <summary>
/// Strongly-typed identifier for the PriceHistory aggregate.
/// </summary>
public record PriceHistoryId : GuidStronglyTypedId
{
    public PriceHistoryId(Guid value) : base(value) { }

    /// <summary>
    /// Each call yields a fresh random Guid, so two entries for the same security and date still
    /// get distinct IDs.
    /// </summary>
    public static PriceHistoryId New() => new(Guid.NewGuid());
    /// <summary>
    /// Empty wraps Guid.Empty and is the value guards reject through IsEmpty checks.
    /// </summary>
    public static PriceHistoryId Empty => new(Guid.Empty);
}
