using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Mileage;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Repository implementation for managing mileage entities and providing mileage-related data access and summaries.
/// </summary>
public class MileageEntryRepository(RenlaRaDbContext context) : IMileageEntryRepository
{
    private readonly RenlaRaDbContext _context = context;

    /// <summary>
    /// Retrieves a single mileage entry by its unique identifier.
    /// </summary>
    /// <param name="id">The unique identifier of the mileage entry to retrieve.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>
    /// A task that represents the asynchronous operation. The task result contains the <see cref="MileageEntry"/> if found; otherwise, <c>null</c>.
    /// </returns>
    public async Task<MileageEntry?> GetByIdAsync(MileageEntryId id, CancellationToken cancellationToken = default)
        => await _context.MileageEntries
            .FirstOrDefaultAsync(m => m.Id == id, cancellationToken);

    /// <summary>
    /// Retrieves all mileage entries asynchronously.
    /// </summary>
    /// <param name="ct">A token to observe for cancellation requests.</param>
    /// <returns>
    /// A task that represents the asynchronous operation. The task result contains an enumerable collection
    /// of <see cref="MileageEntry"/> objects, ordered by date in descending order.
    /// </returns>
    async Task<IEnumerable<MileageEntry>> IRepository<MileageEntry, MileageEntryId>.GetAllAsync(CancellationToken ct)
        => await _context.MileageEntries.OrderByDescending(m => m.Date).ToListAsync(ct);

    /// <summary>
    /// Checks whether a mileage entry with the specified identifier exists.
    /// </summary>
    /// <param name="id">The unique identifier of the mileage entry to check.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>
    /// A task representing the asynchronous operation. The task result contains <c>true</c> if the mileage entry exists; otherwise, <c>false</c>.
    /// </returns>
    public async Task<bool> ExistsAsync(MileageEntryId id, CancellationToken cancellationToken = default)
        => await _context.MileageEntries.AnyAsync(m => m.Id == id, cancellationToken);

