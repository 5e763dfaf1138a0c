/*
 * Provides the service catalogue contract with no storage behind it: each read returns null, the
 * shared empty array, false or zero, and each write returns a completed task without keeping the
 * service. Filters such as activeOnly, rateType, categoryId and the search term are accepted and
 * ignored, since the result is empty whatever they hold. Active and total counts both return zero,
 * so they stay consistent with each other and with the empty lists.
 */
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Services;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

/// <summary>
/// Null implementation of IServiceRepository for when database is not configured
/// </summary>
public class NullServiceRepository : IServiceRepository
{
    public Task<Service?> GetByIdAsync(ServiceId id, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<Service?>(null);
    }

    public Task<IReadOnlyList<Service>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<Service>>(Array.Empty<Service>());
    }

    public Task<IReadOnlyList<Service>> GetActiveAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<Service>>(Array.Empty<Service>());
    }

    public Task<IReadOnlyList<Service>> GetInactiveAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<Service>>(Array.Empty<Service>());
    }

    public Task<IReadOnlyList<Service>> GetByRateTypeAsync(RateType rateType, bool activeOnly = true, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<Service>>(Array.Empty<Service>());
    }

    public Task<IReadOnlyList<Service>> SearchAsync(string searchTerm, bool activeOnly = true, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<Service>>(Array.Empty<Service>());
    }

    /// <summary>
    /// Empty even for a non-empty ids sequence, which is never enumerated.
    /// </summary>
    public Task<IReadOnlyList<Service>> GetByIdsAsync(IEnumerable<ServiceId> ids, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<Service>>(Array.Empty<Service>());
    }

    /// <summary>
    /// The count argument is not used; the result is empty for any value.
    /// </summary>
    public Task<IReadOnlyList<Service>> GetMostUsedAsync(int count = 5, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<Service>>(Array.Empty<Service>());
    }

    /// <summary>
    /// Always false whatever the name and excludeId, so duplicate-name validation never fails;
    /// ExistsByCodeAsync behaves the same way for codes.
    /// </summary>
    public Task<bool> ExistsByNameAsync(string name, ServiceId? excludeId = null, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(false);
    }

    public Task<bool> ExistsByCodeAsync(string code, ServiceId? excludeId = null, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(false);
    }

    /// <summary>
    /// The service is dropped, so GetByIdAsync and ExistsAsync still report nothing after this
    /// call.
    /// </summary>
    public Task AddAsync(Service service, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public Task UpdateAsync(Service service, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Service service, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }

    public Task<bool> ExistsAsync(ServiceId id, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(false);
    }

    public Task<int> GetActiveCountAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult(0);
    }

    public Task<int> GetTotalCountAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult(0);
    }

    /// <summary>
    /// Array.Empty of the unnamed tuple type converts to the named-element list because tuple
    /// element names exist only at compile time; both describe the same ValueTuple type.
    /// </summary>
    public Task<IReadOnlyList<(ServiceId Id, string Name, decimal DefaultRate, RateType RateType)>> GetLookupAsync(bool activeOnly = true, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<(ServiceId Id, string Name, decimal DefaultRate, RateType RateType)>>(Array.Empty<(ServiceId, string, decimal, RateType)>());
    }

    /// <summary>
    /// Returns empty for any category id, consistent with GetAllAsync reporting no services.
    /// </summary>
    public Task<IReadOnlyList<Service>> GetByCategoryAsync(CategoryId categoryId, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<Service>>(Array.Empty<Service>());
    }
}
