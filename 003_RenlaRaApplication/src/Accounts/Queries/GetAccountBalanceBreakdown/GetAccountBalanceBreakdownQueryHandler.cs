/*
 * Builds a per-status balance breakdown for one account. It loads the account first, then its
 * transactions, and in a single pass sums amounts and counts transactions into reconciled, cleared
 * and pending buckets. It also tracks the latest reconciled date. If the account is missing, it
 * returns a DTO holding only the id and the name "Unknown".
 */
using MediatR;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Accounts.Queries.GetAccountBalanceBreakdown;

public class GetAccountBalanceBreakdownQueryHandler : IRequestHandler<GetAccountBalanceBreakdownQuery, AccountBalanceBreakdownDto>
{
    private readonly IAccountRepository _accountRepository;
    private readonly ITransactionRepository _transactionRepository;

    public GetAccountBalanceBreakdownQueryHandler(
        IAccountRepository accountRepository,
        ITransactionRepository transactionRepository)
    {
        _accountRepository = accountRepository;
        _transactionRepository = transactionRepository;
    }

    public async Task<AccountBalanceBreakdownDto> Handle(
        GetAccountBalanceBreakdownQuery query,
        CancellationToken cancellationToken)
    {
        var accountId = new AccountId(query.AccountId);

        // Get account name
        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);
        // Returning here also skips the transaction lookup for a missing account.
        if (account is null)
        {
            return new AccountBalanceBreakdownDto { AccountId = query.AccountId, AccountName = "Unknown" };
        }

        // Fetch all transactions for this account
        var transactions = await _transactionRepository.GetByAccountAsync(
            accountId, cancellationToken: cancellationToken);

        // Totals start at zero. An account with no transactions therefore reports zero balances
        // and counts and a null latest reconciled date.
        decimal reconciledBalance = 0;
        decimal clearedBalance = 0;
        decimal pendingBalance = 0;
        int reconciledCount = 0;
        int clearedCount = 0;
        int pendingCount = 0;
        DateOnly? latestReconciledDate = null;

        foreach (var txn in transactions)
        {
            // Amounts are added with their sign. For example, reconciled amounts of 100 and -40
            // give a reconciled balance of 60.
            var amount = txn.Amount.Amount;

            switch (txn.Status)
            {
                case TransactionStatus.Reconciled:
                    reconciledBalance += amount;
                    reconciledCount++;
                    // The null check lets the first reconciled transaction set the date. After
                    // that, only a strictly later date replaces it.
                    if (latestReconciledDate is null || txn.Date > latestReconciledDate)
                    {
                        latestReconciledDate = txn.Date;
                    }
                    break;
                case TransactionStatus.Cleared:
                    clearedBalance += amount;
                    clearedCount++;
                    break;
                // Pending shares the default branch, so any status not named above is counted as
                // pending.
                case TransactionStatus.Pending:
                default:
                    pendingBalance += amount;
                    pendingCount++;
                    break;
            }
        }

        return new AccountBalanceBreakdownDto
        {
            AccountId = query.AccountId,
            AccountName = account.Name,
            ReconciledBalance = reconciledBalance,
            ClearedBalance = clearedBalance,
            PendingBalance = pendingBalance,
            ReconciledCount = reconciledCount,
            ClearedCount = clearedCount,
            PendingCount = pendingCount,
            LatestReconciledDate = latestReconciledDate
        };
    }
}
