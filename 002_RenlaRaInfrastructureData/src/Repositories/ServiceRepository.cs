/*
 * Reads billable services and stages changes to them through one injected context. List reads pass
 * through Ordered, which sorts by SortOrder and then Name. The two exceptions are the most-used
 * list, ranked by usage count, and the batch lookup by ids, which is unordered. Filters and counts
 * run in the database. Add, update and delete only change tracking state, and the caller must
 * save.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Services;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Billable services over the context, listed in their sort order, then by name.
/// </summary>
public class ServiceRepository : IServiceRepository
{
    /// <summary>
    /// Every method shares this context and it is never disposed here. Entities read through it
    /// stay tracked, which is why UpdateAsync can skip tracked instances.
    /// </summary>
    private readonly RenlaRaDbContext _context;

    public ServiceRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    public async Task<Service?> GetByIdAsync(ServiceId id, CancellationToken cancellationToken = default)
        => await _context.Services.FirstOrDefaultAsync(s => s.Id == id, cancellationToken);

    public async Task<IReadOnlyList<Service>> GetAllAsync(CancellationToken cancellationToken = default)
        => await Ordered(_context.Services).ToListAsync(cancellationToken);

    public async Task<IReadOnlyList<Service>> GetActiveAsync(CancellationToken cancellationToken = default)
        => await Ordered(_context.Services.Where(s => s.IsActive)).ToListAsync(cancellationToken);

    public async Task<IReadOnlyList<Service>> GetInactiveAsync(CancellationToken cancellationToken = default)
        => await Ordered(_context.Services.Where(s => !s.IsActive)).ToListAsync(cancellationToken);

    public async Task<IReadOnlyList<Service>> GetByRateTypeAsync(RateType rateType, bool activeOnly = true, CancellationToken cancellationToken = default)
    {
        // activeOnly defaults to true, so inactive services of the rate type are left out unless
        // false is passed.
        var query = _context.Services.Where(s => s.RateType == rateType);
        if (activeOnly)
            query = query.Where(s => s.IsActive);
        return await Ordered(query).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Matches the term anywhere in the name, description or code, without regard to case.
    /// </summary>
    public async Task<IReadOnlyList<Service>> SearchAsync(string searchTerm, bool activeOnly = true, CancellationToken cancellationToken = default)
    {
        // A null searchTerm throws here. Description and Code can be null, so each is tested
        // before lowering. A service without either can still match by name.
        var term = searchTerm.Trim().ToLower();
        var query = _context.Services.AsQueryable();
        if (activeOnly)
            query = query.Where(s => s.IsActive);
        query = query.Where(s =>
            s.Name.ToLower().Contains(term) ||
            (s.Description != null && s.Description.ToLower().Contains(term)) ||
            (s.Code != null && s.Code.ToLower().Contains(term)));
        return await Ordered(query).ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Service>> GetByIdsAsync(IEnumerable<ServiceId> ids, CancellationToken cancellationToken = default)
    {
        // The ids are read once into a list that the query sends as a parameter. Repeated ids
        // still return each service once.
        var idList = ids.ToList();
        return await _context.Services.Where(s => idList.Contains(s.Id)).ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Only active services used at least once qualify, and equal usage counts sort by name. Fewer
    /// than count services come back when fewer qualify.
    /// </summary>
    public async Task<IReadOnlyList<Service>> GetMostUsedAsync(int count = 5, CancellationToken cancellationToken = default)
        => await _context.Services
            .Where(s => s.IsActive && s.UsageCount > 0)
            .OrderByDescending(s => s.UsageCount)
            .ThenBy(s => s.Name)
            .Take(count)
            .ToListAsync(cancellationToken);

    public async Task<bool> ExistsByNameAsync(string name, ServiceId? excludeId = null, CancellationToken cancellationToken = default)
    {
        // Names compare case-insensitively. Passing excludeId skips that service, so an edited
        // service is not matched against its own name.
        var query = _context.Services.Where(s => s.Name.ToLower() == name.ToLower());
        if (excludeId is not null)
            query = query.Where(s => s.Id != excludeId);
        return await query.AnyAsync(cancellationToken);
    }

    public async Task<bool> ExistsByCodeAsync(string code, ServiceId? excludeId = null, CancellationToken cancellationToken = default)
    {
        // Services without a code never match.
        var query = _context.Services.Where(s => s.Code != null && s.Code.ToLower() == code.ToLower());
        if (excludeId is not null)
            query = query.Where(s => s.Id != excludeId);
        return await query.AnyAsync(cancellationToken);
    }

    public async Task AddAsync(Service service, CancellationToken cancellationToken = default)
        => await _context.Services.AddAsync(service, cancellationToken);

    public Task UpdateAsync(Service service, CancellationToken cancellationToken = default)
    {
        // A tracked instance needs no call because the change tracker sees its edits. A detached
        // instance is attached and marked modified.
        if (_context.Entry(service).State == EntityState.Detached)
            _context.Services.Update(service);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Service service, CancellationToken cancellationToken = default)
    {
        _context.Services.Remove(service);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(ServiceId id, CancellationToken cancellationToken = default)
        => await _context.Services.AnyAsync(s => s.Id == id, cancellationToken);

    public async Task<int> GetActiveCountAsync(CancellationToken cancellationToken = default)
        => await _context.Services.CountAsync(s => s.IsActive, cancellationToken);

    public async Task<int> GetTotalCountAsync(CancellationToken cancellationToken = default)
        => await _context.Services.CountAsync(cancellationToken);

    public async Task<IReadOnlyList<(ServiceId Id, string Name, decimal DefaultRate, RateType RateType)>> GetLookupAsync(
        bool activeOnly = true,
        CancellationToken cancellationToken = default)
    {
        var query = _context.Services.AsQueryable();
        if (activeOnly)
            query = query.Where(s => s.IsActive);
        // Whole services are loaded because tuple literals cannot appear in expression trees. The
        // tuples are built in memory afterward, taking the amount from DefaultRate.
        var services = await Ordered(query).ToListAsync(cancellationToken);
        return services.Select(s => (s.Id, s.Name, s.DefaultRate.Amount, s.RateType)).ToList();
    }

    /// <summary>
    /// This filters on the default category only and never checks IsActive, so inactive services
    /// are included.
    /// </summary>
    public async Task<IReadOnlyList<Service>> GetByCategoryAsync(CategoryId categoryId, CancellationToken cancellationToken = default)
        => await Ordered(_context.Services.Where(s => s.DefaultCategoryId == categoryId)).ToListAsync(cancellationToken);

    /// <summary>
    /// Services with equal SortOrder fall back to Name, so two services at order 0 are listed
    /// alphabetically.
    /// </summary>
    private static IQueryable<Service> Ordered(IQueryable<Service> query)
        => query.OrderBy(s => s.SortOrder).ThenBy(s => s.Name);
}
