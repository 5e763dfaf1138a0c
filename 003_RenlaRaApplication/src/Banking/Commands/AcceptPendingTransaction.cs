using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Amazon;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Commands;

/// <summary>
/// Command to accept a pending transaction and convert it to an actual transaction.
/// </summary>
public record AcceptPendingTransactionCommand(
    Guid PendingTransactionId,
    Guid? CategoryId = null,
    Guid? PayeeId = null,
    string? Memo = null,
    Guid? TransferAccountId = null,
    Guid? TransferMatchTransactionId = null) : IRequest<AcceptPendingTransactionResult>;

/// <summary>
/// Result of accepting a pending transaction.
/// </summary>
public class AcceptPendingTransactionResult
{
    /// <summary>
    /// ID of the created transaction.
    /// </summary>
    public Guid? TransactionId { get; init; }

    /// <summary>
    /// Whether the operation was successful.
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// Error message if not successful.
    /// </summary>
    public string? ErrorMessage { get; init; }

    public static AcceptPendingTransactionResult Ok(Guid transactionId)
        => new() { Success = true, TransactionId = transactionId };

    public static AcceptPendingTransactionResult Failed(string error)
        => new() { Success = false, ErrorMessage = error };
}

/// <summary>
/// Handler for AcceptPendingTransactionCommand.
/// Handles both PendingBankTransactions and regular Transactions in PendingReview status.
/// </summary>
public class AcceptPendingTransactionCommandHandler
    : IRequestHandler<AcceptPendingTransactionCommand, AcceptPendingTransactionResult>
{
    private readonly IPendingBankTransactionRepository _pendingRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IPayeeMasterRepository _payeeRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IAmazonOrderRepository _amazonOrderRepository;
    private readonly IInvoicePaymentRepository _invoicePaymentRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<AcceptPendingTransactionCommandHandler> _logger;

    /// <summary>
    /// Optional — when present, pending-review transfer transactions that target
    /// a loan account are routed through the loan-detection service.
    /// </summary>
    private readonly ILoanTransferDetectionService? _loanDetection;

    public AcceptPendingTransactionCommandHandler(
        IPendingBankTransactionRepository pendingRepository,
        ITransactionRepository transactionRepository,
        IPayeeMasterRepository payeeRepository,
        IAccountRepository accountRepository,
        IAmazonOrderRepository amazonOrderRepository,
        IInvoicePaymentRepository invoicePaymentRepository,
        IUnitOfWork unitOfWork,
        ILogger<AcceptPendingTransactionCommandHandler> logger,
        ILoanTransferDetectionService? loanDetection = null)
    {
        _pendingRepository = pendingRepository;
        _transactionRepository = transactionRepository;
        _payeeRepository = payeeRepository;
        _accountRepository = accountRepository;
        _amazonOrderRepository = amazonOrderRepository;
        _invoicePaymentRepository = invoicePaymentRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
        _loanDetection = loanDetection;
    }

    public async Task<AcceptPendingTransactionResult> Handle(
        AcceptPendingTransactionCommand request,
        CancellationToken cancellationToken)
    {
        // First, try to find in PendingBankTransactions table
        var pendingId = new PendingBankTransactionId(request.PendingTransactionId);
        var pending = await _pendingRepository.GetByIdAsync(pendingId, cancellationToken);

        if (pending is not null)
        {
            return await HandleFromPendingBankTransactionsAsync(request, pending, cancellationToken);
        }

        // If not found in PendingBankTransactions, try regular Transactions table
        // (transactions with PendingReview status)
        return await HandleRegularPendingTransactionAsync(request, cancellationToken);
    }

    /// <summary>
    /// Handle acceptance of a transaction from PendingBankTransactions table.
    /// </summary>
    private async Task<AcceptPendingTransactionResult> HandleFromPendingBankTransactionsAsync(
        AcceptPendingTransactionCommand request,
        PendingBankTransaction pending,
        CancellationToken cancellationToken)
    {
        if (!pending.CanAccept)
        {
            return AcceptPendingTransactionResult.Failed($"Transaction cannot be accepted. Status: {pending.Status}");
        }

        try
        {
            // Use provided payee/category or keep the matched one
            var payeeId = request.PayeeId.HasValue
                ? new PayeeId(request.PayeeId.Value)
                : pending.MatchedPayeeId;

            // Store the original payee name for learning (from the bank)
            var originalPayeeName = pending.PayeeName;
            var displayPayeeName = pending.DisplayName;

            // Create new payee if not matched and none provided
            if (payeeId is null)
            {
                // Only reached when neither the request nor the bank matching supplied a payee; an
                // existing payee matching the display name is reused before a new one is created,
                // so repeated accepts of the same merchant do not pile up duplicate payees.
                var existingPayee = await _payeeRepository.FindMatchingAsync(displayPayeeName, cancellationToken);
                if (existingPayee is not null)
                {
                    payeeId = existingPayee.Id;
                }
                else
                {
                    var newPayee = PayeeMaster.Create(displayPayeeName);
                    await _payeeRepository.AddAsync(newPayee, cancellationToken);
                    payeeId = newPayee.Id;
                }
            }

            // Check if the provided CategoryId is actually an account ID (transfer to another account).
            var categoryId = request.CategoryId.HasValue
                ? new CategoryId(request.CategoryId.Value)
                : pending.AssignedCategoryId;

            Guid? detectedTransferAccountId = request.TransferAccountId;
            // The UI may send an account ID in the category slot; if it resolves to an account, it
            // becomes the transfer target and the category is dropped so the entry is not both
            // categorized and a transfer. An explicit TransferAccountId always wins over this
            // check.
            if (detectedTransferAccountId is null && categoryId is not null)
            {
                var accountAsCategory = await _accountRepository.GetByIdAsync(
                    new AccountId(categoryId.Value), cancellationToken);
                if (accountAsCategory is not null)
                {
                    detectedTransferAccountId = categoryId.Value;
                    categoryId = null;
                }
            }

            // Create the transaction using Transaction.CreateFromImport
            var amount = new Money(pending.Amount, Currency.USD);
            var memo = request.Memo ?? pending.Memo;

            // READ-BEFORE-WRITE DEDUP: Check if a transaction with the same ExternalTransactionId
            // was already created for this account (e.g., by a prior partial operation where the
            // DB save succeeded but the API response was lost, causing a retry).
            var existingTransaction = await _transactionRepository.FindByImportIdAsync(
                pending.InternalAccountId, pending.ExternalTransactionId, cancellationToken);

            // Runs before any new rows are added so a retried accept after a lost response returns
            // the same transaction ID instead of importing a second copy.
            if (existingTransaction is not null)
            {
                // Transaction already exists — just mark the pending as accepted
                pending.Accept(existingTransaction.Id);
                await _pendingRepository.UpdateAsync(pending, cancellationToken);
                await _unitOfWork.SaveChangesAsync(cancellationToken);

                return AcceptPendingTransactionResult.Ok(existingTransaction.Id.Value);
            }

            // Payee name keeps the raw bank text for learning while the display name is what users
            // see; the import source is always recorded as Plaid on this path.
            var transaction = Transaction.CreateFromImport(
                accountId: pending.InternalAccountId,
                date: DateOnly.FromDateTime(pending.Date),
                amount: amount,
                originalPayeeName: originalPayeeName,
                displayPayeeName: displayPayeeName,
                importId: pending.ExternalTransactionId,
                importSource: "Plaid",
                memo: memo);

            // Link the payee
            if (payeeId is not null)
            {
                transaction.LinkPayee(payeeId, displayPayeeName);
            }

            // Handle transfer linking
            if (detectedTransferAccountId.HasValue)
            {
                var targetAccountId = new AccountId(detectedTransferAccountId.Value);
                Transaction? matchedTransaction = null;

                // Get target account for naming and balance update
                var targetAccount = await _accountRepository.GetByIdAsync(targetAccountId, cancellationToken);
                // Returns before anything is saved, so an unknown target leaves the pending row
                // untouched and acceptable again.
                if (targetAccount is null)
                    return AcceptPendingTransactionResult.Failed($"Target account not found: {detectedTransferAccountId.Value}");

                // Loan-aware early return: if the transfer target is a loan account,
                // the transaction is saved and routed through loan detection. When it
                // is recognized as a loan payment, the pending row is accepted here.
                if (_loanDetection is not null && targetAccount.AccountType.IsLoanAccount())
                {
                    // The transaction must be added before detection because the service receives
                    // its ID; if detection says it is not a loan payment, the same object flows on
                    // to the normal transfer logic and is added again further down.
                    transaction.Clear();
                    await _transactionRepository.AddAsync(transaction, cancellationToken);

                    var detection = await _loanDetection.HandleIfLoanTransferAsync(
                        sourceTransactionId: transaction.Id,
                        sourceAccountId: pending.InternalAccountId,
                        targetAccountId: targetAccountId,
                        amount: pending.Amount,
                        date: DateOnly.FromDateTime(pending.Date),
                        payee: transaction.PayeeDisplayName,
                        ct: cancellationToken);

                    if (detection.IsLoanPayment)
                    {
                        // On a loan payment no counterpart is created here and the pending row is
                        // accepted with the already-added transaction.
                        pending.Accept(transaction.Id);
                        await _pendingRepository.UpdateAsync(pending, cancellationToken);
                        await _unitOfWork.SaveChangesAsync(cancellationToken);
                        return AcceptPendingTransactionResult.Ok(transaction.Id.Value);
                    }
                }

                // Match-existing-transfer-first: when the user accepts a Plaid
                // pending row and explicitly picks the transfer destination, search
                // for a matching unlinked transaction on the target account (e.g.
                // the opposite side that may have already been imported via QFX or Plaid).
                // If found, link to it. Otherwise create the counterpart.
                var resolution = await ResolveTransferMatchAsync(
                    request.TransferMatchTransactionId,
                    targetAccountId,
                    Math.Abs(pending.Amount),
                    DateOnly.FromDateTime(pending.Date),
                    cancellationToken);

                // When creation is blocked and nothing matched, neither branch runs and the
                // transaction is saved as an unlinked, uncategorized entry.
                if (resolution.Match is not null)
                {
                    // Link to existing Transaction B
                    matchedTransaction = resolution.Match;
                    transaction.LinkAsTransfer(matchedTransaction.Id);
                    matchedTransaction.LinkAsTransfer(transaction.Id);
                    transaction.UpdatePayeeDisplayName($"Transfer to {targetAccount.Name}");
                    // The matched side gets its name from the source account looked up now; if
                    // that account is missing it reads "Transfer from Unknown".
                    matchedTransaction.UpdatePayeeDisplayName($"Transfer from {(await _accountRepository.GetByIdAsync(pending.InternalAccountId, cancellationToken))?.Name ?? "Unknown"}");
                    _logger.LogInformation(
                        "Linked transfer to existing transaction {MatchId} instead of creating new paired transaction",
                        matchedTransaction.Id.Value);
                }
                else if (!resolution.BlockNewPairedCreation)
                {
                    // Check for existing candidates on the target account with the same amount
                    // (indicates the user may be manually pairing to a transaction we missed)
                    var candidateExists = await _transactionRepository.FindPotentialDuplicatesAsync(
                        targetAccountId,
                        Math.Abs(pending.Amount),
                        DateOnly.FromDateTime(pending.Date),
                        excludeTransactionId: null,
                        dateToleranceDays: 5,
                        cancellationToken: cancellationToken);

                    // Only candidates already in a transfer pair are reported; this is a warning
                    // only and never stops the new counterpart from being created.
                    var existingTransferCandidates = candidateExists
                        .Where(t => t.TransferPairId is not null)
                        .ToList();

                    if (existingTransferCandidates.Count > 0)
                    {
                        _logger.LogWarning(
                            "Potential duplicate transfer on target account {TargetAccountId}: {Count} existing transfer-linked transaction(s) with amount {Amount} found (IDs: {ExistingIds}). Creating new counterpart anyway.",
                            targetAccountId.Value,
                            existingTransferCandidates.Count,
                            Math.Abs(pending.Amount),
                            string.Join(", ", existingTransferCandidates.Select(t => t.Id.Value)));
                    }

                    // No match: create the counterpart Transaction B on the target account
                    var sourceAccount = await _accountRepository.GetByIdAsync(pending.InternalAccountId, cancellationToken);
                    var sourceAccountName = sourceAccount?.Name ?? "Unknown";
                    // The counterpart carries the negated amount, e.g. -500 leaving checking
                    // becomes +500 on the target, always in USD on this path.
                    var oppositeAmount = new Money(-pending.Amount, Currency.USD);
                    matchedTransaction = Transaction.Create(
                        targetAccountId,
                        DateOnly.FromDateTime(pending.Date),
                        oppositeAmount,
                        payeeName: $"Transfer from {sourceAccountName}");

                    // Clear the auto-created transaction
                    matchedTransaction.Clear();
                    await _transactionRepository.AddAsync(matchedTransaction, cancellationToken);

                    // Link the two transactions as transfers
                    transaction.LinkAsTransfer(matchedTransaction.Id);
                    matchedTransaction.LinkAsTransfer(transaction.Id);
                    transaction.UpdatePayeeDisplayName($"Transfer to {targetAccount.Name}");
                }
            }
            else if (categoryId is not null)
            {
                transaction.Categorize(categoryId, CategorySource.Manual);
            }

            // Every accepted entry is cleared before saving, whether transfer, categorized or
            // neither.
            transaction.Clear();
            await _transactionRepository.AddAsync(transaction, cancellationToken);

            // Check for Amazon orders that need splits applied
            var matchedOrder = await _amazonOrderRepository.GetByMatchedTransactionIdAsync(
                request.PendingTransactionId, cancellationToken);
            if (matchedOrder?.HasPendingSplits == true)
            {
                _logger.LogInformation(
                    "Applying deferred Amazon splits from order {OrderId} to transaction {TransactionId}",
                    matchedOrder.OrderId, transaction.Id.Value);

                // Update order's matched transaction ID
                matchedOrder.UpdateMatchedTransactionId(transaction.Id);

                // Calculate and apply splits
                foreach (var item in matchedOrder.Items)
                {
                    // Truncate memo to 200 chars (max length enforced by TransactionSplit factory)
                    var safeMemo = item.ProductTitle.Length > 200
                        ? item.ProductTitle.Substring(0, 200)
                        : item.ProductTitle;

                    // One split per item at its negated line total, so the splits add up to the
                    // order only when the bank amount equals items plus shipping; nothing here
                    // checks that sum.
                    transaction.AddSplit(
                        amount: Money.USD(-item.LineTotal),  // Negative for expenses
                        categoryId: item.CategoryId,  // Item's own category, not shipping's
                        memo: safeMemo);

                    _logger.LogDebug("  Added split: '{Memo}' = -{Amount:C}",
                        safeMemo.Length > 50 ? safeMemo.Substring(0, 50) + "..." : safeMemo,
                        item.LineTotal);
                }

                // Add shipping as separate split if present (positioned at end for logical grouping)
                if (matchedOrder.ShippingTotal > 0)
                {
                    var shippingCategoryId = matchedOrder.ShippingCategoryId.HasValue
                        ? new CategoryId(matchedOrder.ShippingCategoryId.Value)
                        : null;

                    transaction.AddSplit(
                        amount: Money.USD(-matchedOrder.ShippingTotal),
                        categoryId: shippingCategoryId,
                        memo: "Shipping");

                    _logger.LogDebug("  Added shipping split: -{Amount:C}", matchedOrder.ShippingTotal);
                }

                // Marked so a later accept or sync does not apply the same splits a second time.
                matchedOrder.MarkSplitCreated();
                _amazonOrderRepository.Update(matchedOrder);

                _logger.LogInformation(
                    "Applied {ItemCount} splits from Amazon order {OrderId}",
                    matchedOrder.Items.Count + (matchedOrder.ShippingTotal > 0 ? 1 : 0),
                    matchedOrder.OrderId);
            }

            // Mark pending as accepted
            pending.Accept(transaction.Id);
            await _pendingRepository.UpdateAsync(pending, cancellationToken);

            // Payee, counterpart, order and pending changes are all persisted by this single save,
            // so a failure before it leaves none of them stored.
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            return AcceptPendingTransactionResult.Ok(transaction.Id.Value);
        }
        catch (Exception ex)
        {
            // Any exception becomes a failed result rather than propagating, so callers must check
            // Success.
            return AcceptPendingTransactionResult.Failed($"Failed to accept transaction: {ex.Message}");
        }
    }

    /// <summary>
    /// Handle acceptance of a transaction from the regular Transactions table.
    /// This is for transactions that have PendingReview status (created during import).
    /// </summary>
    private async Task<AcceptPendingTransactionResult> HandleRegularPendingTransactionAsync(
        AcceptPendingTransactionCommand request,
        CancellationToken cancellationToken)
    {
        var txId = new TransactionId(request.PendingTransactionId);
        var transaction = await _transactionRepository.GetByIdAsync(txId, cancellationToken);

        if (transaction is null)
        {
            return AcceptPendingTransactionResult.Failed("Transaction not found.");
        }

        // Pending rows are accepted too, not only Unreviewed; anything else is rejected without
        // change.
        if (transaction.Status != TransactionStatus.Unreviewed && transaction.Status != TransactionStatus.Pending)
        {
            return AcceptPendingTransactionResult.Failed($"Transaction cannot be accepted. Status: {transaction.Status}");
        }

        try
        {
            // A row that is already a transfer skips category and transfer handling entirely and
            // is only stamped and accepted below.
            if (!transaction.IsTransfer)
            {
                // Check if the provided CategoryId is actually an account ID (transfer to another account)
                Guid? detectedTransferAccountId = request.TransferAccountId;
                var categoryId = request.CategoryId.HasValue ? new CategoryId(request.CategoryId.Value) : transaction.CategoryId;

                if (detectedTransferAccountId is null && categoryId is not null)
                {
                    var accountAsCategory = await _accountRepository.GetByIdAsync(
                        new AccountId(categoryId.Value), cancellationToken);
                    if (accountAsCategory is not null)
                    {
                        detectedTransferAccountId = categoryId.Value;
                        categoryId = null;
                    }
                }

                // Handle transfer if detected
                if (detectedTransferAccountId.HasValue)
                {
                    var targetAccountId = new AccountId(detectedTransferAccountId.Value);

                    var targetAccount = await _accountRepository.GetByIdAsync(targetAccountId, cancellationToken);
                    if (targetAccount is null)
                        return AcceptPendingTransactionResult.Failed($"Target account not found: {detectedTransferAccountId.Value}");

                    // Loan-aware early return (symmetric with the
                    // HandleFromPendingBankTransactionsAsync path above). When the
                    // transfer target is a loan account and detection identifies a loan
                    // payment, the transaction is accepted on the source account. Otherwise
                    // we fall through to the match-or-create-pair logic below.
                    if (_loanDetection is not null && targetAccount.AccountType.IsLoanAccount())
                    {
                        // Unlike the pending-table path, the transaction already exists, so it is
                        // not added again before detection.
                        var detection = await _loanDetection.HandleIfLoanTransferAsync(
                            sourceTransactionId: transaction.Id,
                            sourceAccountId: transaction.AccountId,
                            targetAccountId: targetAccountId,
                            amount: transaction.Amount.Amount,
                            date: transaction.Date,
                            payee: transaction.PayeeDisplayName,
                            ct: cancellationToken);

                        if (detection.IsLoanPayment)
                        {
                            // A loan payment is accepted here without the external ID stamping
                            // further down.
                            transaction.AcceptDownloadedTransaction();
                            await _unitOfWork.SaveChangesAsync(cancellationToken);
                            return AcceptPendingTransactionResult.Ok(transaction.Id.Value);
                        }
                    }

                    // Match-existing-transfer-first: when the user accepts a downloaded pending
                    // transaction and explicitly picks the transfer destination, search for a
                    // matching unlinked transaction on the target account (e.g., the opposite
                    // side that may have already been imported via QFX or Plaid). If found, link
                    // to it. Otherwise create the counterpart.
                    var resolution = await ResolveTransferMatchAsync(
                        request.TransferMatchTransactionId,
                        targetAccountId,
                        Math.Abs(transaction.Amount.Amount),
                        transaction.Date,
                        cancellationToken);

                    if (resolution.Match is not null)
                    {
                        // Link to existing Transaction B
                        var matchedTransaction = resolution.Match;
                        transaction.LinkAsTransfer(matchedTransaction.Id);
                        matchedTransaction.LinkAsTransfer(transaction.Id);
                        transaction.UpdatePayeeDisplayName($"Transfer to {targetAccount.Name}");
                        matchedTransaction.UpdatePayeeDisplayName($"Transfer from {(await _accountRepository.GetByIdAsync(transaction.AccountId, cancellationToken))?.Name ?? "Unknown"}");
                        _logger.LogInformation(
                            "Linked transfer to existing transaction {MatchId} instead of creating new paired transaction",
                            matchedTransaction.Id.Value);
                    }
                    else if (!resolution.BlockNewPairedCreation)
                    {
                        // Check for existing candidates on the target account with the same amount
                        // (indicates the user may be manually pairing to a transaction we missed)
                        var candidateExists = await _transactionRepository.FindPotentialDuplicatesAsync(
                            targetAccountId,
                            Math.Abs(transaction.Amount.Amount),
                            transaction.Date,
                            excludeTransactionId: null,
                            dateToleranceDays: 5,
                            cancellationToken: cancellationToken);

                        var existingTransferCandidates = candidateExists
                            .Where(t => t.TransferPairId is not null)
                            .ToList();

                        if (existingTransferCandidates.Count > 0)
                        {
                            _logger.LogWarning(
                                "Potential duplicate transfer on target account {TargetAccountId}: {Count} existing transfer-linked transaction(s) with amount {Amount} found (IDs: {ExistingIds}). Creating new counterpart anyway.",
                                targetAccountId.Value,
                                existingTransferCandidates.Count,
                                Math.Abs(transaction.Amount.Amount),
                                string.Join(", ", existingTransferCandidates.Select(t => t.Id.Value)));
                        }

                        // No match: create the counterpart Transaction B on the target account
                        var sourceAccount = await _accountRepository.GetByIdAsync(transaction.AccountId, cancellationToken);
                        var sourceAccountName = sourceAccount?.Name ?? "Unknown";
                        // The counterpart keeps the source currency here, unlike the pending-table
                        // path which always uses USD.
                        var oppositeAmount = new Money(-transaction.Amount.Amount, transaction.Amount.Currency);

                        // Create the FROM side transaction on the target account
                        var matchedTransaction = Transaction.Create(
                            targetAccountId,
                            transaction.Date,
                            oppositeAmount,
                            payeeName: $"Transfer from {sourceAccountName}");

                        // Clear the auto-created transaction
                        matchedTransaction.Clear();
                        await _transactionRepository.AddAsync(matchedTransaction, cancellationToken);

                        // Link the two transactions as transfers
                        transaction.LinkAsTransfer(matchedTransaction.Id);
                        matchedTransaction.LinkAsTransfer(transaction.Id);
                        transaction.UpdatePayeeDisplayName($"Transfer to {targetAccount.Name}");
                    }
                }
                else if (categoryId is not null)
                {
                    transaction.Categorize(categoryId, CategorySource.Manual);
                }
            }

            // Stamp ExternalTransactionId onto the matched transaction so future syncs
            // won't regenerate the same pending transaction
            if (transaction.ExternalTransactionId is not null && transaction.MatchedToTransactionId is not null)
            {
                var matchedTx = await _transactionRepository.GetByIdAsync(
                    transaction.MatchedToTransactionId, cancellationToken);

                // Only an unfinalized match with no external ID of its own is stamped, so existing
                // bank links and finalized rows are never overwritten.
                if (matchedTx is not null &&
                    matchedTx.ExternalTransactionId is null &&
                    !matchedTx.Status.IsFinalized())
                {
                    matchedTx.SetBankSyncInfo(
                        transaction.LinkedAccountId ?? new LinkedBankAccountId(Guid.Empty),
                        transaction.ExternalTransactionId,
                        plaidCategory: null,
                        isBankPending: false);

                    _logger.LogInformation(
                        "[Accept] Stamped ExternalId {ExtId} onto matched transaction {MatchId}",
                        transaction.ExternalTransactionId, matchedTx.Id.Value);
                }
            }

            // Accepting comes last so the category, transfer link and stamping are in place in the
            // same save.
            transaction.AcceptDownloadedTransaction();
            await _unitOfWork.SaveChangesAsync(cancellationToken);

            return AcceptPendingTransactionResult.Ok(transaction.Id.Value);
        }
        catch (Exception ex)
        {
            return AcceptPendingTransactionResult.Failed($"Failed to accept transaction: {ex.Message}");
        }
    }

    /// <summary>
    /// Outcome of resolving a transfer match: the existing transaction to link to, if any,
    /// and whether creating a new paired counterpart is blocked because of
    /// invoice-payment protection.
    /// </summary>
    private readonly record struct TransferMatchResolution(
        Transaction? Match,
        bool BlockNewPairedCreation);

    /// <summary>
    /// Resolves the transfer match for an accept operation.
    /// </summary>
    /// <remarks>
    /// Cases:
    /// (1) Caller provides an exact Transaction ID — strongest signal, validated against invoice payments.
    /// (2) Caller omits the ID but exactly one candidate sits on the target account within 2 days — handler picks it.
    /// (3) Caller omits the ID and multiple candidates exist — a single closest candidate within 2 days
    ///     is picked; otherwise returns null match so the caller creates a new counterpart.
    ///
    /// Candidates from <see cref="ITransactionRepository.FindTransferMatchCandidatesAsync"/>
    /// are restricted to uncategorized transactions AND are further filtered to exclude any
    /// transaction linked by any <see cref="InvoicePayment"/> (customer payment).
    /// This ensures invoice-payment transactions are never used as transfer-pair
    /// counterparts. When the caller's pick or every candidate is invoice-payment-linked,
    /// signals <c>BlockNewPairedCreation</c> so the caller does not create a
    /// new paired counterpart row.
    /// </remarks>
    private async Task<TransferMatchResolution> ResolveTransferMatchAsync(
        Guid? callerProvidedMatchId,
        AccountId targetAccountId,
        decimal absoluteAmount,
        DateOnly sourceDate,
        CancellationToken cancellationToken)
    {
        // Case (1): Caller provided an explicit match ID.
        if (callerProvidedMatchId is { } matchId)
        {
            var matched = await _transactionRepository.GetByIdAsync(
                new TransactionId(matchId), cancellationToken);

            if (matched is not null)
            {
                // Guard: reject if the matched transaction is an invoice-payment
                // deposit leg.
                var paymentsForMatched = await _invoicePaymentRepository
                    .GetByLinkedTransactionIdsAsync(
                        new[] { matched.Id }, cancellationToken);

                // Only a payment whose linked transaction is this exact match counts; any such
                // payment makes the pick an invoice deposit, so the pair is refused and no new
                // counterpart may be created either.
                if (paymentsForMatched.Any(p => p.LinkedTransactionId == matched.Id))
                {
                    _logger.LogWarning(
                        "Caller-provided transfer match {MatchId} is linked to a customer InvoicePayment; " +
                        "refusing to pair as transfer",
                        matchId);
                    // Blocking creation keeps the accept from adding a "Transfer from" row that
                    // would duplicate the money already booked by the invoice payment; the source
                    // side is still saved, just unpaired.
                    return new TransferMatchResolution(null, BlockNewPairedCreation: true);
                }

                return new TransferMatchResolution(matched, BlockNewPairedCreation: false);
            }

            // An ID that points at no transaction is treated as if none was given, so the
            // candidate search below still runs.
            _logger.LogWarning(
                "Caller-provided transfer match {MatchId} not found, falling back to search",
                matchId);
        }

        // Case (2): Fall through to a candidate search on the target account.
        var candidates = await _transactionRepository.FindTransferMatchCandidatesAsync(
            targetAccountId: targetAccountId,
            absoluteAmount: absoluteAmount,
            sourceDate: sourceDate,
            excludeTransactionId: null,
            dateToleranceDays: 5,
            cancellationToken: cancellationToken);

        // Keep only uncategorized candidates.
        var userCandidates = candidates
            .Where(t => t.CategoryId is null)
            .ToList();

        // No uncategorized candidate means nothing to protect, so a new counterpart is allowed.
        if (userCandidates.Count == 0)
        {
            return new TransferMatchResolution(null, BlockNewPairedCreation: false);
        }

        // Kept so the log can report how many were dropped, e.g. 3 candidates with 2
        // invoice-linked logs 1 remaining and 2 excluded.
        var originalCandidateCount = userCandidates.Count;

        // === CRITICAL: Exclude invoice-payment-linked transactions ===
        // Transfer candidates must NOT include any transaction that is already
        // linked to a customer InvoicePayment (payment processor deposit).
        var candidateIds = userCandidates.Select(c => c.Id).ToList();
        var allPaymentsForCandidates = await _invoicePaymentRepository
            .GetByLinkedTransactionIdsAsync(candidateIds, cancellationToken);

        // Materialize the set of candidate IDs that are invoice-payment-linked
        var invoiceLinkedIds = allPaymentsForCandidates
            .Where(p => p.LinkedTransactionId is not null)
            .Select(p => p.LinkedTransactionId!.Value)
            .ToHashSet();

        // Payment links are compared by raw Guid here, so the filter is a set lookup per candidate
        // rather than a scan of all payments.
        if (invoiceLinkedIds.Count > 0)
        {
            userCandidates = userCandidates
                .Where(c => !invoiceLinkedIds.Contains(c.Id.Value))
                .ToList();

            _logger.LogInformation(
                "Excluded {Count} invoice-payment-linked candidate(s) from transfer matching on account {TargetAccountId}",
                originalCandidateCount - userCandidates.Count, targetAccountId.Value);
        }

        // If all candidates were invoice-payment-linked, block new paired creation
        // (don't create FROM side that duplicates the payment's transaction)
        if (userCandidates.Count == 0)
        {
            _logger.LogWarning(
                "All {Count} transfer candidate(s) on account {TargetAccountId} are invoice-payment-linked; suppressing new paired-transaction creation",
                originalCandidateCount,
                targetAccountId.Value);
            return new TransferMatchResolution(null, BlockNewPairedCreation: true);
        }

        if (userCandidates.Count == 1)
        {
            // Even the single-candidate case should respect the date window: a candidate
            // with no same-day/offset match shouldn't be force-linked.
            var onlyOffset = Math.Abs(userCandidates[0].Date.DayNumber - sourceDate.DayNumber);
            // Offset is in whole days either way, e.g. source on the 10th and candidate on the
            // 12th gives 2 and links, the 13th gives 3 and a new pair is made.
            if (onlyOffset <= 2)
            {
                _logger.LogInformation(
                    "Auto-linking transfer to single match candidate {MatchId} (date offset: {Days} day(s))",
                    userCandidates[0].Id.Value, onlyOffset);
                return new TransferMatchResolution(userCandidates[0], BlockNewPairedCreation: false);
            }
            _logger.LogDebug(
                "Single transfer candidate {MatchId} has date mismatch (source={SourceDate}, candidate={CandidateDate}, offset={Days} days), creating new",
                userCandidates[0].Id.Value, sourceDate, userCandidates[0].Date, onlyOffset);
            return new TransferMatchResolution(null, BlockNewPairedCreation: false);
        }

        // Multi-candidate: only auto-link if exactly one is closest AND within the
        // 2-day window. Otherwise let the caller create a new counterpart.
        var closest = userCandidates
            .OrderBy(c => Math.Abs(c.Date.DayNumber - sourceDate.DayNumber))
            .First();

        var closestDayOffset = Math.Abs(closest.Date.DayNumber - sourceDate.DayNumber);
        var tiedCount = userCandidates.Count(c =>
            Math.Abs(c.Date.DayNumber - sourceDate.DayNumber) == closestDayOffset);

        // Both rules must hold: with offsets 1, 1 and 4 there is a tie at 1 and nothing links;
        // with offsets 0 and 3 the 0-day row links.
        if (closestDayOffset <= 2 && tiedCount == 1)
        {
            _logger.LogInformation(
                "Auto-linking transfer to closest candidate {MatchId} out of {Count} (date offset: {Days} day(s))",
                closest.Id.Value, userCandidates.Count, closestDayOffset);
            return new TransferMatchResolution(closest, BlockNewPairedCreation: false);
        }

        _logger.LogDebug(
            "Transfer candidates ({Count}) not auto-linkable (closest offset={Days} days, {TiedCount} at that distance), creating new paired transaction",
            userCandidates.Count, closestDayOffset, tiedCount);
        // Falling back to a new counterpart rather than guessing means an ambiguous match yields
        // an extra row the user can merge, not a wrong pairing.
        return new TransferMatchResolution(null, BlockNewPairedCreation: false);
    }
}
