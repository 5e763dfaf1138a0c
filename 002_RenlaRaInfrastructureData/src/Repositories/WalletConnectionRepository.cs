/*
 * Stores wallet connections through the Entity Framework context it is given. Reads query the
 * WalletConnections set, and list results come back ordered by Label. Add, Update and Delete only
 * record changes in the context's change tracker. Nothing is written to the database until
 * SaveChanges runs on that same context.
 */
using RenlaRa.Domain.Investments;
using Microsoft.EntityFrameworkCore;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class WalletConnectionRepository : IWalletConnectionRepository
{
    private readonly RenlaRaDbContext _context;

    public WalletConnectionRepository(RenlaRaDbContext context)
    {
        // Fails at construction instead of at the first query when no context is supplied.
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    /// FirstOrDefaultAsync yields null when no row has this id.
    /// </summary>
    public async Task<WalletConnection> GetByIdAsync(WalletConnectionId id, CancellationToken ct = default)
        => await _context.WalletConnections.FirstOrDefaultAsync(w => w.Id == id, ct);

    public async Task<IEnumerable<WalletConnection>> GetAllAsync(CancellationToken ct = default)
        => await _context.WalletConnections.OrderBy(w => w.Label).ToListAsync(ct);

    public async Task<IEnumerable<WalletConnection>> GetEnabledAsync(CancellationToken ct = default)
        => await _context.WalletConnections.Where(w => w.IsEnabled).OrderBy(w => w.Label).ToListAsync(ct);

    /// <summary>
    /// The lookup needs both the address and the chain to match. The address is compared as given,
    /// with no trimming or case change in this code.
    /// </summary>
    public async Task<WalletConnection> GetByAddressAndChainAsync(string address, BlockchainNetwork chain, CancellationToken ct = default)
        => await _context.WalletConnections.FirstOrDefaultAsync(w => w.Address == address && w.Chain == chain, ct);

    public async Task AddAsync(WalletConnection entity, CancellationToken ct = default)
        => await _context.WalletConnections.AddAsync(entity, ct);

    /// <summary>
    /// Update marks the entity as Modified, so it is written on the next save. No awaiting is
    /// needed here.
    /// </summary>
    public Task UpdateAsync(WalletConnection entity, CancellationToken ct = default)
    {
        _context.WalletConnections.Update(entity);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(WalletConnection entity, CancellationToken ct = default)
    {
        // Remove marks the entity as Deleted. The row is deleted only on the next save.
        _context.WalletConnections.Remove(entity);
        return Task.CompletedTask;
    }

    /// <summary>
    /// AnyAsync checks for a matching row without loading the entity.
    /// </summary>
    public async Task<bool> ExistsAsync(WalletConnectionId id, CancellationToken ct = default)
        => await _context.WalletConnections.AnyAsync(w => w.Id == id, ct);
}