    /// <summary>
    /// Retrieves mileage entries within a specified date range asynchronously.
    /// </summary>
    /// <param name="startDate">The start date of the range.</param>
    /// <param name="endDate">The end date of the range.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>
    /// A task that represents the asynchronous operation. The task result contains a read-only list of
    /// <see cref="MileageEntry"/> objects, ordered by date descending and then by creation time descending.
    /// </returns>
    public async Task<IReadOnlyList<MileageEntry>> GetByDateRangeAsync(
        DateOnly startDate,
        DateOnly endDate,
        CancellationToken cancellationToken = default)
    {
        // Both bounds are inclusive. CreatedAt breaks ties so that entries on the same day keep a
        // stable newest-first order.
        return await _context.MileageEntries
            .Where(m => m.Date >= startDate && m.Date <= endDate)
            .OrderByDescending(m => m.Date)
            .ThenByDescending(m => m.CreatedAt)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Retrieves mileage entries for a specific vehicle, optionally filtered by a date range.
    /// </summary>
    /// <param name="vehicleId">The unique identifier of the vehicle.</param>
    /// <param name="startDate">The optional start date to filter entries; only entries on or after this date are returned.</param>
    /// <param name="endDate">The optional end date to filter entries; only entries on or before this date are returned.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>
    /// A task that represents the asynchronous operation. The task result contains a read-only list of
    /// <see cref="MileageEntry"/> objects matching the specified filters, ordered by date and creation time descending.
    /// </returns>
    public async Task<IReadOnlyList<MileageEntry>> GetByVehicleAsync(
        VehicleId vehicleId,
        DateOnly? startDate = null,
        DateOnly? endDate = null,
        CancellationToken cancellationToken = default)
    {
        var query = _context.MileageEntries
            .Where(m => m.VehicleId == vehicleId);

        // Each optional bound is applied only when it has a value, so leaving both null returns
        // the vehicle's whole history. Both bounds are inclusive.
        if (startDate.HasValue)
            query = query.Where(m => m.Date >= startDate.Value);

        if (endDate.HasValue)
            query = query.Where(m => m.Date <= endDate.Value);

        return await query
            .OrderByDescending(m => m.Date)
            .ThenByDescending(m => m.CreatedAt)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Retrieves a high-level summary of mileage entries within the specified date range, including total miles,
    /// total deduction value, entry count, and average mileage rate.
    /// </summary>
    /// <param name="startDate">The inclusive start date of the reporting period.</param>
    /// <param name="endDate">The inclusive end date of the reporting period.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>
    /// A task that represents the asynchronous operation. The task result contains a <see cref="MileageSummary"/> with aggregated mileage, deduction, entry count, and average rate for the period.
    /// </returns>
    public async Task<MileageSummary> GetSummaryAsync(
        DateOnly startDate,
        DateOnly endDate,
        CancellationToken cancellationToken = default)
    {
        // The range filter runs in the database, and the totals are computed in memory over the
        // loaded entries. Both bounds are inclusive.
        var entries = await _context.MileageEntries
            .Where(m => m.Date >= startDate && m.Date <= endDate)
            .ToListAsync(cancellationToken);

        // With no entries in the period, the summary reports zero miles, zero deduction and zero
        // entries, and it still reports the current rate as the average rather than zero, so
        // callers always get a usable rate.
        if (entries.Count == 0)
        {
            return new MileageSummary(
                0m,
                0m,
                0,
                MileageRates.CurrentRate);
        }

        var totalMiles = entries.Sum(e => e.EffectiveMiles);
        var totalDeduction = entries.Sum(e => e.DeductionAmount);
        // Average rate is total deduction divided by total effective miles, a mileage-weighted
        // rate rather than a mean of per-entry rates. For example, 100 miles deducting 67 and 50
        // miles deducting 30 give 97 / 150 ≈ 0.6467 per mile. When every entry has zero effective
        // miles, the division is skipped and the current rate is reported instead.
        var avgRate = totalMiles > 0 ? totalDeduction / totalMiles : MileageRates.CurrentRate;

        return new MileageSummary(
            totalMiles,
            totalDeduction,
            entries.Count,
            avgRate);
    }

    /// <summary>
    /// Retrieves summaries of mileage for each vehicle over a specified date range.
    /// </summary>
    /// <param name="startDate">The start date of the period to include.</param>
    /// <param name="endDate">The end date of the period to include.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>
    /// A task that represents the asynchronous operation. The task result contains a read-only list of
    /// <see cref="VehicleMileageSummary"/> objects, each summarizing CUMULATIVE mileage and deduction amounts for a vehicle.
    /// </returns>
    public async Task<IReadOnlyList<VehicleMileageSummary>> GetSummaryByVehicleAsync(
        DateOnly startDate,
        DateOnly endDate,
        CancellationToken cancellationToken = default)
    {
        // Entries are materialized before grouping, so sums over EffectiveMiles and
        // DeductionAmount run in memory on the loaded objects.
        var entries = await _context.MileageEntries
            .Where(m => m.Date >= startDate && m.Date <= endDate)
            .ToListAsync(cancellationToken);

        // Every vehicle is loaded, not just those referenced by the entries. Vehicles with no
        // entries in the range still produce no summary row, because the grouping is driven by the
        // entries.
        var vehicles = await _context.Vehicles
            .ToListAsync(cancellationToken);

        // ToDictionary throws on a duplicate key, so this relies on vehicle Ids being unique.
        var vehicleDict = vehicles.ToDictionary(v => v.Id);

        return entries
            .GroupBy(m => m.VehicleId)
            .Select(g =>
            {
                // TryGetValue leaves vehicle null when an entry's VehicleId has no matching row
                // among the loaded vehicles; those entries are still summed and labelled "Unknown"
                // rather than being dropped.
                vehicleDict.TryGetValue(g.Key, out var vehicle);
                return new VehicleMileageSummary(
                    g.Key,
                    vehicle?.Name ?? "Unknown",
                    g.Sum(e => e.EffectiveMiles),
                    g.Sum(e => e.DeductionAmount),
                    g.Count());
            })
            .OrderByDescending(s => s.TotalMiles)
            .ToList();
    }

    /// <summary>
    /// Retrieves a summary of mileage data for the specified year, from January 1 through
    /// December 31 or today, whichever comes first.
    /// </summary>
    /// <param name="year">The calendar year for which to retrieve the year-to-date mileage summary.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>
    /// A <see cref="MileageSummary"/> containing aggregated mileage information for the specified year up to today.
    /// </returns>
    public async Task<MileageSummary> GetYearToDateSummaryAsync(
        int year,
        CancellationToken cancellationToken = default)
    {
        // The DateOnly constructor throws for a year outside 1 to 9999.
        var startDate = new DateOnly(year, 1, 1);
        var today = DateOnly.FromDateTime(DateTime.Today);
        // The end date is capped at today, so a past year runs to December 31 and the current year
        // stops at today. For a future year, today falls before January 1 of that year, so the
        // range is empty and the zero summary comes back. DateTime.Today is the local date of the
        // machine running this code.
        var endDate = today < new DateOnly(year, 12, 31) ? today : new DateOnly(year, 12, 31);

        return await GetSummaryAsync(startDate, endDate, cancellationToken);
    }

    /// <summary>
    /// Searches for mileage entries that match the provided search term in their purpose, start location,
    /// end location, or notes fields.
    /// </summary>
    /// <param name="searchTerm">The text to search for within mileage entry fields. The search is not case-sensitive.</param>
    /// <param name="maxResults">The maximum number of results to return. Defaults to 50 if not specified.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>
    /// A list of <see cref="MileageEntry"/> objects that match the search criteria, ordered by date descending.
    /// </returns>
    public async Task<IReadOnlyList<MileageEntry>> SearchAsync(
        string searchTerm,
        int maxResults = 50,
        CancellationToken cancellationToken = default)
    {
        // The lowered term is compared against lowered columns inside the query, so matching does
        // not depend on the column's collation. A null searchTerm throws here, and an empty one
        // matches every entry.
        var normalizedSearch = searchTerm.ToLower();

        // The null checks on the optional columns keep ToLower from being applied to a missing
        // value in the query. Purpose is treated as always present.
        return await _context.MileageEntries
            .Where(m =>
                m.Purpose.ToLower().Contains(normalizedSearch) ||
                (m.StartLocation != null && m.StartLocation.ToLower().Contains(normalizedSearch)) ||
                (m.EndLocation != null && m.EndLocation.ToLower().Contains(normalizedSearch)) ||
                (m.Notes != null && m.Notes.ToLower().Contains(normalizedSearch)))
            .OrderByDescending(m => m.Date)
            .Take(maxResults)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Retrieves all mileage entries associated with the specified project.
    /// </summary>
    /// <param name="projectId">The unique identifier of the project.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>
    /// A task that represents the asynchronous operation. The task result contains a read-only list of
    /// <see cref="MileageEntry"/> objects associated with the specified project, ordered by date in descending order.
    /// </returns>
    public async Task<IReadOnlyList<MileageEntry>> GetByProjectAsync(
        Guid projectId,
        CancellationToken cancellationToken = default)
    {
        return await _context.MileageEntries
            .Where(m => m.ProjectId == projectId)
            .OrderByDescending(m => m.Date)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Retrieves the most recent mileage entries, ordered by date and then by creation time, up to the specified count.
    /// </summary>
    /// <param name="count">The maximum number of recent mileage entries to retrieve. Defaults to 10.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>
    /// A task that represents the asynchronous operation. The task result contains a read-only list of
    /// <see cref="MileageEntry"/> objects representing the most recent entries.
    /// </returns>
    public async Task<IReadOnlyList<MileageEntry>> GetRecentAsync(
        int count = 10,
        CancellationToken cancellationToken = default)
    {
        return await _context.MileageEntries
            .OrderByDescending(m => m.Date)
            .ThenByDescending(m => m.CreatedAt)
            .Take(count)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Retrieves a distinct list of location strings from mileage entries, optionally filtered by a prefix.
    /// </summary>
    /// <param name="prefix">An optional prefix to filter the locations by. Only locations starting with this prefix (case-insensitive) will be included.</param>
    /// <param name="maxResults">The maximum number of distinct locations to return. Defaults to 20.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>
    /// A task that represents the asynchronous operation. The task result contains a read-only list of distinct location strings, ordered alphabetically and limited to the specified maximum count.
    /// </returns>
    public async Task<IReadOnlyList<string>> GetDistinctLocationsAsync(
        string? prefix = null,
        int maxResults = 20,
        CancellationToken cancellationToken = default)
    {
        var startLocations = _context.MileageEntries
            .Where(m => m.StartLocation != null)
            .Select(m => m.StartLocation!);

        var endLocations = _context.MileageEntries
            .Where(m => m.EndLocation != null)
            .Select(m => m.EndLocation!);

        // Union already removes duplicates, so a location used as both a start and an end appears
        // once. Distinct matches exact text, so values that differ only by case remain separate
        // entries.
        var query = startLocations.Union(endLocations).Distinct();

        // Every distinct location is loaded before the prefix filter and limit are applied, so the
        // prefix match and the ordering happen in memory, not in the database.
        var locations = await query.ToListAsync(cancellationToken);

        // A null, empty or whitespace-only prefix applies no filter. A non-blank prefix is
        // compared without trimming, so leading or trailing spaces in it must match.
        if (!string.IsNullOrWhiteSpace(prefix))
        {
            var normalizedPrefix = prefix.ToLower();
            // ToLower uses the current culture here, while the ordering below uses the default
            // string comparison, so results can differ between machines with different culture
            // settings.
            locations = [.. locations.Where(l => l.ToLower().StartsWith(normalizedPrefix))];
        }

        // Sorting happens before Take, so maxResults keeps the alphabetically first matches, not
        // the most recently used ones.
        return [.. locations.OrderBy(l => l).Take(maxResults)];
    }

    /// <summary>
    /// Retrieves distinct mileage entry purposes asynchronously, with optional filtering by prefix and result limiting.
    /// </summary>
    /// <param name="prefix">An optional prefix to filter purposes. Only purposes starting with this string (case-insensitive) will be returned.</param>
    /// <param name="maxResults">The maximum number of purposes to return. Defaults to 20.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>
    /// A task representing the asynchronous operation, with a result containing a read-only list of distinct purposes ordered alphabetically.
    /// </returns>
    public async Task<IReadOnlyList<string>> GetDistinctPurposesAsync(
        string? prefix = null,
        int maxResults = 20,
        CancellationToken cancellationToken = default)
    {
        // Every distinct purpose is loaded, and filtering and the limit are then applied in
        // memory, the same way as for locations.
        var purposes = await _context.MileageEntries
            .Select(m => m.Purpose)
            .Distinct()
            .ToListAsync(cancellationToken);

        if (!string.IsNullOrWhiteSpace(prefix))
        {
            var normalizedPrefix = prefix.ToLower();
            purposes = [.. purposes.Where(p => p.ToLower().StartsWith(normalizedPrefix))];
        }

        return [.. purposes.OrderBy(p => p).Take(maxResults)];
    }

    /// <summary>
    /// Adds a new <see cref="MileageEntry"/> to the data source asynchronously.
    /// </summary>
    /// <param name="entity">The <see cref="MileageEntry"/> to add. Cannot be null.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>A task that represents the asynchronous add operation.</returns>
    public async Task AddAsync(MileageEntry entity, CancellationToken cancellationToken = default)
        => await _context.MileageEntries.AddAsync(entity, cancellationToken);

    /// <summary>
    /// Updates the specified mileage entry in the underlying data store.
    /// </summary>
    /// <param name="entity">The mileage entry to update.</param>
    /// <param name="cancellationToken">
    /// A token to monitor for cancellation requests. The operation will terminate if cancellation is requested.
    /// </param>
    /// <returns>
    /// A completed task that represents the asynchronous update operation.
    /// </returns>
    public Task UpdateAsync(MileageEntry entity, CancellationToken cancellationToken = default)
    {
        // Marking the whole entity as Modified makes the next save write every column, and it
        // attaches the entity if the context is not already tracking it. Nothing is written until
        // the context is saved.
        _context.Entry(entity).State = EntityState.Modified;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Marks the specified mileage entry for deletion from the database, without immediately persisting the change.
    /// </summary>
    /// <param name="entity">The mileage entry to delete.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns>A completed task that represents the asynchronous delete operation.</returns>
    public Task DeleteAsync(MileageEntry entity, CancellationToken cancellationToken = default)
    {
        // Only the tracked state changes here; the row is deleted when the context is saved.
        _context.MileageEntries.Remove(entity);
        return Task.CompletedTask;
    }
}
