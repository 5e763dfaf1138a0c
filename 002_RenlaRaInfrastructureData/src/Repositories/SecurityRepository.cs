/*
 * Reads and stages changes to Security entities through the shared database context's Securities
 * set. Single lookups match on id, symbol, external security id or ISIN, and most list queries
 * keep only active securities, sorted by symbol or name. Symbol, ticker and ISIN inputs are
 * trimmed and upper-cased before an exact comparison, so stored values must be upper-case to be
 * found. Add, Update and Delete only record changes in the context, and a caller must save the
 * context afterwards for them to reach the database.
 */
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Investments;
using Microsoft.EntityFrameworkCore;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Repository implementation for securities.
/// </summary>
public class SecurityRepository : ISecurityRepository
{
    private readonly RenlaRaDbContext _context;

    public SecurityRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    public async Task<Security?> GetByIdAsync(SecurityId id, CancellationToken cancellationToken = default)
    {
        return await _context.Securities
            .FirstOrDefaultAsync(s => s.Id == id, cancellationToken);
    }

    /// <summary>
    /// This explicit interface implementation returns the same symbol-ordered list as the public
    /// overload, because two methods cannot differ only by return type.
    /// </summary>
    async Task<IEnumerable<Security>> IRepository<Security, SecurityId>.GetAllAsync(CancellationToken cancellationToken)
    {
        return await _context.Securities
            .OrderBy(s => s.Symbol)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Security>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        return await _context.Securities
            .OrderBy(s => s.Symbol)
            .ToListAsync(cancellationToken);
    }

    public async Task<Security?> GetBySymbolAsync(string symbol, CancellationToken cancellationToken = default)
    {
        // For example, " aapl " becomes "AAPL". The match is exact equality, so a symbol stored in
        // lower case would not be found.
        var normalizedSymbol = symbol.ToUpperInvariant().Trim();
        return await _context.Securities
            .FirstOrDefaultAsync(s => s.Symbol == normalizedSymbol, cancellationToken);
    }

    public async Task<Security?> GetByPlaidIdAsync(string plaidSecurityId, CancellationToken cancellationToken = default)
    {
        // A blank id returns null without querying the database.
        if (string.IsNullOrWhiteSpace(plaidSecurityId))
        {
            return null;
        }

        return await _context.Securities
            .FirstOrDefaultAsync(s => s.PlaidSecurityId == plaidSecurityId, cancellationToken);
    }

    /// <summary>
    /// Gets a security by identifiers using hierarchical matching: Plaid security ID → ticker → ISIN.
    /// </summary>
    public async Task<Security?> GetByIdentifiersAsync(string? plaidSecurityId, string? ticker, string? isin, CancellationToken cancellationToken = default)
    {
        // Level 1: Match by Plaid security ID (most reliable)
        if (!string.IsNullOrWhiteSpace(plaidSecurityId))
        {
            // Each level runs only when its input is non-blank, and the first match wins. For
            // example, if no security has the given external id and the ticker is " msft ", the
            // query on "MSFT" matches and the ISIN is never queried. A call can take up to three
            // round trips.
            var bySec = await _context.Securities
                .FirstOrDefaultAsync(s => s.PlaidSecurityId == plaidSecurityId, cancellationToken);
            if (bySec is not null)
            {
                return bySec;
            }
        }

        // Level 2: Match by ticker/symbol (most common)
        if (!string.IsNullOrWhiteSpace(ticker))
        {
            var normalizedTicker = ticker.Trim().ToUpperInvariant();
            var byTicker = await _context.Securities
                .FirstOrDefaultAsync(s => s.Symbol == normalizedTicker, cancellationToken);
            if (byTicker is not null)
            {
                return byTicker;
            }
        }

        // Level 3: Match by ISIN (fallback for securities without tickers)
        if (!string.IsNullOrWhiteSpace(isin))
        {
            var normalizedIsin = isin.Trim().ToUpperInvariant();
            var byIsin = await _context.Securities
                .FirstOrDefaultAsync(s => s.Isin == normalizedIsin, cancellationToken);
            if (byIsin is not null)
            {
                return byIsin;
            }
        }

        // The result is null when all three inputs were blank or no level matched.
        return null;
    }

