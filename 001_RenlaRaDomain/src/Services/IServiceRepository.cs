using RenlaRa.Domain.Transactions;

namespace RenlaRa.Domain.Services;

/// <summary>
/// Repository interface for Service aggregate
/// </summary>
public interface IServiceRepository
{
    // ===== Queries =====

    /// <summary>
    /// Gets a service by ID
    /// </summary>
    Task<Service?> GetByIdAsync(ServiceId id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all services (active and inactive)
    /// </summary>
    Task<IReadOnlyList<Service>> GetAllAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets active services only
    /// </summary>
    Task<IReadOnlyList<Service>> GetActiveAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets inactive/retired services only
    /// </summary>
    Task<IReadOnlyList<Service>> GetInactiveAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets services by rate type
    /// </summary>
    Task<IReadOnlyList<Service>> GetByRateTypeAsync(RateType rateType, bool activeOnly = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Searches services by name or description
    /// </summary>
    Task<IReadOnlyList<Service>> SearchAsync(string searchTerm, bool activeOnly = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets services by IDs (for bulk rate preview)
    /// </summary>
    Task<IReadOnlyList<Service>> GetByIdsAsync(IEnumerable<ServiceId> ids, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets services sorted by usage (most used first)
    /// </summary>
    Task<IReadOnlyList<Service>> GetMostUsedAsync(int count = 5, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a service name already exists
    /// </summary>
    Task<bool> ExistsByNameAsync(string name, ServiceId? excludeId = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a service code already exists
    /// </summary>
    Task<bool> ExistsByCodeAsync(string code, ServiceId? excludeId = null, CancellationToken cancellationToken = default);

    // ===== Commands =====

    /// <summary>
    /// Adds a new service
    /// </summary>
    Task AddAsync(Service service, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates an existing service
    /// </summary>
    Task UpdateAsync(Service service, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a service (only if not used in any invoices)
    /// </summary>
    Task DeleteAsync(Service service, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a service exists
    /// </summary>
    Task<bool> ExistsAsync(ServiceId id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets count of active services
    /// </summary>
    Task<int> GetActiveCountAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets total count of all services
    /// </summary>
    Task<int> GetTotalCountAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a lightweight lookup list for dropdowns (ID, Name, DefaultRate, RateType)
    /// </summary>
    Task<IReadOnlyList<(ServiceId Id, string Name, decimal DefaultRate, RateType RateType)>> GetLookupAsync(
        bool activeOnly = true,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all services linked to a specific category
    /// </summary>
    Task<IReadOnlyList<Service>> GetByCategoryAsync(CategoryId categoryId, CancellationToken cancellationToken = default);
}
