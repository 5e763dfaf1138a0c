/*
 * Matches bank transactions whose payee passes the Amazon specification against Amazon orders,
 * records the matches and has the matching service split each matched transaction into per-item
 * lines with suggested categories. FindMatchesAsync looks up candidates for one transaction, and
 * ApplyMatchAsync applies a chosen match. ProcessBatchAsync first runs a bulk charge match, then
 * handles purchases (negative amounts) and only afterwards the deferred returns through
 * ProcessReturnsAsync. Item categories come from GetCategorySuggestionForItemAsync, which passes
 * each product title to the transaction processor as a pending transaction. Subscriptions are
 * categorized through a MediatR command, and per-item failures are logged and counted so a batch
 * keeps going.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Application.Amazon.Interfaces;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Application.Transactions.Commands.CategorizeTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Banking.Specifications;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Amazon.Coordinators;

/// <summary>
/// Coordinator for Amazon order matching with category suggestions.
/// Handles finding matches, suggesting categories for each item, and batch processing.
/// </summary>
public class AmazonMatchingCoordinator : IAmazonMatchingCoordinator
{
    /// <summary>
    /// The matching service does the order search, match recording and split creation; this class
    /// only orders those calls, picks categories and counts the outcomes.
    /// </summary>
    private readonly IAmazonOrderMatchingService _matchingService;
    private readonly ITransactionProcessorService _processorService;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IMediator _mediator;
    private readonly ILogger<AmazonMatchingCoordinator> _logger;
    
    /// <summary>
    /// A best match needs a score of at least 85 to be applied without review: 85 qualifies, 84
    /// does not. When BestMatch is null, the lifted comparison null &gt;= 85 is false, so the
    /// transaction falls through to the other branches.
    /// </summary>
    private const int AutoMatchThreshold = 85;
    /// <summary>
    /// Default category for Amazon items when no category can be suggested.
    /// </summary>
    private const string DefaultAmazonCategoryName = "Shopping";

    // Domain specification for Amazon transaction detection (DDD primitive)
    private static readonly AmazonTransactionSpecification _amazonSpec = new();

    /// <summary>
    /// Dependencies are only stored here; each public method reads them on every call, and no state
    /// is kept between calls apart from these fields.
    /// </summary>
    public AmazonMatchingCoordinator(
        IAmazonOrderMatchingService matchingService,
        ITransactionProcessorService processorService,
        ICategoryRepository categoryRepository,
        IMediator mediator,
        ILogger<AmazonMatchingCoordinator> logger)
    {
        _matchingService = matchingService;
        _processorService = processorService;
        _categoryRepository = categoryRepository;
        _mediator = mediator;
        _logger = logger;
    }

    /// <summary>
    /// Looks up candidates for a single transaction without recording anything. Errors are turned
    /// into a result instead of being thrown, so callers must check the result rather than catch.
    /// </summary>
    public async Task<AmazonMatchCoordinatorResult> FindMatchesAsync(
        TransactionDto transaction,
        CancellationToken ct = default)
    {
        // A null transaction and a non-Amazon payee both give the same Empty result, so the caller
        // cannot tell the two apart.
        if (transaction == null)
        {
            return AmazonMatchCoordinatorResult.Empty;
        }

        if (!IsAmazonTransaction(transaction))
        {
            return AmazonMatchCoordinatorResult.Empty;
        }

        try
        {
            // The service is given only the transaction id and loads the rest itself.
            var matchResult = await _matchingService.FindMatchingOrdersForTransactionAsync(transaction.Id, ct);
            
            // Check for Ghost Protocol (subscription)
            if (matchResult.IsSubscription)
            {
                // A subscription result deliberately reports no matches and an empty candidate
                // list, passing on only the subscription type and suggested category name.
                return new AmazonMatchCoordinatorResult
                {
                    HasMatches = false,
                    Candidates = Array.Empty<TransactionAmazonMatchCandidate>(),
                    IsSubscription = true,
                    SubscriptionType = matchResult.SubscriptionType,
                    SuggestedCategoryName = matchResult.SuggestedCategoryName
                };
            }

            // A null candidate list is replaced with an empty array, so callers can enumerate
            // Candidates without a null check.
            return new AmazonMatchCoordinatorResult
            {
                HasMatches = matchResult.HasMatches,
                BestMatch = matchResult.BestMatch,
                Candidates = matchResult.Candidates ?? Array.Empty<TransactionAmazonMatchCandidate>()
            };
        }
        catch (Exception ex)
        {
            // The exception is logged here and only its message travels back through WithError.
            _logger.LogWarning(ex, "Failed to find Amazon matches for transaction {TransactionId}", transaction.Id);
            return AmazonMatchCoordinatorResult.WithError(ex.Message);
        }
    }

    /// <summary>
    /// Runs in order: filter to Amazon payees, bulk charge match, one default-category lookup,
    /// purchases, then returns. Progress reports count up to the number of Amazon transactions, so
    /// returns continue from the purchase count. Cancellation stops the loops between transactions,
    /// and the counts gathered so far are still returned.
    /// </summary>
    public async Task<AmazonBatchResult> ProcessBatchAsync(
        IReadOnlyList<TransactionDto> transactions,
        CancellationToken ct = default,
        IProgress<AmazonBatchProgress>? progress = null)
    {
        // Running totals for the batch; the returns pass merges its own totals into these at the
        // end.
        var matchedIds = new List<Guid>();
        var errors = new List<string>();
        var unmatchedCount = 0;
        var splitsCreated = 0;
        var subscriptionsCategorized = 0;
        var returnsProcessed = 0;

        // Non-Amazon transactions are dropped here and appear in neither the matched nor the
        // unmatched count.
        var amazonTransactions = transactions.Where(IsAmazonTransaction).ToList();
        
        if (amazonTransactions.Count == 0)
        {
            // With no Amazon transactions the method returns at once, skipping the bulk match and
            // the category lookup.
            return new AmazonBatchResult
            {
                MatchedCount = 0,
                UnmatchedCount = 0,
                SplitsCreated = 0,
                MatchedTransactionIds = Array.Empty<Guid>(),
                Errors = Array.Empty<string>()
            };
        }

        _logger.LogInformation("[AmazonBatch] Starting batch processing of {Count} Amazon transactions", 
            amazonTransactions.Count);

        // ── Phase 1: Bulk matching — find BankCharges for each order ──
        // This ensures matches are recorded symmetrically on both sides,
        // preventing single-order double-booking when multiple bank txns
        // reference the same Amazon order.
        try
        {
            // The progress report before the bulk match uses Current = 0, since no single
            // transaction is being handled yet.
            progress?.Report(new AmazonBatchProgress
            {
                Current = 0,
                Total = amazonTransactions.Count,
                CurrentPayee = "Running batch charge matching...",
                Message = "Matching Amazon charges to bank transactions..."
            });

            // If the bulk pass fails, the catch below logs it and the per-transaction passes still
            // run.
            var bulkMatched = await _matchingService.AutoMatchUnmatchedOrdersAsync(cancellationToken: ct);
            if (bulkMatched > 0)
            {
                _logger.LogInformation("[AmazonBatch] Bulk charge matching: {Count} orders matched", bulkMatched);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "[AmazonBatch] Bulk charge matching failed, continuing with per-transaction matching");
        }

        // The "Shopping" category is looked up once for the whole batch. If it is missing or the
        // lookup throws, defaultCategoryId stays null and splits are created without a fallback
        // category.
        Guid? defaultCategoryId = null;
        try
        {
            var defaultCategory = await _categoryRepository.GetByNameAsync(DefaultAmazonCategoryName, ct);
            if (defaultCategory != null)
            {
                // The repository returns a domain id wrapper; .Value unwraps it into the Guid the
                // split service takes.
                defaultCategoryId = defaultCategory.Id.Value;
                _logger.LogDebug("[AmazonBatch] Using default category '{Category}' ({Id}) for uncategorized items",
                    DefaultAmazonCategoryName, defaultCategoryId);
            }
            else
            {
                _logger.LogWarning("[AmazonBatch] Default category '{Category}' not found - Amazon splits will be uncategorized", DefaultAmazonCategoryName);
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "[AmazonBatch] Failed to get default category - Amazon splits will be uncategorized");
        }

        // ── Return Pipe: Separate purchases from returns/refunds ──
        // Process all purchases first, then process returns. This prevents returns
        // from interfering with purchase order availability during matching.
        var deferredReturns = new List<TransactionDto>();
        // Zero amounts count as returns because the test is Amount >= 0. For example, -42.99 is a
        // purchase, while 15.00 and 0.00 are deferred.
        var purchases = new List<TransactionDto>();

        foreach (var t in amazonTransactions)
        {
            if (t.Amount >= 0)
            {
                deferredReturns.Add(t);
            }
            else
            {
                purchases.Add(t);
            }
        }

        if (deferredReturns.Count > 0)
        {
            _logger.LogInformation(
                "[AmazonBatch] Separated {PurchaseCount} purchases and {ReturnCount} returns — returns deferred to second pass",
                purchases.Count, deferredReturns.Count);
        }

        // ── Pass 1: Process purchases only (negative amounts) ──
        var processed = 0;
        // The total covers purchases and returns together, so progress reaches Total only after
        // the returns pass.
        var totalToProcess = amazonTransactions.Count;

        // Purchases are handled one at a time and awaited in sequence, so each match is recorded
        // before the next transaction searches for orders.
        foreach (var transaction in purchases)
        {
            // Cancellation is checked before each transaction. A cancel here also skips the
            // returns pass, which tests the same token.
            if (ct.IsCancellationRequested)
            {
                _logger.LogInformation("[AmazonBatch] Cancelled after processing {Count} transactions", processed);
                break;
            }

            // The counter rises before the report, so the first purchase shows as 1 of Total.
            processed++;
            // A null display name is shown as "Amazon" in progress messages, logs and error texts.
            var payee = transaction.PayeeDisplayName ?? "Amazon";

            progress?.Report(new AmazonBatchProgress
            {
                Current = processed,
                Total = totalToProcess,
                CurrentPayee = payee,
                Message = $"Finding Amazon match for {payee}..."
            });

            try
            {
                // The match is searched again per transaction, so orders the bulk pass already
                // claimed are judged by the service's current state.
                var matchResult = await _matchingService.FindMatchingOrdersForTransactionAsync(transaction.Id, ct);

                // The branches are tried in order: a high-confidence order match wins over a
                // subscription result, and anything else counts as unmatched.
                if (matchResult.BestMatch?.Score >= AutoMatchThreshold)
                {
                    var order = matchResult.BestMatch;
                    // The items to split come from the first entry in Candidates. If the list were
                    // empty, First() would throw and the catch below would record an error and an
                    // unmatched count.
                    var orderItems = matchResult.Candidates.First().Items;
                    
                    _logger.LogInformation("[AmazonBatch] High-confidence match for '{Payee}': Order {OrderNum}, Score={Score}",
                        payee, order.AmazonOrderNumber, order.Score);

                    // Suggest categories for each item
                    var itemCategories = new Dictionary<Guid, Guid>();
                    // Items are categorized one after another. Items with no suggested category
                    // stay out of the map and are left to the default category passed to the split
                    // call.
                    foreach (var orderItem in orderItems)
                    {
                        var suggestion = await GetCategorySuggestionForItemAsync(
                            orderItem.ProductTitle,
                            transaction.AccountId,
                            transaction.Date,
                            ct);
                        
                        // A failed suggestion comes back as TransactionSuggestion.Empty, whose
                        // null category id simply skips the item.
                        if (suggestion.SuggestedCategoryId != null)
                        {
                            itemCategories[orderItem.ItemId] = suggestion.SuggestedCategoryId.Value;
                        }
                    }

                    // Apply the match
                    await _matchingService.RecordMatchAsync(
                        order.OrderId,
                        transaction.Id,
                        order.Score,
                        "Auto-matched via Amazon Batch Processing", ct);
                    // The same default id fills both category slots. In ApplyMatchAsync the third
                    // argument carries the shipping category, so shipping also falls back to
                    // "Shopping" here.
                    await _matchingService.CreateSplitTransactionAsync(
                        order.OrderId, itemCategories, defaultCategoryId, defaultCategoryId, cancellationToken: ct);

                    // The match is recorded before the split is created, so a failure in the split
                    // call still leaves the match recorded while the catch counts the transaction
                    // as unmatched.
                    matchedIds.Add(transaction.Id);
                    // The split count adds the number of order items, not a count reported by the
                    // split service.
                    splitsCreated += orderItems.Count;
                    
                    _logger.LogInformation("[AmazonBatch] Created {SplitCount} splits for '{Payee}'",
                        orderItems.Count, payee);
                }
                else if (matchResult.IsSubscription && !string.IsNullOrEmpty(matchResult.SuggestedCategoryName))
                {
                    // Ghost Protocol: Auto-categorize subscriptions
                    var categorized = await TryCategorizeSubscriptionAsync(
                        transaction.Id,
                        matchResult.SubscriptionType,
                        matchResult.SuggestedCategoryName,
                        ct);
                    
                    // A subscription counts as matched only if the category exists and the command
                    // succeeded; otherwise it is unmatched, with no entry in errors.
                    if (categorized)
                    {
                        subscriptionsCategorized++;
                        // Categorized subscriptions are added to matchedIds, so MatchedCount
                        // includes them as well as SubscriptionsCategorized.
                        matchedIds.Add(transaction.Id);
                        _logger.LogInformation("[AmazonBatch] Ghost Protocol: '{Payee}' categorized as '{SubType}'",
                            payee, matchResult.SubscriptionType);
                    }
                    else
                    {
                        // A subscription whose category could not be applied is counted like any
                        // other unmatched transaction.
                        unmatchedCount++;
                    }
                }
                else
                {
                    // Low-confidence and no-match cases both only raise the unmatched count; the
                    // two log messages are the only difference.
                    unmatchedCount++;
                    
                    if (matchResult.HasMatches)
                    {
                        _logger.LogDebug("[AmazonBatch] Low confidence match for '{Payee}': Best score {Score} < {Threshold}",
                            payee, matchResult.BestMatch?.Score ?? 0, AutoMatchThreshold);
                    }
                    else
                    {
                        _logger.LogDebug("[AmazonBatch] No matches found for '{Payee}'", payee);
                    }
                }
            }
            catch (Exception ex)
            {
                // One transaction's failure is logged, added to errors and counted as unmatched,
                // and the loop moves on to the next transaction.
                _logger.LogWarning(ex, "[AmazonBatch] Failed to process '{Payee}'", payee);
                errors.Add($"Failed to process {payee}: {ex.Message}");
                unmatchedCount++;
            }
        }

        // ── Pass 2: Process deferred returns with return-specific matching ──
        if (deferredReturns.Count > 0 && !ct.IsCancellationRequested)
        {
            // Reached only when returns exist and no cancellation was seen after the purchase
            // pass.
            _logger.LogInformation("[AmazonBatch] ── Return Pipe: Processing {Count} deferred return transactions ──",
                deferredReturns.Count);

            // The returns pass returns its totals as a tuple instead of changing the batch's
            // lists, and they are merged below.
            var (returnMatched, returnSplits, returnUnmatched, returnsProc, returnErrors) =
                await ProcessReturnsAsync(deferredReturns, defaultCategoryId, processed, totalToProcess,
                    ct, progress);

            matchedIds.AddRange(returnMatched);
            splitsCreated += returnSplits;
            unmatchedCount += returnUnmatched;
            // This is an assignment, not an addition, because this is the only place
            // ReturnsProcessed is set.
            returnsProcessed = returnsProc;
            errors.AddRange(returnErrors);
        }

        _logger.LogInformation(
            "[AmazonBatch] Complete: {Matched} matched, {Returns} returns processed, {Subscriptions} subscriptions categorized, {Unmatched} unmatched, {Splits} splits created",
            matchedIds.Count, returnsProcessed, subscriptionsCategorized, unmatchedCount, splitsCreated);

        return new AmazonBatchResult
        {
            MatchedCount = matchedIds.Count,
            UnmatchedCount = unmatchedCount,
            SubscriptionsCategorized = subscriptionsCategorized,
            SplitsCreated = splitsCreated,
            ReturnsProcessed = returnsProcessed,
            MatchedTransactionIds = matchedIds,
            Errors = errors
        };
    }

    /// <summary>
    /// Processes deferred return/refund transactions using the Return Matching Pipeline.
    /// Uses direct order search by OrderNumber, then falls back to general matching.
    /// </summary>
    private async Task<(List<Guid> MatchedIds, int SplitsCreated, int UnmatchedCount, int ReturnsProcessed, List<string> Errors)> ProcessReturnsAsync(
        List<TransactionDto> returns,
        Guid? defaultCategoryId,
        int processedSoFar,
        int totalToProcess,
        CancellationToken ct,
        IProgress<AmazonBatchProgress>? progress)
    {
        // Separate totals for the returns pass, handed back to ProcessBatchAsync as one tuple.
        var matchedIds = new List<Guid>();
        var errors = new List<string>();
        var unmatchedCount = 0;
        var splitsCreated = 0;
        var returnsProcessed = 0;

        foreach (var transaction in returns)
        {
            // Unlike the purchase loop, a cancel here breaks without logging.
            if (ct.IsCancellationRequested) break;

            // Both counters rise before matching, so ReturnsProcessed counts every return
            // attempted, matched or not.
            processedSoFar++;
            returnsProcessed++;
            var payee = transaction.PayeeDisplayName ?? "Amazon";

            // The C format renders the amount as currency in the current culture, for example
            // +15.00 shown as a signed currency value.
            progress?.Report(new AmazonBatchProgress
            {
                Current = processedSoFar,
                Total = totalToProcess,
                CurrentPayee = payee,
                Message = $"[Return] Processing refund: {payee} (+{transaction.Amount:C})..."
            });

            try
            {
                // Returns use the same finder as purchases; the result marks whether the best
                // match is a refund against a specific charge.
                var matchResult = await _matchingService.FindMatchingOrdersForTransactionAsync(transaction.Id, ct);

                // A refund-charge match is tested before the score threshold, so it is applied
                // whatever its score, provided a ChargeId is present.
                if (matchResult.BestMatch != null && matchResult.BestMatch.IsRefundMatch
                    && matchResult.BestMatch.ChargeId.HasValue)
                {
                    // ── Refund Charge Match: Credit from a specific BankCharge ──
                    // This non-destructively records which specific charge this refund
                    // offsets, leaving sibling charges free for other refunds.
                    var refundOrder = matchResult.BestMatch;
                    // Here the items come from BestMatch itself, not from the first candidate as
                    // in the standard branch.
                    var refundItems = refundOrder.Items;
                    _logger.LogInformation(
                        "[AmazonBatch:Return] Refund charge match for '{Payee}' (+{Amount:C}): Order {OrderNum}, Score={Score}",
                        payee, transaction.Amount, refundOrder.AmazonOrderNumber, refundOrder.Score);

                    // Returns share SuggestItemCategoriesAsync rather than the inline loop the
                    // purchase pass uses.
                    var itemCategories = await SuggestItemCategoriesAsync(refundItems, transaction, ct);

                    // The refund is recorded against the charge instead of the whole order, which
                    // is why ChargeId was required above.
                    await _matchingService.RecordChargeMatchAsync(
                        refundOrder.ChargeId!.Value, transaction.Id, refundOrder.Score, ct);

                    // Each item's line total becomes its split amount. A duplicate ItemId would
                    // make ToDictionary throw, and the catch would count the return as failed.
                    var returnItemAmounts = refundItems.ToDictionary(i => i.ItemId, i => i.LineTotal);
                    // The override targets this bank transaction, and preserveOrderState asks the
                    // service to leave the order's own state as it is for a refund.
                    await _matchingService.CreateSplitTransactionAsync(
                        refundOrder.OrderId,
                        itemCategories,
                        defaultCategoryId,
                        defaultCategoryId,
                        returnItemAmounts,
                        ct,
                        transactionIdOverride: transaction.Id,
                        preserveOrderState: true);

                    matchedIds.Add(transaction.Id);
                    // As in the purchase pass, the split count is the number of items passed in.
                    splitsCreated += refundItems.Count;
                    _logger.LogInformation(
                        "[AmazonBatch:Return] Created {SplitCount} refund splits for '{Payee}' (+{Amount:C})",
                        refundItems.Count, payee, transaction.Amount);
                }
                else if (matchResult.BestMatch?.Score >= AutoMatchThreshold)
                {
                    // ── Standard High-Confidence Match ──
                    var order = matchResult.BestMatch;
                    // Without a refund-charge link, a return scoring 85 or more is matched like a
                    // purchase: first candidate's items and an order-level match.
                    var orderItems = matchResult.Candidates.First().Items;
                    _logger.LogInformation(
                        "[AmazonBatch:Return] Matched return '{Payee}' (+{Amount:C}): Order {OrderNum}, Score={Score}",
                        payee, transaction.Amount, order.AmazonOrderNumber, order.Score);

                    // Item categories are suggested from the order's product titles, dated by the
                    // return transaction.
                    var itemCategories = await SuggestItemCategoriesAsync(orderItems, transaction, ct);

                    await _matchingService.RecordMatchAsync(
                        order.OrderId,
                        transaction.Id,
                        order.Score,
                        "Auto-matched return via Amazon Batch Processing (Return Pipe)", ct);
                    // This call passes no item amounts, override or preserve flag, so the split
                    // uses the service's defaults just as the purchase pass does.
                    await _matchingService.CreateSplitTransactionAsync(
                        order.OrderId, itemCategories, defaultCategoryId, defaultCategoryId, cancellationToken: ct);

                    matchedIds.Add(transaction.Id);
                    splitsCreated += orderItems.Count;
                    _logger.LogInformation(
                        "[AmazonBatch:Return] Created {SplitCount} return splits for '{Payee}' (+{Amount:C})",
                        orderItems.Count, payee, transaction.Amount);
                }
                else
                {
                    // ── Return Pipe: No match found — leave uncategorized ──
                    unmatchedCount++;
                    // Unmatched returns are logged at Information level, while unmatched purchases
                    // only log at Debug.
                    _logger.LogInformation(
                        "[AmazonBatch:Return] No high-confidence match for return '{Payee}' (+{Amount:C}), best score={Score}",
                        payee, transaction.Amount, matchResult.BestMatch?.Score ?? 0);
                }
            }
            catch (Exception ex)
            {
                // One failed return is logged with its amount, added to errors and counted as
                // unmatched, and the loop continues.
                _logger.LogWarning(ex, "[AmazonBatch:Return] Failed to process return '{Payee}' (+{Amount:C})",
                    payee, transaction.Amount);
                errors.Add($"Return failed: {payee} (+{transaction.Amount:C}): {ex.Message}");
                unmatchedCount++;
            }
        }

        // The summary here covers only the returns; ProcessBatchAsync logs the batch totals
        // afterwards.
        _logger.LogInformation(
            "[AmazonBatch:Return] Return pipe complete: {Matched} matched, {Unmatched} unmatched, {Splits} splits created",
            matchedIds.Count, unmatchedCount, splitsCreated);

        return (matchedIds, splitsCreated, unmatchedCount, returnsProcessed, errors);
    }

    /// <summary>
    /// Suggests categories for each matched order item using the transaction processor pipeline.
    /// </summary>
    private async Task<Dictionary<Guid, Guid>> SuggestItemCategoriesAsync(
        IReadOnlyList<TransactionAmazonMatchItem> orderItems,
        TransactionDto transaction,
        CancellationToken ct)
    {
        // Maps item id to suggested category id. Items without a suggestion are left out, and a
        // repeated ItemId keeps the last suggestion.
        var itemCategories = new Dictionary<Guid, Guid>();
        foreach (var orderItem in orderItems)
        {
            // Each call catches its own exceptions and returns Empty, so one item's failure does
            // not stop the others.
            var suggestion = await GetCategorySuggestionForItemAsync(
                orderItem.ProductTitle,
                transaction.AccountId,
                transaction.Date,
                ct);

            if (suggestion.SuggestedCategoryId != null)
            {
                itemCategories[orderItem.ItemId] = suggestion.SuggestedCategoryId.Value;
            }
        }
        // An empty map is returned when there are no items or nothing was categorized.
        return itemCategories;
    }

    /// <summary>
    /// Wraps a product title in a throwaway pending transaction so the normal categorization
    /// pipeline can suggest a category for it. A blank title or any failure gives
    /// TransactionSuggestion.Empty instead of an exception.
    /// </summary>
    public async Task<TransactionSuggestion> GetCategorySuggestionForItemAsync(
        string itemDescription,
        Guid accountId,
        DateOnly transactionDate,
        CancellationToken ct = default)
    {
        // Null, empty and whitespace-only titles are not sent to the processor.
        if (string.IsNullOrWhiteSpace(itemDescription))
        {
            return TransactionSuggestion.Empty;
        }

        try
        {
            // Strip Amazon boilerplate prefixes before categorization
            var cleanedDescription = CleanAmazonDescription(itemDescription);

            // The pending transaction gets a fresh id and is dated at midnight of the transaction
            // date. The cleaned title fills both payee and merchant, so providers keyed on either
            // field see it.
            var pendingTxn = new PendingTransactionDto
            {
                Id = Guid.NewGuid(),
                AccountId = accountId,
                Date = transactionDate.ToDateTime(TimeOnly.MinValue),
                Amount = -1, // Dummy amount, not used for categorization
                PayeeName = cleanedDescription,
                MerchantName = cleanedDescription,
                Status = "ForReview"
            };

            // The processor only reads this transaction to produce a suggestion.
            var suggestion = await _processorService.GetSuggestionAsync(pendingTxn, ct);
            
            // Titles longer than 50 characters are cut for the log: a 60-character title logs as
            // its first 50 characters followed by "...".
            _logger.LogDebug(
                "[AmazonItem] Categorized '{Item}' as '{Category}' ({Confidence:P0}) via {Provider}",
                cleanedDescription.Length > 50 ? cleanedDescription[..50] + "..." : cleanedDescription,
                suggestion.SuggestedCategoryName ?? "(none)",
                suggestion.Confidence,
                suggestion.ProviderName ?? "Unknown");

            return suggestion;
        }
        catch (Exception ex)
        {
            // The raw title is logged here, since the failure may have happened while cleaning it.
            _logger.LogWarning(ex, "Failed to get category suggestion for Amazon item '{Item}'", itemDescription);
            return TransactionSuggestion.Empty;
        }
    }

    /// <summary>
    /// Applies a match the caller has chosen. It returns true on success and never returns false:
    /// every failure comes out as InvalidOperationException carrying the original exception as
    /// InnerException.
    /// </summary>
    public async Task<bool> ApplyMatchAsync(
        Guid orderId,
        Guid transactionId,
        int confidence,
        IReadOnlyDictionary<Guid, Guid> itemCategories,
        Guid? shippingCategoryId,
        IReadOnlyDictionary<Guid, decimal>? filteredItemAmounts = null,
        CancellationToken ct = default,
        bool isRefundMatch = false,
        Guid? chargeId = null)
    {
        try
        {
            // Get default category for uncategorized items
            Guid? defaultCategoryId = null;
            // The default-category lookup is inside its own try, so a failed lookup leaves
            // defaultCategoryId null and the match still goes ahead.
            try
            {
                var defaultCategory = await _categoryRepository.GetByNameAsync(DefaultAmazonCategoryName, ct);
                if (defaultCategory != null)
                {
                    defaultCategoryId = defaultCategory.Id.Value;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to get default category for Amazon match");
            }

            // Record the match — use charge-aware method for refund exclusion
            if (isRefundMatch && chargeId.HasValue)
            {
                await _matchingService.RecordChargeMatchAsync(chargeId.Value, transactionId, confidence, ct);
            }
            else
            {
                await _matchingService.RecordMatchAsync(orderId, transactionId, confidence, "Applied via Amazon Matching Coordinator", ct);
            }

            // An explicit shipping category wins, otherwise "Shopping" is used. The transaction
            // override and preserveOrderState are set only for refunds, and filteredItemAmounts
            // passes straight through, null included.
            await _matchingService.CreateSplitTransactionAsync(
                orderId, itemCategories, shippingCategoryId ?? defaultCategoryId, defaultCategoryId,
                filteredItemAmounts, ct,
                transactionIdOverride: isRefundMatch ? transactionId : null,
                preserveOrderState: isRefundMatch);

            // filtered is logged as true only for a non-null map with entries, because null > 0 is
            // false.
            _logger.LogInformation(
                "Applied Amazon match: Order {OrderId} -> Transaction {TransactionId} (filtered={IsFiltered}, refund={IsRefund})",
                orderId, transactionId, filteredItemAmounts?.Count > 0, isRefundMatch);

            return true;
        }
        catch (Exception ex)
        {
            // The wrapper names the order and transaction, so callers see which pair failed.
            throw new InvalidOperationException(
                $"Failed to apply Amazon match: Order {orderId} -> Transaction {transactionId}", ex);
        }
    }

    /// <summary>
    /// Tests the bank's original payee name first and falls back to the display name. When both are
    /// null an empty string goes to the specification.
    /// </summary>
    private static bool IsAmazonTransaction(TransactionDto transaction)
    {
        var payee = transaction.PayeeOriginalName ?? transaction.PayeeDisplayName ?? string.Empty;
        // The specification is static and holds no state of its own, so one instance serves every
        // call.
        return _amazonSpec.IsSatisfiedBy(payee);
    }

    /// <summary>
    /// Attempts to categorize a subscription transaction using the Ghost Protocol.
    /// </summary>
    private async Task<bool> TryCategorizeSubscriptionAsync(
        Guid transactionId,
        string? subscriptionType,
        string suggestedCategoryName,
        CancellationToken ct)
    {
        // Returns false instead of throwing when the category is missing or the command fails, so
        // the batch counts the subscription as unmatched.
        try
        {
            // Look up the category by name
            var category = await _categoryRepository.GetByNameAsync(suggestedCategoryName, ct);
            // The category is looked up by the exact name the matcher suggested, and no fallback
            // is tried.
            if (category == null)
            {
                _logger.LogWarning("[GhostProtocol] Category '{Category}' not found for subscription '{Type}'", 
                    suggestedCategoryName, subscriptionType);
                return false;
            }

            // Apply the category via MediatR command
            await _mediator.Send(new CategorizeTransactionCommand(
                transactionId,
                category.Id.Value,
                Domain.Transactions.BusinessType.Personal,
                null), ct);

            // The command was sent with the Personal business type; a success is only logged at
            // Debug, and the batch logs it again at Information.
            _logger.LogDebug("[GhostProtocol] Categorized transaction {TxnId} as '{Category}' (subscription: {Type})",
                transactionId, suggestedCategoryName, subscriptionType);
            
            return true;
        }
        catch (Exception ex)
        {
            // Any exception from the lookup or the command ends up here and is reported as false.
            _logger.LogWarning(ex, "[GhostProtocol] Failed to categorize subscription '{Type}' for transaction {TxnId}", 
                subscriptionType, transactionId);
            return false;
        }
    }

    /// <summary>
    /// Cleans an Amazon item description by stripping known boilerplate prefixes.
    /// Delegates to domain: AmazonItemDescriptionCleaner.Clean().
    /// </summary>
    private static string CleanAmazonDescription(string description)
    {
        // Titles whose cleaned form is shorter than 5 characters keep the original text; for
        // example, a cleaned result "Pen" (3 characters) is discarded for the full title.
        var cleaned = AmazonItemDescriptionCleaner.Clean(description);
        
        // Use original if cleaning yields something too short
        return cleaned.Length >= 5 ? cleaned : description;
    }
}
