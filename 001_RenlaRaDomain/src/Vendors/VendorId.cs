using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Vendors;

/// <summary>
/// Strongly-typed identifier for Vendor aggregate.
/// </summary>
public record VendorId : GuidStronglyTypedId
{
    public VendorId(Guid value) : base(value) { }

    /// <summary>
    /// Each call draws a new random Guid, giving a distinct ID.
    /// </summary>
    public static VendorId New() => new(Guid.NewGuid());
    public static VendorId Empty => new(Guid.Empty);
}
