/*
 * Reads transactions from `_context` to find likely duplicates, likely transfer partners, and
 * per-payee or per-account lists. The two matching methods share one pattern. The database filters
 * by account, an inclusive date window and status. Loaded rows are then filtered in memory by
 * absolute amount and an optional excluded id, and ordered by how many days they lie from the
 * given date. The list lookups return the newest dates first.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categories;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// TransactionRepository — Entity Framework Core implementation.
/// </summary>
public partial class TransactionRepository : ITransactionRepository
{
    /// <summary>
    /// Find a possible duplicate of the transaction being imported.
    /// Matches on accountId, exact amount, and ±dateToleranceDays window.
    /// Excludes voided transactions.
    /// Returns empty list when no match found.
    /// </summary>
    public async Task<IReadOnlyList<Transaction>> FindPotentialDuplicatesAsync(
        AccountId accountId,
        DateOnly date,
        decimal amount,
        TransactionId? excludeTransactionId = null,
        int dateToleranceDays = 1,
        CancellationToken cancellationToken = default)
    {
        // The window is inclusive on both ends: a date of the 10th with tolerance 1 covers the 9th
        // to the 11th; a negative tolerance makes start later than end, so nothing matches.
        var startDate = date.AddDays(-dateToleranceDays);
        var endDate = date.AddDays(dateToleranceDays);
        // The sign is dropped, so an outflow of -25.00 and an inflow of 25.00 both match 25.00.
        var positiveAmount = Math.Abs(amount);

        // Only Pending or Cleared rows are loaded; the amount test runs after loading.
        var transactions = await _context.Transactions
            .Where(t => t.AccountId == accountId)
            .Where(t => t.Date >= startDate && t.Date <= endDate)
            .Where(t => t.Status == TransactionStatus.Pending || t.Status == TransactionStatus.Cleared)
            .ToListAsync(cancellationToken);

        // Closest dates come first; a row on the 11th (distance 1) precedes one on the 13th
        // (distance 3).
        return transactions
            .Where(t => Math.Abs(t.Amount) == positiveAmount)
            .Where(t => excludeTransactionId == null || t.Id != excludeTransactionId)
            .OrderBy(t => Math.Abs(t.Date.DayNumber - date.DayNumber))
            .ToList();
    }

    /// <summary>
    /// Find transactions in a transfer pair (provisional — partner not yet grouped).
    /// Matches: ±dateToleranceDays, equal |amount|,
    /// no TransferPairId assigned, status is not Void or Failed.
    /// </summary>
    public async Task<IReadOnlyList<Transaction>> FindPotentialTransferMatchesAsync(
        AccountId targetAccountId,
        DateOnly sourceDate,
        decimal absoluteAmount,
        TransactionId? excludeTransactionId = null,
        int dateToleranceDays = 3,
        CancellationToken cancellationToken = default)
    {
        var startDate = sourceDate.AddDays(-dateToleranceDays);
        var endDate = sourceDate.AddDays(dateToleranceDays);
        var positiveAmount = Math.Abs(absoluteAmount);

        // Only rows not yet linked to a transfer pair qualify, with any status except Void or
        // Failed.
        var transactions = await _context.Transactions
            .Where(t => t.AccountId == targetAccountId)
            .Where(t => t.Date >= startDate && t.Date <= endDate)
            .Where(t => t.TransferPairId == null)
            .Where(t => t.Status != TransactionStatus.Void && t.Status != TransactionStatus.Failed)
            .ToListAsync(cancellationToken);

        return transactions
            .Where(t => Math.Abs(t.Amount) == positiveAmount)
            .Where(t => excludeTransactionId == null || t.Id != excludeTransactionId)
            .OrderBy(t => Math.Abs(t.Date.DayNumber - sourceDate.DayNumber))
            .ToList();
    }

    /// <summary>
    /// No splits are loaded here, unlike GetByAccountAsync.
    /// </summary>
    public async Task<IReadOnlyList<Transaction>> GetByPayeeAsync(PayeeId payeeId, CancellationToken cancellationToken = default) =>
        await _context.Transactions.Where(t => t.PayeeId == payeeId).OrderByDescending(t => t.Date).ToListAsync(cancellationToken);

    public async Task<IReadOnlyList<Transaction>> GetByAccountAsync(AccountId accountId, DateOnly startDate, DateOnly endDate, bool activeOnly = true, CancellationToken cancellationToken = default)
    {
        // Splits are loaded eagerly, and both date bounds are inclusive.
        var q = _context.Transactions.Include(t => t.Splits).Where(t => t.AccountId == accountId && t.Date >= startDate && t.Date <= endDate);
        // With activeOnly false, Void and Failed rows are returned too.
        if (activeOnly) q = q.Where(t => t.Status != TransactionStatus.Void && t.Status != TransactionStatus.Failed);
        // CreatedAt breaks ties between transactions on the same date, newest first.
        return await q.OrderByDescending(t => t.Date).ThenByDescending(t => t.CreatedAt).ToListAsync(cancellationToken);
    }
}
