using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Mileage;

/// <summary>
/// Contract for vehicles used in mileage logs; at most one is the default.
/// </summary>
public interface IVehicleRepository : IRepository<Vehicle, VehicleId>
{
    /// <summary>
    /// Gets all vehicles, optionally only the active ones.
    /// </summary>
    Task<IReadOnlyList<Vehicle>> GetAllAsync(bool activeOnly = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the default vehicle.
    /// </summary>
    Task<Vehicle?> GetDefaultAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets a vehicle as the default (clears existing default).
    /// </summary>
    Task SetDefaultAsync(VehicleId vehicleId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a vehicle name already exists.
    /// </summary>
    Task<bool> NameExistsAsync(string name, VehicleId? excludeVehicleId = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets mileage entries count for a vehicle.
    /// </summary>
    Task<int> GetMileageEntryCountAsync(VehicleId vehicleId, CancellationToken cancellationToken = default);
}
