/*
 * Applies a partial edit to one stored transaction: each request field that is present is applied,
 * and absent fields leave the transaction as it is. Handle loads the transaction and runs a
 * reconciliation guard. It then applies account, date, amount, payee, category, memo, check
 * number, reference, business type and status changes, and links or repairs a transfer leg. After
 * syncing tags it saves, recalculates each affected account through
 * RecalculateAccountBalanceAsync, and saves again. When a transfer account is given without a
 * chosen match, ResolveTransferMatchAsync looks for an existing counterpart, and a new opposite
 * leg is created if none is usable. AI learning from a manual category change runs last, and its
 * exceptions are caught and logged.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Banking;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Transactions.Commands.UpdateTransaction;

/// <summary>
/// Holds only the injected services in readonly fields, so no state carries over from one Handle
/// call to the next.
/// </summary>
public class UpdateTransactionCommandHandler : IRequestHandler<UpdateTransactionCommand, Unit>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly Domain.Banking.ITransferLinkRepository _transferLinkRepository;
    private readonly Domain.Categorization.ITagRepository _tagRepository;
    private readonly IInvoicePaymentRepository _invoicePaymentRepository;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// Optional; loan handling in the transfer branch is skipped entirely when this is null.
    /// </summary>
    private readonly Domain.Accounts.ILoanTransferDetectionService? _loanDetection;
    /// <summary>
    /// Optional; when null, no learning from category corrections takes place.
    /// </summary>
    private readonly Application.AI.Interfaces.IAICategorizationService? _aiCategorizationService;
    private readonly ILogger<UpdateTransactionCommandHandler> _logger;

    /// <summary>
    /// The two optional services default to null, so the handler still resolves when they are not
    /// registered; every use of them checks for null first.
    /// </summary>
    public UpdateTransactionCommandHandler(
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository,
        ICategoryRepository categoryRepository,
        Domain.Banking.ITransferLinkRepository transferLinkRepository,
        Domain.Categorization.ITagRepository tagRepository,
        IInvoicePaymentRepository invoicePaymentRepository,
        IUnitOfWork unitOfWork,
        ILogger<UpdateTransactionCommandHandler> logger,
        Domain.Accounts.ILoanTransferDetectionService? loanDetection = null,
        Application.AI.Interfaces.IAICategorizationService? aiCategorizationService = null)
    {
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
        _categoryRepository = categoryRepository;
        _transferLinkRepository = transferLinkRepository;
        _tagRepository = tagRepository;
        _invoicePaymentRepository = invoicePaymentRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
        _loanDetection = loanDetection;
        _aiCategorizationService = aiCategorizationService;
    }

    public async Task<Unit> Handle(UpdateTransactionCommand command, CancellationToken cancellationToken)
    {
        // A missing transaction stops the edit with NotFoundException before anything is logged or
        // changed.
        var transactionId = TransactionId.From(command.Id);
        var transaction = await _transactionRepository.GetByIdAsync(transactionId, cancellationToken);
        if (transaction == null)
        {
            throw new NotFoundException(nameof(Transaction), command.Id);
        }

        var request = command.Request;

        // Capture the category state BEFORE any mutations. Used at the end of the
        // handler to decide whether to fire AI learning (only when the user
        // explicitly changed the category, not for status-only or memo-only edits).
        var priorCategoryId = transaction.CategoryId;
        // Compares against the category captured before any mutation. For example, with a prior
        // category A, a request for A gives false and a request for B gives true. Guid.Empty
        // (uncategorize) or no CategoryId also gives false, so those edits never trigger learning.
        var categoryChangeRequested = request.CategoryId.HasValue
            && request.CategoryId.Value != Guid.Empty
            && request.CategoryId.Value != priorCategoryId?.Value;
        // A requested status equal to the current one counts as no change, so it neither triggers
        // the reconciliation guard nor runs the status switch below.
        var statusChangeRequested = request.Status.HasValue && request.Status.Value != transaction.Status;

        // Determine reconciled state
        var wasReconciled = transaction.IsReconciled;

        // Records every input the reconciliation guard looks at, before the guard decides.
        _logger.LogInformation(
            "[ReconGuard] TransactionId={TransactionId}, Payee={Payee}, DbStatus={DbStatus}, wasReconciled={WasReconciled}, AllowReconciledMod={AllowReconciledMod}, RequestHasStatus={RequestHasStatus}, RequestStatus={RequestStatus}, RequestHasDate={RequestHasDate}, RequestHasAmount={RequestHasAmount}, RequestHasAccount={RequestHasAccount}, RequestHasCheckNumber={RequestHasCheckNumber}",
            command.Id, transaction.PayeeDisplayName, transaction.Status, wasReconciled,
            command.AllowReconciledModification,
            request.Status.HasValue,
            request.Status?.ToString() ?? "null",
            request.Date.HasValue,
            request.Amount.HasValue,
            request.AccountId.HasValue,
            request.CheckNumber != null);

        // Check what fields are being changed
        var hasStructuralChange = request.Date.HasValue ||
                                  request.Amount.HasValue ||
                                  (request.AccountId.HasValue && request.AccountId.Value != transaction.AccountId.Value);

        // Date and Amount count as structural whenever they are present, even if they equal the
        // stored values. A reconciled transaction resent with its own date is therefore still
        // blocked or unreconciled.
        var hasBalanceAffectingChange = hasStructuralChange || statusChangeRequested;

        // WILL_BLOCK and WILL_UNRECONCILE repeat the two conditions that follow, so they must
        // change together with them.
        _logger.LogInformation(
            "[ReconGuard] statusChangeRequested={StatusChangeRequested}, hasStructuralChange={HasStructuralChange}, hasBalanceAffectingChange={HasBalanceAffectingChange}, WILL_BLOCK={WillBlock}, WILL_UNRECONCILE={WillUnreconcile}",
            statusChangeRequested, hasStructuralChange, hasBalanceAffectingChange,
            wasReconciled && hasBalanceAffectingChange && !command.AllowReconciledModification,
            wasReconciled && hasBalanceAffectingChange);

        // Block reconciled transactions from balance-affecting changes when not allowed
        if (wasReconciled && hasBalanceAffectingChange && !command.AllowReconciledModification)
        {
            _logger.LogWarning(
                "[ReconGuard] BLOCKED — throwing ConflictException for transaction {TransactionId}",
                command.Id);
            // Thrown before any mutation, so a blocked edit leaves the transaction and every other
            // record untouched.
            throw new ConflictException("Cannot modify reconciled transactions in a way that affects the reconciled balance (status, amount, date, account).");
        }

        // Unreconcile if reconciled and making allowed balance-affecting changes
        if (wasReconciled && hasBalanceAffectingChange)
        {
            _logger.LogInformation(
                "[ReconGuard] Unreconciling transaction {TransactionId} for allowed balance-affecting change",
                command.Id);

            // Unreconciling here lets the later setters and status transitions run on a
            // non-reconciled transaction. If no status change was requested, the block near the
            // end reconciles it again.
            transaction.Unreconcile();
        }

        // Store old account ID for balance recalculation if account changes
        AccountId? oldAccountId = null;
        // Collects accounts that lose or change a transfer leg during this edit; their balances
        // can only be recalculated after the first save.
        var pairAccountIdsToRecalculate = new List<AccountId>();

        // Update account if provided (move transaction to a different account)
        if (request.AccountId.HasValue && request.AccountId.Value != Guid.Empty)
        {
            var newAccountId = AccountId.From(request.AccountId.Value);
            // Moving to the account the transaction already has is a no-op, and no old account is
            // recorded.
            if (newAccountId != transaction.AccountId)
            {
                // Verify target account exists
                var targetAccount = await _accountRepository.GetByIdAsync(newAccountId, cancellationToken);
                if (targetAccount == null)
                {
                    // The target account is checked before MoveToAccount, so an unknown id fails
                    // with nothing moved.
                    throw new NotFoundException(nameof(Account), request.AccountId.Value);
                }

                // Capture old account for balance recalculation
                oldAccountId = transaction.AccountId;

                // Move the transaction to the new account
                transaction.MoveToAccount(newAccountId);
            }
        }

        // Update date if provided
        if (request.Date.HasValue)
        {
            // UpdateDate is applied as soon as the request has a date, including an unchanged one.
            transaction.UpdateDate(request.Date.Value);
        }

        // Update amount if provided
        if (request.Amount.HasValue)
        {
            // Only the numeric amount comes from the request; the transaction keeps its existing
            // currency.
            var money = new Money(request.Amount.Value, transaction.Amount.Currency);
            transaction.UpdateAmount(money);
        }

        // Update payee display name if provided
        if (request.Payee != null)
        {
            // Any non-null payee, including an empty string, replaces the display name.
            transaction.UpdatePayeeDisplayName(request.Payee);
        }

        // Detect if this is a category edit on a transfer (unlinking)
        if (request.CategoryId.HasValue)
        {
            // Block if transaction is reconciled AND linked to a reconciled transfer pair
            if (transaction.IsReconciled && transaction.TransferPairId != null)
            {
                // Runs only while the transaction is still reconciled at this point, which means
                // no balance-affecting change unreconciled it above. If the pair is reconciled
                // too, the category edit is refused.
                var pairTransaction = await _transactionRepository.GetByIdAsync(transaction.TransferPairId, cancellationToken);
                if (pairTransaction?.IsReconciled == true)
                {
                    throw new ConflictException("Cannot change transfer linkage when both legs are reconciled.");
                }
            }

            // Any category edit, including uncategorize, on a linked transaction first breaks the
            // transfer link.
            if (transaction.TransferPairId != null)
            {
                // This is currently a transfer — block editing linkage on confirmed transfers
                var transferLink = await _transferLinkRepository.GetByTransactionIdAsync(transaction.Id, cancellationToken);
                // A confirmed transfer link blocks the edit before either leg is touched.
                if (transferLink != null && transferLink.TransferStatus == TransferStatus.Confirmed)
                {
                    throw new ConflictException("Cannot change category on a confirmed transfer. Unlink the transfer first.");
                }

                // If the pair cannot be found, only the edited transaction's own link is cleared
                // below.
                var pairTransaction = await _transactionRepository.GetByIdAsync(transaction.TransferPairId, cancellationToken);
                if (pairTransaction != null)
                {
                    // A reconciled pair is only unlinked and kept. An unreconciled pair is
                    // unlinked and, when it was entered by hand rather than imported, deleted.
                    if (pairTransaction.Status == TransactionStatus.Reconciled)
                    {
                        // Keep a reconciled pair intact - just detach the transfer pair reference.
                        pairTransaction.UnlinkTransfer();
                    }
                    else
                    {
                        // Standard transfer pair - unlink both sides
                        pairTransaction.UnlinkTransfer();

                        // Delete manual pair (not imported)
                        if (!pairTransaction.IsImported)
                        {
                            pairAccountIdsToRecalculate.Add(pairTransaction.AccountId);
                            // The deleted leg's account is queued so its balance is recomputed
                            // after the first save.
                            await _transactionRepository.DeleteAsync(pairTransaction, cancellationToken);
                        }
                    }
                }
                // Cleared after the pair is handled, so the pair lookups above still see the
                // stored TransferPairId.
                transaction.UnlinkTransfer();
            }

            // Now handle the category assignment
            if (request.CategoryId.Value != Guid.Empty)
            {
                // The category must exist; otherwise NotFoundException stops the edit. The
                // transfer link may already have been broken in memory, but nothing has been saved
                // at this point.
                var categoryId = Domain.Transactions.CategoryId.From(request.CategoryId.Value);
                var category = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);
                if (category == null)
                {
                    throw new NotFoundException(nameof(Category), request.CategoryId.Value);
                }
                // Recorded with CategorySource.Manual because the category came from the user's
                // request.
                transaction.Categorize(
                    categoryId,
                    CategorySource.Manual
                );
                // Inherit businessType from category if not explicitly provided
                if (!request.BusinessType.HasValue &&
                    category.UsageType != CategoryUsageType.Either)
                {
                    // UsageType Business maps to Business and anything else except Either maps to
                    // Personal; Either leaves the business type alone. For example, a
                    // Business-only category with no BusinessType in the request sets Business
                    // with BusinessId.Default.
                    var inherited = category.UsageType == CategoryUsageType.Business
                        ? BusinessType.Business
                        : BusinessType.Personal;
                    // Runs only when the request has no BusinessType, so it never competes with
                    // the explicit business-type block further down.
                    if (inherited == BusinessType.Personal)
                    {
                        transaction.SetBusinessType(BusinessType.Personal);
                    }
                    else
                    {
                        transaction.SetBusinessType(inherited,
                            Domain.Accounts.BusinessId.Default);
                    }
                }
            }
            else
            {
                // Empty GUID sent - explicitly uncategorize
                transaction.Uncategorize(CategorySource.None);
            }
        }

        // Update memo if provided
        if (request.Memo != null)
        {
            // As with payee, null means leave unchanged and any other string, empty included, is
            // stored.
            transaction.UpdateMemo(request.Memo);
        }

        // Null leaves the check number as it is; any other value, including an empty string, is
        // set.
        if (request.CheckNumber != null)
        {
            var checkNum = request.CheckNumber!;
            transaction.SetCheckNumber(checkNum);
        }

        if (request.Reference != null)
        {
            transaction.SetReference(request.Reference!);
        }

        // Update business type if provided
        if (request.BusinessType.HasValue)
        {
            // Personal is set without a business reference. Any other type gets the requested
            // BusinessId, or BusinessId.Default when none is sent, together with the requested
            // portion as given.
            if (request.BusinessType.Value == BusinessType.Personal)
            {
                transaction.SetBusinessType(BusinessType.Personal);
            }
            else
            {
                var businessRef = request.BusinessId.HasValue
                    ? new BusinessId(request.BusinessId.Value)
                    : BusinessId.Default;
                transaction.SetBusinessType(
                    request.BusinessType.Value,
                    businessRef,
                    request.BusinessPortion);
            }
        }

        // Update status if provided (explicit override)
        if (statusChangeRequested)
        {
            // Only the moves coded here happen; any other case leaves the status unchanged. For
            // example, a request for Pending while the transaction is not Cleared does nothing.
            switch (request.Status!.Value)
            {
                case TransactionStatus.Pending:
                    // Cleared goes back to Pending through Unclear.
                    if (transaction.Status == TransactionStatus.Cleared)
                    {
                        transaction.Unclear();
                    }
                    break;
                case TransactionStatus.Cleared:
                    // Pending moves forward to Cleared through Clear.
                    if (transaction.Status == TransactionStatus.Pending)
                    {
                        transaction.Clear();
                    }
                    break;
                case TransactionStatus.Reconciled:
                    // From Pending, Reconciled needs two steps: Clear first, then Reconcile.
                    if (transaction.Status == TransactionStatus.Pending)
                    {
                        // reconcile() is only callable from Cleared state
                        transaction.Clear();
                    }
                    transaction.Reconcile();
                    break;
            }
        }

        // Final re-reconciliation: if the transaction was reconciled before an allowed edit
        // and its status wasn't explicitly changed by the user, we automatically re-mark it as Reconciled.
        if (wasReconciled && command.AllowReconciledModification && !statusChangeRequested && !transaction.IsReconciled)
        {
            // This is the other half of the unreconcile step above. For example, an allowed amount
            // edit on a reconciled transaction unreconciles it, updates the amount and reconciles
            // it again here. A user-requested status is kept instead.
            _logger.LogInformation(
                "[ReconGuard] Re-reconciling transaction {TransactionId} after structural edit (no status change requested)",
                command.Id);

            // Reconcile requires Cleared, so a transaction left in Pending is cleared first.
            if (transaction.Status == TransactionStatus.Pending)
            {
                transaction.Clear();
            }
            transaction.Reconcile();
        }

        // Logs the status after all status handling and before the transfer logic runs.
        _logger.LogInformation(
            "[ReconGuard] Final status for {TransactionId}: {FinalStatus}",
            command.Id, transaction.Status);

        // Link to an explicit transfer pair, or create/repair a transfer to the requested account
        if (request.TransferPairId.HasValue && request.TransferPairId.Value != Guid.Empty)
        {
            // The pair must exist and passes the same checks as a picked match; both legs are linked.
            var pairTransaction = await _transactionRepository.GetByIdAsync(TransactionId.From(request.TransferPairId.Value), cancellationToken)
                ?? throw new NotFoundException(nameof(Transaction), request.TransferPairId.Value);
            // An explicit pair is linked on both sides without changing payees or category, unlike
            // the TransferAccountId branch below.
            if (pairTransaction.AccountId == transaction.AccountId)
            {
                throw new ConflictException("Cannot transfer to the same account.");
            }

            if (transaction.IsReconciled && pairTransaction.IsReconciled)
            {
                throw new ConflictException("Cannot link two reconciled transactions as a transfer.");
            }

            // Fetches only the pair's own payments, then refuses the link if that transaction is
            // the deposit of a recorded invoice payment.
            var pairPayments = await _invoicePaymentRepository.GetByLinkedTransactionIdsAsync(
                new[] { pairTransaction.Id }, cancellationToken);
            if (pairPayments.Any(p => p.LinkedTransactionId == pairTransaction.Id))
            {
                throw new ConflictException("Cannot link as transfer: the selected target transaction is the deposit-side of a recorded customer invoice payment. Use the invoice payment flow to link them instead.");
            }

            // Both directions are set so each leg points at the other.
            transaction.LinkAsTransfer(pairTransaction.Id);
            pairTransaction.LinkAsTransfer(transaction.Id);
        }
        else if (request.TransferAccountId.HasValue && request.TransferAccountId.Value != Guid.Empty)
        {
            // A transfer account is used only when no explicit TransferPairId was sent.
            var transferAccountId = AccountId.From(request.TransferAccountId.Value);
            var transferAccount = await _accountRepository.GetByIdAsync(transferAccountId, cancellationToken);
            if (transferAccount == null)
            {
                throw new NotFoundException(nameof(Account), request.TransferAccountId.Value);
            }

            // Compared with the transaction's account after any move above, so the check uses the
            // account it now sits in.
            if (transferAccountId == transaction.AccountId)
            {
                throw new ConflictException("Cannot transfer to the same account.");
            }

            // True when an existing leg already serves as the counterpart in the target account;
            // this skips matching, creating and uncategorizing below.
            var legMoved = false;
            if (transaction.TransferPairId != null)
            {
                // Three cases follow: an unreconciled leg is moved, a reconciled leg is kept or
                // unlinked, and a missing leg leaves only this side to unlink.
                var existingPair = await _transactionRepository.GetByIdAsync(transaction.TransferPairId, cancellationToken);
                // An existing unreconciled leg is moved rather than deleted and recreated. Its id
                // and link stay the same, and the account it left is recalculated after the save.
                if (existingPair != null && !existingPair.IsReconciled)
                {
                    // Move the existing unreconciled leg to the new target account
                    var oldPairAccountId = existingPair.AccountId;
                    // Same account means only the payee texts are refreshed.
                    if (oldPairAccountId != transferAccountId)
                    {
                        existingPair.MoveToAccount(transferAccountId);
                    }

                    // Falls back to "Unknown" when the source account cannot be loaded, so a name
                    // is always built.
                    var currentSourceAccount = await _accountRepository.GetByIdAsync(transaction.AccountId, cancellationToken);
                    var currentSourceName = currentSourceAccount?.Name ?? "Unknown";
                    transaction.UpdatePayeeDisplayName("Transfer to " + transferAccount.Name);
                    existingPair.UpdatePayeeDisplayName("Transfer from " + currentSourceName);

                    // The account the leg left is queued so its balance drops the moved leg after
                    // the save.
                    if (oldPairAccountId != transferAccountId)
                    {
                        pairAccountIdsToRecalculate.Add(oldPairAccountId);
                    }
                    legMoved = true;
                }
                else if (existingPair != null && existingPair.IsReconciled)
                {
                    // A reconciled leg cannot move; keep it if it already sits in the target account
                    if (existingPair.AccountId == transferAccountId)
                    {
                        // The reconciled leg already sits in the target account, so it stays
                        // linked unchanged, payees included.
                        legMoved = true;
                    }
                    else
                    {
                        // A reconciled leg elsewhere cannot move, so both links are cleared and a
                        // new counterpart is found or created below.
                        existingPair.UnlinkTransfer();
                        transaction.UnlinkTransfer();
                    }
                }
                else
                {
                    // The stored pair id points to no transaction, so only this side's link is
                    // cleared.
                    transaction.UnlinkTransfer();
                }
            }

            // Reached for a new transfer, or after an existing link was dropped above.
            if (!legMoved)
            {
                // Loan handling applies only when the service is present and the target is a loan
                // account.
                if (_loanDetection != null && transferAccount.AccountType.IsLoanAccount())
                {
                    var loanResult = await _loanDetection.HandleIfLoanTransferAsync(
                        transactionId,
                        transaction.AccountId,
                        transferAccountId,
                        transaction.Amount.Amount,
                        transaction.Date,
                        transaction.PayeeDisplayName,
                        cancellationToken);
                    // When the loan service reports a loan payment, Handle returns here, so the
                    // tag sync, both saves, the balance recalculations and AI learning below are
                    // not run by this handler.
                    if (loanResult.IsLoanPayment)
                    {
                        return Unit.Value;
                    }
                }

                // The source name labels the counterpart's payee, such as "Transfer from" plus
                // this name.
                var sourceAccount = await _accountRepository.GetByIdAsync(transaction.AccountId, cancellationToken);
                var sourceAccountName = sourceAccount?.Name ?? "Unknown";

                // A user-picked match skips automatic resolution but still passes the reconciled
                // and invoice-payment checks.
                if (request.TransferMatchTransactionId.HasValue)
                {
                    // The user picked the matching transaction explicitly
                    var matchTransaction = await _transactionRepository.GetByIdAsync(
                        TransactionId.From(request.TransferMatchTransactionId.Value), cancellationToken);
                    if (matchTransaction == null)
                    {
                        throw new NotFoundException(nameof(Transaction), request.TransferMatchTransactionId.Value);
                    }

                    // At most one leg of a transfer may already be reconciled.
                    if (transaction.IsReconciled && matchTransaction.IsReconciled)
                    {
                        throw new ConflictException("Cannot link two reconciled transactions as a transfer.");
                    }

                    var matchPayments = await _invoicePaymentRepository.GetByLinkedTransactionIdsAsync(
                        new[] { matchTransaction.Id }, cancellationToken);
                    // A matched transaction that is the deposit of a recorded invoice payment is
                    // refused rather than linked.
                    if (matchPayments.Any(p => p.LinkedTransactionId == matchTransaction.Id))
                    {
                        throw new ConflictException("Cannot link as transfer: the selected target transaction is the deposit-side of a recorded customer invoice payment. Use the invoice payment flow to link them instead.");
                    }

                    // Links both directions and relabels both payees to name the opposite account.
                    transaction.LinkAsTransfer(matchTransaction.Id);
                    matchTransaction.LinkAsTransfer(transaction.Id);
                    transaction.UpdatePayeeDisplayName("Transfer to " + transferAccount.Name);
                    matchTransaction.UpdatePayeeDisplayName("Transfer from " + sourceAccountName);
                }
                else
                {
                    // The absolute amount is passed, so an outflow of -250.00 searches for 250.00.
                    // The edited transaction's own id is excluded from the candidates.
                    var resolvedMatch = await ResolveTransferMatchAsync(
                        transferAccountId,
                        Math.Abs(transaction.Amount.Amount),
                        transaction.Date,
                        transactionId,
                        cancellationToken);

                    // A null result means no usable match or an ambiguous one, and it falls
                    // through to creating a new leg.
                    if (resolvedMatch != null)
                    {
                        transaction.LinkAsTransfer(resolvedMatch.Id);
                        resolvedMatch.LinkAsTransfer(transaction.Id);
                        transaction.UpdatePayeeDisplayName("Transfer to " + transferAccount.Name);
                        resolvedMatch.UpdatePayeeDisplayName("Transfer from " + sourceAccountName);
                    }
                    else
                    {
                        // No usable match - create the opposite leg in the target account
                        var pairAmount = new Money(-transaction.Amount.Amount, transferAccount.Currency);
                        // The new leg carries the negated amount in the target account's currency.
                        // For example, -250.00 on the source becomes +250.00 on the target, dated
                        // the same day.
                        var newPair = Transaction.Create(
                            transferAccountId,
                            transaction.Date,
                            pairAmount,
                            "Transfer from " + sourceAccountName,
                            null,
                            null);
                        // The new leg is added before linking, so its Id is available to both
                        // LinkAsTransfer calls.
                        await _transactionRepository.AddAsync(newPair, cancellationToken);
                        transaction.LinkAsTransfer(newPair.Id);
                        newPair.LinkAsTransfer(transaction.Id);
                        transaction.UpdatePayeeDisplayName("Transfer to " + transferAccount.Name);
                    }
                }

                // A freshly linked transfer has its category cleared. That also leaves CategoryId
                // null, so the AI learning step below does not run.
                transaction.Uncategorize(CategorySource.None);
            }
        }

        // Update tags if provided
        if (request.TagNames != null)
        {
            // Resolve tag names to tag IDs
            var desiredTagIds = new List<Domain.Transactions.TagId>();
            // Each name is resolved to a tag id, and names with no stored tag produce new tags.
            foreach (var tagName in request.TagNames)
            {
                // Null, empty and whitespace-only names are skipped instead of becoming tags.
                if (string.IsNullOrWhiteSpace(tagName)) continue;

                var normalizedName = tagName.Trim();
                // Lookup uses the trimmed name, so " Travel " finds a stored "Travel".
                var existingTag = await _tagRepository.GetByNameAsync(normalizedName, cancellationToken);

                if (existingTag != null)
                {
                    desiredTagIds.Add(existingTag.Id);
                }
                else
                {
                    // Create new tag
                    var newTag = Domain.Categorization.Tag.Create(tagName);
                    // The new tag is added to the repository and its Id is used right away in the
                    // desired list.
                    await _tagRepository.AddAsync(newTag, cancellationToken);
                    desiredTagIds.Add(newTag.Id);
                }
            }

            // Receives the full desired list, which is empty when TagNames is empty or every name
            // was blank.
            await _transactionRepository.SyncTagsAsync(transactionId, desiredTagIds, cancellationToken);
        }

        // The first save stores the edit before balances are recomputed from the repository's
        // transaction sums.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Recalculate account balance after update
        var account = await _accountRepository.GetByIdAsync(transaction.AccountId, cancellationToken);
        // Uses the transaction's current account, which is the new one after a move.
        if (account != null)
        {
            await RecalculateAccountBalanceAsync(account, cancellationToken);
        }

        // Recalculate the old account's balance if we moved the transaction
        if (oldAccountId != null)
        {
            // Set only when the transaction moved, so the account it left is recomputed without
            // it.
            var oldAccount = await _accountRepository.GetByIdAsync(oldAccountId, cancellationToken);
            if (oldAccount != null)
            {
                await RecalculateAccountBalanceAsync(oldAccount, cancellationToken);
            }
        }

        // Recalculate target account balance if transfer was linked or changed
        if (request.TransferAccountId.HasValue && request.TransferAccountId.Value != Guid.Empty)
        {
            // Recalculated whenever a transfer account was requested, whether a leg was created,
            // matched, moved or kept.
            var linkedTargetAccountId = AccountId.From(request.TransferAccountId.Value);
            var linkedTargetAccount = await _accountRepository.GetByIdAsync(linkedTargetAccountId, cancellationToken);
            if (linkedTargetAccount != null)
            {
                await RecalculateAccountBalanceAsync(linkedTargetAccount, cancellationToken);
            }
        }
        // Covers accounts whose leg was deleted or moved away. An account queued twice is simply
        // recomputed twice.
        foreach (var pairAccountId in pairAccountIdsToRecalculate)
        {
            var pairAccount = await _accountRepository.GetByIdAsync(pairAccountId, cancellationToken);
            if (pairAccount != null)
            {
                await RecalculateAccountBalanceAsync(pairAccount, cancellationToken);
            }
        }
        // The second save persists the balances set by RecalculateAccountBalanceAsync.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Learn from user corrections. Failures are logged and never fail the user's edit.
        if (categoryChangeRequested
            && _aiCategorizationService != null
            && !transaction.IsTransfer
            && transaction.CategoryId != null)
        {
            // Runs only for a real category change (see categoryChangeRequested) that left a
            // category on a non-transfer transaction with the service available. Any exception is
            // logged as a warning after both saves, so the edit stays saved.
            try
            {
                // Passes the final category and business type, so any inherited business type is
                // included.
                await _aiCategorizationService.LearnFromCorrectionAsync(
                    transaction.Id.Value,
                    transaction.CategoryId.Value,
                    transaction.BusinessType,
                    cancellationToken);
                _logger.LogDebug(
                    "[UpdateTransaction] Learned from user correction: Transaction {TransactionId} payee='{Payee}' -> Category {CategoryId}",
                    command.Id, transaction.PayeeDisplayName, transaction.CategoryId.Value);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex,
                    "[UpdateTransaction] Failed to learn from correction for transaction {TransactionId}",
                    command.Id);
            }
        }

        // MediatR's Unit signals completion with no result value.
        return Unit.Value;
    }

    /// <summary>
    /// Two-layer transfer match resolution.
    /// Invoice-payment-linked candidates are excluded.
    /// If exactly 1 unambiguous match → use it.
    /// If all payees match (false ambiguity) → use first deterministically.
    /// If different payees with same amount → null (force manual resolution).
    /// </summary>
    private async Task<Transaction?> ResolveTransferMatchAsync(
        AccountId targetAccountId,
        decimal absoluteAmount,
        DateOnly sourceDate,
        TransactionId excludeTransactionId,
        CancellationToken cancellationToken)
    {
        // Candidates are matched on target account, absolute amount and date, with the edited
        // transaction excluded; how closely they must match is decided by the repository.
        var candidatesList = await _transactionRepository.FindTransferMatchCandidatesAsync(
            targetAccountId, absoluteAmount, sourceDate, excludeTransactionId, cancellationToken: cancellationToken);
        // Materialized once so it can be counted, filtered and indexed below.
        var candidates = candidatesList.ToList();

        // No candidates returns null, and the caller then creates a new leg.
        if (candidates.Count == 0) return null;

        // Exclude invoice-payment-linked candidates: the deposit-side of a customer
        // invoice payment is in the customer's bank account, but if the user is
        // editing a transfer they're by definition working on a non-invoice
        // transaction. Linking against an invoice-payment deposit would silently
        // corrupt the AR allocation.
        var transactionIds = candidates.Select(c => c.Id).ToList();
        // One call fetches the payments for every candidate id.
        var invoicePayments = await _invoicePaymentRepository.GetByLinkedTransactionIdsAsync(transactionIds, cancellationToken);
        // Holds the raw Guid values, so the filter compares them with c.Id.Value.
        var invoiceLinkedIds = invoicePayments
            .Where(p => p.LinkedTransactionId != null)
            .Select(p => p.LinkedTransactionId!.Value)
            .ToHashSet();

        if (invoiceLinkedIds.Count > 0)
        {
            // Only runs when some candidate is invoice-linked; otherwise the list stays as
            // returned.
            candidates = candidates.Where(c => !invoiceLinkedIds.Contains(c.Id.Value)).ToList();
            if (candidates.Count == 0)
            {
                _logger.LogWarning(
                    "All transfer candidates on account {TargetAccountId} are invoice-payment-linked; falling back to phantom-transaction creation",
                    targetAccountId.Value);
                // Returning null here makes the caller create a new opposite leg.
                return null;
            }
        }

        // A single remaining candidate is used without comparing payees.
        if (candidates.Count == 1) return candidates[0];

        // Each candidate's payee is its display name, else its original name, else empty, trimmed
        // and compared case-insensitively. For example, "ACME " and "acme" count as one payee.
        var distinctPayees = candidates
            .Select(c => (c.PayeeDisplayName ?? c.PayeeOriginalName ?? "").Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        // With one distinct payee the candidates count as the same counterpart, and the first in
        // repository order is taken.
        if (distinctPayees.Count <= 1) return candidates[0];

        // Different payees for the same amount are ambiguous, so null makes the caller create a
        // new leg instead of guessing.
        return null;
    }

    /// <summary>
    /// Derives the balance from scratch as the opening balance plus every transaction on the
    /// account. For example, an opening balance of 1000.00 and a sum of -250.00 gives 750.00.
    /// </summary>
    private async Task RecalculateAccountBalanceAsync(Domain.Accounts.Account account, CancellationToken cancellationToken)
    {
        // DateOnly.MinValue to DateOnly.MaxValue spans every possible date, so no transaction is
        // left out by date.
        var transactionSum = await _transactionRepository.GetSumByAccountAndDateRangeAsync(
            account.Id,
            DateOnly.MinValue,
            DateOnly.MaxValue,
            cancellationToken);

        // The result uses the account's currency and adds the raw transaction sum to the opening
        // amount.
        var calculatedBalance = new Money(account.OpeningBalance.Amount + transactionSum, account.Currency);
        // Changes the account entity only; the caller's second SaveChangesAsync persists it.
        account.UpdateBalance(calculatedBalance);
    }
}
