/*
 * Finds pairs of transactions in different accounts that are the two sides of one transfer, and
 * records each pair as a transfer link. The handler picks the accounts (the requested IDs, or all
 * accounts) and loads their transactions inside a date window. It splits the unlinked transactions
 * into outgoing (negative) and incoming (positive) candidates, drops any tied to invoice payments,
 * and passes both lists to the matching pipeline. Each match becomes either an auto-confirmed link
 * or a link pending review, both transactions are marked as linked to each other, and one save
 * call after the loop persists the batch. Any exception is caught and returned as a failed result
 * instead of being thrown.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.Matching;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Handler for running transfer matching across accounts.
/// Identifies transfers between accounts to avoid double-counting.
/// </summary>
public class RunTransferMatchingCommandHandler : IRequestHandler<RunTransferMatchingCommand, TransferMatchingResult>
{
    /// <summary>
    /// These dependencies come from the constructor; the handler keeps no other state between
    /// calls.
    /// </summary>
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly ITransferLinkRepository _transferLinkRepository;
    private readonly ITransferMatchingPipeline _matchingPipeline;
    private readonly IInvoicePaymentRepository _invoicePaymentRepository;
    private readonly Common.Interfaces.IUnitOfWork _unitOfWork;
    private readonly ILogger<RunTransferMatchingCommandHandler> _logger;

    public RunTransferMatchingCommandHandler(
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository,
        ITransferLinkRepository transferLinkRepository,
        ITransferMatchingPipeline matchingPipeline,
        IInvoicePaymentRepository invoicePaymentRepository,
        Common.Interfaces.IUnitOfWork unitOfWork,
        ILogger<RunTransferMatchingCommandHandler> logger)
    {
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
        _transferLinkRepository = transferLinkRepository;
        _matchingPipeline = matchingPipeline;
        _invoicePaymentRepository = invoicePaymentRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    /// <summary>
    /// Returns a result object for both success and failure, so callers check the result rather
    /// than catching exceptions.
    /// </summary>
    public async Task<TransferMatchingResult> Handle(RunTransferMatchingCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // Determine date range
            var endDate = request.EndDate ?? DateOnly.FromDateTime(DateTime.UtcNow);
            var startDate = request.StartDate ?? endDate.AddDays(-90);

            // Get accounts to match across
            IReadOnlyList<Account> accounts;
            // A null or empty AccountIds list means every account is used. IDs that resolve to no
            // account are skipped silently rather than raising an error.
            if (request.AccountIds?.Count > 0)
            {
                var accountList = new List<Account>();
                foreach (var accountId in request.AccountIds)
                {
                    var account = await _accountRepository.GetByIdAsync(new AccountId(accountId), cancellationToken);
                    if (account != null)
                    {
                        accountList.Add(account);
                    }
                }
                accounts = accountList;
            }
            else
            {
                accounts = (await _accountRepository.GetAllAsync(cancellationToken)).ToList();
            }

            // A transfer needs two accounts, so with fewer than two the handler returns an
            // all-zero success without loading any transactions.
            if (accounts.Count < 2)
            {
                _logger.LogInformation("Transfer matching skipped: requires at least 2 accounts (found {Count})", accounts.Count);
                return TransferMatchingResult.Ok(0, 0, 0, 0);
            }

            // Get all transactions in date range across specified accounts
            var allTransactions = new List<Transaction>();
            foreach (var account in accounts)
            {
                // Transactions are loaded for the whole account and only then narrowed to the date
                // window in memory.
                var transactions = await _transactionRepository.GetByAccountAsync(account.Id, true, cancellationToken);
                var filtered = transactions.Where(t => t.Date >= startDate && t.Date <= endDate).ToList();
                _logger.LogDebug("Account {AccountName} ({AccountId}): {Total} transactions, {Filtered} in date range {Start} to {End}",
                    account.Name, account.Id.Value, transactions.Count(), filtered.Count, startDate, endDate);
                allTransactions.AddRange(filtered);
            }

            _logger.LogInformation("Running transfer matching on {Count} transactions across {AccountCount} accounts",
                allTransactions.Count, accounts.Count);

            // Get already linked transaction IDs to exclude
            var linkedIds = await _transferLinkRepository.GetLinkedTransactionIdsAsync(cancellationToken);

            // Filter to unlinked transactions
            // Outgoing: negative amounts, Incoming: positive amounts
            var outgoingTransactions = allTransactions
                .Where(t => t.Amount.Amount < 0 && !linkedIds.Contains(t.Id))
                .ToList();

            // Zero-amount transactions fall into neither list, so they can never be matched.
            var incomingTransactions = allTransactions
                .Where(t => t.Amount.Amount > 0 && !linkedIds.Contains(t.Id))
                .ToList();

            // ── Filter invoice-payment transactions from transfer matching ────────────
            // Transactions linked to invoice payments are settled payments,
            // not transfers, so they are excluded from both candidate lists.
            var invPayTxnIds = outgoingTransactions.Select(t => t.Id)
                .Union(incomingTransactions.Select(t => t.Id))
                .Distinct()
                .ToList();

            // The invoice-payment lookup is skipped when both candidate lists are empty.
            if (invPayTxnIds.Count > 0)
            {
                var invoiceLinkedPayments = await _invoicePaymentRepository
                    .GetByLinkedTransactionIdsAsync(invPayTxnIds, cancellationToken);

                // Payments without a linked transaction are ignored. The set holds raw ID values,
                // so the filters below compare against t.Id.Value rather than t.Id.
                var invoiceLinkedIds = invoiceLinkedPayments
                    .Where(p => p.LinkedTransactionId != null)
                    .Select(p => p.LinkedTransactionId!.Value)
                    .ToHashSet();

                if (invoiceLinkedIds.Count > 0)
                {
                    var outBefore  = outgoingTransactions.Count;
                    var inBefore   = incomingTransactions.Count;
                    outgoingTransactions = outgoingTransactions
                        .Where(t => !invoiceLinkedIds.Contains(t.Id.Value)).ToList();
                    incomingTransactions = incomingTransactions
                        .Where(t => !invoiceLinkedIds.Contains(t.Id.Value)).ToList();

                    _logger.LogInformation(
                        "Excluded invoice-payment-linked transactions from transfer matching: " +
                        "outgoing {OutBefore}->{OutAfter}, incoming {InBefore}->{InAfter}",
                        outBefore, outgoingTransactions.Count,
                        inBefore,  incomingTransactions.Count);
                }
            }

            _logger.LogDebug("Transfer candidates: {Outgoing} outgoing (negative), {Incoming} incoming (positive), {Linked} already linked",
                outgoingTransactions.Count, incomingTransactions.Count, linkedIds.Count);

            // Debug: Log transactions with $563.64 to trace Chase CC payment issue
            var targetAmount = 563.64m;
            var tolerance = 0.1m;
            // This keeps transactions whose absolute amount lies within the tolerance of the
            // target, on either sign. For example, -563.60 gives |563.60 - 563.64| = 0.04 and is
            // included. The block only logs and does not affect matching.
            var nearTargetTxns = allTransactions.Where(t => Math.Abs(Math.Abs(t.Amount.Amount) - targetAmount) <= tolerance).ToList();
            if (nearTargetTxns.Any())
            {
                _logger.LogInformation("DEBUG: Found {Count} transactions near ${Amount} (target for Chase CC payment debug)",
                    nearTargetTxns.Count, targetAmount);
                foreach (var t in nearTargetTxns)
                {
                    var isLinked = linkedIds.Contains(t.Id);
                    var sign = t.Amount.Amount < 0 ? "NEGATIVE" : "POSITIVE";
                    _logger.LogInformation("  {Sign}: {Date}, Amount={Amount}, Account={AccountId}, Linked={Linked}, Payee={Payee}",
                        sign, t.Date, t.Amount.Amount, t.AccountId.Value, isLinked,
                        t.PayeeDisplayName?.Substring(0, Math.Min(50, t.PayeeDisplayName?.Length ?? 0)));
                }
            }
            else
            {
                _logger.LogDebug("DEBUG: No transactions found near ${Amount}", targetAmount);
            }

            // Debug: Log potential transfers that won't match due to same signs
            // For transfers, amounts should be: -X in account A, +X in account B (opposite signs)
            // If they're all the same sign, no matches possible via sign-crossing logic
            var rounded = allTransactions.Where(t => linkedIds.Contains(t.Id) == false)
                .GroupBy(t => Math.Round(Math.Abs(t.Amount.Amount), 2))
                .Where(g => g.Select(t => t.AccountId).Distinct().Count() >= 2)
                .ToList();

            foreach (var amountGroup in rounded.Where(g => g.Count() >= 2))
            {
                var txns = amountGroup.ToList();
                var accountIds = txns.Select(t => t.AccountId).Distinct().ToList();
                if (accountIds.Count < 2) continue;

                var allPositive = txns.All(t => t.Amount.Amount > 0);
                var allNegative = txns.All(t => t.Amount.Amount < 0);

                // The outcome is only logged; these groups are still passed to the pipeline
                // unchanged.
                if (allPositive || allNegative)
                {
                    _logger.LogWarning("POTENTIAL MISSED TRANSFER: ${Amount} appears in {AccountCount} accounts ({Sign}) - won't match due to same sign! Transactions: {Count}",
                        amountGroup.Key, accountIds.Count,
                        allPositive ? "all POSITIVE" : "all NEGATIVE",
                        txns.Count);

                    foreach (var t in txns.Take(5))
                    {
                        _logger.LogWarning("  -> {Date}, {Amount}, Account={AccountId}, Payee={Payee}",
                            t.Date, t.Amount.Amount, t.AccountId.Value,
                            t.PayeeDisplayName?.Substring(0, Math.Min(40, t.PayeeDisplayName?.Length ?? 0)));
                    }
                }
                else
                {
                    _logger.LogDebug("Amount ${Amount} has mixed signs across {AccountCount} accounts - can match",
                        amountGroup.Key, accountIds.Count);
                }
            }

            // Create matching context
            var context = new TransferMatchingContext
            {
                MinimumConfidence = 90, // High confidence threshold
                MaxDateToleranceDays = 5
            };

            // Run batch matching
            var matches = await _matchingPipeline.FindMatchesBatchAsync(
                outgoingTransactions,
                incomingTransactions,
                context,
                cancellationToken);

            var autoConfirmed = 0;
            var pendingReview = 0;
            var matchesFound = 0;

            // The pipeline yields one entry per transaction, and a null match means no partner was
            // found for it.
            foreach (var (transaction, match) in matches)
            {
                if (match == null) continue;

                matchesFound++;

                // Check if already linked (double-check before saving)
                if (await _transferLinkRepository.IsTransactionLinkedAsync(transaction.Id, cancellationToken) ||
                    await _transferLinkRepository.IsTransactionLinkedAsync(match.MatchedTransaction.Id, cancellationToken))
                {
                    continue;
                }

                // Determine which transaction is outgoing and which is incoming
                var isOutgoing = transaction.Amount.Amount < 0;
                var outgoing = isOutgoing ? transaction : match.MatchedTransaction;
                var incoming = isOutgoing ? match.MatchedTransaction : transaction;

                TransferLink link;
                // A threshold of zero or less disables auto-confirmation. For example, with a
                // threshold of 95, a confidence of 97 is confirmed and 92 is left pending.
                if (request.AutoConfirmThreshold > 0 && match.Confidence >= request.AutoConfirmThreshold)
                {
                    // Create and auto-confirm
                    link = TransferLink.CreateConfirmed(
                        outgoing.Id,
                        incoming.Id,
                        outgoing.AccountId,
                        incoming.AccountId,
                        Math.Abs(outgoing.Amount.Amount),
                        outgoing.Date,
                        incoming.Date);
                    // The confirmed factory takes no confidence or reason, so they are set here;
                    // the match method is not recorded on this path.
                    link.UpdateConfidence(match.Confidence, match.Reason);
                    autoConfirmed++;
                }
                else
                {
                    // Create as pending review
                    link = TransferLink.Create(
                        outgoing.Id,
                        incoming.Id,
                        outgoing.AccountId,
                        incoming.AccountId,
                        Math.Abs(outgoing.Amount.Amount),
                        outgoing.Date,
                        incoming.Date,
                        match.Confidence,
                        match.Method,
                        match.Reason);
                    pendingReview++;
                }

                // The link is only queued here, and it is persisted together with the transaction
                // updates by the single save after the loop.
                await _transferLinkRepository.AddAsync(link, cancellationToken);

                // Update transaction states
                outgoing.LinkAsTransfer(incoming.Id);
                incoming.LinkAsTransfer(outgoing.Id);
            }

            if (matchesFound > 0)
            {
                // The save runs once for the whole batch, so if one write fails, the error ends up
                // in the catch block and Failed is returned.
                await _unitOfWork.SaveChangesAsync(cancellationToken);
            }

            _logger.LogInformation(
                "Transfer matching complete: {Matches} matches ({AutoConfirmed} auto-confirmed, {Pending} pending)",
                matchesFound, autoConfirmed, pendingReview);

            // Return result
            return TransferMatchingResult.Ok(outgoingTransactions.Count, matchesFound, autoConfirmed, pendingReview);
        }
        catch (Exception ex)
        {
            // Cancellation exceptions are also caught here and returned as a failed result.
            _logger.LogError(ex, "Transfer matching failed: {Message}", ex.Message);
            return TransferMatchingResult.Failed(ex.Message);
        }
    }
}
