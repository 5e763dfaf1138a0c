/*
 * Wraps a Guid in its own record type for vehicle ids. New generates a random Guid, and From wraps
 * an existing one.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Mileage;

/// <summary>
/// Strongly-typed identifier for Vehicle entities.
/// </summary>
public record VehicleId : GuidStronglyTypedId
{
    public VehicleId(Guid value) : base(value) { }

    public static VehicleId New() => new(Guid.NewGuid());
    public static VehicleId Empty => new(Guid.Empty);
    
    public static VehicleId From(Guid value) => new(value);
}