    public async Task<IReadOnlyList<Security>> SearchByNameAsync(string searchTerm, int limit = 20, CancellationToken cancellationToken = default)
    {
        // A blank term returns an empty list rather than matching every name.
        if (string.IsNullOrWhiteSpace(searchTerm))
        {
            return Array.Empty<Security>();
        }

        var normalizedSearch = searchTerm.Trim().ToUpperInvariant();

        // Name is upper-cased inside the query so that it compares case-insensitively with the
        // upper-cased term. Take applies after the name ordering, so the result is the first limit
        // matches alphabetically.
        return await _context.Securities
            .Where(s => s.IsActive && s.Name.ToUpper().Contains(normalizedSearch))
            .OrderBy(s => s.Name)
            .Take(limit)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Security>> GetAllActiveAsync(CancellationToken cancellationToken = default)
    {
        return await _context.Securities
            .Where(s => s.IsActive)
            .OrderBy(s => s.Symbol)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Security>> GetByTypeAsync(SecurityType type, CancellationToken cancellationToken = default)
    {
        return await _context.Securities
            .Where(s => s.Type == type && s.IsActive)
            .OrderBy(s => s.Symbol)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Security>> SearchAsync(string searchTerm, CancellationToken cancellationToken = default)
    {
        // Normalize search term for case-insensitive search
        var normalizedSearch = searchTerm.ToUpperInvariant().Trim();

        // The symbol is compared as stored, while the name is upper-cased. Results are active
        // securities only, capped at 50 in symbol order.
        return await _context.Securities
            .Where(s => s.IsActive &&
                (s.Symbol.Contains(normalizedSearch) ||
                 s.Name.ToUpper().Contains(normalizedSearch)))
            .OrderBy(s => s.Symbol)
            .Take(50)
            .ToListAsync(cancellationToken);
    }

    public async Task<bool> SymbolExistsAsync(string symbol, SecurityId? excludeId = null, CancellationToken cancellationToken = default)
    {
        var normalizedSymbol = symbol.ToUpperInvariant().Trim();
        var query = _context.Securities.Where(s => s.Symbol == normalizedSymbol);

        // Passing the id of the security being edited lets an update check uniqueness without
        // matching that security itself.
        if (excludeId is not null)
        {
            query = query.Where(s => s.Id != excludeId);
        }

        return await query.AnyAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Security>> GetSecuritiesNeedingPriceUpdateAsync(DateTime staleAfter, CancellationToken cancellationToken = default)
    {
        return await _context.Securities
            .Where(s => s.IsActive && (s.LastPriceDate == null || s.LastPriceDate < staleAfter))
            .OrderBy(s => s.Symbol)
            .ToListAsync(cancellationToken);
    }

    public async Task AddAsync(Security security, CancellationToken cancellationToken = default)
    {
        // This only starts tracking the entity as added, and it is inserted when the context is
        // saved.
        await _context.Securities.AddAsync(security, cancellationToken);
    }

    /// <summary>
    /// The method returns a completed task because marking the entity as modified is synchronous.
    /// Nothing is written until the context is saved.
    /// </summary>
    public Task UpdateAsync(Security security, CancellationToken cancellationToken = default)
    {
        _context.Securities.Update(security);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(Security security, CancellationToken cancellationToken = default)
    {
        // The entity is only marked for deletion here, and the row is removed on the next save.
        _context.Securities.Remove(security);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(SecurityId id, CancellationToken cancellationToken = default)
    {
        // AnyAsync checks for a matching id without loading the entity.
        return await _context.Securities.AnyAsync(s => s.Id == id, cancellationToken);
    }
}
