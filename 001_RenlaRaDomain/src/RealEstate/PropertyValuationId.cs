using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.RealEstate;

/// <summary>
/// Strongly typed identifier for a PropertyValuation aggregate.
/// </summary>
public record PropertyValuationId : GuidStronglyTypedId
{
    /// <summary>
    /// Public so persistence and From can rebuild an id from a stored Guid.
    /// </summary>
    public PropertyValuationId(Guid value) : base(value) { }

    /// <summary>
    /// Creates a new unique PropertyValuationId.
    /// </summary>
    public static PropertyValuationId New() => new(Guid.NewGuid());

    /// <summary>
    /// Creates an empty PropertyValuationId.
    /// </summary>
    public static PropertyValuationId Empty => new(Guid.Empty);

    /// <summary>
    /// Creates a PropertyValuationId from an existing Guid.
    /// </summary>
    public static PropertyValuationId From(Guid value) => new(value);
}
