/*
 * Reads customer records and stages changes to them through one injected database context.
 * Filters, ordering and counts run in the database as EF Core LINQ, and list results are sorted by
 * name, except the batch lookup by ids. Add, update and delete only mark entities in the context's
 * change tracker. Nothing here saves, so the caller must save the context for these changes to
 * reach the database.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Customers;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Customers over the context, listed by name.
/// </summary>
public class CustomerRepository : ICustomerRepository
{
    /// <summary>
    /// The caller supplies the context and it is never disposed here. Every method shares it, so
    /// entities returned by a query stay tracked for a later UpdateAsync or DeleteAsync.
    /// </summary>
    private readonly RenlaRaDbContext _context;

    public CustomerRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    public async Task<Customer?> GetByIdAsync(CustomerId id, CancellationToken cancellationToken = default)
        => await _context.Customers.FirstOrDefaultAsync(c => c.Id == id, cancellationToken);

    public async Task<IReadOnlyList<Customer>> GetAllAsync(CancellationToken cancellationToken = default)
        => await _context.Customers.OrderBy(c => c.Name).ToListAsync(cancellationToken);

    public async Task<IReadOnlyList<Customer>> GetActiveAsync(CancellationToken cancellationToken = default)
        => await _context.Customers.Where(c => c.IsActive).OrderBy(c => c.Name).ToListAsync(cancellationToken);

    public async Task<IReadOnlyList<Customer>> GetInactiveAsync(CancellationToken cancellationToken = default)
        => await _context.Customers.Where(c => !c.IsActive).OrderBy(c => c.Name).ToListAsync(cancellationToken);

    /// <summary>
    /// Matches the term anywhere in the name, contact name or email, without regard to case.
    /// </summary>
    public async Task<IReadOnlyList<Customer>> SearchAsync(string searchTerm, bool activeOnly = true, CancellationToken cancellationToken = default)
    {
        // A null searchTerm throws here. The term and each column are lowered, so case never
        // matters: "  ACME " becomes "acme" and matches a contact name of "Acme Ltd".
        var term = searchTerm.Trim().ToLower();
        var query = _context.Customers.AsQueryable();
        if (activeOnly)
            query = query.Where(c => c.IsActive);
        query = query.Where(c =>
            c.Name.ToLower().Contains(term) ||
            (c.ContactName != null && c.ContactName.ToLower().Contains(term)) ||
            (c.Email != null && c.Email.ToLower().Contains(term)));
        return await query.OrderBy(c => c.Name).ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Customer>> GetByIdsAsync(IEnumerable<CustomerId> ids, CancellationToken cancellationToken = default)
    {
        // The ids are read once into a list that the query sends as a parameter. Repeated ids
        // still return each customer once, and the result has no defined order.
        var idList = ids.ToList();
        return await _context.Customers.Where(c => idList.Contains(c.Id)).ToListAsync(cancellationToken);
    }

    public async Task<bool> ExistsByNameAsync(string name, CustomerId? excludeId = null, CancellationToken cancellationToken = default)
    {
        // Names compare case-insensitively, so "Acme" and "ACME" collide. Passing excludeId leaves
        // that customer out, so an edited customer is not matched against its own name.
        var query = _context.Customers.Where(c => c.Name.ToLower() == name.ToLower());
        if (excludeId is not null)
            query = query.Where(c => c.Id != excludeId);
        return await query.AnyAsync(cancellationToken);
    }

    public async Task<bool> ExistsByEmailAsync(string email, CustomerId? excludeId = null, CancellationToken cancellationToken = default)
    {
        // Customers with no email never match. The excludeId rule works as it does for names.
        var query = _context.Customers.Where(c => c.Email != null && c.Email.ToLower() == email.ToLower());
        if (excludeId is not null)
            query = query.Where(c => c.Id != excludeId);
        return await query.AnyAsync(cancellationToken);
    }

    public async Task AddAsync(Customer customer, CancellationToken cancellationToken = default)
        => await _context.Customers.AddAsync(customer, cancellationToken);

    public Task UpdateAsync(Customer customer, CancellationToken cancellationToken = default)
    {
        // A tracked entity needs no call because the change tracker already sees its edits. Only a
        // detached instance is attached and marked modified through Update.
        if (_context.Entry(customer).State == EntityState.Detached)
            _context.Customers.Update(customer);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Customer customer, CancellationToken cancellationToken = default)
    {
        _context.Customers.Remove(customer);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(CustomerId id, CancellationToken cancellationToken = default)
        => await _context.Customers.AnyAsync(c => c.Id == id, cancellationToken);

    public async Task<int> GetActiveCountAsync(CancellationToken cancellationToken = default)
        => await _context.Customers.CountAsync(c => c.IsActive, cancellationToken);

    public async Task<int> GetTotalCountAsync(CancellationToken cancellationToken = default)
        => await _context.Customers.CountAsync(cancellationToken);

    public async Task<IReadOnlyList<(CustomerId Id, string Name)>> GetLookupAsync(bool activeOnly = true, CancellationToken cancellationToken = default)
    {
        var query = _context.Customers.AsQueryable();
        if (activeOnly)
            query = query.Where(c => c.IsActive);
        // C# expression trees cannot contain tuple literals, so only Id and Name are fetched into
        // an anonymous type. The tuples are then built in memory on the next line.
        var rows = await query.OrderBy(c => c.Name).Select(c => new { c.Id, c.Name }).ToListAsync(cancellationToken);
        return rows.Select(r => (r.Id, r.Name)).ToList();
    }
}
