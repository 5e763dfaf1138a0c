/*
 * Wraps a Guid in its own record type for mileage entry ids. New draws a random Guid, and From
 * wraps a given one.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Mileage;

/// <summary>
/// Strongly-typed identifier for Mileage entries
/// </summary>
public record MileageEntryId : GuidStronglyTypedId
{
    public MileageEntryId(Guid value) : base(value) { }

    public static MileageEntryId New() => new(Guid.NewGuid());
    public static MileageEntryId Empty => new(Guid.Empty);
    
    public static MileageEntryId From(Guid value) => new(value);
}
