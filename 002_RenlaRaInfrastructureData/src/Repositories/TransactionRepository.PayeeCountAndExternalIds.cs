using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Transactions;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Infrastructure.Data.Repositories;

public partial class TransactionRepository : ITransactionRepository
{
    public async Task<int> GetPayeeCountAsync(
        PayeeId payeeId, string? payeeDisplayName, CancellationToken cancellationToken)
    {
        // Counts rows matching either the payee id or the display name when one is given, compared upper-cased on
        // both sides so case is ignored. The OR means a row matching both is counted once.
        var upperDisplayName = payeeDisplayName?.ToUpper();
        return await _context.Transactions
            .CountAsync(t => t.PayeeId == payeeId
                || (upperDisplayName != null && t.PayeeDisplayName!.ToUpper() == upperDisplayName),
                cancellationToken);
    }

    /// <summary>
    /// Duplicate-import check scoped to one linked bank account, so the same external id under
    /// another linked account does not count.
    /// </summary>
    public async Task<bool> ExistsByLinkedAccountAndExternalIdAsync(
        LinkedBankAccountId linkedAccountId, string externalId, CancellationToken cancellationToken)
    {
        return await _context.Transactions.AnyAsync(t =>
            t.LinkedAccountId == linkedAccountId
            && t.ExternalTransactionId == externalId,
            cancellationToken);
    }

    /// <summary>
    /// Same check scoped to an account instead.
    /// </summary>
    public async Task<bool> ExistsByAccountIdAndExternalIdAsync(
        AccountId accountId, string externalId, CancellationToken cancellationToken)
    {
        return await _context.Transactions.AnyAsync(t =>
            t.AccountId == accountId
            && t.ExternalTransactionId == externalId,
            cancellationToken);
    }
}
