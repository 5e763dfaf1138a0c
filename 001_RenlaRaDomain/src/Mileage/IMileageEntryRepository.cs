using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Mileage;

/// <summary>
/// Contract for mileage entries logged against vehicles.
/// </summary>
public interface IMileageEntryRepository : IRepository<MileageEntry, MileageEntryId>
{
    /// <summary>
    /// Gets all mileage entries within a date range.
    /// </summary>
    Task<IReadOnlyList<MileageEntry>> GetByDateRangeAsync(DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets mileage entries for a specific vehicle within a date range.
    /// </summary>
    Task<IReadOnlyList<MileageEntry>> GetByVehicleAsync(VehicleId vehicleId, DateOnly? startDate = null, DateOnly? endDate = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets mileage summary for a date range.
    /// </summary>
    Task<MileageSummary> GetSummaryAsync(DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets mileage summary grouped by vehicle for a date range.
    /// </summary>
    Task<IReadOnlyList<VehicleMileageSummary>> GetSummaryByVehicleAsync(DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets YTD mileage summary for tax purposes.
    /// </summary>
    Task<MileageSummary> GetYearToDateSummaryAsync(int year, CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches mileage entries by location, purpose, or notes.
    /// </summary>
    Task<IReadOnlyList<MileageEntry>> SearchAsync(string searchTerm, int maxResults = 50, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets mileage entries for a specific project.
    /// </summary>
    Task<IReadOnlyList<MileageEntry>> GetByProjectAsync(Guid projectId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets recently used mileage entries.
    /// </summary>
    Task<IReadOnlyList<MileageEntry>> GetRecentAsync(int count = 10, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets distinct locations used in mileage entries.
    /// </summary>
    Task<IReadOnlyList<string>> GetDistinctLocationsAsync(string? prefix = null, int maxResults = 20, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets distinct purposes used in mileage entries.
    /// </summary>
    Task<IReadOnlyList<string>> GetDistinctPurposesAsync(string? prefix = null, int maxResults = 20, CancellationToken cancellationToken = default);
}
