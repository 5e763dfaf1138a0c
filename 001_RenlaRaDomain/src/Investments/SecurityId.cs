using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Investments;

/// <summary>
/// Strongly-typed identifier for the Security aggregate.
/// </summary>
public record SecurityId : GuidStronglyTypedId
{
    public SecurityId(Guid value) : base(value) { }

    /// <summary>
    /// New uses a random Guid; Empty is the sentinel rejected by IsEmpty guards such as in
    /// PriceHistory.
    /// </summary>
    public static SecurityId New() => new(Guid.NewGuid());
    public static SecurityId Empty => new(Guid.Empty);
    public static SecurityId From(Guid value) => new(value);
}
