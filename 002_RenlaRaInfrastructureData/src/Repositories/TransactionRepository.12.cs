/*
 * Reads transactions from the EF Core context for three purposes: per-category counts of
 * transactions not yet cleared or reconciled, an account's most recent transactions, and a
 * payee-name search. Each method builds a query, adds its filters, sorts newest first, caps the
 * row count where it takes a limit, and materialises the results asynchronously.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Transactions;
using RenlaRa.Domain.Shared.Enums;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// EF Core implementation of <see cref="ITransactionRepository"/>.
/// </summary>
public partial class TransactionRepository : ITransactionRepository
{

    public async Task<IReadOnlyDictionary<CategoryId, int>> GetPostedTransactionCountsByCategoryAsync(
        CancellationToken cancellationToken = default)
    {
        // Grouping runs in the database. Uncategorised, Cleared and Reconciled transactions are
        // skipped, so a category with no remaining transactions is missing from the dictionary
        // rather than mapped to zero.
        var rows = await _context.Transactions
            .Where(t => t.CategoryId != null
                     && t.Status != TransactionStatus.Cleared
                     && t.Status != TransactionStatus.Reconciled)
            .GroupBy(t => t.CategoryId!)
            .Select(g => new { CategoryId = g.Key, Count = g.Count() })
            .ToListAsync(cancellationToken);

        // Keys come from GroupBy and are therefore distinct, so ToDictionary meets no duplicate
        // keys.
        return rows.ToDictionary(x => x.CategoryId, x => x.Count);
    }

    public async Task<IReadOnlyList<Transaction>> GetByAccountIdAsync(
        AccountId accountId,
        int limit = 100,
        CancellationToken cancellationToken = default)
    {
        // Every transaction of the account, whatever its category, status or transfer pairing.
        return await _context.Transactions
            .Include(t => t.Splits)
            .Where(t => t.AccountId == accountId)
            .OrderByDescending(t => t.Date)
            .Take(limit)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<Transaction>> SearchAsync(
        string searchTerm,
        AccountId? accountId = null,
        bool activeOnly = false,
        int limit = 100,
        CancellationToken cancellationToken = default)
    {
        var query = _context.Transactions
            .Where(t => t.PayeeDisplayName.Contains(searchTerm) || t.PayeeOriginalName.Contains(searchTerm));

        if (activeOnly)
        {
            // This is the same status exclusion used for the category counts.
            query = query.Where(t => t.Status != TransactionStatus.Cleared
                                  && t.Status != TransactionStatus.Reconciled);
        }

        // A null accountId searches across all accounts.
        if (accountId != null)
        {
            query = query.Where(t => t.AccountId == accountId);
        }

        // The limit applies after filtering and newest-first ordering, so a limit of 100 keeps the
        // 100 most recent matches, each loaded with its splits.
        return await query
            .Include(t => t.Splits)
            .OrderByDescending(t => t.Date)
            .Take(limit)
            .ToListAsync(cancellationToken);
    }
}
