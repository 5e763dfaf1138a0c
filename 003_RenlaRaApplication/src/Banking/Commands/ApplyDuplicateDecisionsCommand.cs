/*
 * Applies the outcome of a duplicate review to one internal account in two passes. First each
 * decision is walked in turn: Link stamps bank-sync details onto an existing transaction, KeepBoth
 * creates a new downloaded transaction from the matching staged row, and any other action does
 * nothing. Then each staged row that no decision names is created as new, unless a transaction
 * with its external ID already exists for the linked bank account. A single save follows both
 * passes, and the linked and created counts come back in the result.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Command to apply user decisions from the Duplicate Review UI.
/// Handles: link to existing, skip, or mark as keep-both.
/// </summary>
public record ApplyDuplicateDecisionsCommand(
    Guid LinkedBankAccountId,
    Guid InternalAccountId,
    IReadOnlyList<DuplicateReviewDecision> Decisions,
    IReadOnlyList<StagedTransactionDto> Transactions
) : ICommand<StagePendingTransactionsResult>;

/// <summary>
/// Handles applying user decisions from duplicate review.
/// </summary>
public class ApplyDuplicateDecisionsCommandHandler : IRequestHandler<ApplyDuplicateDecisionsCommand, StagePendingTransactionsResult>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<ApplyDuplicateDecisionsCommandHandler> _logger;

    public ApplyDuplicateDecisionsCommandHandler(
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork,
        ILogger<ApplyDuplicateDecisionsCommandHandler>? logger = null)
    {
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
        // The logger may be null; every use below goes through the null-conditional operator, so
        // logging is then simply skipped.
        _logger = logger!;
    }

    public async Task<StagePendingTransactionsResult> Handle(
        ApplyDuplicateDecisionsCommand request,
        CancellationToken cancellationToken)
    {
        // Any exception inside is turned into a Failed result rather than propagated. This
        // includes the cancellation thrown in the loop and the throw from building the lookup when
        // two staged rows share an external ID.
        try
        {
            var linkedAccountId = new LinkedBankAccountId(request.LinkedBankAccountId);
            var internalAccountId = new RenlaRa.Domain.Accounts.AccountId(request.InternalAccountId);

            // This account's currency is applied to every transaction created below, whatever
            // currency the bank data came in.
            var account = await _accountRepository.GetByIdAsync(internalAccountId, cancellationToken);
            if (account is null)
            {
                return StagePendingTransactionsResult.Failed($"Account {request.InternalAccountId} not found");
            }

            // Index transactions by external ID for quick lookup
            var txnLookup = request.Transactions.ToDictionary(t => t.ExternalTransactionId);

            // linked becomes the result's matched count and staged its created count. For example,
            // with decisions Link A, KeepBoth B and Skip C, and staged rows A to D where D has no
            // existing match, the result is linked 1 and staged 2 (B and D).
            var linked = 0;
            var staged = 0;

            // Process decisions — only Link and KeepBoth are acted on here
            foreach (var decision in request.Decisions)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The existing transaction is found by the decision's ExistingTransactionId, not
                // through the staged rows; if it is missing, only a warning is logged and nothing
                // is counted.
                if (decision.Action == DuplicateAction.Link)
                {
                    var existing = await _transactionRepository.GetByIdAsync(
                        new TransactionId(decision.ExistingTransactionId), cancellationToken);
                    if (existing is not null)
                    {
                        // Never stamp reconciled transactions — they're locked
                        if (existing.IsReconciled)
                        {
                            // A reconciled transaction still counts as linked, although its
                            // bank-sync data is left unchanged.
                            linked++;
                            _logger?.LogWarning(
                                "[ApplyDuplicateDecisions] LINKED (skip stamp - reconciled): {ExtId} → existing {ExistingId}",
                                decision.ExternalTransactionId, decision.ExistingTransactionId);
                            continue;
                        }

                        // Records the linked bank account and the external ID on the existing
                        // transaction, so the bank row is tied to it and no new transaction is
                        // added.
                        existing.SetBankSyncInfo(
                            linkedAccountId,
                            decision.ExternalTransactionId,
                            null,
                            false);
                        linked++;
                        _logger?.LogInformation(
                            "[ApplyDuplicateDecisions] LINKED: {ExtId} → existing {ExistingId}",
                            decision.ExternalTransactionId, decision.ExistingTransactionId);
                    }
                    else
                    {
                        _logger?.LogWarning(
                            "[ApplyDuplicateDecisions] Existing transaction {Id} not found for linking",
                            decision.ExistingTransactionId);
                    }
                }
                else if (decision.Action == DuplicateAction.KeepBoth)
                {
                    // Create a new Downloaded transaction from this transaction's data
                    if (txnLookup.TryGetValue(decision.ExternalTransactionId, out var txn))
                    {
                        // Unlike the second pass, no existence check by external ID is made before
                        // creating here. A KeepBoth decision whose ID is absent from the staged
                        // rows is silently ignored.
                        var money = new Money(txn.Amount, account.Currency);
                        var transaction = Transaction.CreateFromBankDownload(
                            internalAccountId,
                            DateOnly.FromDateTime(txn.Date),
                            money,
                            txn.PayeeName,
                            linkedAccountId,
                            txn.ExternalTransactionId,
                            txn.MerchantName,
                            txn.Memo,
                            txn.Category,
                            txn.IsPending);

                        await _transactionRepository.AddAsync(transaction, cancellationToken);
                        staged++;
                        _logger?.LogInformation(
                            "[ApplyDuplicateDecisions] KEEP-BOTH: Created Downloaded for {ExtId} (payee: {Payee})",
                            decision.ExternalTransactionId, txn.PayeeName);
                    }
                }
                else
                {
                    // Other actions are not handled here
                    continue;
                }
            }

            // Also process any transactions NOT in the decisions list as new
            // This handles "no match found" cases where scan detected nothing
            var reviewedIds = request.Decisions
                .Select(d => d.ExternalTransactionId)
                .ToHashSet();

            foreach (var txn in request.Transactions)
            {
                // Rows named by any decision are skipped here, whatever the action, so a Skip
                // decision or any other unhandled action keeps its row from being created.
                if (reviewedIds.Contains(txn.ExternalTransactionId))
                    continue;

                // Dedup check: only create if no transaction with this external ID exists
                if (await _transactionRepository.ExistsWithExternalIdAsync(linkedAccountId, txn.ExternalTransactionId, cancellationToken))
                    continue;

                // DateOnly.FromDateTime drops the time of day from the staged date.
                var money = new Money(txn.Amount, account.Currency);
                var transaction = Transaction.CreateFromBankDownload(
                    internalAccountId,
                    DateOnly.FromDateTime(txn.Date),
                    money,
                    txn.PayeeName,
                    linkedAccountId,
                    txn.ExternalTransactionId,
                    txn.MerchantName,
                    txn.Memo,
                    txn.Category,
                    txn.IsPending);

                await _transactionRepository.AddAsync(transaction, cancellationToken);
                staged++;
            }

            // This is the only save call and runs after both passes, so an exception or
            // cancellation earlier means it is never reached and the result reports failure.
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            _logger?.LogInformation(
                "[ApplyDuplicateDecisions] Complete: {Linked} linked, {Staged} new Downloaded created",
                linked, staged);

            // Skipped is always reported as zero, even though rows excluded by a decision or by
            // the existence check were not created.
            return StagePendingTransactionsResult.Ok(
                staged,
                skipped: 0,
                matched: linked);
        }
        catch (Exception ex)
        {
            // The exception message is both logged and passed back in the failure result.
            _logger?.LogError(ex, "[ApplyDuplicateDecisions] Failed: {Message}", ex.Message);
            return StagePendingTransactionsResult.Failed($"Failed to apply duplicate decisions: {ex.Message}");
        }
    }
}
