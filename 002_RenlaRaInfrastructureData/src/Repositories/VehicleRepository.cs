/*
 * Stores and queries vehicles through the shared EF Core context and manages which vehicle is the
 * default, which must also be active. Listing puts the default first, then sorts by name, and
 * lookups return null when nothing matches. Writes only change tracked state, so they take effect
 * once the context is saved.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Mileage;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class VehicleRepository : IVehicleRepository
{
    private readonly RenlaRaDbContext _context;

    public VehicleRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    public async Task<Vehicle?> GetByIdAsync(VehicleId id, CancellationToken cancellationToken = default)
    {
        return await _context.Vehicles
            .FirstOrDefaultAsync(v => v.Id == id, cancellationToken);
    }

    /// <summary>
    /// Explicit interface form of GetAllAsync; it always includes inactive vehicles.
    /// </summary>
    async Task<IEnumerable<Vehicle>> IRepository<Vehicle, VehicleId>.GetAllAsync(CancellationToken ct)
        => await GetAllAsync(activeOnly: false, ct);

    public async Task<IReadOnlyList<Vehicle>> GetAllAsync(
        bool activeOnly = false,
        CancellationToken cancellationToken = default)
    {
        var query = _context.Vehicles.AsQueryable();

        if (activeOnly)
            query = query.Where(v => v.IsActive);

        // Descending on a boolean puts the default vehicle (true) ahead of the rest, which are
        // then ordered by name.
        return await query
            .OrderByDescending(v => v.IsDefault)
            .ThenBy(v => v.Name)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// A vehicle flagged default but inactive is not returned.
    /// </summary>
    public async Task<Vehicle?> GetDefaultAsync(CancellationToken cancellationToken = default)
    {
        return await _context.Vehicles
            .FirstOrDefaultAsync(v => v.IsDefault && v.IsActive, cancellationToken);
    }

    /// <summary>
    /// The old default is cleared before the new one is looked up, so if vehicleId is missing or
    /// inactive the call leaves no default at all; passing the current default's own id keeps it
    /// set.
    /// </summary>
    public async Task SetDefaultAsync(VehicleId vehicleId, CancellationToken cancellationToken = default)
    {
        // Clear existing default
        var currentDefault = await GetDefaultAsync(cancellationToken);
        if (currentDefault is not null && currentDefault.Id != vehicleId)
        {
            currentDefault.ClearDefault();
        }

        // Set new default
        var vehicle = await GetByIdAsync(vehicleId, cancellationToken);
        if (vehicle is not null && vehicle.IsActive)
        {
            vehicle.SetAsDefault();
        }
    }

    public async Task<bool> NameExistsAsync(
        string name,
        VehicleId? excludeVehicleId = null,
        CancellationToken cancellationToken = default)
    {
        // Both sides are lowered, so "Work Van" matches "work van"; excludeVehicleId lets a
        // vehicle being renamed skip matching its own current name.
        var query = _context.Vehicles
            .Where(v => v.Name.ToLower() == name.ToLower());

        if (excludeVehicleId is not null)
        {
            query = query.Where(v => v.Id != excludeVehicleId);
        }

        return await query.AnyAsync(cancellationToken);
    }

    public async Task<int> GetMileageEntryCountAsync(
        VehicleId vehicleId,
        CancellationToken cancellationToken = default)
    {
        return await _context.MileageEntries
            .CountAsync(m => m.VehicleId == vehicleId, cancellationToken);
    }

    public async Task AddAsync(Vehicle entity, CancellationToken cancellationToken = default)
    {
        await _context.Vehicles.AddAsync(entity, cancellationToken);
    }

    public Task UpdateAsync(Vehicle entity, CancellationToken cancellationToken = default)
    {
        // Marks the whole vehicle as modified, attaching it if untracked, so every column is
        // written on save.
        _context.Entry(entity).State = EntityState.Modified;
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Vehicle entity, CancellationToken cancellationToken = default)
    {
        _context.Vehicles.Remove(entity);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(VehicleId id, CancellationToken cancellationToken = default)
    {
        return await _context.Vehicles.AnyAsync(v => v.Id == id, cancellationToken);
    }
}
