using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Domain.Amazon;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Banking.Specifications;
using RenlaRa.Domain.Transactions;
using TransactionCategory = RenlaRa.Domain.Transactions.CategoryId;

namespace RenlaRa.Application.Banking.Coordinators;

/// <summary>
/// Orchestrates loading and enriching pending transactions.
/// Handles the complexity of loading transactions and applying fast categorization, Amazon matching, and transfer detection.
/// </summary>
public class PendingTransactionListCoordinator : IPendingTransactionListCoordinator
{
    private readonly IMediator _mediator;
    private readonly ITransactionProcessorService? _transactionProcessor;
    private readonly Domain.Amazon.IAmazonOrderRepository? _amazonOrderRepository;
    private readonly Domain.Amazon.IAmazonChargeRepository? _amazonChargeRepository;
    private readonly ITransferDetectionService? _transferDetectionService;
    private readonly Domain.Accounts.IAccountRepository? _accountRepository;
    private readonly Domain.Transactions.ITransactionRepository? _transactionRepository;
    private readonly Common.Interfaces.IUnitOfWork? _unitOfWork;
    private readonly Domain.Banking.ITransferPatternRepository? _transferPatternRepository;
    private readonly Domain.Invoicing.IInvoicePaymentRepository? _invoicePaymentRepository;
    private readonly ILogger<PendingTransactionListCoordinator> _logger;
    private static readonly AmazonTransactionSpecification _amazonSpec = new();

    public PendingTransactionListCoordinator(
        IMediator mediator,
        ILogger<PendingTransactionListCoordinator> logger,
        ITransactionProcessorService? transactionProcessor = null,
        Domain.Amazon.IAmazonOrderRepository? amazonOrderRepository = null,
        ITransferDetectionService? transferDetectionService = null,
        Domain.Accounts.IAccountRepository? accountRepository = null,
        Domain.Transactions.ITransactionRepository? transactionRepository = null,
        Common.Interfaces.IUnitOfWork? unitOfWork = null,
        Domain.Banking.ITransferPatternRepository? transferPatternRepository = null,
        Domain.Amazon.IAmazonChargeRepository? amazonChargeRepository = null,
        Domain.Invoicing.IInvoicePaymentRepository? invoicePaymentRepository = null)
    {
        _mediator = mediator;
        _transactionProcessor = transactionProcessor;
        _amazonOrderRepository = amazonOrderRepository;
        _amazonChargeRepository = amazonChargeRepository;
        _transferDetectionService = transferDetectionService;
        _accountRepository = accountRepository;
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
        _transferPatternRepository = transferPatternRepository;
        _invoicePaymentRepository = invoicePaymentRepository;
        _logger = logger;
    }

    /// <summary>
    /// Loads and enriches pending transactions for an account (or all accounts if accountId is null).
    /// Orchestrates: load → fast categorization → transfer detection → Amazon matching.
    /// </summary>
    public async Task<PendingTransactionListResult> LoadTransactionsAsync(Guid? accountId, CancellationToken ct = default)
    {
        try
        {
            // Step 1: Load raw transactions
            var rawResult = await LoadTransactionsRawAsync(accountId, ct);
            
            // Step 2: Enrich with categorization, matching, etc.
            return await EnrichTransactionsAsync(rawResult.Transactions, accountId, ct);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading transactions for account {AccountId}", accountId);
            // An empty result is returned instead of throwing, so callers cannot tell a failure
            // from an account with no pending transactions.
            return new PendingTransactionListResult();
        }
    }

