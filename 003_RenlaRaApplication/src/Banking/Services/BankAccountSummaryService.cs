using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Banking.ValueObjects;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Banking.Queries;

namespace RenlaRa.Application.Banking.Services;

/// <summary>
/// Service for building bank account summaries.
/// Aggregates data from Account and Pending (reference) features.
/// </summary>
public class BankAccountSummaryService : IBankAccountSummaryService
{
    private readonly IMediator _mediator;
    private readonly IPendingBankTransactionRepository _pendingRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly ILogger<BankAccountSummaryService> _logger;

    /// <summary>
    /// Initializes a new instance of the BankAccountSummaryService.
    /// </summary>
    public BankAccountSummaryService(
        IMediator mediator,
        IPendingBankTransactionRepository pendingRepository,
        ITransactionRepository transactionRepository,
        ILogger<BankAccountSummaryService> logger)
    {
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _pendingRepository = pendingRepository ?? throw new ArgumentNullException(nameof(pendingRepository));
        _transactionRepository = transactionRepository ?? throw new ArgumentNullException(nameof(transactionRepository));
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<BankAccountSummary>> GetAllSummariesAsync(
        CancellationToken cancellationToken = default)
    {
        // Get all accounts
        var accounts = await _mediator.Send(new GetAllAccountsQuery(false, false), cancellationToken);
        var summaries = new List<BankAccountSummary>();

        // Accounts are summarized one after another, and each summary sends a count query and
        // three repository reads, so the cost grows linearly with the account count.
        foreach (var account in accounts.Where(a => ShouldIncludeAccount(a)))
        {
            var summary = await BuildSummaryAsync(account, cancellationToken);
            summaries.Add(summary);
        }

        return summaries;
    }

    /// <inheritdoc />
    public async Task<BankAccountSummary?> GetSummaryAsync(
        AccountId accountId,
        CancellationToken cancellationToken = default)
    {
        var accounts = await _mediator.Send(new GetAllAccountsQuery(false, false), cancellationToken);
        // The same inclusion rule applies here, so an archived or hidden account returns null just
        // as a missing one does.
        var account = accounts.FirstOrDefault(a => a.Id == accountId.Value && ShouldIncludeAccount(a));

        if (account is null)
            return null;

        return await BuildSummaryAsync(account, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<BankAccountSummary>> GetFilteredSummariesAsync(
        BankAccountFilterOptions options,
        CancellationToken cancellationToken = default)
    {
        var allSummaries = await GetAllSummariesAsync(cancellationToken);

        // Apply filters
        if (!options.HideZeroBalance && !options.HideNoPendingTransactions)
            return allSummaries;

        var filtered = allSummaries.AsEnumerable();

        if (options.HideZeroBalance)
        {
            // This compares the exact amount, so a balance of 0.001 still counts as non-zero and
            // is kept.
            filtered = filtered.Where(s => s.Balance.Amount != 0);
        }

        if (options.HideNoPendingTransactions)
        {
            filtered = filtered.Where(s => s.HasPendingTransactions);
        }

        return filtered.ToList();
    }

    /// <summary>
    /// Status is matched as the exact string "Archived", so any other spelling or casing is
    /// included.
    /// </summary>
    private static bool ShouldIncludeAccount(RenlaRa.Application.Accounts.DTOs.AccountSummaryDto account)
    {
        // Exclude archived accounts
        if (account.Status == "Archived")
            return false;

        // Respect the ShowInBanking preference
        if (!account.ShowInBanking)
            return false;

        return true;
    }

    private async Task<BankAccountSummary> BuildSummaryAsync(
        RenlaRa.Application.Accounts.DTOs.AccountSummaryDto account,
        CancellationToken cancellationToken)
    {
        var accountId = AccountId.From(account.Id);

        // Get pending transactions count for Banking Feature (Red Badge - requires action)
        var pendingCounts = await _mediator.Send(
            new GetPendingTransactionCountsQuery(account.Id),
            cancellationToken);

        // Get pending transactions amount (not categorized)
        var pbtAmount = await _pendingRepository.GetForReviewAmountAsync(accountId, cancellationToken);

        // Get Reference Transactions (Downloaded + Pending status in core DB)
        var pendingTxns = await _transactionRepository.GetPendingAsync(accountId, cancellationToken);
        var downloadedTxns = await _transactionRepository.GetDownloadedForAccountAsync(accountId, cancellationToken);

        // Sum ONLY non-transfer amounts - transfers are internal account movements
        // and should not be counted in the banking summary. Downloaded transactions are Pending
        // ones too, so each transaction is counted once.
        var txnAmount = pendingTxns.UnionBy(downloadedTxns, t => t.Id).Where(t => !t.IsTransfer).Sum(t => t.Amount.Amount);

        // The pending figure adds the review amount to the transaction sum, so with a review
        // amount of 25 and a transaction sum of -100 the total is -75.
        var totalAmount = pbtAmount + txnAmount;

        _logger.LogDebug(
            "[HideEmpty] BuildSummary for '{Name}' (Id={AccountId}): Balance={Balance}, PendingCount={ForReview}, PendingAmount={PendingAmt} (PBT={PbtAmt}, Txn={TxnAmt})",
            account.Name, account.Id, account.CurrentBalance,
            pendingCounts.ForReview, totalAmount, pbtAmount, txnAmount);

        // Both amounts are built as USD whatever the account currency, and the pending count and
        // the review count are given the same value.
        return BankAccountSummary.Create(
            accountId: accountId,
            accountName: account.Name,
            balance: Money.USD(account.CurrentBalance),
            pendingTransactionCount: pendingCounts.ForReview,
            pendingTransactionAmount: Money.USD(totalAmount),
            forReviewCount: pendingCounts.ForReview,
            lastReconciledDate: null,
            syncStatus: BankSyncStatus.Synced);
    }
}
