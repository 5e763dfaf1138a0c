/*
 * Recategorizes one non-finalized transaction by assigning a category, clearing it, or turning the
 * transaction into a transfer to another account. Handle loads the transaction and refuses
 * finalized ones. When the requested transfer target differs from the current one, it first
 * dissolves the old pairing, and deletes the old pair only when that pair is neither reconciled
 * nor imported. For a new transfer, an optional loan-detection service may take over; otherwise
 * the transaction is linked to a caller-chosen match, to an unambiguous counterpart found by
 * ResolveTransferMatchAsync, or to a newly created opposite-amount transaction. The split-category
 * records declared first are request shapes only, and this handler does not consume them.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Request to change one split, selected by SplitIndex; with the defaults, only UpdateCategory is
/// set, so the memo is marked for update only when UpdateMemo is passed as true.
/// </summary>
public record UpdateTransactionSplitCategoryCommand(
    Guid TransactionId,
    int SplitIndex,
    Guid? CategoryId,
    bool UpdateCategory = true,
    string? Memo = null,
    bool UpdateMemo = false,
    string? PayeeDisplayName = null) : IRequest<bool>;

/// <summary>
/// Marked obsolete; it passes its three values positionally to
/// UpdateTransactionSplitCategoryCommand, so the base record's defaults for the flags, memo and
/// payee apply unchanged.
/// </summary>
[Obsolete("Use UpdateTransactionSplitCategoryCommand instead.")]
public record UpdatePendingTransactionSplitCategoryCommand(
    Guid TransactionId,
    int SplitIndex,
    Guid? CategoryId)
    : UpdateTransactionSplitCategoryCommand(TransactionId, SplitIndex, CategoryId);

/// <summary>
/// MediatR handler that returns false when a lookup fails or a guard refuses the edit, and true
/// once the requested change has been applied.
/// </summary>
public class UpdatePendingTransactionCategoryCommandHandler : IRequestHandler<UpdatePendingTransactionCategoryCommand, bool>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly ITransferLinkRepository _transferLinkRepository;
    private readonly IInvoicePaymentRepository _invoicePaymentRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<UpdatePendingTransactionCategoryCommandHandler> _logger;

    /// <summary>
    /// loanDetection defaults to null, so the handler can be constructed without that service; loan
    /// accounts are then treated as ordinary transfer targets.
    /// </summary>
    public UpdatePendingTransactionCategoryCommandHandler(
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository,
        ITransferLinkRepository transferLinkRepository,
        IInvoicePaymentRepository invoicePaymentRepository,
        IUnitOfWork unitOfWork,
        ILogger<UpdatePendingTransactionCategoryCommandHandler> logger,
        ILoanTransferDetectionService? loanDetection = null)
    {
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
        _transferLinkRepository = transferLinkRepository;
        _invoicePaymentRepository = invoicePaymentRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
        _loanDetection = loanDetection;
    }

    /// <summary>
    /// When null, the loan branch in Handle is skipped entirely.
    /// </summary>
    private readonly ILoanTransferDetectionService? _loanDetection;

    /// <summary>
    /// Order matters: any old pairing is dissolved before a new link is made, and the category
    /// branch runs after that. Example: a transfer switched to a category with IsTransfer false is
    /// unlinked first, then categorized, or marked UserCleared when CategoryId is null.
    /// </summary>
    public async Task<bool> Handle(UpdatePendingTransactionCategoryCommand request, CancellationToken cancellationToken)
    {
        var transactionId = new TransactionId(request.PendingTransactionId);
        var transaction = await _transactionRepository.GetByIdAsync(transactionId, cancellationToken);

        if (transaction is null)
        {
            _logger.LogWarning("[UpdateCategory] Transaction {Id} not found", request.PendingTransactionId);
            return false;
        }

        // Refuzăm modificarea tranzacțiilor finalizate.
        if (transaction.Status.IsFinalized())
        {
            // Finalized statuses are left alone even when only the category would change; the
            // caller gets false rather than an exception.
            _logger.LogWarning(
                "[UpdateCategory] Refused to modify finalized transaction {Id} (Status={Status})",
                request.PendingTransactionId, transaction.Status);
            return false;
        }

        // Holds the account of the current transfer partner and is used to tell whether the
        // request keeps the same target. It stays null when the transaction is not a transfer or
        // the pair cannot be loaded, and then any requested TransferAccountId counts as a change.
        Guid? currentTransferAccountId = null;
        if (transaction.IsTransfer && transaction.TransferPairId is not null)
        {
            var currentPair = await _transactionRepository.GetByIdAsync(transaction.TransferPairId, cancellationToken);
            currentTransferAccountId = currentPair?.AccountId.Value;
        }

        // If changing transfer status: unlink old pair first
        if (transaction.IsTransfer && 
            (!request.IsTransfer || request.TransferAccountId != currentTransferAccountId))
        {
            // Block unlink/recategorize for confirmed transfers.
            // Clients must use the explicit unlink action.
            var existingLink = await _transferLinkRepository.GetByTransactionIdAsync(transactionId, cancellationToken);
            // A confirmed TransferLink ends the request with false before anything is unlinked; an
            // unconfirmed or absent link lets the old pairing be dissolved here.
            if (existingLink != null && existingLink.IsConfirmed)
            {
                _logger.LogWarning(
                    "[UpdateCategory] Refused to unlink confirmed transfer {Id} (TransferLink {LinkId}). Use explicit unlink action.",
                    request.PendingTransactionId, existingLink.Id.Value);
                return false;
            }

            // The pair id is kept in a local before UnlinkTransfer runs, so the old pair is looked
            // up by the id it had while linked.
            var oldPairId = transaction.TransferPairId;
            transaction.UnlinkTransfer();
            
            // Also unlink and remove the pair transaction if exists
            if (oldPairId is not null)
            {
                // The old pair has three outcomes: a reconciled pair keeps its own link and stays,
                // an imported pair is unlinked but kept, and any other pair is unlinked and
                // deleted.
                var oldPairTransaction = await _transactionRepository.GetByIdAsync(oldPairId, cancellationToken);
                if (oldPairTransaction is not null)
                {
                    // Block unlink/delete for reconciled transfers
                    if (oldPairTransaction.Status == TransactionStatus.Reconciled)
                    {
                        // Only the reconciled pair is spared; the source was already unlinked
                        // above, so the request continues and that unlink is saved with the rest.
                        _logger.LogWarning(
                            "[UpdateCategory] Refused to unlink/delete reconciled transfer pair {PairId} for transaction {Id}.",
                            oldPairId.Value, request.PendingTransactionId);
                        // Unlink the source transaction but don't delete the reconciled pair
                    }
                    else
                    {
                        oldPairTransaction.UnlinkTransfer();
                        // Dacă pair-ul era importat, NU ștergem — doar îl deconectăm.
                        if (oldPairTransaction.IsImported)
                        {
                            _logger.LogInformation(
                                "[UpdateCategory] Preserved imported transfer pair {PairId} for transaction {Id}. Unlinked only.",
                                oldPairId.Value, request.PendingTransactionId);
                        }
                        else
                        {
                            // Manual pair transactions are safe to delete
                            await _transactionRepository.DeleteAsync(oldPairTransaction, cancellationToken);
                        }
                    }
                }
            }
            
            _logger.LogInformation("[UpdateCategory] Transaction {Id} unlinked from old transfer pair {PairId}", 
                request.PendingTransactionId, oldPairId?.Value);
        }

        // The transfer path needs both the flag and a target account; a transfer flag with no
        // account falls through to the category branches below.
        if (request.IsTransfer && request.TransferAccountId.HasValue)
        {
            // It's a transfer - link to target account
            var targetAccountId = new AccountId(request.TransferAccountId.Value);
            var targetAccount = await _accountRepository.GetByIdAsync(targetAccountId, cancellationToken);
            
            // Returning here leaves the unlinking done above unsaved by this handler, because
            // SaveChangesAsync is never reached.
            if (targetAccount is null)
            {
                _logger.LogWarning("[UpdateCategory] Target account {Id} not found for transfer", request.TransferAccountId.Value);
                return false;
            }
            
            // Detect loan transfer BEFORE transfer linking:
            // if the transfer target is a loan account, delegate to loan detection
            if (_loanDetection is not null && targetAccount.AccountType.IsLoanAccount())
            {
                // The source's signed amount is passed unchanged, unlike the absolute value used
                // for counterpart matching further down.
                var loanResult = await _loanDetection.HandleIfLoanTransferAsync(
                    sourceTransactionId: transaction.Id,
                    sourceAccountId: transaction.AccountId,
                    targetAccountId: targetAccountId,
                    amount: transaction.Amount.Amount,
                    date: transaction.Date,
                    payee: transaction.PayeeDisplayName,
                    ct: cancellationToken);
                
                // A loan payment returns true at once and skips the category clearing, the linking
                // and the SaveChangesAsync call below.
                if (loanResult.IsLoanPayment)
                {
                    return true;
                }
                // If not a loan payment, fall through to regular transfer
            }
            
            // Clear category for transfers — they shouldn't have a meaningful category
            if (transaction.CategoryId is not null)
            {
                // This runs before the IsTransfer check, so a transaction already linked to the
                // same target still loses its category and is then saved without relinking.
                transaction.Uncategorize(CategorySource.None);
            }
            
            // Check if this is already a transfer
            if (!transaction.IsTransfer)
            {
                // Check if a match transaction was provided (user selected existing transfer)
                if (request.TransferMatchTransactionId.HasValue)
                {
                    // A caller-chosen match is linked without the amount, date or invoice-payment
                    // checks that ResolveTransferMatchAsync applies.
                    var matchId = new TransactionId(request.TransferMatchTransactionId.Value);
                    var matchTransaction = await _transactionRepository.GetByIdAsync(matchId, cancellationToken);
                    
                    if (matchTransaction is null)
                    {
                        _logger.LogWarning("[UpdateCategory] Transfer match transaction {Id} not found", 
                            request.TransferMatchTransactionId.Value);
                        return false;
                    }
                    
                    // Link to existing transfer
                    transaction.LinkAsTransfer(matchTransaction.Id);
                    // Both sides are linked, each to the other's id, so either transaction can
                    // later find its partner.
                    matchTransaction.LinkAsTransfer(transaction.Id);
                    
                    // Update payee names
                    transaction.UpdatePayeeDisplayName($"Transfer to {targetAccount.Name}");
                    // The source account is fetched only for the counterpart's label; if it is
                    // missing, the label becomes "Transfer from Unknown".
                    var sourceAccount = await _accountRepository.GetByIdAsync(transaction.AccountId, cancellationToken);
                    matchTransaction.UpdatePayeeDisplayName($"Transfer from {sourceAccount?.Name ?? "Unknown"}");
                    _logger.LogInformation("[UpdateCategory] Transaction {Id} linked to existing transfer {MatchId} in account '{AccountName}'",
                        request.PendingTransactionId, request.TransferMatchTransactionId.Value, targetAccount.Name);
                }
                else
                {
                    // First, check for an existing orphan counterpart
                    // BEFORE creating a new pair transaction.
                    var sourceAccount = await _accountRepository.GetByIdAsync(transaction.AccountId, cancellationToken);
                    var sourceAccountName = sourceAccount?.Name ?? "Unknown";
                    // Pass absolute amount — transaction.Amount.Amount on the
                    // source is negative for withdrawals, but target candidates have
                    // positive amounts. Compare like-for-like.
                    var matchTransaction = await ResolveTransferMatchAsync(
                        targetAccountId,
                        Math.Abs(transaction.Amount.Amount),
                        transaction.Date,
                        transaction.Id,
                        cancellationToken);

                    // A non-null result has already passed the invoice-payment filter and the
                    // payee-ambiguity rule, so it can be linked without further checks.
                    if (matchTransaction is not null)
                    {
                        // Reuse existing counterpart — no new pair created
                        transaction.LinkAsTransfer(matchTransaction.Id);
                        matchTransaction.LinkAsTransfer(transaction.Id);
                        transaction.UpdatePayeeDisplayName($"Transfer to {targetAccount.Name}");
                        matchTransaction.UpdatePayeeDisplayName($"Transfer from {sourceAccountName}");
                        _logger.LogInformation(
                            "[UpdateCategory] Transaction {Id} re-linked to existing counterpart {MatchId} in account '{AccountName}'",
                            request.PendingTransactionId, matchTransaction.Id.Value, targetAccount.Name);
                    }
                    else
                    {
                        // No orphan found — create new paired transaction in target account
                        var oppositeAmount = new Money(-transaction.Amount.Amount, transaction.Amount.Currency);

                        // Example: a -50.00 withdrawal gets a +50.00 counterpart in the same
                        // currency, on the same date, in the target account, labelled with the
                        // source account's name.
                        matchTransaction = Transaction.Create(
                            accountId: targetAccountId,
                            date: transaction.Date,
                            amount: oppositeAmount,
                            payeeName: $"Transfer from {sourceAccountName}",
                            code: null,
                            memo: null);

                        // Only the Cleared status is carried over; otherwise the new pair keeps
                        // the initial status that Transaction.Create gives it.
                        if (transaction.Status == TransactionStatus.Cleared)
                        {
                            matchTransaction.Clear();
                        }

                        await _transactionRepository.AddAsync(matchTransaction, cancellationToken);

                        transaction.LinkAsTransfer(matchTransaction.Id);
                        matchTransaction.LinkAsTransfer(transaction.Id);
                        transaction.UpdatePayeeDisplayName($"Transfer to {targetAccount.Name}");

                        _logger.LogInformation(
                            "[UpdateCategory] Transaction {Id} linked as transfer to account '{AccountName}', paired transaction {PairId}",
                            request.PendingTransactionId, targetAccount.Name, matchTransaction.Id.Value);
                    }
                }
            }
        }
        else if (request.CategoryId.HasValue)
        {
            // Regular categorization (non-transfer)
            transaction.Categorize(new CategoryId(request.CategoryId.Value), CategorySource.Manual);
            _logger.LogInformation("[UpdateCategory] Transaction {Id} categorized to {CategoryId} (Manual)", 
                request.PendingTransactionId, request.CategoryId.Value);
        }
        else
        {
            // User explicitly cleared the category: persist an explicit UserCleared marker.
            transaction.Uncategorize(Domain.Transactions.CategorySource.UserCleared);
            _logger.LogInformation(
                "[UpdateCategory] Transaction {Id} category cleared by user (marked UserCleared)",
                request.PendingTransactionId);
        }

        // Every category and transfer path that did not return early reaches this point, and the
        // changes made to the loaded transactions above are saved here together.
        await _unitOfWork.SaveChangesAsync(cancellationToken);
        return true;
    }

    /// <summary>
    /// Finds existing counterpart transaction in target account for transfer matching.
    /// Excludes candidates that are referenced by InvoicePayment.LinkedTransactionId
    /// to prevent corrupting invoice payment tracking.
    /// </summary>
    private async Task<Transaction?> ResolveTransferMatchAsync(
        AccountId targetAccountId,
        decimal absoluteAmount,
        DateOnly sourceDate,
        TransactionId excludeTransactionId,
        CancellationToken cancellationToken)
    {
        // Candidates come from the repository for the target account, the absolute amount and the
        // source date, with the source transaction itself excluded so it cannot match itself.
        var candidatesRaw = await _transactionRepository.FindTransferMatchCandidatesAsync(
            targetAccountId,
            absoluteAmount,
            sourceDate,
            excludeTransactionId,
            5,
            cancellationToken);

        // The result is materialized once, so Count and indexing below do not enumerate the
        // repository result again.
        var candidates = candidatesRaw.ToList();

        if (candidates.Count == 0)
        {
            return null;
        }

        // Filter: exclude candidates that are invoice-payment-linked
        // Reusing them as transfer counterparts would corrupt InvoicePayment tracking
        var transactionIds = candidates.Select(c => c.Id).ToList();
        // A single batched lookup covers all candidate ids instead of one query per candidate.
        var invoicePayments = await _invoicePaymentRepository.GetByLinkedTransactionIdsAsync(transactionIds, cancellationToken);

        // Payments without a LinkedTransactionId are dropped, leaving raw Guid values to compare
        // against each candidate's Id.Value.
        var invoiceLinkedIds = invoicePayments
            .Where(p => p.LinkedTransactionId is not null)
            .Select(p => p.LinkedTransactionId!.Value)
            .ToHashSet();

        if (invoiceLinkedIds.Count > 0)
        {
            // Example: if candidates A and B are found and B is linked to an invoice payment, only
            // A is left, and the single-candidate rule below then links it automatically.
            candidates = candidates.Where(c => !invoiceLinkedIds.Contains(c.Id.Value)).ToList();

            if (candidates.Count == 0)
            {
                _logger.LogWarning(
                    "[UpdateCategory] All transfer candidates on account {TargetAccountId} are invoice-payment-linked; falling back to phantom-transaction creation",
                    targetAccountId.Value);
                // A null result sends Handle to create a fresh counterpart rather than reuse an
                // invoice-linked one.
                return null;
            }
        }

        // Only 1 candidate → safe to lock it automatically
        if (candidates.Count == 1)
        {
            _logger.LogInformation(
                "[UpdateCategory] Auto-linking to single match candidate {MatchId}",
                candidates[0].Id.Value);
            return candidates[0];
        }

        // Multiple candidates: if all from same payee, pick closest date
        var distinctPayees = candidates
            .Select(c => (c.PayeeDisplayName ?? c.PayeeOriginalName ?? "").Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Payees are compared using the display name, then the original name, then an empty
        // string, trimmed and case-insensitive. For example, "ACME " and "acme" count as one
        // payee, and two candidates with no names at all also count as one. The first candidate is
        // returned, so the repository's ordering decides which one wins.
        if (distinctPayees.Count <= 1)
        {
            _logger.LogInformation(
                "[UpdateCategory] Auto-linking to closest-date candidate {MatchId} (all same payee)",
                candidates[0].Id.Value);
            return candidates[0];
        }

        // Multiple candidates with different payees → ambiguous,
        // a new paired transaction is created instead
        _logger.LogDebug(
            "[UpdateCategory] Multiple transfer candidates with different payees ({Count}), creating new paired transaction",
            candidates.Count);
        // Returning null makes Handle create a new counterpart instead of guessing between
        // different payees.
        return null;
    }
}
