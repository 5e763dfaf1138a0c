using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Customers;

/// <summary>
/// Strongly-typed identifier for the Customer aggregate root.
/// </summary>
/// <remarks>
/// This prevents common GUID bugs where any Guid can be passed where
/// a specific entity ID is expected. The compiler catches type mismatches.
/// </remarks>
public record CustomerId : GuidStronglyTypedId
{
    /// <summary>
    /// Initializes a new CustomerId with the given value.
    /// </summary>
    /// <param name="value">The underlying Guid.</param>
    public CustomerId(Guid value) : base(value)
    {
    }

    /// <summary>
    /// Generates a new unique CustomerId.
    /// </summary>
    /// <returns>A new unique CustomerId instance.</returns>
    public static CustomerId New() => new(Guid.NewGuid());

    /// <summary>
    /// Gets an empty CustomerId (all zeros). Use for new entities not yet persisted.
    /// </summary>
    public static CustomerId Empty => new(Guid.Empty);
}