    /// <summary>
    /// Loads raw transactions without enrichment.
    /// Useful for fast initial display before enrichment completes.
    /// </summary>
    public async Task<PendingTransactionListResult> LoadTransactionsRawAsync(Guid? accountId, CancellationToken ct = default)
    {
        try
        {
            var query = new GetPendingTransactionsQuery(AccountId: accountId);
            var transactions = await _mediator.Send(query, ct);

            // Newest first; counts are computed from the same sorted list.
            var sortedTransactions = transactions.OrderByDescending(t => t.Date).ToList();
            var counts = CalculateCounts(sortedTransactions);

            return new PendingTransactionListResult
            {
                Transactions = sortedTransactions,
                Counts = counts
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error loading raw transactions for account {AccountId}", accountId);
            return new PendingTransactionListResult();
        }
    }

    /// <summary>
    /// Enriches already-loaded transactions with categorization, Amazon matching, and transfer detection.
    /// Useful for running enrichment after raw load without blocking the initial display.
    /// </summary>
    public async Task<PendingTransactionListResult> EnrichTransactionsAsync(
        IReadOnlyList<PendingTransactionDto> transactions,
        Guid? accountId,
        CancellationToken ct = default)
    {
        try
        {
            // Step 1: Apply transaction processor categorization (fast database-only lookups)
            var categorizedTransactions = await ApplyFastCategorizationAsync(transactions, ct);

            // Step 2: Apply transfer detection (scenario 1+2)
            var transfersDetected = accountId is not null
                ? await ApplyTransferDetectionAsync(categorizedTransactions, accountId.Value, ct)
                : await ApplyTransferDetectionAllAccountsAsync(categorizedTransactions, ct);

            // Step 3: Apply Amazon order matching
            var amazonMatched = await ApplyAmazonMatchingAsync(transfersDetected, ct);

            // Step 4: Re-sort (transfer detection may change IsTransfer status)
            var sortedTransactions = amazonMatched.OrderByDescending(t => t.Date).ToList();

            // Step 5: Recalculate counts (detected transfers may have changed IsTransfer statuses)
            var finalCounts = CalculateCounts(sortedTransactions);

            return new PendingTransactionListResult
            {
                Transactions = sortedTransactions,
                Counts = finalCounts
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error enriching transactions for account {AccountId}", accountId);
            // On failure the unenriched input is returned with counts recomputed from it, so the
            // display still matches what is listed.
            return new PendingTransactionListResult
            {
                Transactions = transactions,
                Counts = CalculateCounts(transactions)
            };
        }
    }

    /// <summary>
    /// Applies transaction processor categorization to uncategorized transactions.
    /// Runs fast database-only lookups (Phase 1: Rules → Cached Suggestions → History → Fuzzy Matching).
    /// Groups by payee for efficiency: one lookup per unique payee, not per transaction.
    /// Results are also persisted to the database so counts/reports reflect the fast categorization.
    /// </summary>
    private async Task<IReadOnlyList<PendingTransactionDto>> ApplyFastCategorizationAsync(
        IReadOnlyList<PendingTransactionDto> transactions,
        CancellationToken ct)
    {
        if (_transactionProcessor is null)
        {
            _logger.LogDebug("[PendingList] TransactionProcessor not available, skipping fast categorization");
            return transactions;
        }

        // Filter to uncategorized, non-transfer, non-split, non-UserCleared transactions
        var uncategorized = transactions
            .Where(t => !t.AssignedCategoryId.HasValue
                     && !t.IsTransfer
                     && !t.IsSplit
                     && t.CategorySource != "UserCleared"
                     && !_amazonSpec.IsSatisfiedBy(t.PayeeName, t.MerchantName)) // Amazon matching handles these
            .ToList();

        if (uncategorized.Count == 0)
        {
            _logger.LogDebug("[PendingList] No uncategorized transactions to process");
            return transactions;
        }

        // DEDUPLICATE: Group by payee name to minimize lookups
        // If 100 uncategorized transactions share 30 unique payees, only do 30 lookups
        var payeeGroups = uncategorized
            .GroupBy(t => (t.PayeeName ?? "").Trim(), StringComparer.OrdinalIgnoreCase)
            .ToList();

        _logger.LogInformation("[PendingList] Running fast categorization on {Count} uncategorized transactions ({UniquePayees} unique payees)",
            uncategorized.Count, payeeGroups.Count);

        var result = transactions.ToList();
        var categorizedCount = 0;

        // Process each unique payee once
        foreach (var payeeGroup in payeeGroups)
        {
            try
            {
                // Take the first transaction as a representative for this payee
                var representative = payeeGroup.First();
                
                // Get fast suggestion (database-only, no API calls)
                var suggestion = await _transactionProcessor.GetFastSuggestionAsync(representative, ct);

                // Suggestions below 0.7 confidence, or without a category, leave the whole payee
                // group uncategorized for this pass.
                if (suggestion.SuggestedCategoryId.HasValue && suggestion.Confidence >= 0.7m)
                {
                    // Apply the same categorization to ALL transactions in this payee group
                    foreach (var transaction in payeeGroup)
                    {
                        var index = result.FindIndex(t => t.Id == transaction.Id);
                        if (index >= 0)
                        {
                            result[index] = transaction with
                            {
                                AssignedCategoryId = suggestion.SuggestedCategoryId,
                                AssignedCategoryName = suggestion.SuggestedCategoryPath ?? suggestion.SuggestedCategoryName,
                                CategorySource = suggestion.Source.ToString()
                            };
                            categorizedCount++;
                        }
                    }
                    
                    _logger.LogDebug("[PendingList] Categorized '{Payee}' ({TransactionCount} transactions) as '{Category}' (source: {Source}, confidence: {Confidence:P0})",
                        representative.PayeeName, payeeGroup.Count(), suggestion.SuggestedCategoryName, suggestion.Source, suggestion.Confidence);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[PendingList] Failed to categorize payee group '{Payee}'", payeeGroup.Key);
            }
        }

        _logger.LogInformation("[PendingList] Fast categorization complete: {Categorized}/{Total} transactions categorized ({UniquePayees} unique payees queried)",
            categorizedCount, uncategorized.Count, payeeGroups.Count);

        // Persist fast categorization results to database so counts/reports reflect this work
        if (categorizedCount > 0 && _transactionRepository is not null && _unitOfWork is not null)
        {
            try
            {
                var persistedCount = 0;
                // This iterates every categorized row, including ones that arrived with a
                // category, so the database check below decides what is actually written.
                foreach (var dto in result.Where(t => t.AssignedCategoryId.HasValue))
                {
                    // Only persist if the transaction doesn't already have a category in the database
                    // (the DTO may show a category from a different source computed this session)
                    var txnId = new TransactionId(dto.Id);
                    var transaction = await _transactionRepository.GetByIdAsync(txnId, ct);
                    // Only transactions with no category stored yet are updated, so a category
                    // already saved is never overwritten by this pass.
                    if (transaction is not null && transaction.CategoryId is null)
                    {
                        // Map source string to CategorySource enum for proper tracking
                        var categorySource = dto.CategorySource switch
                        {
                            "Rule" => Domain.Transactions.CategorySource.Rule,
                            "Recent" or "History" => Domain.Transactions.CategorySource.Recent,
                            "AI" => Domain.Transactions.CategorySource.AI,
                            _ => Domain.Transactions.CategorySource.Recent
                        };
                        
                        transaction.Categorize(
                            new TransactionCategory(dto.AssignedCategoryId!.Value),
                            categorySource,
                            dto.CategorySource);
                        persistedCount++;
                    }
                }

                // SaveChanges runs once for the whole batch, and only when at least one entity
                // changed.
                if (persistedCount > 0)
                {
                    await _unitOfWork.SaveChangesAsync(ct);
                    _logger.LogInformation("[PendingList] Persisted {Count} fast-categorization results to database", persistedCount);
                }
            }
            catch (Exception ex)
            {
                // A persistence failure is logged and swallowed, so the categorized list is still
                // returned and shown.
                _logger.LogWarning(ex, "[PendingList] Failed to persist fast categorization results (display unaffected)");
            }
        }

        return result;
    }

    /// <summary>
    /// Applies transfer detection to mark transactions that look like transfers.
    /// This is a fast, local operation (no API calls) that detects transfer keywords
    /// and automatically matches account names. Only processes transactions not already marked as transfers.
    /// </summary>
    private async Task<IReadOnlyList<PendingTransactionDto>> ApplyTransferDetectionAsync(
        IReadOnlyList<PendingTransactionDto> transactions,
        Guid currentAccountId,
        CancellationToken ct,
        List<TransferPattern>? preloadedPatterns = null)
    {
        if (_transferDetectionService is null || _accountRepository is null)
        {
            _logger.LogDebug("[PendingList] TransferDetectionService or AccountRepository not available, skipping transfer detection");
            return transactions;
        }

        // Only process transactions not already marked as transfers
        var notYetTransfers = transactions.Where(t => !t.IsTransfer).ToList();
        if (notYetTransfers.Count == 0)
        {
            _logger.LogDebug("[PendingList] All transactions already marked as transfers");
            return transactions;
        }

        _logger.LogInformation("[PendingList] Running transfer detection on {Count} transactions", notYetTransfers.Count);

        // All accounts are loaded once per call and reused for keyword matching, the counterpart
        // search and account names.
        var allAccounts = (await _accountRepository.GetAllAsync(ct)).ToList();
        var accountId = new AccountId(currentAccountId);
        var result = transactions.ToList();
        var detectedCount = 0;
        var matchedCount = 0;

        foreach (var transaction in notYetTransfers)
        {
            try
            {
                // Falls back to the merchant name when the payee is null; an empty string is
                // passed when both are missing.
                var payeeText = transaction.PayeeName ?? transaction.MerchantName ?? string.Empty;
                var detectionResult = _transferDetectionService.DetectTransfer(payeeText, allAccounts, accountId);

                // If transfer keyword detected, run account matching
                if (detectionResult.IsTransfer)
                {
                    var index = result.FindIndex(t => t.Id == transaction.Id);
                    if (index >= 0)
                    {
                        var matchedAccountName = detectionResult.MatchedAccount?.Name;
                        Guid? matchedAccountId = detectionResult.MatchedAccount?.Id.Value;

                        // Scenario 2: If keyword-based matching (step 3) found an account, also look for a
                        // matching transaction in that account to enable proper transfer linking.
                        // This handles both "credit card" (step 3) and "chase visa card" (step 2) cases.
                        if (!detectionResult.IsMatched && _transactionRepository is not null)
                        {
                            var matchingTxn = await FindMatchingTransferInOtherAccountsAsync(
                                transaction, allAccounts, accountId, ct);

                            if (matchingTxn is not null)
                            {
                                // Update matched account from the found transaction
                                var matchingAccount = allAccounts.FirstOrDefault(a => a.Id == matchingTxn.AccountId);
                                if (matchingAccount is not null)
                                {
                                    matchedAccountName = matchingAccount.Name;
                                    matchedAccountId = matchingAccount.Id.Value;
                                    _logger.LogDebug("[PendingList] Transfer matched by transaction search: '{Payee}' -> {Account}",
                                        payeeText, matchingAccount.Name);
                                }
                            }
                        }

                        // If we found a matching account (via either path), mark as detected transfer and check for review
                        if (matchedAccountId.HasValue)
                        {
                            var needsReview = false;
                            // Review checking needs the transaction repository; without it the
                            // flag stays false.
                            if (_transactionRepository is not null)
                            {
                                needsReview = await CheckNeedsTransferReviewAsync(
                                    transaction, matchedAccountId.Value, ct);
                            }

                            result[index] = transaction with
                            {
                                IsDetectedTransfer = true,
                                DetectedTransferAccountName = matchedAccountName,
                                DetectedTransferAccountId = matchedAccountId,
                                DetectedTransferAccountDigits = detectionResult.ExtractedAccountDigits,
                                NeedsTransferReview = needsReview
                            };
                            detectedCount++;
                            // Every row counted here has a matched account, so both counters
                            // always rise together.
                            matchedCount++;

                            _logger.LogDebug("[PendingList] Transfer detected and matched: '{Payee}' -> {Account}{Review}",
                                payeeText, matchedAccountName, needsReview ? " (needs review)" : "");
                        }
                        else
                        {
                            // Keyword found but no account match — skip (no value in showing "Transfer?" chip without account link)
                            _logger.LogDebug("[PendingList] Transfer keyword found but no account match, skipping: '{Payee}' (digits: {Digits})",
                                payeeText, detectionResult.ExtractedAccountDigits ?? "none");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure on one transaction is logged and the loop moves on, so one bad row
                // does not stop detection for the others.
                _logger.LogWarning(ex, "[PendingList] Failed to detect transfer for transaction {Id}", transaction.Id);
            }
        }

        _logger.LogInformation("[PendingList] Transfer detection complete: {Detected} detected, {Matched} matched to accounts",
            detectedCount, matchedCount);

        // --- Layer 2b: TransferPatterns table (learned from user confirmations) ---
        if (_transferPatternRepository is not null)
        {
            // Patterns preloaded by the all-accounts path are reused as given, so one repository
            // query serves every account group; a null list falls back to loading the active
            // patterns here.
            var patterns = (preloadedPatterns ?? (await _transferPatternRepository.GetActiveAsync(ct)).ToList()).ToList();
            if (patterns.Count > 0)
            {
                // Keyed by account id for the counterparty-name lookup; ToDictionary throws if two
                // accounts share an id.
                var accountNameMap = allAccounts.ToDictionary(a => a.Id, a => a.Name);

                // Lookup by account id → patterns for that account.
                var outgoingByKey = patterns
                    .GroupBy(p => p.OutgoingAccountId)
                    .ToDictionary(g => g.Key, g => g.ToList());
                var incomingByKey = patterns
                    .Where(p => !string.IsNullOrWhiteSpace(p.IncomingPayeePattern))
                    .GroupBy(p => p.IncomingAccountId)
                    .ToDictionary(g => g.Key, g => g.ToList());

                // Local helper: pick a single unambiguous pattern from the matches for a
                // normalized payee. Only patterns at the TOP confirmation tier are considered.
                // When several top-tier patterns point at DIFFERENT accounts, we refuse to
                // commit — auto-assigning to whichever came first would silently send the
                // transaction to the wrong account. It is left unassigned so the user can
                // pick the account.
                TransferPattern? SelectUnambiguousPattern(
                    IReadOnlyList<TransferPattern> matches,
                    Func<TransferPattern, AccountId> counterpartySelector,
                    string normalizedPayee,
                    bool isOutgoing)
                {
                    if (matches.Count == 0) return null;
                    // A single match is returned without tier or ambiguity checks, even when it
                    // has been confirmed only once.
                    if (matches.Count == 1) return matches[0];

                    // Filter to the highest confirmation tier present.
                    var topTier = matches.Max(p => p.ConfirmationCount);
                    var topTierMatches = matches.Where(p => p.ConfirmationCount == topTier).ToList();
                    if (topTierMatches.Count == 1)
                        return topTierMatches[0];

                    // Ambiguity check: distinct counterparty accounts within the top tier.
                    // If 1, every top-tier match wants the same account, so any is fine.
                    // (Returns topTierMatches[0] in `matches` order — caller picks
                    // counterparty off the entity.)
                    var distinctCounterparties = topTierMatches
                        .Select(counterpartySelector)
                        .Distinct()
                        .Count();
                    // Zero or one distinct counterparty means every top-tier pattern agrees, so
                    // returning the first is equivalent to returning any.
                    if (distinctCounterparties <= 1)
                        return topTierMatches[0];

                    // Genuine ambiguity — refuse to auto-assign so the user can pick.
                    _logger.LogInformation(
                        "[PendingList] Ambiguous transfer pattern for payee '{Payee}' ({Direction}): {Count} confirmed patterns tied at {Tier} confirmation(s) point at different accounts. Skipping auto-suggestion so the user can disambiguate.",
                        normalizedPayee, isOutgoing ? "outgoing" : "incoming",
                        topTierMatches.Count, topTier);
                    return null;
                }

                for (var i = 0; i < result.Count; i++)
                {
                    var t = result[i];
                    // Rows already marked by keyword detection or already flagged as transfers are
                    // skipped, so a learned pattern never overrides a keyword match made above in
                    // this same call.
                    if (t.IsDetectedTransfer || t.IsTransfer) continue;

                    var normalizedPayee = TransferPattern.NormalizePayee(t.PayeeName ?? string.Empty);
                    // The merchant name is normalized only when it is present and differs from the
                    // payee, so identical text is never matched twice; either name matching a
                    // pattern counts as a hit.
                    var normalizedDisplayName = !string.IsNullOrWhiteSpace(t.MerchantName) && t.MerchantName != t.PayeeName
                        ? TransferPattern.NormalizePayee(t.MerchantName)
                        : null;
                    // A payee that normalizes to blank cannot match any pattern reliably, so the
                    // row is left alone.
                    if (string.IsNullOrWhiteSpace(normalizedPayee)) continue;

                    var txnAccountId = new AccountId(t.AccountId);

                    // Try outgoing match (the account we're viewing is the OUTGOING side —
                    // resolve the counterparty by IncomingAccountId).
                    TransferPattern? bestMatch = null;
                    AccountId counterpartyId = AccountId.Empty;

                    // Outgoing lookup is tried first; the incoming lookup below runs only when it
                    // yields no unambiguous pattern, so an outgoing match always wins over an
                    // incoming one.
                    if (outgoingByKey.TryGetValue(txnAccountId, out var outgoingPatterns))
                    {
                        var outgoingMatches = outgoingPatterns
                            .Where(p => p.MatchesPayee(normalizedPayee) ||
                                        (normalizedDisplayName is not null && p.MatchesPayee(normalizedDisplayName)))
                            .ToList();
                        bestMatch = SelectUnambiguousPattern(
                            outgoingMatches,
                            counterpartySelector: p => p.IncomingAccountId,
                            normalizedPayee,
                            isOutgoing: true);
                        if (bestMatch is not null)
                            counterpartyId = bestMatch.IncomingAccountId;
                    }

                    // Try incoming match (the account we're viewing is the INCOMING side —
                    // resolve the counterparty by OutgoingAccountId).
                    if (bestMatch is null && incomingByKey.TryGetValue(txnAccountId, out var incomingPatterns))
                    {
                        var incomingMatches = incomingPatterns
                            .Where(p => p.MatchesIncomingPayee(normalizedPayee) ||
                                        (normalizedDisplayName is not null && p.MatchesIncomingPayee(normalizedDisplayName)))
                            .ToList();
                        bestMatch = SelectUnambiguousPattern(
                            incomingMatches,
                            counterpartySelector: p => p.OutgoingAccountId,
                            normalizedPayee,
                            isOutgoing: false);
                        if (bestMatch is not null)
                            counterpartyId = bestMatch.OutgoingAccountId;
                    }

                    if (bestMatch is not null)
                    {
                        var linkedName = accountNameMap.TryGetValue(counterpartyId, out var name) ? name : null;
                        // A pattern whose counterparty account is not among the loaded accounts
                        // produces no chip, because the row would have no account name to show.
                        if (linkedName is not null)
                        {
                            result[i] = t with
                            {
                                IsDetectedTransfer = true,
                                DetectedTransferAccountName = linkedName,
                                DetectedTransferAccountId = counterpartyId.Value
                            };

                            _logger.LogDebug("[PendingList] Pattern match: '{Payee}' -> {Account} (confidence: {Count}x confirmed)",
                                t.PayeeName, linkedName, bestMatch.ConfirmationCount);
                        }
                    }
                }
            }
        }

        return result;
    }

    private async Task<IReadOnlyList<PendingTransactionDto>> ApplyTransferDetectionAllAccountsAsync(
        IReadOnlyList<PendingTransactionDto> transactions,
        CancellationToken ct)
    {
        if (_transferDetectionService is null || _accountRepository is null)
            return transactions;

        // Group by account so keyword detection (step 3) runs per account.
        // Transaction matching (step 2) scans ALL accounts to find counterparties.
        var accountGroups = transactions
            .Where(t => t.AccountId != Guid.Empty)
            .GroupBy(t => t.AccountId)
            .ToList();

        if (accountGroups.Count == 0) return transactions;

        _logger.LogInformation("[PendingList] Running transfer detection in All Accounts mode across {GroupCount} accounts", accountGroups.Count);

        // Pre-load active patterns ONCE for the entire batch — calling the repository
        // per-account-group would re-query the database redundantly.
        // If the load fails (e.g. DB down), bubble up to the caller: every account-group
        // would fail anyway, so letting the exception propagate is more honest than
        // silently swallowing it N times.
        List<TransferPattern>? patterns = null;
        if (_transferPatternRepository is not null)
        {
            // Unlike the per-account path, a failure while loading patterns here is not caught and
            // propagates to the caller.
            patterns = (await _transferPatternRepository.GetActiveAsync(ct)).ToList();
        }

        var result = transactions.ToList();
        foreach (var group in accountGroups)
        {
            var groupTxns = group.ToList();
            // Each group is handled as if its account were the one being viewed, and the processed
            // rows are merged back by id.
            var processed = await ApplyTransferDetectionAsync(groupTxns, group.Key, ct, preloadedPatterns: patterns);

            foreach (var processedTx in processed)
            {
                var idx = result.FindIndex(t => t.Id == processedTx.Id);
                if (idx >= 0) result[idx] = processedTx;
            }
        }

        return result;
    }

    /// <summary>
    /// Finds a matching transaction in other accounts (not the current account).
    /// Used for Scenario 2: checking other accounts for a matching transaction.
    /// </summary>
    private async Task<Domain.Transactions.Transaction?> FindMatchingTransferInOtherAccountsAsync(
        PendingTransactionDto pendingTransaction,
        List<Domain.Accounts.Account> allAccounts,
        Domain.Accounts.AccountId currentAccountId,
        CancellationToken ct)
    {
        if (_transactionRepository is null) return null;

        var transactionDate = DateOnly.FromDateTime(pendingTransaction.Date);
        // A transfer shows up with the opposite sign in the other account; for example -250.00
        // here is searched as +250.00 there.
        var inverseAmount = -pendingTransaction.Amount; // Opposite sign for transfer

        // Check all accounts except the current one
        foreach (var account in allAccounts.Where(a => a.Id != currentAccountId))
        {
            try
            {
                var matchingTxn = await _transactionRepository.FindMatchingTransferAsync(
                    account.Id,
                    inverseAmount,
                    transactionDate,
                    dateToleranceDays: 5, // Wider tolerance for cross-account checking
                    ct);

                if (matchingTxn is not null)
                {
                    _logger.LogDebug("[PendingList] Found matching transfer in {Account}: {Amount} on {Date}",
                        account.Name, matchingTxn.Amount.Amount, matchingTxn.Date);
                    return matchingTxn;
                }
            }
            catch (Exception ex)
            {
                // A failing account is logged and skipped so the remaining accounts are still
                // searched.
                _logger.LogWarning(ex, "[PendingList] Error searching for matching transfer in account {AccountId}", account.Id);
            }
        }

        return null;
    }

    /// <summary>
    /// Checks if a detected transfer needs manual review.
    /// A transfer needs review when there are 2+ candidate counterparts from distinct payees.
    /// </summary>
    private async Task<bool> CheckNeedsTransferReviewAsync(
        PendingTransactionDto transaction,
        Guid targetAccountId,
        CancellationToken ct)
    {
        try
        {
            var txnDate = DateOnly.FromDateTime(transaction.Date);
            // The candidate search uses the absolute amount, a seven-day window and excludes the
            // transaction itself, so it is wider than the five-day counterpart search.
            var candidates = await _transactionRepository!.FindTransferMatchCandidatesAsync(
                new AccountId(targetAccountId),
                Math.Abs(transaction.Amount),
                txnDate,
                excludeTransactionId: new TransactionId(transaction.Id),
                dateToleranceDays: 7,
                ct);

            // Exclude transactions already linked to an invoice payment — those are
            // intentional business matches, not ambiguous transfer candidates.
            if (_invoicePaymentRepository is not null && candidates.Count > 0)
            {
                var candidateIds = candidates.Select(c => c.Id).ToList();
                var invoicePayments = await _invoicePaymentRepository.GetByLinkedTransactionIdsAsync(candidateIds, ct);
                var invoiceLinkedIds = invoicePayments
                    .Where(p => p.LinkedTransactionId is not null)
                    .Select(p => p.LinkedTransactionId!.Value)
                    .ToHashSet();

                if (invoiceLinkedIds.Count > 0)
                    candidates = candidates.Where(c => !invoiceLinkedIds.Contains(c.Id.Value)).ToList();
            }

            // Zero or one candidate is unambiguous and needs no review.
            if (candidates.Count <= 1) return false;

            // Check if candidates come from different payees
            var distinctPayees = candidates
                .Select(c => (c.PayeeDisplayName ?? string.Empty).Trim())
                .Where(p => !string.IsNullOrEmpty(p))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Count();

            return distinctPayees > 1;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "[PendingList] Error checking transfer review status for transaction {Id}", transaction.Id);
            // Errors produce false, so a detected transfer is shown without the review flag rather
            // than failing the row.
            return false;
        }
    }

    /// <summary>
    /// Applies Amazon order matching to Amazon transactions.
    /// Checks for matching orders by amount and date range for accurate UI chip rendering.
    /// </summary>
    private async Task<IReadOnlyList<PendingTransactionDto>> ApplyAmazonMatchingAsync(
        IReadOnlyList<PendingTransactionDto> transactions,
        CancellationToken ct)
    {
        if (_amazonOrderRepository is null)
        {
            _logger.LogDebug("[PendingList] AmazonOrderRepository not available, skipping Amazon matching");
            return transactions;
        }

        // Identify Amazon transactions
        var amazonTransactions = transactions.Where(t =>
            _amazonSpec.IsSatisfiedBy(t.PayeeName, t.MerchantName)).ToList();

        if (amazonTransactions.Count == 0)
        {
            _logger.LogDebug("[PendingList] No Amazon transactions found");
            return transactions;
        }

        _logger.LogInformation("[PendingList] Found {Count} Amazon transactions, checking for order matches", amazonTransactions.Count);

        var result = transactions.ToList();
        var matchedCount = 0;

        foreach (var transaction in amazonTransactions)
        {
            try
            {
                var index = result.FindIndex(t => t.Id == transaction.Id);
                if (index < 0) continue;

                // First check if already linked to an order via AmazonOrderId
                if (transaction.AmazonOrderId.HasValue)
                {
                    result[index] = transaction with
                    {
                        IsAmazonTransaction = true,
                        HasAmazonOrderMatch = true
                    };
                    matchedCount++;
                    _logger.LogDebug("[PendingList] Amazon transaction already linked to order: '{Payee}'", transaction.PayeeName);
                    continue;
                }

                // Check for matching orders by amount and date range
                // Look for orders within ±7 days of the transaction date
                var transactionDate = DateOnly.FromDateTime(transaction.Date);
                var startDate = transactionDate.AddDays(-7);
                var endDate = transactionDate.AddDays(7);
                // Orders are fetched for each Amazon transaction separately, over a window of
                // seven days each side, fifteen calendar days in total.
                var candidateOrders = await _amazonOrderRepository.GetByDateRangeAsync(startDate, endDate, ct);

                // Find orders where the amount matches (within 1 cent tolerance for rounding)
                var transactionAmount = Math.Abs(transaction.Amount);
                var matchingOrder = candidateOrders
                    .Where(o => o.CanMatch)
                    .Where(o =>
                    {
                        // Payment amount is used when positive, otherwise the order's grand total.
                        var orderAmount = o.PaymentAmount > 0 ? o.PaymentAmount : o.GrandTotal;
                        // Example: a 49.99 charge matches an order of 50.50, because the
                        // difference 0.51 is under 1.00; the first qualifying order in repository
                        // order is taken.
                        return Math.Abs(orderAmount - transactionAmount) < 1.00m;
                    })
                    .FirstOrDefault();

                var hasMatch = matchingOrder is not null;
                var matchedOrderNumber = matchingOrder?.OrderId;

                // Checkpoint 2: If no direct order match, check via AmazonCharge
                // Deferred Amazon Pay charges don't match order totals directly, but still represent
                // actual Amazon-associated transactions.
                if (!hasMatch && _amazonChargeRepository is not null)
                {
                    var txnAmountForCharge = Math.Abs(transaction.Amount);
                    var chargeCandidates = await _amazonChargeRepository.GetByAmountAndDateRangeWithOrdersAsync(
                        txnAmountForCharge, 0.01m, startDate, endDate, ct);

                    // A charge already matched to a different transaction is passed over; one
                    // matched to this same transaction is still accepted.
                    var matchedCharge = chargeCandidates
                        .Where(c => c.MatchedTransactionId == null || c.MatchedTransactionId.Value == transaction.Id)
                        .FirstOrDefault();

                    if (matchedCharge is not null)
                    {
                        hasMatch = true;
                        // Use first matched order's number for display
                        matchedOrderNumber = matchedCharge.ChargeOrders
                            .Select(co => co.Order?.OrderId)
                            .FirstOrDefault(id => !string.IsNullOrEmpty(id));
                    }
                }

                // Checkpoint 3: Detect Amazon subscription charges that don't need order matches
                AmazonSubscriptionDetection? subscriptionDetection = null;
                // Subscription detection runs only when neither orders nor charges matched, so a
                // matched row never gets subscription fields.
                if (!hasMatch)
                {
                    // Payee and merchant are joined with a space; a null part becomes empty text
                    // in the concatenation.
                    subscriptionDetection = AmazonSubscriptionDetector.Detect(
                        transaction.PayeeName + " " + transaction.MerchantName,
                        transactionAmount);
                }

                result[index] = transaction with
                {
                    IsAmazonTransaction = true,
                    HasAmazonOrderMatch = hasMatch,
                    AmazonOrderNumber = matchedOrderNumber,
                    IsAmazonSubscription = subscriptionDetection is not null,
                    AmazonSubscriptionType = subscriptionDetection?.SubscriptionType,
                    AmazonSuggestedCategoryName = subscriptionDetection?.SuggestedCategoryName
                };

                if (hasMatch)
                {
                    matchedCount++;
                    _logger.LogDebug("[PendingList] Amazon match found: '{Payee}' -> Order {OrderId}",
                        transaction.PayeeName, matchedOrderNumber ?? "(via refund charge)");
                }
                else if (subscriptionDetection is not null)
                {
                    _logger.LogDebug("[PendingList] Amazon subscription detected: '{Payee}' -> {SubType} (no order, expected)",
                        transaction.PayeeName, subscriptionDetection.SubscriptionType);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[PendingList] Failed to check Amazon match for transaction {Id}", transaction.Id);
            }
        }

        _logger.LogInformation("[PendingList] Amazon matching complete: {Matched}/{Total} Amazon transactions matched to orders",
            matchedCount, amazonTransactions.Count);

        return result;
    }

    /// <summary>
    /// Performs bulk accept on multiple transactions.
    /// </summary>
    public async Task<BulkOperationResult> BulkAcceptAsync(IReadOnlyList<Guid> transactionIds, CancellationToken ct = default)
    {
        if (transactionIds.Count == 0)
        {
            // An empty request reports success with nothing processed.
            return new BulkOperationResult { ProcessedCount = 0, Success = true };
        }

        var processedCount = 0;
        var failedCount = 0;
        var errors = new List<string>();

        _logger.LogInformation("Starting bulk accept for {Count} transactions", transactionIds.Count);

        foreach (var transactionId in transactionIds)
        {
            // Cancellation is checked before each item, so commands already sent are kept and the
            // partial counts are returned with WasCancelled set.
            if (ct.IsCancellationRequested)
            {
                _logger.LogInformation("Bulk accept cancelled after {Count} transactions", processedCount);
                return new BulkOperationResult
                {
                    ProcessedCount = processedCount,
                    FailedCount = failedCount,
                    WasCancelled = true,
                    Errors = errors
                };
            }

            try
            {
                var command = new AcceptPendingTransactionCommand(transactionId);
                var result = await _mediator.Send(command, ct);

                // A command that reports failure counts as failed and stops nothing; the loop
                // continues with the next id.
                if (result.Success)
                {
                    processedCount++;
                }
                else
                {
                    failedCount++;
                    errors.Add($"Failed to accept transaction {transactionId}: {result.ErrorMessage}");
                }
            }
            catch (Exception ex)
            {
                failedCount++;
                errors.Add($"Error accepting {transactionId}: {ex.Message}");
                _logger.LogWarning(ex, "Error accepting transaction {Id}", transactionId);
            }
        }

        _logger.LogInformation("Bulk accept complete: {Processed} processed, {Failed} failed", processedCount, failedCount);

        // Success is true only when every id was processed without failure.
        return new BulkOperationResult
        {
            Success = failedCount == 0,
            ProcessedCount = processedCount,
            FailedCount = failedCount,
            Errors = errors
        };
    }

    /// <summary>
    /// Performs bulk exclude on multiple transactions.
    /// </summary>
    public async Task<BulkOperationResult> BulkExcludeAsync(IReadOnlyList<Guid> transactionIds, CancellationToken ct = default)
    {
        if (transactionIds.Count == 0)
        {
            // An empty request reports success with nothing processed.
            return new BulkOperationResult { ProcessedCount = 0, Success = true };
        }

        var processedCount = 0;
        var failedCount = 0;
        var errors = new List<string>();

        _logger.LogInformation("Starting bulk exclude for {Count} transactions", transactionIds.Count);

        foreach (var transactionId in transactionIds)
        {
            // Cancellation is checked before each item, so work already done stays done and
            // partial counts are returned.
            if (ct.IsCancellationRequested)
            {
                _logger.LogInformation("Bulk exclude cancelled after {Count} transactions", processedCount);
                return new BulkOperationResult
                {
                    ProcessedCount = processedCount,
                    FailedCount = failedCount,
                    WasCancelled = true,
                    Errors = errors
                };
            }

            try
            {
                var command = new ExcludePendingTransactionCommand(transactionId);
                var success = await _mediator.Send(command, ct);

                if (success)
                {
                    processedCount++;
                }
                else
                {
                    failedCount++;
                    errors.Add($"Failed to exclude transaction {transactionId}");
                }
            }
            catch (Exception ex)
            {
                failedCount++;
                errors.Add($"Error excluding {transactionId}: {ex.Message}");
                _logger.LogWarning(ex, "Error excluding transaction {Id}", transactionId);
            }
        }

        _logger.LogInformation("Bulk exclude complete: {Processed} processed, {Failed} failed", processedCount, failedCount);

        // Success is true only when no exclusion failed.
        return new BulkOperationResult
        {
            Success = failedCount == 0,
            ProcessedCount = processedCount,
            FailedCount = failedCount,
            Errors = errors
        };
    }

    /// <summary>
    /// Status comparisons are exact and case-sensitive, so any other spelling is counted in none of
    /// the status buckets.
    /// </summary>
    private static TransactionListCounts CalculateCounts(IReadOnlyList<PendingTransactionDto> transactions)
    {
        return new TransactionListCounts
        {
            ForReviewCount = transactions.Count(t => t.Status == "ForReview"),
            ExcludedCount = transactions.Count(t => t.Status == "Excluded"),
            MatchedCount = transactions.Count(t => t.Status == "Matched"),
            SplitCount = transactions.Count(t => t.IsSplit),
            UncategorizedCount = transactions.Count(t =>
                t.Status == "ForReview" &&
                (t.IsSplit
                    ? t.Splits?.Any(s => !s.CategoryId.HasValue) ?? false
                    : !t.AssignedCategoryId.HasValue))
        };
    }
}
