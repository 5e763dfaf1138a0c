/*
 * Links bank transactions to imported Amazon orders and charges, ranks the candidates, and writes
 * confirmed links and item splits through repositories and a shared unit of work. Starting from a
 * transaction, FindMatchingOrdersForTransactionAsync checks description regexes and then tries, in
 * order, a three-level waterfall (charge, order total, line item), payment-reference lookups,
 * amount-and-date scoring of orders, and subscription detection. Starting from an order,
 * FindMatchesAsync scores transactions around its ship date. AutoMatchUnmatchedOrdersAsync runs
 * charge-centric linking before order-centric linking. Repository updates only persist when
 * _unitOfWork.SaveChangesAsync runs.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Application.Amazon.Interfaces;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Settings;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Amazon;
using RenlaRa.Domain.Banking.Specifications;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Amazon.Services;

/// <summary>
/// Matches bank transactions to Amazon orders using date and amount.
/// </summary>
/// <remarks>
/// Amazon matching uses:
/// - Transaction description patterns (AMAZON MKTP, AMZN, etc.)
/// - Amount match (exact or with small tolerance)
/// - Date proximity (within tolerance days)
/// </remarks>
public partial class AmazonOrderMatchingService : IAmazonOrderMatchingService
{
    /// <summary>
    /// Built once from the generated pattern. Only ExtractAccountLast4 uses it, as the fallback
    /// when an account number gives no usable last four digits.
    /// </summary>
    private static readonly Regex AccountNameLast4Regex = AccountNameLast4Pattern();
    /// <summary>
    /// The repositories are read here, or their entities are marked for update. Nothing becomes
    /// durable until _unitOfWork.SaveChangesAsync runs, so the methods that change several entities
    /// save once at their end.
    /// </summary>
    private readonly IAmazonOrderRepository        _orderRepository;
    private readonly IAmazonChargeRepository        _chargeRepository;
    private readonly ITransactionRepository      _transactionRepository;
    private readonly IAccountRepository          _accountRepository;
    private readonly IUnitOfWork                 _unitOfWork;
    private readonly ILogger<AmazonOrderMatchingService> _logger;
    /// <summary>
    /// Read once in the constructor. DateToleranceDays, MinimumMatchScore, AutoMatchThreshold,
    /// ExcludeAWS and ExcludePrimeSubscription shape the matching paths below.
    /// </summary>
    private readonly AmazonSettings              _settings;

    /// <summary>
    /// Amazon description patterns for matching.
    /// </summary>
    private static readonly Regex[] AmazonPatterns =
    [
        AmazonPrimeRegex(),              // AMAZON PRIME (subscription charges)
        B2BPrimeRegex(),                 // B2B PRIME ROYALTY (Amazon for Business)
        AmazonMktpRegex(),               // AMZN MKTP US (marketplace)
        AmazonDigitalRegex(),            // AMZN DIGITAL (Prime Video, Music)
        AmazonComRegex(),                // AMAZON.COM, AMAZON COM
        AmazonPrimeVideoRegex(),         // AMAZON PRIME VIDEO
        AmazonKindleRegex(),             // AMAZON KINDLE
        AmazonAudibleRegex(),            // AMAZON AUDIBLE
        AmazonMusicRegex(),              // AMAZON MUSIC
        AmazonGenericRegex()             // Generic AMAZON
    ];

    /// <summary>
    /// Only used to exclude, never to score. FindMatchesAsync tests it against the payee alone, and
    /// FindMatchingOrdersForTransactionAsync against payee plus memo, in both cases only when
    /// ExcludeAWS is set.
    /// </summary>
    private static readonly Regex AwsPattern = AwsRegex();

    /// <summary>
    /// Payment Reference ID extraction patterns.
    /// These capture the unique alphanumeric ID that Amazon appends after the merchant prefix.
    /// Example: "AMZN MKTP US*E34UX41H0" → captures "E34UX41H0"
    /// </summary>
    private static readonly Regex[] PaymentRefIdPatterns =
    [
        PaymentRefIdMktpRegex(),            // AMZN MKTP US*PAYMENTID
        PaymentRefIdAmazonComRegex(),        // AMAZON.COM*PAYMENTID
        PaymentRefIdAmznRegex(),             // AMZN *PAYMENTID (without MKTP)
        PaymentRefIdPrimeRegex()             // AMAZON PRIME*PAYMENTID
    ];

    /// <summary>
    /// Every dependency except the options is required and throws ArgumentNullException when null.
    /// A missing options object or value falls back to a fresh AmazonSettings, so the service still
    /// runs with default values.
    /// </summary>
    public AmazonOrderMatchingService(
        IAmazonOrderRepository orderRepository,
        IAmazonChargeRepository chargeRepository,
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork,
        ILogger<AmazonOrderMatchingService> logger,
        IOptions<AmazonSettings> settings)
    {
        _orderRepository = orderRepository ?? throw new ArgumentNullException(nameof(orderRepository));
        _chargeRepository = chargeRepository ?? throw new ArgumentNullException(nameof(chargeRepository));
        _transactionRepository = transactionRepository ?? throw new ArgumentNullException(nameof(transactionRepository));
        _accountRepository = accountRepository ?? throw new ArgumentNullException(nameof(accountRepository));
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // With the AmazonSettings defaults, the service uses a 7-day window, a minimum score of 50
        // and an auto-match threshold of 70.
        _settings = settings?.Value ?? new AmazonSettings();
    }

    /// <inheritdoc />
    public async Task<AmazonOrderMatchResult> FindMatchesAsync(
        Guid orderId,
        CancellationToken cancellationToken = default)
    {
        // Order-to-transaction search: loads the order, takes every active transaction within
        // DateToleranceDays of its ship date, and drops excluded payees. It scores the rest with
        // CalculateMatchScore and returns those at or above MinimumMatchScore, best first.
        // AutoMatchUnmatchedOrdersAsync reads the MatchFound, BestMatch, Candidates and
        // NoMatchReason fields filled here.
        var order = await _orderRepository.GetByIdWithItemsAsync(
            new AmazonOrderId(orderId), cancellationToken);

        if (order is null)
        {
            // A missing order is reported in the result rather than thrown, unlike
            // RecordMatchAsync and the other methods that change data.
            return new AmazonOrderMatchResult { MatchFound = false, NoMatchReason = "Order not found." };
        }

        // Find transactions in the date range
        var dateTolerance = _settings.DateToleranceDays;
        // The window is symmetric around the ship date. With the default 7 days, an order shipped
        // on the 10th is compared with transactions dated the 3rd through the 17th.
        var startDate = order.ShipDate.AddDays(-dateTolerance);
        var endDate = order.ShipDate.AddDays(dateTolerance);

        // The list is built once, so the count check and the scoring loop share the same set of
        // transactions.
        var transactions = (await _transactionRepository.GetByDateRangeAsync(startDate, endDate, activeOnly: true, cancellationToken)).ToList();

        if (transactions.Count == 0)
        {
            return new AmazonOrderMatchResult { MatchFound = false, NoMatchReason = "No transactions found in the date range." };
        }

        // Score all transactions
        var candidates = new List<AmazonOrderMatchCandidateDto>();

        foreach (var txn in transactions)
        {
            // Pattern checks use the original bank payee first and upper-case it. The candidate's
            // PayeeName below prefers the display name, so the two can show different text.
            var payee = (txn.PayeeOriginalName ?? txn.PayeeDisplayName ?? "").ToUpperInvariant();

            // Skip AWS — it's a business transaction, not an Amazon.com order
            if (_settings.ExcludeAWS && AwsPattern.IsMatch(payee))
                continue;

            // Skip Prime subscription charges
            if (_settings.ExcludePrimeSubscription && AmazonPrimeRegex().IsMatch(payee))
                continue;

            // Scores are clamped to 0 to 100. Penalties for existing splits or an existing order
            // link can push an otherwise strong transaction below the threshold.
            var (score, reasons, warnings) = CalculateMatchScore(order, txn);

            // Transactions below MinimumMatchScore are dropped without a reason. A non-empty
            // window can therefore still end with "No matching transactions found."
            if (score >= _settings.MinimumMatchScore)
            {
                // AccountName is always the literal "Unknown" here. Amount is the absolute value,
                // so debits and credits look alike in the candidate list.
                candidates.Add(new AmazonOrderMatchCandidateDto
                {
                    TransactionId = txn.Id.Value,
                    TransactionDate = txn.Date,
                    Amount = Math.Abs(txn.Amount.Amount),
                    PayeeName = txn.PayeeDisplayName ?? txn.PayeeOriginalName ?? "",
                    AccountName = "Unknown",
                    Score = score,
                    MatchReasons = reasons,
                    Warnings = warnings
                });
            }
        }

        // Sort by score descending
        candidates = candidates.OrderByDescending(c => c.Score).ToList();

        // OrderByDescending is a stable sort, so equal scores keep the repository's transaction
        // order, and BestMatch is the first of them.
        return new AmazonOrderMatchResult
        {
            MatchFound = candidates.Count > 0,
            BestMatch = candidates.FirstOrDefault(),
            Candidates = candidates,
            NoMatchReason = candidates.Count == 0 ? "No matching transactions found." : null
        };
    }

    /// <summary>
    /// Extracts a unique Payment Reference ID from Amazon's charge description.
    /// Returns null if no reference ID is found.
    /// </summary>
    private string? ExtractPaymentReferenceId(string description)
    {
        // Tries the four reference patterns in array order and returns the first captured ID of at
        // least five characters. A shorter capture does not end the search: a capture of "AB12" is
        // skipped and the next pattern gets its turn. If no pattern yields five or more
        // characters, the result is null.
        foreach (var pattern in PaymentRefIdPatterns)
        {
            var match = pattern.Match(description);
            // Every pattern in the array has exactly one capture group, so Groups.Count is 2
            // whenever Success is true.
            if (match.Success && match.Groups.Count > 1)
            {
                var refId = match.Groups[1].Value;
                // Minimum length check — avoid matching truncated payee-inherited content
                if (!string.IsNullOrEmpty(refId) && refId.Length >= 5)
                {
                    return refId;
                }
            }
        }

        return null;
    }

    /// <inheritdoc />
    public async Task<TransactionAmazonMatchResult> FindMatchingOrdersForTransactionAsync(
        Guid transactionId,
        CancellationToken cancellationToken = default)
    {
        // Transaction-to-order search. Each stage returns as soon as it produces a result, so
        // later stages run only when earlier ones found nothing. The stages are the Amazon pattern
        // gate, the AWS exclusion, the waterfall, payment-reference lookups against charges and
        // then orders, amount-and-date scoring of orders, and subscription detection. Apart from
        // the stale-match cleanup below, it only reads data.
        var transaction = await _transactionRepository.GetByIdAsync(new TransactionId(transactionId), cancellationToken);
        if (transaction is null)
        {
            _logger.LogWarning("Transaction {TransactionId} not found for Amazon matching", transactionId);
            // A missing transaction yields an empty no-match result rather than an exception.
            return new TransactionAmazonMatchResult { HasMatches = false };
        }

        // Amounts are compared as absolute values in the legacy stages below, so the sign of the
        // bank amount plays no part there.
        var txnAmount = Math.Abs(transaction.Amount.Amount);
        var payee = (transaction.PayeeOriginalName ?? transaction.PayeeDisplayName ?? "").ToUpperInvariant();
        var memo = (transaction.Memo ?? "").ToUpperInvariant();
        var txnDate = transaction.Date;
        // Decides which scorer the order loop below uses.
        var isDownloaded = transaction.Status == TransactionStatus.Downloaded;

        // Check if this is an Amazon transaction
        var combined = payee + " " + memo;

        _logger.LogDebug(
            "[AmazonMatch] Transaction {TxnId}: Payee='{Payee}', Memo='{Memo}', Amount=${Amount:F2}, Date={Date}, Status={Status}",
            transactionId, payee, memo, txnAmount, txnDate, transaction.Status);

        // Check for Amazon marketplace patterns (amazon.com, AMZN MKTP, etc.)
        var isAmazonTransaction = AmazonPatterns.Any(p => p.IsMatch(combined));

        // The last entry in AmazonPatterns matches AMAZON or AMZN anywhere. This gate therefore
        // passes any transaction whose payee or memo contains either token, and the more specific
        // patterns only matter for scoring and logging.
        if (!isAmazonTransaction)
        {
            _logger.LogDebug("[AmazonMatch] Transaction {TransactionId} doesn't match any Amazon patterns", transactionId);
            return new TransactionAmazonMatchResult { HasMatches = false };
        }

        // Log which pattern matched
        for (int i = 0; i < AmazonPatterns.Length; i++)
        {
            // Only the first matching index is logged. It is the same index the pattern-weighted
            // scorers use to set pattern points.
            if (AmazonPatterns[i].IsMatch(combined))
            {
                _logger.LogDebug("[AmazonMatch] Transaction matched pattern #{PatternIndex}", i);
                break;
            }
        }

        // Check for AWS - skip by default (this is a business transaction, not an Amazon.com order)
        if (_settings.ExcludeAWS && AwsPattern.IsMatch(combined))
        {
            // The AWS check runs after the Amazon gate and looks at payee and memo together. A
            // match in the memo alone is enough to end the search with no match.
            _logger.LogDebug("[AmazonMatch] Transaction {TransactionId} appears to be AWS, skipping", transactionId);
            return new TransactionAmazonMatchResult { HasMatches = false };
        }

        // ── Ghost Protocol: Financial Waterfall Matching ──
        // The waterfall uses charge-first, order-total-second, line-item-rescue matching.
        // Falls back to legacy logic if waterfall finds nothing.

        var waterfallResult = await RunFinancialWaterfallAsync(transaction, cancellationToken);
        // RunFinancialWaterfallAsync returns either null or a result with HasMatches true, so in
        // practice the null check decides whether the legacy stages run.
        if (waterfallResult != null && waterfallResult.HasMatches)
        {
            _logger.LogInformation(
                "[AmazonMatch] Waterfall matched transaction {TxnId} (${Amount:F2}) — skipping legacy logic",
                transactionId, txnAmount);
            return waterfallResult;
        }

        _logger.LogDebug("[AmazonMatch] Waterfall returned no match, falling back to legacy logic");

        // PRIORITY 1: Try exact match by Payment Reference ID → Charge (legacy path)
        var paymentRefId = ExtractPaymentReferenceId(combined);
        // The reference ID is searched for in the combined payee and memo text. With no ID found,
        // the method goes straight to amount-and-date matching.
        if (!string.IsNullOrEmpty(paymentRefId))
        {
            _logger.LogDebug("[AmazonMatch] Extracted Payment Reference ID: '{RefId}'", paymentRefId);

            // Try to find charge first (modern path)
            var chargeMatch = await FindMatchByChargeAsync(paymentRefId, transactionId, cancellationToken);
            // FindMatchByChargeAsync returns null both when no charge exists and when the charge
            // is already linked to another transaction. Either case continues to the direct order
            // lookups below.
            if (chargeMatch != null)
            {
                return chargeMatch;
            }

            // Fallback: try to find order directly (legacy path)
            var orderByChargeId = await _orderRepository.GetByChargeIdentifierAsync(paymentRefId, cancellationToken);
            // An exact ChargeIdentifier hit on the order is reported with score 100. If the order
            // already has splits, CreateChargeIdentifierMatchResult returns a no-match instead,
            // and that no-match is returned without trying the later stages.
            if (orderByChargeId is not null)
            {
                _logger.LogInformation(
                    "[AmazonMatch] EXACT MATCH by Order ChargeIdentifier: Order {OrderId} for ${Amount:F2}",
                    orderByChargeId.OrderId, orderByChargeId.GrandTotal);
                return CreateChargeIdentifierMatchResult(orderByChargeId, transactionId, paymentRefId, txnAmount, isExact: true);
            }

            // Try partial match by order
            var partialOrder = await _orderRepository.GetByChargeIdentifierStartsWithAsync(paymentRefId, cancellationToken);
            // The starts-with lookup covers a bank reference that is only a prefix of the stored
            // identifier. The order the repository returns goes through the same split-state rule
            // as the exact case.
            if (partialOrder is not null)
            {
                _logger.LogInformation(
                    "[AmazonMatch] PARTIAL MATCH by Order ChargeIdentifier: Order {OrderId} (ChargeId starts with '{RefId}')",
                    partialOrder.OrderId, paymentRefId);
                return CreateChargeIdentifierMatchResult(partialOrder, transactionId, paymentRefId, txnAmount, isExact: false);
            }

            _logger.LogDebug("[AmazonMatch] No charge or order found with Payment Reference ID starting with '{RefId}'", paymentRefId);
        }

        _logger.LogDebug("[AmazonMatch] Falling back to Amount + Date matching");

        // PRIORITY 2: Fall back to Amount + Date matching
        // Find orders within date tolerance
        var dateTolerance = _settings.DateToleranceDays;
        // Here the window is centred on the transaction date rather than the ship date, again
        // DateToleranceDays on each side.
        var startDate = txnDate.AddDays(-dateTolerance);
        var endDate = txnDate.AddDays(dateTolerance);

        _logger.LogDebug(
            "[AmazonMatch] Searching for orders between {StartDate} and {EndDate} (tolerance={Tolerance} days)",
            startDate, endDate, dateTolerance);

        // Orders are fetched without a status filter. Linked, split and far-off orders are weeded
        // out in the loop below.
        var orders = await _orderRepository.GetByDateRangeAsync(startDate, endDate, cancellationToken);

        _logger.LogDebug(
            "[AmazonMatch] Found {OrderCount} orders in date range",
            orders.Count);

        // With no orders in the window, the only remaining outcomes are a subscription
        // classification or a plain no-match.
        if (orders.Count == 0)
        {
            _logger.LogDebug(
                "[AmazonMatch] No Amazon orders found in date range {StartDate}-{EndDate} for transaction ${Amount:F2} — checking subscription patterns",
                startDate, endDate, txnAmount);

            // Ghost Protocol: If no orders found, check if this looks like an Amazon subscription charge
            var subscriptionMatch = DetectAmazonSubscription(combined, txnAmount);
            // A subscription result has HasMatches false but IsSubscription true. Callers must
            // read both flags to tell a subscription from a miss.
            if (subscriptionMatch != null)
            {
                _logger.LogInformation(
                    "[AmazonMatch] Ghost Protocol: Transaction {TxnId} identified as '{SubType}' subscription (no orders in window)",
                    transactionId, subscriptionMatch.SubscriptionType);
                return subscriptionMatch;
            }

            _logger.LogInformation(
                "[AmazonMatch] NO MATCH: No Amazon orders found in date range {StartDate}-{EndDate} for transaction ${Amount:F2}",
                startDate, endDate, txnAmount);

            return new TransactionAmazonMatchResult { HasMatches = false };
        }

        // First, clear any stale "already matched" references to non-existent transactions
        var candidates = new List<TransactionAmazonMatchCandidate>();
        // Keys are amounts rounded to two places. The first order that passes the earlier skip
        // checks claims its amount, and later orders with the same amount are skipped even if
        // their ship date is closer. For example, two unlinked orders of 24.99 produce only one
        // candidate, the one the repository returned first.
        var seenAmounts = new HashSet<decimal>(); // Deduplicate by amount
        // Collects readable skip reasons. Only the first five reach the final no-match log.
        var skippedReasons = new List<string>();

        _logger.LogDebug(
            "[AmazonMatch] Evaluating {OrderCount} orders against transaction amount ${TxnAmount:F2}",
            orders.Count, txnAmount);

        // Pre-pass: clear stale matches for orders that reference non-existent transactions
        var ordersWithMatches = orders.Where(o => o.MatchedTransactionId is not null).ToList();
        // Orders pointing at transactions that no longer exist would otherwise be skipped as
        // already matched in the main loop, so their links are cleared first.
        if (ordersWithMatches.Count > 0)
        {
            var matchedTxnIds = ordersWithMatches
                .Select(o => o.MatchedTransactionId!.Value)
                .Distinct()
                .ToList();

            // Each distinct linked transaction id costs one repository lookup. Ids that load
            // successfully mark links that are kept.
            var existingTxnIds = new HashSet<Guid>();
            foreach (var txnId in matchedTxnIds)
            {
                var existingTxn = await _transactionRepository.GetByIdAsync(new TransactionId(txnId), cancellationToken);
                if (existingTxn is not null)
                {
                    existingTxnIds.Add(txnId);
                }
            }

            var clearedCount = 0;
            foreach (var order in ordersWithMatches)
            {
                if (!existingTxnIds.Contains(order.MatchedTransactionId!.Value))
                {
                    _logger.LogInformation(
                        "[AmazonMatch] Clearing stale match on Order {OrderId} - transaction {TxnId} no longer exists",
                        order.OrderId, order.MatchedTransactionId.Value);
                    // ClearMatch acts on the same order instances the main loop iterates, so
                    // whatever it resets is already visible when those orders are evaluated below.
                    order.ClearMatch();
                    clearedCount++;
                }
            }

            if (clearedCount > 0)
            {
                // This is the only write in an otherwise read-only search. It is saved at once, so
                // cleared links persist even if no match is found afterwards.
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                _logger.LogInformation("[AmazonMatch] Cleared {Count} stale order matches", clearedCount);
            }
        }

        foreach (var order in orders)
        {
            // A positive PaymentAmount, the amount actually charged, wins over GrandTotal. A zero
            // PaymentAmount means the grand total is compared instead.
            var orderAmountEval = order.PaymentAmount > 0 ? order.PaymentAmount : order.GrandTotal;
            var diff = Math.Abs(orderAmountEval - txnAmount);
            // Absolute day distance between ship date and transaction date, taken from the
            // DateOnly day numbers.
            var dayDiff = Math.Abs(order.ShipDate.DayNumber - txnDate.DayNumber);

            // Skip orders already matched to a different transaction
            if (order.MatchedTransactionId is not null && order.MatchedTransactionId.Value != transactionId)
            {
                _logger.LogDebug(
                    "[AmazonMatch] SKIP Order {OrderId}: Already matched to different transaction {MatchedTxn}",
                    order.OrderId, order.MatchedTransactionId.Value);
                skippedReasons.Add($"Order {order.OrderId} already matched");
                continue;
            }

            // Skip orders that already have splits created
            if (order.MatchStatus == AmazonMatchStatus.SplitCreated)
            {
                _logger.LogDebug("[AmazonMatch] SKIP Order {OrderId}: Splits already created", order.OrderId);
                skippedReasons.Add($"Order {order.OrderId} has splits");
                continue;
            }

            // Skip orders where amount difference is too large (> $1.00)
            // This prevents matching a $5,238 transaction to a $20 order with same date
            if (diff > 1.00m)
            {
                // Anything more than a dollar away is skipped here. Orders that reach the scorers
                // therefore earn 50 or 30 amount points, or 15 when the difference is exactly
                // 1.00, and the zero-point amount band never applies on this path.
                _logger.LogDebug(
                    "[AmazonMatch] SKIP Order {OrderId}: Amount mismatch - Order=${OrderAmount:F2}, Txn=${TxnAmount:F2}, Diff=${Diff:F2}",
                    order.OrderId, orderAmountEval, txnAmount, diff);
                skippedReasons.Add($"Order {order.OrderId} amount ${orderAmountEval:F2} differs by ${diff:F2}");
                continue;
            }

            // Deduplicate - skip if we've already seen this amount
            var amountKey = Math.Round(orderAmountEval, 2);
            if (seenAmounts.Contains(amountKey))
            {
                _logger.LogDebug("[AmazonMatch] SKIP Order {OrderId}: Duplicate amount ${Amount:F2} already seen", order.OrderId, orderAmountEval);
                skippedReasons.Add($"Order {order.OrderId} duplicate amount");
                continue;
            }
            seenAmounts.Add(amountKey);

            _logger.LogDebug(
                "[AmazonMatch] EVALUATE Order {OrderId}: Amount=${OrderAmount:F2} (diff=${Diff:F2}), ShipDate={ShipDate} (days diff={Days}), Items={Items}",
                order.OrderId, orderAmountEval, diff, order.ShipDate, dayDiff, order.ItemsSummary);

            // For pending transactions, use lighter scoring that trusts the Amazon patterns
            // and doesn't penalize for already having splits (which don't exist yet)
            int score;
            List<string> reasons, warnings;
            
            // Transactions whose status is not Downloaded are scored by
            // CalculateMatchScoreForOrder, which adds a flat 20 pattern points. Downloaded ones go
            // to CalculateMatchScoreForPendingTransaction, which sets pattern points by position
            // in AmazonPatterns. Neither applies the split or link penalties of
            // CalculateMatchScore.
            if (!isDownloaded)
            {
                (score, reasons, warnings) = CalculateMatchScoreForOrder(order, transaction);
            }
            else
            {
                // Lighter scoring for pending transactions
                (score, reasons, warnings) = CalculateMatchScoreForPendingTransaction(
                    order, txnAmount, txnDate, combined);
            }

            _logger.LogDebug(
                "[AmazonMatch] Order {OrderId} SCORE={Score} (min={MinScore}): Reasons=[{Reasons}], Warnings=[{Warnings}]",
                order.OrderId, score, _settings.MinimumMatchScore,
                string.Join(", ", reasons), string.Join(", ", warnings));

            // With the default threshold of 50, a difference under a dollar always passes
            // CalculateMatchScoreForOrder, since it gets at least 30 + 20 points. A difference of
            // exactly 1.00 earns only 15 amount points and depends on the date band: with a week's
            // gap and the generic pattern, the pattern-weighted scorer gives 15 + 12 + 10 = 37.
            if (score >= _settings.MinimumMatchScore)
            {
                // Load full order with items
                _logger.LogDebug("Order {OrderId} has {ItemCount} items in initial load", order.OrderId, order.Items.Count);

                // Use the loaded order if it has items, otherwise reload
                var orderWithItems = order.Items.Count > 0 
                    ? order 
                    : await _orderRepository.GetByIdWithItemsAsync(order.Id, cancellationToken);
                    
                // Orders from the date-range query may arrive without items and are reloaded. An
                // order that has vanished by then is dropped from the candidates without a reason.
                if (orderWithItems is not null)
                {
                    _logger.LogDebug("OrderWithItems {OrderId}: Items.Count={ItemCount}, ItemCount property={ItemCountProp}",
                        orderWithItems.OrderId, orderWithItems.Items.Count, orderWithItems.ItemCount);

                    // Debug each item
                    foreach (var item in orderWithItems.Items)
                    {
                        _logger.LogDebug("  Service-side item: '{Title}' x{Qty} = {Total:C}", 
                            item.ProductTitle, item.Quantity, item.LineTotal);
                    }
                    
                    // Store full order items for receipt detail view
                    var fullItems = orderWithItems.Items
                        .Select(i => new TransactionAmazonMatchItem
                        {
                            ItemId = i.Id.Value,
                            ProductTitle = i.ProductTitle,
                            Quantity = i.Quantity,
                            LineTotal = i.LineTotal,
                            CategoryId = i.CategoryId?.Value,
                            AmazonCategory = i.AmazonCategory
                        })
                        .ToList();

                    // Filter items to only those that sum to the bank charge amount
                    var (filteredItems, isFiltered) = FilterItemsForChargeAmount(fullItems, txnAmount);

                    // Items are filtered against the bank amount. When the item totals do not fit
                    // the charge but a subset does, only that subset is shown, and the warning
                    // says the list is partial.
                    if (isFiltered)
                    {
                        _logger.LogInformation(
                            "[AmazonMatch] Legacy match filtered items: {Filtered} of {Total} items match ${TxnAmount:F2}",
                            filteredItems.Count, fullItems.Count, txnAmount);
                        warnings.Add($"Showing {filteredItems.Count} of {fullItems.Count} items matching this charge (order total ${orderWithItems.GrandTotal:F2})");
                    }

                    _logger.LogDebug("Created items list with {Count} items", filteredItems.Count);
                    
                    // When filtered, use the charge amount as the candidate total
                    var candidateTotal = isFiltered ? txnAmount : orderWithItems.GrandTotal;

                    // A filtered candidate reports the bank amount as GrandTotal, zero shipping
                    // and a summary built from the chosen items. An unfiltered one keeps the
                    // order's own total, shipping and summary.
                    candidates.Add(new TransactionAmazonMatchCandidate
                    {
                        OrderId = orderWithItems.Id.Value,
                        AmazonOrderNumber = orderWithItems.OrderId,
                        ShipDate = orderWithItems.ShipDate,
                        OrderDate = orderWithItems.OrderDate,
                        GrandTotal = candidateTotal,
                        ItemCount = filteredItems.Count,
                        ItemsSummary = isFiltered && filteredItems.Count > 0
                            ? (filteredItems.Count == 1
                                ? filteredItems[0].ProductTitle
                                : $"{filteredItems[0].ProductTitle} + {filteredItems.Count - 1} more")
                            : orderWithItems.ItemsSummary,
                        ShippingTotal = isFiltered ? 0 : orderWithItems.ShippingTotal, // Shipping may not apply to partial
                        Score = score,
                        MatchReasons = reasons,
                        Warnings = warnings,
                        Items = filteredItems // Pass filtered items for UI
                    });
                }
            }
        }

        // Sort by score descending
        candidates = candidates.OrderByDescending(c => c.Score).ToList();

        // If we found matches, log them
        if (candidates.Count > 0)
        {
            _logger.LogInformation(
                "[AmazonMatch] MATCH FOUND: Transaction ${TxnAmount:F2} on {Date} matched to {Count} order(s). Best: Order {OrderId} score={Score}",
                txnAmount, txnDate, candidates.Count,
                candidates[0].AmazonOrderNumber, candidates[0].Score);

            // BestMatch is the highest score after the stable sort. The full list is returned so
            // the caller can offer alternatives.
            return new TransactionAmazonMatchResult
            {
                HasMatches = true,
                BestMatch = candidates[0],
                Candidates = candidates
            };
        }

        // Ghost Protocol: Check if this is a subscription charge (Prime Video, Kindle Unlimited, Audible)
        var subscriptionMatchFinal = DetectAmazonSubscription(combined, txnAmount);
        // Subscription detection also runs when orders existed but none scored high enough. An
        // unmatched Prime Video or Kindle descriptor is therefore still classified.
        if (subscriptionMatchFinal != null)
        {
            _logger.LogInformation(
                "[AmazonMatch] Ghost Protocol: Transaction {TxnId} identified as '{SubType}' subscription (no order match found)",
                transactionId, subscriptionMatchFinal.SubscriptionType);
            return subscriptionMatchFinal;
        }

        _logger.LogInformation(
            "[AmazonMatch] NO MATCH: Transaction ${TxnAmount:F2} on {Date} (Payee='{Payee}'). Evaluated {OrderCount} orders, all skipped. Reasons: {Reasons}",
            txnAmount, txnDate, payee.Length > 50 ? payee[..50] : payee,
            orders.Count,
            skippedReasons.Count > 0 ? string.Join("; ", skippedReasons.Take(5)) : "Score below threshold");

        // Candidates is always empty at this point, since any candidate would have caused a return
        // above.
        return new TransactionAmazonMatchResult
        {
            HasMatches = false,
            BestMatch = null,
            Candidates = candidates
        };
    }

    /// <summary>
    /// Wraps an order found by payment reference into a single-candidate result with score 100. A
    /// link to another transaction only adds a warning reason, but an order whose splits were
    /// already created returns HasMatches false. Items are filtered against the bank amount. When a
    /// subset is chosen, the candidate total becomes that amount and shipping shows as zero.
    /// </summary>
    private TransactionAmazonMatchResult CreateChargeIdentifierMatchResult(
        AmazonOrder order,
        Guid transactionId,
        string paymentRefId,
        decimal txnAmount,
        bool isExact)
    {
        // The reference text is always the second reason, so the match can be traced back to the
        // ID that produced it.
        var reasons = new List<string>
        {
            isExact ? "Exact Payment Reference ID match" : "Partial Payment Reference ID match",
            $"Reference: {paymentRefId}"
        };

        // Check for conflicts
        if (order.MatchedTransactionId is not null && order.MatchedTransactionId.Value != transactionId)
        {
            _logger.LogWarning("[AmazonMatch] Order {OrderId} matched by ChargeId but already linked to transaction {LinkedTxn}",
                order.OrderId, order.MatchedTransactionId.Value);
            reasons.Add("Warning: Order already matched to another transaction");
        }

        if (order.MatchStatus == AmazonMatchStatus.SplitCreated)
        {
            _logger.LogDebug("[AmazonMatch] Order {OrderId} already has splits created", order.OrderId);
            return new TransactionAmazonMatchResult { HasMatches = false };
        }

        // Filter items to only those that sum to the bank charge amount
        var fullItems = order.Items
            .Select(i => new TransactionAmazonMatchItem
            {
                ItemId = i.Id.Value,
                ProductTitle = i.ProductTitle,
                Quantity = i.Quantity,
                LineTotal = i.LineTotal,
                CategoryId = i.CategoryId?.Value,
                AmazonCategory = i.AmazonCategory
            })
            .ToList();

        var (filteredItems, isFiltered) = FilterItemsForChargeAmount(fullItems, txnAmount);
        var warnings = new List<string>();

        if (isFiltered)
        {
            _logger.LogInformation(
                "[AmazonMatch] ChargeId match filtered items: {Filtered} of {Total} items match ${TxnAmount:F2} (order total ${OrderTotal:F2})",
                filteredItems.Count, fullItems.Count, txnAmount, order.GrandTotal);
            warnings.Add($"Showing {filteredItems.Count} of {fullItems.Count} items matching this charge (order total ${order.GrandTotal:F2})");
        }

        var candidateTotal = isFiltered ? txnAmount : order.GrandTotal;

        // ItemsSummary falls back to the order's own summary only when the order has no items.
        // Otherwise it is the first item's title plus a count: three items give "<first title> + 2
        // more".
        var candidate = new TransactionAmazonMatchCandidate
        {
            OrderId = order.Id.Value,
            AmazonOrderNumber = order.OrderId,
            ShipDate = order.ShipDate,
            OrderDate = order.OrderDate,
            GrandTotal = candidateTotal,
            ItemCount = filteredItems.Count,
            ItemsSummary = filteredItems.Count == 0
                ? order.ItemsSummary
                : (filteredItems.Count == 1
                    ? filteredItems[0].ProductTitle
                    : $"{filteredItems[0].ProductTitle} + {filteredItems.Count - 1} more"),
            ShippingTotal = isFiltered ? 0 : order.ShippingTotal,
            Score = 100, // Perfect score for Payment Reference ID match
            MatchReasons = reasons,
            Warnings = warnings,
            Items = filteredItems
        };

        return new TransactionAmazonMatchResult
        {
            HasMatches = true,
            BestMatch = candidate,
            Candidates = [candidate]
        };
    }

    /// <summary>
    /// Attempts to match by Amazon Charge Payment Reference ID.
    /// Returns a match result if the charge is found and has linked orders.
    /// </summary>
    private async Task<TransactionAmazonMatchResult?> FindMatchByChargeAsync(
        string paymentRefId,
        Guid transactionId,
        CancellationToken cancellationToken)
    {
        // Try exact match first
        var charge = await _chargeRepository.GetByChargeIdentifierWithOrdersAsync(paymentRefId, cancellationToken);

        // If no exact match, try partial/starts-with match
        if (charge is null)
        {
            // Tries an exact identifier lookup and then a starts-with lookup. A starts-with hit is
            // reloaded by id with its orders, because the loop below reads ChargeOrders; if that
            // reload returns null, the method returns null.
            charge = await _chargeRepository.GetByChargeIdentifierStartsWithAsync(paymentRefId, cancellationToken);
            if (charge is not null)
            {
                // Re-fetch with orders
                charge = await _chargeRepository.GetByIdWithOrdersAsync(charge.Id, cancellationToken);
            }
        }

        if (charge is null)
        {
            return null;
        }

        _logger.LogDebug(
            "[AmazonMatch] Found charge {ChargeId} with {OrderCount} linked orders",
            charge.ChargeIdentifier, charge.ChargeOrders.Count);

        // Check if charge is already matched to a different transaction
        if (charge.MatchedTransactionId is not null && charge.MatchedTransactionId.Value != transactionId)
        {
            _logger.LogDebug(
                "[AmazonMatch] Charge {ChargeId} already matched to different transaction {TxnId}",
                charge.ChargeIdentifier, charge.MatchedTransactionId.Value);
            // Returning null rather than an empty result lets
            // FindMatchingOrdersForTransactionAsync carry on with its direct order lookups.
            return null; // Let fallback matching handle it
        }

        // Build results from all linked orders
        var candidates = new List<TransactionAmazonMatchCandidate>();

        // Each order under the charge becomes its own candidate. A refund charge still lists
        // orders that already have splits, while a purchase charge skips them.
        foreach (var chargeOrder in charge.ChargeOrders)
        {
            var order = chargeOrder.Order;
            // ChargeOrders entries without a loaded Order are skipped rather than fetched.
            if (order is null) continue;

            // Check if this order can be matched
            // Allow refund charges to match even to orders that already have splits,
            // because the refund itself is a separate transaction that needs its own split.
            if (order.MatchStatus == AmazonMatchStatus.SplitCreated && !charge.IsRefund)
            {
                _logger.LogDebug("[AmazonMatch] Order {OrderId} already has splits, skipping", order.OrderId);
                continue;
            }

            // Load order with items
            if (order.Items.Count == 0)
            {
                // Orders loaded without items are reloaded, and one that no longer exists is
                // skipped.
                order = await _orderRepository.GetByIdWithItemsAsync(order.Id, cancellationToken);
                if (order is null) continue;
            }

            // Filter items to only those that sum to the bank charge amount
            var fullItems = order.Items
                .Select(i => new TransactionAmazonMatchItem
                {
                    ItemId = i.Id.Value,
                    ProductTitle = i.ProductTitle,
                    Quantity = i.Quantity,
                    LineTotal = i.LineTotal,
                    CategoryId = i.CategoryId?.Value,
                    AmazonCategory = i.AmazonCategory
                })
                .ToList();

            // Items are filtered against the charge amount, not the bank amount. For a charge
            // covering several orders, an order's items are left unfiltered whenever no subset of
            // them comes within 0.10 of the charge total.
            var (filteredItems, isFiltered) = FilterItemsForChargeAmount(fullItems, charge.ChargeAmount);
            var warnings = new List<string>();

            if (isFiltered)
            {
                _logger.LogInformation(
                    "[AmazonMatch] Charge match filtered items: {Filtered} of {Total} items match charge ${ChargeAmount:F2}",
                    filteredItems.Count, fullItems.Count, charge.ChargeAmount);
                warnings.Add($"Showing {filteredItems.Count} of {fullItems.Count} items matching this charge (order total ${order.GrandTotal:F2})");
            }

            // Add contextual warning for refund-to-purchased-order matches
            if (charge.IsRefund)
            {
                warnings.Add("Refund against original order — review before matching to avoid overwriting the original purchase link.");
            }

            var reasons = new List<string>
            {
                charge.IsRefund ? "Matched refund via Charge Payment Reference ID" : "Matched via Charge Payment Reference ID",
                $"{(charge.IsRefund ? "Refund" : "Charge")}: {charge.ChargeIdentifier}",
                charge.IsMultiOrder
                    ? $"Part of combined charge ({charge.OrderCount} orders)"
                    : "Single-order charge"
            };

            var candidateTotal = isFiltered ? charge.ChargeAmount : order.GrandTotal;

            // Refund candidates score 70 and purchase candidates 100. Both carry ChargeId so the
            // caller can pass it to RecordChargeMatchAsync.
            candidates.Add(new TransactionAmazonMatchCandidate
            {
                OrderId = order.Id.Value,
                AmazonOrderNumber = order.OrderId,
                ShipDate = order.ShipDate,
                OrderDate = order.OrderDate,
                GrandTotal = candidateTotal,
                ItemCount = filteredItems.Count,
                ItemsSummary = isFiltered && filteredItems.Count > 0
                    ? (filteredItems.Count == 1
                        ? filteredItems[0].ProductTitle
                        : $"{filteredItems[0].ProductTitle} + {filteredItems.Count - 1} more")
                    : order.ItemsSummary,
                ShippingTotal = isFiltered ? 0 : order.ShippingTotal,
                Score = charge.IsRefund ? 70 : 100,
                MatchReasons = reasons,
                Warnings = warnings,
                Items = filteredItems,
                IsRefundMatch = charge.IsRefund,
                ChargeId = charge.Id.Value
            });
        }

        // If every linked order was skipped, the charge yields no match and the caller falls back
        // to its order lookups.
        if (candidates.Count == 0)
        {
            return null;
        }

        _logger.LogInformation(
            "[AmazonMatch] CHARGE MATCH: Found {OrderCount} order(s) for charge '{ChargeId}' (${Amount:F2})",
            candidates.Count, charge.ChargeIdentifier, charge.ChargeAmount);

        // BestMatch is the first candidate in ChargeOrders order, while Candidates is sorted by
        // GrandTotal descending. BestMatch is therefore not always the first entry of Candidates.
        return new TransactionAmazonMatchResult
        {
            HasMatches = true,
            BestMatch = candidates.FirstOrDefault(),
            Candidates = [.. candidates.OrderByDescending(c => c.GrandTotal)]
        };
    }

    // ═══════════════════════════════════════════════════════════════════════
    // GHOST PROTOCOL: Financial Waterfall
    // ═══════════════════════════════════════════════════════════════════════

    /// <summary>
    /// Runs the waterfall: reconciliation charge first, then order total, then line-item rescue.
    /// Returns null when no level produces a match.
    /// </summary>
    private async Task<TransactionAmazonMatchResult?> RunFinancialWaterfallAsync(
        Transaction transaction,
        CancellationToken ct)
    {
        // Three levels in fixed order, each returning on its first hit. A looks for a charge of
        // the same amount and direction, B for an order whose paid total equals the amount, and C
        // for a single line item equal to the amount. The card map is built once per call and
        // passed to A and B as a tie-breaker.
        var txnAmount = Math.Abs(transaction.Amount.Amount);
        var txnDate = transaction.Date;
        var accountId = transaction.AccountId.Value;

        // Building the map loads every active account, so each waterfall run costs one account
        // query.
        var accountLast4 = await BuildAccountLast4MapAsync(ct);
        // A transaction account with no recognizable last four digits leaves expectedLast4 null.
        // The levels then break ties by date alone.
        accountLast4.TryGetValue(accountId, out var expectedLast4);

        _logger.LogDebug(
            "[Waterfall] Transaction {TxnId}: Amount=${Amount:F2}, Date={Date}, AccountLast4={Last4}",
            transaction.Id.Value, txnAmount, txnDate, expectedLast4 ?? "(unknown)");

        // Priority A: reconciliation charge
        var chargeResult = await WaterfallPriorityA_ReconciliationMatchAsync(transaction, txnAmount, txnDate, expectedLast4, ct);
        if (chargeResult != null)
        {
            _logger.LogInformation(
                "[Waterfall] Priority A HIT: Transaction ${Amount:F2} matched via Reconciliation charge",
                txnAmount);
            return chargeResult;
        }

        // Priority B: order total
        var orderTotalResult = await WaterfallPriorityB_OrderTotalMatchAsync(transaction, txnAmount, txnDate, expectedLast4, ct);
        if (orderTotalResult != null)
        {
            _logger.LogInformation(
                "[Waterfall] Priority B HIT: Transaction ${Amount:F2} matched via Order total",
                txnAmount);
            return orderTotalResult;
        }

        // Priority C: single line item (rescue)
        var lineItemResult = await WaterfallPriorityC_LineItemMatchAsync(transaction, txnAmount, txnDate, ct);
        if (lineItemResult != null)
        {
            _logger.LogInformation(
                "[Waterfall] Priority C HIT: Transaction ${Amount:F2} matched via Line item (rescue)",
                txnAmount);
            return lineItemResult;
        }

        _logger.LogDebug(
            "[Waterfall] No match found at any priority level for transaction ${Amount:F2} on {Date}",
            txnAmount, txnDate);

        return null;
    }

    /// <summary>
    /// Priority A: finds an unmatched charge with the same amount and direction near the transaction date.
    /// </summary>
    private async Task<TransactionAmazonMatchResult?> WaterfallPriorityA_ReconciliationMatchAsync(
        Transaction transaction,
        decimal txnAmount,
        DateOnly txnDate,
        string? expectedLast4,
        CancellationToken ct)
    {
        // Charge dates from a week before up to a day after the bank date
        var startDate = txnDate.AddDays(-7);
        // The window is fixed and asymmetric, not taken from settings. A bank date of the 10th
        // accepts charges dated the 3rd through the 11th.
        var endDate = txnDate.AddDays(1);

        // Charges are looked up by the absolute bank amount, with 0.01 passed alongside it, and
        // are loaded with their orders because BuildChargeMatchResult reads them.
        var charges = await _chargeRepository.GetByAmountAndDateRangeWithOrdersAsync(txnAmount, 0.01m, startDate, endDate, ct);
        if (charges.Count == 0)
        {
            return null;
        }

        _logger.LogDebug(
            "[Waterfall-A] Found {Count} charge(s) matching ${Amount:F2} in date range",
            charges.Count, txnAmount);

        // Refunds are credits, purchases are debits
        var isCredit = transaction.Amount.Amount > 0;
        // A charge qualifies when it is unlinked or already linked to this same transaction, and
        // its refund flag agrees with the bank direction. A positive amount pairs only with
        // refunds; a zero or negative amount pairs only with purchases.
        var eligible = charges
            .Where(c => c.MatchedTransactionId is null || c.MatchedTransactionId.Value == transaction.Id.Value)
            .Where(c => c.IsRefund == isCredit)
            .ToList();

        if (eligible.Count == 0)
        {
            return null;
        }

        AmazonCharge selectedCharge;
        // Ties are broken by card first, then by how close the charge date is to the bank date.
        // OrderBy is stable, so equal distances keep repository order. For example, eligible
        // charges dated 2 and 5 days before the bank date, neither on the card, resolve to the
        // 2-day one.
        if (eligible.Count == 1)
        {
            selectedCharge = eligible[0];
        }
        else if (!string.IsNullOrEmpty(expectedLast4))
        {
            // When no eligible charge carries the transaction's card digits, the choice falls back
            // to date distance over all eligible charges.
            var cardMatches = eligible.Where(c => c.CardLast4 == expectedLast4).ToList();
            if (cardMatches.Count > 0)
            {
                _logger.LogDebug(
                    "[Waterfall-A] CardLast4 tie-breaker: {Count} of {Total} charges match card {Last4}",
                    cardMatches.Count, eligible.Count, expectedLast4);
                selectedCharge = cardMatches
                    .OrderBy(c => Math.Abs(c.ChargeDate.DayNumber - txnDate.DayNumber))
                    .First();
            }
            else
            {
                selectedCharge = eligible
                    .OrderBy(c => Math.Abs(c.ChargeDate.DayNumber - txnDate.DayNumber))
                    .First();
            }
        }
        else
        {
            selectedCharge = eligible
                .OrderBy(c => Math.Abs(c.ChargeDate.DayNumber - txnDate.DayNumber))
                .First();
        }

        // BuildChargeMatchResult returns null if every order under the charge is skipped, in which
        // case the waterfall moves on to level B.
        return BuildChargeMatchResult(selectedCharge, transaction.Id.Value, expectedLast4, "A");
    }

    /// <summary>
    /// Priority B: finds an order whose payment (or grand total) equals the transaction amount.
    /// </summary>
    private async Task<TransactionAmazonMatchResult?> WaterfallPriorityB_OrderTotalMatchAsync(
        Transaction transaction,
        decimal txnAmount,
        DateOnly txnDate,
        string? expectedLast4,
        CancellationToken ct)
    {
        // Orders are compared by ship date within DateToleranceDays of the bank date. This level
        // compares absolute amounts only and does not look at the refund direction.
        var dateTolerance = _settings.DateToleranceDays;
        var startDate = txnDate.AddDays(-dateTolerance);
        var endDate = txnDate.AddDays(dateTolerance);

        var orders = await _orderRepository.GetByDateRangeAsync(startDate, endDate, ct);
        if (orders.Count == 0)
        {
            return null;
        }

        // An order qualifies if it has no splits yet, is unlinked or linked to this transaction,
        // and its paid amount is strictly within 0.01 of the bank amount. The paid amount is
        // PaymentAmount when positive, otherwise GrandTotal.
        var amountMatches = orders
            .Where(o => o.MatchStatus != AmazonMatchStatus.SplitCreated)
            .Where(o => o.MatchedTransactionId is null || o.MatchedTransactionId.Value == transaction.Id.Value)
            .Where(o => Math.Abs((o.PaymentAmount > 0 ? o.PaymentAmount : o.GrandTotal) - txnAmount) < 0.01m)
            .ToList();

        if (amountMatches.Count == 0)
        {
            return null;
        }

        _logger.LogDebug(
            "[Waterfall-B] Found {Count} order(s) matching ${Amount:F2} in date range",
            amountMatches.Count, txnAmount);

        AmazonOrder selectedOrder;
        // When several orders share the amount and the card is known, each order's charge is
        // looked up by its ChargeIdentifier, one query per order. Orders with no identifier, or
        // whose charge used another card, are not preferred. Among the preferred orders, or among
        // all of them if none is preferred, the nearest ship date wins.
        if (amountMatches.Count == 1)
        {
            selectedOrder = amountMatches[0];
        }
        else if (!string.IsNullOrEmpty(expectedLast4))
        {
            // Prefer orders whose charge was paid with the transaction's card
            var cardPreferred = new List<AmazonOrder>();
            foreach (var order in amountMatches)
            {
                if (string.IsNullOrEmpty(order.ChargeIdentifier)) continue;

                var charge = await _chargeRepository.GetByChargeIdentifierAsync(order.ChargeIdentifier, ct);
                if (charge is not null && charge.CardLast4 == expectedLast4)
                {
                    cardPreferred.Add(order);
                }
            }

            selectedOrder = cardPreferred.Count > 0
                ? cardPreferred.OrderBy(o => Math.Abs(o.ShipDate.DayNumber - txnDate.DayNumber)).First()
                : amountMatches.OrderBy(o => Math.Abs(o.ShipDate.DayNumber - txnDate.DayNumber)).First();
        }
        else
        {
            selectedOrder = amountMatches
                .OrderBy(o => Math.Abs(o.ShipDate.DayNumber - txnDate.DayNumber))
                .First();
        }

        // The chosen order is reloaded with items when needed, so BuildOrderMatchResult can list
        // and filter them. If the reload fails, the order without items is used as it is.
        if (selectedOrder.Items.Count == 0)
        {
            var orderWithItems = await _orderRepository.GetByIdWithItemsAsync(selectedOrder.Id, ct);
            if (orderWithItems is not null)
            {
                selectedOrder = orderWithItems;
            }
        }

        // Score 90. Passing the bank amount lets the result narrow the items when their totals
        // differ from the paid amount: items of 10.00 and 20.00 on an order paid 20.00 narrow to
        // the 20.00 item.
        return BuildOrderMatchResult(selectedOrder, "B", 90, txnAmount);
    }

    /// <summary>
    /// Priority C: finds an order containing a single line item equal to the transaction amount.
    /// </summary>
    private async Task<TransactionAmazonMatchResult?> WaterfallPriorityC_LineItemMatchAsync(
        Transaction transaction,
        decimal txnAmount,
        DateOnly txnDate,
        CancellationToken ct)
    {
        // Scans orders in repository order and returns the first one that has no splits, is
        // unlinked or linked to this transaction, and holds a line item within a cent of the bank
        // amount. Later orders are not compared, even if they are closer in date.
        var dateTolerance = _settings.DateToleranceDays;
        var startDate = txnDate.AddDays(-dateTolerance);
        var endDate = txnDate.AddDays(dateTolerance);

        var orders = await _orderRepository.GetByDateRangeAsync(startDate, endDate, ct);
        if (orders.Count == 0)
        {
            return null;
        }

        foreach (var order in orders)
        {
            if (order.MatchStatus == AmazonMatchStatus.SplitCreated) continue;
            if (order.MatchedTransactionId is not null && order.MatchedTransactionId.Value != transaction.Id.Value) continue;

            // Each order without loaded items costs one reload, so a window with many such orders
            // means many queries.
            var orderWithItems = order.Items.Count > 0
                ? order
                : await _orderRepository.GetByIdWithItemsAsync(order.Id, ct);
            if (orderWithItems is null) continue;

            var matchingItem = orderWithItems.Items.FirstOrDefault(i => Math.Abs(i.LineTotal - txnAmount) < 0.01m);
            if (matchingItem is not null)
            {
                _logger.LogDebug(
                    "[Waterfall-C] Line item match: '{Title}' = ${Amount:F2} in Order {OrderId}",
                    matchingItem.TruncatedTitle, matchingItem.LineTotal, order.OrderId);
                // Score 75, the lowest of the three levels. The result still filters items against
                // the bank amount, so the list may narrow to that item or to another subset with
                // the same total.
                return BuildOrderMatchResult(orderWithItems, "C", 75, txnAmount);
            }
        }

        return null;
    }

    /// <summary>
    /// Builds a match result from all orders under a charge.
    /// </summary>
    private TransactionAmazonMatchResult? BuildChargeMatchResult(
        AmazonCharge charge,
        Guid transactionId,
        string? expectedLast4,
        string priority)
    {
        // Turns one charge into one candidate per linked order that is still eligible; purchase
        // charges skip orders with splits, refund charges keep them. Every candidate shares one
        // score and reports the charge amount as GrandTotal, so with several orders BestMatch is
        // simply the first.
        var candidates = new List<TransactionAmazonMatchCandidate>();
        var cardConfirmed = !string.IsNullOrEmpty(expectedLast4) && charge.CardLast4 == expectedLast4;
        // Refunds score 70 whatever the card. Purchases score 95 when the charge's card digits
        // equal the transaction account's, otherwise 90.
        var score = charge.IsRefund ? 70 : cardConfirmed ? 95 : 90;

        foreach (var chargeOrder in charge.ChargeOrders)
        {
            var order = chargeOrder.Order;
            if (order is null) continue;

            if (order.MatchStatus == AmazonMatchStatus.SplitCreated && !charge.IsRefund) continue;

            var fullItems = order.Items
                .Select(i => new TransactionAmazonMatchItem
                {
                    ItemId = i.Id.Value,
                    ProductTitle = i.ProductTitle,
                    Quantity = i.Quantity,
                    LineTotal = i.LineTotal,
                    CategoryId = i.CategoryId?.Value,
                    AmazonCategory = i.AmazonCategory
                })
                .ToList();

            // Filtering is against the whole charge amount. For a combined charge, an order's list
            // stays unfiltered whenever no subset of its items comes within 0.10 of that total.
            var (filteredItems, isFiltered) = FilterItemsForChargeAmount(fullItems, charge.ChargeAmount);
            var warnings = new List<string>();

            if (isFiltered)
            {
                _logger.LogInformation(
                    "[Waterfall-{Priority}] Filtered items: {Filtered} of {Total} items match charge ${ChargeAmount:F2} (order total ${OrderTotal:F2})",
                    priority, filteredItems.Count, fullItems.Count, charge.ChargeAmount, order.GrandTotal);
                warnings.Add($"Showing {filteredItems.Count} of {fullItems.Count} items matching this charge (order total ${order.GrandTotal:F2})");
            }

            if (charge.IsRefund)
            {
                warnings.Add("Refund against original order — review before matching to avoid overwriting the original purchase link.");
            }

            var reasons = new List<string>
            {
                $"Waterfall Priority {priority}: {(charge.IsRefund ? "Refund charge match" : "Reconciliation charge match")}",
                $"{(charge.IsRefund ? "Refund" : "Charge")} amount: ${charge.ChargeAmount:F2} on {charge.ChargeDate}",
                cardConfirmed ? $"CardLast4 confirmed ({expectedLast4})" : "Amount + Date match",
                charge.IsMultiOrder ? $"Combined charge ({charge.OrderCount} orders)" : "Single-order charge"
            };

            candidates.Add(new TransactionAmazonMatchCandidate
            {
                OrderId = order.Id.Value,
                AmazonOrderNumber = order.OrderId,
                ShipDate = order.ShipDate,
                OrderDate = order.OrderDate,
                GrandTotal = charge.ChargeAmount,
                ItemCount = filteredItems.Count,
                ItemsSummary = filteredItems.Count == 0
                    ? order.ItemsSummary
                    : (filteredItems.Count == 1
                        ? filteredItems[0].ProductTitle
                        : $"{filteredItems[0].ProductTitle} + {filteredItems.Count - 1} more"),
                ShippingTotal = isFiltered ? 0 : order.ShippingTotal,
                Score = score,
                MatchReasons = reasons,
                Warnings = warnings,
                Items = filteredItems,
                IsRefundMatch = charge.IsRefund,
                ChargeId = charge.Id.Value
            });
        }

        // Null rather than an empty result tells RunFinancialWaterfallAsync to try the next level.
        if (candidates.Count == 0)
        {
            return null;
        }

        return new TransactionAmazonMatchResult
        {
            HasMatches = true,
            BestMatch = candidates.OrderByDescending(c => c.Score).First(),
            Candidates = candidates
        };
    }

    /// <summary>
    /// Builds a single-candidate match result for an order found by the waterfall.
    /// </summary>
    private static TransactionAmazonMatchResult BuildOrderMatchResult(
        AmazonOrder order,
        string priority,
        int score,
        decimal? targetAmount = null)
    {
        // Builds one candidate from an order. When targetAmount is given, items are narrowed by
        // FilterItemsForChargeAmount, and a narrowed result reports the target as GrandTotal with
        // zero shipping. Any priority other than "B" is labelled as a line-item rescue.
        var fullItems = order.Items
            .Select(i => new TransactionAmazonMatchItem
            {
                ItemId = i.Id.Value,
                ProductTitle = i.ProductTitle,
                Quantity = i.Quantity,
                LineTotal = i.LineTotal,
                CategoryId = i.CategoryId?.Value,
                AmazonCategory = i.AmazonCategory
            })
            .ToList();

        var items = fullItems;
        var isFiltered = false;
        var warnings = new List<string>();

        if (targetAmount.HasValue)
        {
            (items, isFiltered) = FilterItemsForChargeAmount(fullItems, targetAmount.Value);
            if (isFiltered)
            {
                warnings.Add($"Showing {items.Count} of {fullItems.Count} items matching charge ${targetAmount.Value:F2} (order total ${order.GrandTotal:F2})");
            }
        }

        var matchType = priority == "B" ? "Order Total match" : "Line Item match (rescue)";
        var reasons = new List<string>
        {
            $"Waterfall Priority {priority}: {matchType}",
            $"Order total: ${order.GrandTotal:F2}, shipped {order.ShipDate}"
        };

        // The order total is replaced only when both the filter flag is set and a target was
        // given. Without a target, isFiltered stays false.
        var candidateTotal = isFiltered && targetAmount.HasValue ? targetAmount.Value : order.GrandTotal;

        var candidate = new TransactionAmazonMatchCandidate
        {
            OrderId = order.Id.Value,
            AmazonOrderNumber = order.OrderId,
            ShipDate = order.ShipDate,
            OrderDate = order.OrderDate,
            GrandTotal = candidateTotal,
            ItemCount = items.Count,
            ItemsSummary = items.Count == 0
                ? order.ItemsSummary
                : (items.Count == 1
                    ? items[0].ProductTitle
                    : $"{items[0].ProductTitle} + {items.Count - 1} more"),
            ShippingTotal = isFiltered ? 0 : order.ShippingTotal,
            Score = score,
            MatchReasons = reasons,
            Warnings = warnings,
            Items = items
        };

        return new TransactionAmazonMatchResult
        {
            HasMatches = true,
            BestMatch = candidate,
            Candidates = [candidate]
        };
    }

    /// <summary>
    /// Finds the subset of items whose line totals add up to the charge amount (within tolerance).
    /// Returns all items unfiltered when the full order already matches, the order is too large
    /// to search, or no subset fits.
    /// </summary>
    private static (List<TransactionAmazonMatchItem> Items, bool IsFiltered) FilterItemsForChargeAmount(
        List<TransactionAmazonMatchItem> allItems,
        decimal targetAmount,
        decimal tolerance = 0.10m)
    {
        // Exhaustive subset search over item line totals. Empty lists, lists whose total is
        // already within the tolerance of the target, and lists of more than 20 items are returned
        // unchanged with false.
        if (allItems.Count == 0)
        {
            return (allItems, false);
        }

        // The default tolerance is 0.10. Items of 19.99 and 5.00 against a charge of 25.05 differ
        // by 0.06, so they count as a full match and are not filtered.
        if (Math.Abs(allItems.Sum(i => i.LineTotal) - targetAmount) <= tolerance)
        {
            return (allItems, false);
        }

        // Subset search is exponential in the item count
        if (allItems.Count > 20)
        {
            // At 20 items the loop below already visits 1,048,575 subsets, each summed bit by bit.
            // This cap bounds the work.
            return (allItems, false);
        }

        var itemCount = allItems.Count;
        // Each integer mask from 1 to 2^n - 1 stands for one non-empty subset: bit k set means
        // item k is included. With three items, mask 5 (binary 101) selects items 0 and 2.
        var combinationCount = 1 << itemCount;
        List<TransactionAmazonMatchItem>? bestSubset = null;
        var bestDiff = decimal.MaxValue;

        for (int mask = 1; mask < combinationCount; mask++)
        {
            var subsetTotal = 0m;
            for (int bit = 0; bit < itemCount; bit++)
            {
                if ((mask & (1 << bit)) != 0)
                {
                    subsetTotal += allItems[bit].LineTotal;
                }
            }

            var diff = Math.Abs(subsetTotal - targetAmount);
            // Only a strictly smaller difference replaces the current best. Among equally close
            // subsets, the one with the lowest mask is kept.
            if (diff <= tolerance && diff < bestDiff)
            {
                bestDiff = diff;
                bestSubset = new List<TransactionAmazonMatchItem>();
                for (int bit = 0; bit < itemCount; bit++)
                {
                    if ((mask & (1 << bit)) != 0)
                    {
                        bestSubset.Add(allItems[bit]);
                    }
                }

                // A difference under a cent counts as exact and ends the search early. Otherwise
                // every mask is tried.
                if (diff < 0.01m)
                {
                    break;
                }
            }
        }

        if (bestSubset != null)
        {
            // Put the remaining cents on the last item so the subset sums to the charge
            var subsetSum = bestSubset.Sum(i => i.LineTotal);
            // The remainder is never larger than the tolerance. Example: items 10.00, 15.00 and
            // 20.00 against 25.02. The full 45.00 is too far off, mask 3 ({10.00, 15.00}) gives
            // 25.00 with a difference of 0.02, and no later subset beats it. The 0.02 goes onto
            // the 15.00 line, returning 10.00 and 15.02.
            var remainder = targetAmount - subsetSum;
            if (remainder != 0 && bestSubset.Count > 0)
            {
                var lastItem = bestSubset[^1];
                // The with expression yields a new item for the subset, so the entry in allItems
                // keeps its original LineTotal.
                bestSubset[^1] = lastItem with { LineTotal = lastItem.LineTotal + remainder };
            }

            return (bestSubset, true);
        }

        // Reached when no subset falls within the tolerance. Callers then show every item,
        // unfiltered.
        return (allItems, false);
    }

    // ═══════════════════════════════════════════════════════════════════════
    // GHOST PROTOCOL: Amazon Subscription Detection
    // ═══════════════════════════════════════════════════════════════════════

    /// <summary>
    /// Subscription patterns: (regex, type name, suggested category name)
    /// </summary>
    private static readonly (Regex Pattern, string Type, string Category)[] SubscriptionPatterns =
    [
        (AmazonPrimeVideoRegex(),  "Prime Video",          "Dues and Subscriptions"),
        (AmazonKindleRegex(),      "Kindle Unlimited",     "Dues and Subscriptions"),
        (AmazonAudibleRegex(),     "Audible",              "Dues and Subscriptions"),
        (AmazonBusinessPrimeRegex(),"Business Prime",      "Dues and Subscriptions"),
        (AmazonWarrantyRegex(),    "Amazon Warranty",      "Dues and Subscriptions"),
        (AmazonPrimeMemberRegex(), "Prime Membership",     "Dues and Subscriptions"),
        (AmazonMusicRegex(),       "Amazon Music",         "Dues and Subscriptions"),
        (AmazonDigitalServiceRegex(), "Digital Services",  "Dues and Subscriptions"),
    ];

    /// <summary>
    /// Maximum amount for Amazon Business subscription fallback detection
    /// </summary>
    private const decimal AmazonBusinessSubscriptionMaxAmount = 15.00m;

    /// <summary>
    /// Detects if an Amazon transaction is likely a subscription charge rather than an order.
    /// Checks known subscription descriptors first, then falls back to amount-based Amazon Business detection.
    /// </summary>
    private static TransactionAmazonMatchResult? DetectAmazonSubscription(string payeeText, decimal amount)
    {
        // Phase 1: Check explicit subscription keywords
        foreach (var (pattern, type, category) in SubscriptionPatterns)
        {
            // Patterns are tried in SubscriptionPatterns order and the first hit decides the type.
            // Prime Video is therefore recognized before the broader Prime membership pattern is
            // reached.
            if (pattern.IsMatch(payeeText))
            {
                return new TransactionAmazonMatchResult
                {
                    HasMatches = false,
                    IsSubscription = true,
                    SubscriptionType = type,
                    SuggestedCategoryName = category
                };
            }
        }

        // Phase 2: Amazon Business fallback for unexplained Amazon transactions
        // If the transaction is tiny (<$15) and appears to be from Amazon but has no order,
        // it's almost certainly a business service charge
        if (amount <= AmazonBusinessSubscriptionMaxAmount && AmazonBusinessRegex().IsMatch(payeeText))
        {
            // The fallback needs both an amount of at most 15.00 and the business descriptor. A
            // charge of 12.99 from "AMAZON BUSINESS" is classed as a business subscription, while
            // 15.01 from the same descriptor yields null.
            return new TransactionAmazonMatchResult
            {
                HasMatches = false,
                IsSubscription = true,
                SubscriptionType = "Business Subscription",
                SuggestedCategoryName = "Dues and Subscriptions"
            };
        }

        // Null means the text is neither a known subscription nor a small business charge.
        return null;
    }

    // ═══════════════════════════════════════════════════════════════════════
    // GHOST PROTOCOL: Order-First, Amount-Second Scoring
    // ═══════════════════════════════════════════════════════════════════════

    private (int Score, List<string> Reasons, List<string> Warnings) CalculateMatchScoreForOrder(
        AmazonOrder order,
        Transaction txn)
    {
        // Sums three bands: amount up to 50, ship-date distance up to 30, and a flat 20 for the
        // Amazon pattern. An exact amount within a day adds a 10-point bonus, and the total is
        // clamped to 0 to 100. An exact amount on the ship date gives 50 + 30 + 20 + 10 = 110,
        // clamped to 100; a 0.50 difference two days out gives 30 + 18 + 20 = 68.
        var score = 0;
        var reasons = new List<string>();
        var warnings = new List<string>();
        var txnAmount = Math.Abs(txn.Amount.Amount);

        // ─── Amount Match (50 points max) ────────────────────
        var order_amt = order.PaymentAmount > 0 ? order.PaymentAmount : order.GrandTotal;
        var amountDiff = Math.Abs(order_amt - txnAmount);
        if (amountDiff < 0.01m)
        {
            score += 50;
            reasons.Add("Exact amount match");
        }
        else if (amountDiff < 1.00m)
        {
            score += 30;
            reasons.Add($"Close amount (diff: ${amountDiff:F2})");
        }
        else if (amountDiff < 5.00m)
        {
            score += 15;
            warnings.Add($"Amount differs by ${amountDiff:F2}");
        }
        else
        {
            warnings.Add($"Large amount difference: ${amountDiff:F2}");
        }

        // Flag rewards/gift card usage when payment differs significantly
        if (order.PaymentAmount > 0 && Math.Abs(order.PaymentAmount - order.GrandTotal) > 0.01m)
        {
            // This warning is informational only and does not change the score.
            warnings.Add($"Order total ${order.GrandTotal:F2}, charged ${order.PaymentAmount:F2} (rewards/gift card used)");
        }

        // ─── Date Match (30 points max) ───────────────────────
        // Payment processing can take days, so ship date may differ from transaction date
        var dayDiff = Math.Abs(order.ShipDate.DayNumber - txn.Date.DayNumber);
        if (dayDiff == 0)
        {
            score += 30;
            reasons.Add("Same day as ship date");
        }
        else if (dayDiff <= 1)
        {
            score += 25;
            reasons.Add("Within 1 day of ship date");
        }
        else if (dayDiff <= 3)
        {
            score += 18;
            reasons.Add($"{dayDiff} days from ship date");
        }
        else if (dayDiff <= 7)
        {
            score += 12;
            warnings.Add($"{dayDiff} days from ship date");
        }
        else
        {
            warnings.Add($"{dayDiff} days from ship date");
        }

        // ─── Amazon Pattern (20 points) ──────────────────────
        // The transaction was already identified as Amazon by the caller
        score += 20;
        // The 20 pattern points are granted without a check, so this scorer is only meaningful for
        // transactions already identified as Amazon.
        reasons.Add("Amazon transaction pattern");

        // Bonus: Perfect date + amount match
        if (amountDiff < 0.01m && dayDiff <= 1)
        {
            score += 10;
            reasons.Add("Perfect amount + date match");
        }

        // Nothing here subtracts, so the lower clamp never changes the result. The upper clamp
        // only trims the bonus cases.
        return (Math.Min(100, Math.Max(0, score)), reasons, warnings);
    }

    /// <summary>
    /// Lighter scoring for pending (not yet downloaded) transactions.
    /// Trusts Amazon patterns and doesn't require splits to exist yet.
    /// </summary>
    private (int Score, List<string> Reasons, List<string> Warnings) CalculateMatchScoreForPendingTransaction(
        AmazonOrder order,
        decimal txnAmount,
        DateOnly txnDate,
        string combinedPayeeMemo)
    {
        // Uses the same amount, date and bonus bands as CalculateMatchScoreForOrder. The pattern
        // points depend on which AmazonPatterns entry first matches the combined payee and memo.
        var score = 0;
        var reasons = new List<string>();
        var warnings = new List<string>();

        // ─── Amount Match (50 points max) ────────────────────
        var order_amt = order.PaymentAmount > 0 ? order.PaymentAmount : order.GrandTotal;
        var amountDiff = Math.Abs(order_amt - txnAmount);
        if (amountDiff < 0.01m)
        {
            score += 50;
            reasons.Add("Exact amount match");
        }
        else if (amountDiff < 1.00m)
        {
            score += 30;
            reasons.Add($"Close amount (diff: ${amountDiff:F2})");
        }
        else if (amountDiff < 5.00m)
        {
            score += 15;
            warnings.Add($"Amount differs by ${amountDiff:F2}");
        }
        else
        {
            warnings.Add($"Large amount difference: ${amountDiff:F2}");
        }

        // Flag rewards/gift card usage when payment differs significantly
        if (order.PaymentAmount > 0 && Math.Abs(order.PaymentAmount - order.GrandTotal) > 0.01m)
        {
            warnings.Add($"Order total ${order.GrandTotal:F2}, charged ${order.PaymentAmount:F2} (rewards/gift card used)");
        }

        // ─── Date Match (30 points max) ───────────────────────
        var dayDiff = Math.Abs(order.ShipDate.DayNumber - txnDate.DayNumber);
        if (dayDiff == 0)
        {
            score += 30;
            reasons.Add("Same day as ship date");
        }
        else if (dayDiff <= 1)
        {
            score += 25;
            reasons.Add("Within 1 day of ship date");
        }
        else if (dayDiff <= 3)
        {
            score += 18;
            reasons.Add($"{dayDiff} days from ship date");
        }
        else if (dayDiff <= 7)
        {
            score += 12;
            warnings.Add($"{dayDiff} days from ship date");
        }
        else
        {
            warnings.Add($"{dayDiff} days from ship date");
        }

        // ─── Amazon Pattern (20-30 points) ───────────────────
        var amazonPatternFound = false;
        for (int i = 0; i < AmazonPatterns.Length && !amazonPatternFound; i++)
        {
            if (AmazonPatterns[i].IsMatch(combinedPayeeMemo))
            {
                // Points fall by 2 per position, with a floor of 10: index 0 (Prime) gives 20,
                // index 2 (marketplace) 16, and index 9 (generic) 10. An exact same-day
                // marketplace match scores 50 + 30 + 16 + 10 = 106, clamped to 100.
                var patternScore = 20 - (i * 2);
                score += Math.Max(10, patternScore);
                reasons.Add("Amazon pattern detected");
                amazonPatternFound = true;
            }
        }

        // Fallback: we already pre-filtered transactions to Amazon-only
        if (!amazonPatternFound)
        {
            // Reached only if no pattern matches, which the caller's gate normally rules out. The
            // flat 20 then equals what CalculateMatchScoreForOrder grants.
            score += 20;
            reasons.Add("Amazon transaction (pre-filtered)");
        }

        // Pending transactions don't have splits or links yet — no penalties

        // Bonus: Perfect date + amount match
        if (amountDiff < 0.01m && dayDiff <= 1)
        {
            score += 10;
            reasons.Add("Perfect amount + date match");
        }

        return (Math.Min(100, Math.Max(0, score)), reasons, warnings);
    }

    /// <summary>
    /// Records a manual match between an Amazon order and a transaction
    /// and links the transaction back to the order.
    /// </summary>
    public async Task RecordMatchAsync(
        Guid orderId,
        Guid transactionId,
        int confidence,
        string? notes = null,
        CancellationToken cancellationToken = default)
    {
        // Both entities must exist, otherwise InvalidOperationException is thrown before anything
        // changes. The order and the transaction are updated together and saved in one
        // SaveChangesAsync call at the end.
        var order = await _orderRepository.GetByIdWithItemsAsync(new AmazonOrderId(orderId), cancellationToken);
        if (order is null)
        {
            throw new InvalidOperationException($"Order {orderId} not found.");
        }

        var transaction = await _transactionRepository.GetByIdAsync(new TransactionId(transactionId), cancellationToken);
        if (transaction is null)
        {
            throw new InvalidOperationException($"Transaction {transactionId} not found.");
        }

        // Guard: Don't re-match if already matched to the same transaction
        if (order.IsMatched)
        {
            var currentTxnId = order.MatchedTransactionId;
            // Re-recording the same pair returns early without saving, so repeating the call is
            // harmless. A match to a different transaction falls through to RecordMatch.
            if (currentTxnId is not null && currentTxnId.Value == transactionId)
            {
                _logger.LogInformation(
                    "Order {OrderId} already matched to transaction {TransactionId} — skipping re-record",
                    order.OrderId, transactionId);
                return; // Already matched — nothing to do
            }
        }

        order.RecordMatch(new TransactionId(transactionId), confidence, notes);
        _orderRepository.Update(order);

        // Link the transaction back to the order
        var linkedItemsSummary = order.ItemsSummary;
        // Keeps the summary in the link label to 60 characters: a 75-character summary becomes its
        // first 57 characters plus "...".
        if (linkedItemsSummary.Length > 60)
            linkedItemsSummary = linkedItemsSummary[..57] + "...";
        transaction.LinkToAmazonOrder(order.Id, $"Amazon: {linkedItemsSummary}");
        await _transactionRepository.UpdateAsync(transaction, cancellationToken);

        _logger.LogInformation(
            "Matched Amazon order {OrderId} to transaction {TransactionId} (Status={Status}) with confidence {Confidence}",
            order.OrderId, transactionId, transaction.Status, confidence);

        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Records a manual match between an Amazon charge and a transaction.
    /// All orders under the charge will be considered matched.
    /// </summary>
    public async Task RecordChargeMatchAsync(
        Guid chargeId,
        Guid transactionId,
        int confidence,
        CancellationToken cancellationToken = default)
    {
        // Only the charge entity is changed and saved here. The transaction is neither loaded nor
        // checked for existence, and the orders under the charge are not touched by this method.
        var charge = await _chargeRepository.GetByIdAsync(new AmazonChargeId(chargeId), cancellationToken);
        if (charge is null)
        {
            throw new InvalidOperationException($"AmazonCharge {chargeId} not found.");
        }

        var transactionIdVo = new TransactionId(transactionId);

        // Guard: Don't re-match if already matched to the same transaction
        if (charge.IsMatched && charge.MatchedTransactionId?.Value == transactionId)
        {
            _logger.LogInformation(
                "Charge {ChargeId} already matched to transaction {TxnId} — skipping re-record",
                charge.ChargeIdentifier, transactionId);
            // A re-record for the same transaction returns before saving. A charge linked to a
            // different transaction falls through to RecordMatch.
            return;
        }

        charge.RecordMatch(transactionIdVo, confidence);
        _chargeRepository.Update(charge);

        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation(
            "Recorded charge match: {ChargeId} (IsRefund={IsRefund}) → transaction {TxnId}, confidence {Confidence}",
            charge.ChargeIdentifier, charge.IsRefund, transactionId, confidence);
    }

    /// <summary>
    /// Clears the match from an Amazon order.
    /// </summary>
    public async Task ClearMatchAsync(Guid orderId, CancellationToken cancellationToken = default)
    {
        // Throws InvalidOperationException for an unknown order. Otherwise it clears the order's
        // match, unlinks the transaction if it still exists, and saves both in one call.
        var order = await _orderRepository.GetByIdWithItemsAsync(new AmazonOrderId(orderId), cancellationToken);
        if (order is null)
        {
            throw new InvalidOperationException($"Order {orderId} not found.");
        }

        // Get the matched transaction ID to unlink it
        var matchedTxnId = order.MatchedTransactionId;

        // The linked id was captured on the previous line, before ClearMatch runs, so the
        // transaction can still be found however ClearMatch changes the order.
        order.ClearMatch();
        _orderRepository.Update(order);

        // Unlink the transaction from Amazon
        if (matchedTxnId is not null)
        {
            var transaction = await _transactionRepository.GetByIdAsync(matchedTxnId, cancellationToken);
            // A transaction that no longer exists is ignored, and the order is still cleared.
            if (transaction is not null)
            {
                transaction.ClearAmazonOrderLink();
                await _transactionRepository.UpdateAsync(transaction, cancellationToken);
            }
        }

        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation(
            "Cleared match from Amazon order {OrderId}",
            order.OrderId);
    }

    /// <summary>
    /// Creates splits for an Amazon order based on its items.
    /// </summary>
    public async Task<Guid> CreateSplitTransactionAsync(
        Guid orderId,
        IReadOnlyDictionary<Guid, Guid>? itemCategories = null,
        Guid? shippingCategoryId = null,
        Guid? defaultCategoryId = null,
        IReadOnlyDictionary<Guid, decimal>? filteredItemAmounts = null,
        CancellationToken cancellationToken = default,
        Guid? transactionIdOverride = null,
        bool preserveOrderState = false)
    {
        // Replaces a transaction's splits with one split per order item, an optional shipping
        // split and an adjustment split for any difference, all signed like the transaction. The
        // target is transactionIdOverride when given, else the order's matched transaction.
        // preserveOrderState skips both the CanCreateSplit check and MarkSplitCreated.
        var order = await _orderRepository.GetByIdWithItemsAsync(new AmazonOrderId(orderId), cancellationToken);
        if (order is null)
        {
            throw new InvalidOperationException($"Order {orderId} not found.");
        }

        // Allow split creation for any state EXCEPT already split
        if (!preserveOrderState && !order.CanCreateSplit)
        {
            throw new InvalidOperationException(
                $"Order is not in a valid state to create splits. Current status: {order.MatchStatus}");
        }

        var transactionId = transactionIdOverride.HasValue
            ? new TransactionId(transactionIdOverride.Value)
            : order.MatchedTransactionId;
        // Without an override, an unmatched order has no target, and the call fails here before
        // any split is touched.
        if (transactionId is null)
        {
            throw new InvalidOperationException("Order is not matched to a transaction.");
        }

        // An order with no items fails here, even if its shipping alone could be split.
        if (order.Items.Count == 0)
        {
            throw new InvalidOperationException("No items found for this order.");
        }

        // Splits are loaded with the transaction so the existing ones can be counted and cleared.
        var transaction = await _transactionRepository.GetByIdWithSplitsAsync(transactionId, cancellationToken);
        if (transaction is null)
        {
            throw new InvalidOperationException($"Target transaction {transactionId.Value} not found.");
        }

        _logger.LogDebug(
            "CreateSplitTransactionAsync: Transaction {TxnId} Status={Status}, can add splits",
            transaction.Id.Value, transaction.Status);

        _logger.LogDebug(
            "CreateSplitTransactionAsync: Transaction amount={TxnAmount}, existing splits={SplitCount}",
            transaction.Amount, transaction.Splits.Count);

        // Clear existing splits
        if (transaction.Splits.Count > 0)
        {
            _logger.LogDebug("Clearing {Count} existing splits", transaction.Splits.Count);
            // Existing splits are always removed first, so calling this again rebuilds the splits
            // instead of adding to them.
            transaction.ClearSplits();
        }

        // Create CategoryId objects from defaults
        CategoryId? defCatId = defaultCategoryId.HasValue
            ? new CategoryId(defaultCategoryId.Value)
            : null;

        // Filter items to only those included in the bank charge
        var isFiltered = filteredItemAmounts is { Count: > 0 };
        // Filtered mode is on only for a non-empty map. Items whose ids are missing from the map
        // are left out entirely, and the amounts of kept items come from the map rather than from
        // LineTotal.
        var itemsForSplits = isFiltered
            ? order.Items.Where(i => filteredItemAmounts!.ContainsKey(i.Id.Value)).ToList()
            : order.Items.ToList();

        // Pre-calculate total planned amount to detect discrepancies (tax, adjustments, etc.)
        var txnAmount = Math.Abs(transaction.Amount.Amount);
        // All planning uses positive amounts. The sign is reapplied to each split, so a debit
        // transaction gets negative splits that add up to its amount.
        var sign = transaction.Amount.Amount < 0 ? -1m : 1m;

        var plannedItemsTotal = 0m;
        foreach (var item in itemsForSplits)
        {
            var amount = isFiltered && filteredItemAmounts!.TryGetValue(item.Id.Value, out var filtered)
                ? filtered
                : item.LineTotal;
            plannedItemsTotal += amount;
        }

        // Shipping is split only when not filtering and the order's shipping is above zero. In
        // filtered mode, the adjustment absorbs whatever part of the bank amount the mapped item
        // amounts do not cover.
        var hasShipping = !isFiltered && order.ShippingTotal > 0;
        if (hasShipping)
        {
            plannedItemsTotal += order.ShippingTotal;
        }

        // Worked example: a bank amount of -53.47 with items 24.99 and 19.99 and shipping 5.99
        // plans 50.97, so the adjustment is 2.50, above 0.10. The splits become -2.50, -24.99,
        // -19.99 and -5.99, totalling -53.47.
        var adjustmentAmount = txnAmount - plannedItemsTotal;

        _logger.LogDebug(
            "Pre-calculated: items+shipping={PlannedTotal:C}, transaction={TxnAmount:C}, diff={Diff:C}",
            plannedItemsTotal, txnAmount, adjustmentAmount);

        // Splits are collected first and applied in one step. Any adjustment split is added before
        // the item splits, so it comes first in the list.
        var splitsToAdd = new List<(Money Amount, CategoryId? Category, string Memo)>();

        // If there's a difference (tax, adjustment, rounding), add an "Adjustment" split for the difference
        if (Math.Abs(adjustmentAmount) > 0 && Math.Abs(adjustmentAmount) <= 0.10m)
        {
            _logger.LogInformation(
                "Adding rounding adjustment split of {Adjustment:C} to balance items ({PlannedTotal:C}) with transaction ({TxnAmount:C})",
                adjustmentAmount, plannedItemsTotal, txnAmount);
            // Any non-zero difference gets a split in the default category; the 0.10 boundary only
            // chooses the memo and whether a warning is logged. A negative difference, where the
            // items exceed the bank amount, produces a split of the opposite sign.
            splitsToAdd.Add((Money.USD(sign * adjustmentAmount), defCatId, "Rounding adjustment"));
        }
        else if (Math.Abs(adjustmentAmount) > 0.10m)
        {
            // For larger differences (> $0.10), still create an adjustment split but log a warning
            _logger.LogWarning(
                "Large difference {Diff:C} between items ({PlannedTotal:C}) and transaction ({TxnAmount:C}) — adding adjustment",
                adjustmentAmount, plannedItemsTotal, txnAmount);
            splitsToAdd.Add((Money.USD(sign * adjustmentAmount), defCatId, "Amazon order adjustment (tax/discount/rounding)"));
        }

        // Create splits for each item (filtered if applicable)
        _logger.LogDebug("Creating splits from {Count} order items (filtered={IsFiltered}), itemCategories has {CatCount} entries",
            itemsForSplits.Count, isFiltered, itemCategories?.Count ?? 0);

        foreach (var item in itemsForSplits)
        {
            CategoryId? splitCategory = null;
            // Category precedence for each item: the caller's itemCategories entry, then the
            // item's own CategoryId, then defaultCategoryId, which may itself be null.
            if (itemCategories != null && itemCategories.TryGetValue(item.Id.Value, out var catId))
            {
                splitCategory = new CategoryId(catId);
            }
            else if (item.CategoryId != null)
            {
                splitCategory = item.CategoryId;
            }
            else
            {
                splitCategory = defCatId;
            }

            // Use filtered amount if available, otherwise full line total
            var splitAmount = isFiltered && filteredItemAmounts!.TryGetValue(item.Id.Value, out var filteredAmt)
                ? filteredAmt
                : item.LineTotal;

            _logger.LogDebug("  Adding split: '{Memo}' amount={Amount:C}, category={Cat}",
                item.ProductTitle.Length > 50 ? item.ProductTitle[..50] + "..." : item.ProductTitle,
                sign * splitAmount, splitCategory?.Value.ToString() ?? "(none)");

            // The memo is the product title cut to 200 characters, and every split amount is built
            // with Money.USD.
            splitsToAdd.Add((Money.USD(sign * splitAmount),
                splitCategory,
                item.ProductTitle.Length > 200 ? item.ProductTitle[..200] : item.ProductTitle));
        }

        // Add shipping split (only when NOT filtering — with filtering, shipping is excluded)
        if (hasShipping)
        {
            // Shipping uses shippingCategoryId when supplied, else the default category.
            var shippingCat = shippingCategoryId.HasValue
                ? new CategoryId(shippingCategoryId.Value)
                : defCatId;

            _logger.LogDebug("  Adding shipping split: {Amount:C}, category={Cat}",
                sign * order.ShippingTotal,
                shippingCat?.Value.ToString() ?? "(none)");

            splitsToAdd.Add((Money.USD(sign * order.ShippingTotal), shippingCat, "Shipping"));
        }

        // Apply all splits at once using ConvertToSplit to preserve the Transaction
        if (splitsToAdd.Count >= 2)
        {
            // Two or more splits go through ConvertToSplit together, and exactly one is added with
            // AddSplit. Zero splits, possible only when no item is kept and the bank amount is
            // zero, leaves the transaction without splits.
            transaction.ConvertToSplit(splitsToAdd);
        }
        else if (splitsToAdd.Count == 1)
        {
            // Single split - just add it directly
            var (amount, category, memo) = splitsToAdd[0];
            transaction.AddSplit(amount, category, memo);
        }

        await _transactionRepository.UpdateAsync(transaction, cancellationToken);

        // With preserveOrderState, the order is not marked as split and its status is left as it
        // was.
        if (!preserveOrderState)
        {
            order.MarkSplitCreated();
            _orderRepository.Update(order);
        }

        // The transaction update and any order status change are written together by this single
        // save.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        _logger.LogInformation(
            "Created {SplitCount} splits for Amazon order {OrderId} on transaction {TxnId}",
            order.Items.Count + (order.ShippingTotal > 0 ? 1 : 0), order.OrderId, transactionId.Value);

        // Returns the id of the transaction that received the splits. When an override was given,
        // this can differ from the order's matched transaction.
        return transactionId.Value;
    }

    /// <summary>
    /// Auto-matches all unmatched Amazon orders to transactions based on amount and date proximity.
    /// </summary>
    public async Task<int> AutoMatchUnmatchedOrdersAsync(int? minimumConfidence = null, CancellationToken cancellationToken = default)
    {
        // Runs charge-centric matching first, then tries every unmatched order through
        // FindMatchesAsync. The returned count adds both phases.
        var matchedCount = 0;
        // An explicit minimumConfidence replaces AutoMatchThreshold for the order phase only. The
        // charge phase records confidence 90 without consulting it.
        var threshold = minimumConfidence ?? _settings.AutoMatchThreshold;

        // ── Phase 1: Charge-centric matching ──
        var chargeMatched = await AutoMatchChargesAsync(cancellationToken);
        matchedCount += chargeMatched;

        // ── Phase 2: Order-centric matching (fallback) ──
        var orders = await _orderRepository.GetUnmatchedAsync(cancellationToken);

        var orderMatched = 0;
        var orderFailed = 0;

        foreach (var order in orders)
        {
            try
            {
                // Find best matching transaction
                var matchResult = await FindMatchesAsync(order.Id.Value, cancellationToken);

                // A best match at or above the threshold is recorded through RecordMatchAsync,
                // which saves immediately, so each auto-match is persisted on its own.
                if (matchResult.MatchFound && matchResult.BestMatch is not null && matchResult.BestMatch.Score >= threshold)
                {
                    // Auto-confirm the match
                    await RecordMatchAsync(
                        order.Id.Value,
                        matchResult.BestMatch.TransactionId,
                        matchResult.BestMatch.Score,
                        "Auto-matched (order total)",
                        cancellationToken);
                    orderMatched++;
                    continue;
                }

                // Below the threshold, an order with several candidates is flagged for review.
                // With exactly one candidate below the threshold, nothing happens and the order
                // stays as it was.
                if (matchResult.MatchFound && matchResult.Candidates.Count > 1)
                {
                    // Multiple candidates with similar scores - leave for manual review
                    order.MarkForReview("Multiple potential matches found");
                    _orderRepository.Update(order);
                    continue;
                }

                // Orders with no candidate are marked unmatched, using the reason from
                // FindMatchesAsync.
                if (!matchResult.MatchFound)
                {
                    order.MarkUnmatched(matchResult.NoMatchReason);
                    _orderRepository.Update(order);
                }
            }
            catch (Exception ex)
            {
                // A failing order is counted and logged, and the loop continues with the next one.
                orderFailed++;
                _logger.LogWarning(ex,
                    "[OrderMatch] Failed to match order {OrderId} ({Amount}): {Error}",
                    order.OrderId, order.GrandTotal, ex.Message);
            }
        }

        // Runs only when at least one order was auto-matched in this loop. In that case the review
        // and unmatched markings made above are saved along with it.
        if (orderMatched > 0)
        {
            await _unitOfWork.SaveChangesAsync(cancellationToken);
        }

        matchedCount += orderMatched;

        _logger.LogInformation(
            "Auto-match complete: {ChargeMatched} via charges, {OrderMatched} via order totals, {Total} total",
            chargeMatched, orderMatched, matchedCount);

        return matchedCount;
    }

    /// <summary>
    /// Charge-centric matching: iterates unmatched charges, finds bank transactions
    /// that match amount/date, then links the entire charge+orders as a unit.
    /// This handles multi-order charges and Subscribe & Save consolidations.
    /// </summary>
    private async Task<int> AutoMatchChargesAsync(CancellationToken ct)
    {
        // Walks unmatched charges newest first and pairs each with one unused Amazon transaction
        // of the same absolute amount, matching direction and a date within DateToleranceDays. It
        // then links the charge and, for purchases, its eligible orders. All changes are saved
        // once at the end.
        var unmatchedCharges = await _chargeRepository.GetUnmatchedAsync(ct);
        if (unmatchedCharges.Count == 0)
        {
            _logger.LogDebug("[ChargeMatch] No unmatched charges to process");
            return 0;
        }

        _logger.LogInformation("[ChargeMatch] Processing {Count} unmatched charges", unmatchedCharges.Count);

        var accountLast4 = await BuildAccountLast4MapAsync(ct);

        // Build a reverse map: Last4 digits → list of account GUIDs
        var last4ToAccounts = new Dictionary<string, List<Guid>>();
        // The reverse map lets a charge's card digits select transactions from any account ending
        // in those digits. Several accounts can share the same last four.
        foreach (var (accountId, last4) in accountLast4)
        {
            if (!last4ToAccounts.ContainsKey(last4))
                last4ToAccounts[last4] = [];
            last4ToAccounts[last4].Add(accountId);
        }

        // Determine the date range of all charges for a single bulk transaction query
        var dateTolerance = _settings.DateToleranceDays;
        // One query covers every charge, from the earliest charge date minus the tolerance to the
        // latest plus the tolerance. Each charge then narrows to its own window in memory.
        var minChargeDate = unmatchedCharges.Min(c => c.ChargeDate);
        var maxChargeDate = unmatchedCharges.Max(c => c.ChargeDate);
        var txnStartDate = minChargeDate.AddDays(-dateTolerance);
        var txnEndDate = maxChargeDate.AddDays(dateTolerance);

        var allAmazonTransactions = await _transactionRepository.GetByDateRangeAsync(txnStartDate, txnEndDate, activeOnly: true, ct);

        // Filter to just Amazon-pattern transactions
        var amazonSpec = new AmazonTransactionSpecification();
        // Only the payee name is tested here, original name first, and
        // AmazonTransactionSpecification decides which names count as Amazon. Memos are not
        // considered.
        var amazonTransactions = allAmazonTransactions.Where(t =>
        {
            var payee = t.PayeeOriginalName ?? t.PayeeDisplayName ?? "";
            return amazonSpec.IsSatisfiedBy(payee);
        }).ToList();

        _logger.LogInformation(
            "[ChargeMatch] Found {TxnCount} Amazon transactions in date range {Start} to {End}",
            amazonTransactions.Count, txnStartDate, txnEndDate);

        // Build a set of already-matched transaction IDs to avoid double-linking
        var matchedTransactionIds = new HashSet<Guid>();
        // Transactions that already carry an Amazon order link start out as used. Each transaction
        // picked below is added too, so no transaction goes to two charges in one run.
        foreach (var t in amazonTransactions)
        {
            if (t.AmazonOrderId is not null)
                matchedTransactionIds.Add(t.Id.Value);
        }

        var matchedCount = 0;
        var failedCount = 0;

        // Sort charges by date descending — newer charges get first pick of transactions
        var sortedCharges = unmatchedCharges.OrderByDescending(c => c.ChargeDate).ToList();

        foreach (var charge in sortedCharges)
        {
            // Cancellation is checked outside the try block, so it stops the whole run instead of
            // counting as a failed charge.
            ct.ThrowIfCancellationRequested();

            try
            {
                var chargeAmount = charge.ChargeAmount;
                var chargeDate = charge.ChargeDate;

                // Find transactions matching AMOUNT and DATE
                // CONSTRAINT: only match transactions whose sign matches the charge type
                // (refunds are positive/credits, purchases are negative/debits)
                var candidates = amazonTransactions
                    .Where(t => !matchedTransactionIds.Contains(t.Id.Value))
                    .Where(t => charge.IsRefund ? t.Amount.Amount > 0 : t.Amount.Amount < 0)
                    .Where(t => Math.Abs(Math.Abs(t.Amount.Amount) - chargeAmount) < 0.01m)
                    .Where(t => Math.Abs(t.Date.DayNumber - chargeDate.DayNumber) <= dateTolerance)
                    .ToList();

                // A charge with no candidate is left unmatched and appears in the final log as
                // skipped. Because of the direction filter above, a zero bank amount never pairs
                // with any charge.
                if (candidates.Count == 0)
                    continue;

                // Select best candidate:
                // 1. If several, prefer those matching the charge's CardLast4
                // 2. Then prefer the one closest to the charge date
                Transaction selectedTxn;
                // Selection mirrors waterfall level A from the other side. Card digits come first
                // when the charge has them and some account uses them, then the nearest
                // transaction date, and the stable ordering keeps earlier transactions on ties.
                if (candidates.Count == 1)
                {
                    selectedTxn = candidates[0];
                }
                else
                {
                    // Try to match by account last 4
                    if (!string.IsNullOrEmpty(charge.CardLast4) &&
                        last4ToAccounts.TryGetValue(charge.CardLast4, out var cardAccounts))
                    {
                        var cardMatch = candidates
                            .Where(t => cardAccounts.Contains(t.AccountId.Value))
                            .ToList();
                        if (cardMatch.Count > 0)
                        {
                            selectedTxn = cardMatch
                                .OrderBy(t => Math.Abs(t.Date.DayNumber - chargeDate.DayNumber))
                                .First();
                        }
                        else
                        {
                            selectedTxn = candidates
                                .OrderBy(t => Math.Abs(t.Date.DayNumber - chargeDate.DayNumber))
                                .First();
                        }
                    }
                    else
                    {
                        selectedTxn = candidates
                            .OrderBy(t => Math.Abs(t.Date.DayNumber - chargeDate.DayNumber))
                            .First();
                    }
                }

                // ── Link the charge to the transaction ──
                charge.RecordMatch(selectedTxn.Id, 90);
                // The charge is linked with confidence 90 before any order. The transaction is
                // marked as used right away so later charges cannot pick it.
                _chargeRepository.Update(charge);
                matchedTransactionIds.Add(selectedTxn.Id.Value);

                // Refund charges: only link the charge record — do NOT link the transaction
                // to an order or create orders. The charge is already linked to the transaction above.
                if (charge.IsRefund)
                {
                    // Refunds stop after the charge link: no order is linked, and the transaction
                    // gets no Amazon order reference.
                    matchedCount++;
                    continue;
                }

                // ── Link all orders under this charge ──
                var linkedFirst = false;
                foreach (var link in charge.ChargeOrders)
                {
                    // A link whose Order is not loaded is fetched with items, and a missing order
                    // is skipped.
                    var order = link.Order ?? await _orderRepository.GetByIdWithItemsAsync(link.OrderId, ct);
                    if (order is null) continue;

                    // Orders that CanMatch rejects are left alone, but the charge still counts as
                    // matched.
                    if (order.CanMatch)
                    {
                        order.RecordMatch(selectedTxn.Id, 90, $"Charge-matched: {charge.ChargeIdentifier}");
                        _orderRepository.Update(order);

                        // Link the first order to the transaction's AmazonOrderId field
                        if (!linkedFirst)
                        {
                            // Only the first eligible order is written onto the transaction. A
                            // combined charge labels it with the order count, a single charge with
                            // that order's summary, cut to 60 characters.
                            var itemsDesc = charge.IsMultiOrder
                                ? $"Amazon ({charge.OrderCount} orders)"
                                : order.ItemsSummary;
                            if (itemsDesc.Length > 60)
                                itemsDesc = itemsDesc[..57] + "...";

                            selectedTxn.LinkToAmazonOrder(order.Id, $"Amazon: {itemsDesc}");
                            await _transactionRepository.UpdateAsync(selectedTxn, ct);
                            linkedFirst = true;
                        }
                    }
                }

                matchedCount++;

                if (matchedCount % 50 == 0)
                {
                    _logger.LogInformation("[ChargeMatch] Progress: {Matched} charges matched so far...", matchedCount);
                }
            }
            catch (Exception ex)
            {
                failedCount++;
                _logger.LogWarning(ex,
                    "[ChargeMatch] Failed to match charge {ChargeId} ({Amount} on {Date}): {Error}",
                    charge.ChargeIdentifier, charge.ChargeAmount, charge.ChargeDate, ex.Message);
            }
        }

        // Nothing is saved per charge. A single SaveChangesAsync writes every charge, order and
        // transaction change, and only if something matched.
        if (matchedCount > 0)
        {
            await _unitOfWork.SaveChangesAsync(ct);
        }

        // The skipped figure is the charges that found no candidate, worked out as total minus
        // matched minus failed.
        _logger.LogInformation(
            "[ChargeMatch] Matched {Matched} charges to bank transactions ({Failed} failures, {Skipped} no candidates)",
            matchedCount, failedCount, unmatchedCharges.Count - matchedCount - failedCount);

        return matchedCount;
    }

    /// <summary>
    /// Gets all unmatched orders for a user's review queue.
    /// </summary>
    public async Task<IReadOnlyList<AmazonOrderSummaryDto>> GetOrdersNeedingMatchingAsync(
        CancellationToken cancellationToken = default)
    {
        // A read-only projection of GetUnmatchedAsync into summary DTOs. It changes nothing and
        // saves nothing.
        var orders = await _orderRepository.GetUnmatchedAsync(cancellationToken);
        return orders.Select(o => new AmazonOrderSummaryDto
        {
            Id = o.Id.Value,
            OrderId = o.OrderId,
            ShipDate = o.ShipDate,
            GrandTotal = o.GrandTotal,
            ItemsSummary = o.ItemsSummary,
            ItemCount = o.ItemCount,
            MatchStatus = o.MatchStatus,
            MatchConfidence = o.MatchConfidence
        }).ToList();
    }

    /// <summary>
    /// Scorer used by FindMatchesAsync. It uses the same amount and date bands as the other scorers
    /// but has no bonus. Pattern points fall by 2 per AmazonPatterns position down to 10, a missing
    /// pattern only adds a warning, and existing splits cost 20 and an existing order link 50.
    /// Exact amount, same day and the marketplace pattern give 50 + 30 + 16 = 96; with an existing
    /// link this drops to 46, below the default minimum of 50.
    /// </summary>
    private (int Score, List<string> Reasons, List<string> Warnings) CalculateMatchScore(
        AmazonOrder order,
        Transaction txn)
    {
        var score = 0;
        var reasons = new List<string>();
        var warnings = new List<string>();
        var txnAmount = Math.Abs(txn.Amount.Amount);

        // ─── Amount Match (50 points max) ────────────────────
        var order_amt = order.PaymentAmount > 0 ? order.PaymentAmount : order.GrandTotal;
        var amountDiff = Math.Abs(order_amt - txnAmount);
        if (amountDiff < 0.01m)
        {
            score += 50;
            reasons.Add("Exact amount match");
        }
        else if (amountDiff < 1.00m)
        {
            score += 30;
            reasons.Add($"Close amount match (diff: ${amountDiff:F2})");
        }
        else if (amountDiff < 5.00m)
        {
            score += 15;
            warnings.Add($"Amount differs by ${amountDiff:F2}");
        }
        else
        {
            warnings.Add($"Large amount difference: ${amountDiff:F2}");
        }

        // Flag rewards/gift card usage when payment differs significantly
        if (order.PaymentAmount > 0 && Math.Abs(order.PaymentAmount - order.GrandTotal) > 0.01m)
        {
            warnings.Add($"Order total ${order.GrandTotal:F2}, charged ${order.PaymentAmount:F2}");
        }

        // ─── Date Match (30 points max) ───────────────────────
        // Note: Payment processing can take days
        var dayDiff = Math.Abs(order.ShipDate.DayNumber - txn.Date.DayNumber);
        if (dayDiff == 0)
        {
            score += 30;
            reasons.Add("Same day as ship date");
        }
        else if (dayDiff <= 1)
        {
            score += 25;
            reasons.Add("Within 1 day of ship date");
        }
        else if (dayDiff <= 3)
        {
            score += 18;
            reasons.Add($"{dayDiff} days from ship date");
        }
        else if (dayDiff <= 7)
        {
            score += 12;
            warnings.Add($"{dayDiff} days from ship date");
        }
        else
        {
            warnings.Add($"{dayDiff} days from ship date (may not match)");
        }

        // ─── Amazon/AWS Pattern Detection (20-30 points) ─────
        var awsPayee = (txn.PayeeOriginalName ?? txn.PayeeDisplayName ?? "").ToUpperInvariant();
        // Payee and memo are upper-cased and joined with a space, the same text
        // FindMatchingOrdersForTransactionAsync tests, so both paths rank a transaction by the
        // same pattern.
        var awsMemo = (txn.Memo ?? "").ToUpperInvariant();
        var awsCombined = awsPayee + " " + awsMemo;

        var amazonPatternFound = false;
        for (int i = 0; i < AmazonPatterns.Length; i++)
        {
            if (AmazonPatterns[i].IsMatch(awsCombined))
            {
                // Earlier patterns (more specific) get higher scores
                var patternScore = 20 - (i * 2);
                score += Math.Max(10, patternScore);
                reasons.Add("Amazon pattern detected");
                amazonPatternFound = true;
                break;
            }
        }

        if (!amazonPatternFound)
        {
            warnings.Add("No Amazon identifier in payee/description");
        }

        // ─── Penalties ────────────────────────────────────────

        // Already has splits
        if (txn.Splits.Count > 0)
        {
            score -= 20;
            warnings.Add("Transaction already has splits");
        }

        // Already linked to an Amazon order
        if (txn.AmazonOrderId is not null)
        {
            score -= 50;
            warnings.Add("Transaction already linked to another Amazon order");
        }

        // The lower clamp matters here because penalties can push the sum below zero. A 15-point
        // amount with no date points, no pattern and both penalties gives -55, which is reported
        // as 0.
        return (Math.Min(100, Math.Max(0, score)), reasons, warnings);
    }

    /// <summary>
    /// Extracts the last 4 digits from an account's card ending/account number.
    /// </summary>
    private static string? ExtractAccountLast4(RenlaRa.Domain.Accounts.Account account)
    {
        // Prefers the stored last-four value after trimming asterisks from both ends. It is
        // accepted only if exactly four digits remain; otherwise the account name is tried.
        if (account.AccountNumber is not null && !string.IsNullOrEmpty(account.AccountNumber.LastFourDigits))
        {
            // Strip asterisks: "****7148" -> "7148"
            var raw = account.AccountNumber.LastFourDigits.Trim('*');
            // Anything else, such as "***12" or "12AB", falls through to the name check.
            if (raw.Length == 4 && raw.All(char.IsDigit))
            {
                return raw;
            }
        }

        // Fallback: parse from account name
        var match = AccountNameLast4Regex.Match(account.Name);
        // The name pattern needs a hyphen, whitespace or opening parenthesis before the final four
        // digits. "Checking 1234" yields 1234, while "Card12345" yields nothing.
        if (match.Success)
        {
            return match.Groups[1].Value;
        }

        return null;
    }

    /// <summary>
    /// Builds a dictionary mapping account ID → last 4 digits for all active accounts.
    /// </summary>
    private async Task<Dictionary<Guid, string>> BuildAccountLast4MapAsync(CancellationToken ct)
    {
        // Covers active accounts only. Accounts without recognizable digits are left out, so
        // lookups for them find nothing, and two accounts may map to the same digits.
        var accounts = await _accountRepository.GetActiveAccountsAsync(ct);
        var map = new Dictionary<Guid, string>();

        foreach (var account in accounts)
        {
            var last4 = ExtractAccountLast4(account);
            if (last4 is not null)
            {
                map[account.Id.Value] = last4;
            }
        }

        return map;
    }

    /// <summary>
    /// Also used directly in FindMatchesAsync to drop Prime charges when ExcludePrimeSubscription
    /// is set. The \s* lets it match with or without the space.
    /// </summary>
    [GeneratedRegex(@"AMAZON\s*PRIME", RegexOptions.IgnoreCase)]
    private static partial Regex AmazonPrimeRegex();

    /// <summary>
    /// Index 2 in AmazonPatterns, worth 16 pattern points. Any amount of whitespace, including
    /// none, is allowed between the three words.
    /// </summary>
    [GeneratedRegex(@"AMZN\s*MKTP\s*US", RegexOptions.IgnoreCase)]
    private static partial Regex AmazonMktpRegex();

    /// <summary>
    /// Index 3 in AmazonPatterns, worth 14 pattern points.
    /// </summary>
    [GeneratedRegex(@"AMZN\s*DIGITAL", RegexOptions.IgnoreCase)]
    private static partial Regex AmazonDigitalRegex();

    /// <summary>
    /// The dot is escaped, so only AMAZON.COM with a literal dot matches. AMAZON COM with a space
    /// is left to the generic pattern.
    /// </summary>
    [GeneratedRegex(@"AMAZON\.COM", RegexOptions.IgnoreCase)]
    private static partial Regex AmazonComRegex();

    /// <summary>
    /// Unanchored and last in AmazonPatterns, so any text containing AMAZON or AMZN matches at
    /// least this entry.
    /// </summary>
    [GeneratedRegex(@"(AMAZON|AMZN)", RegexOptions.IgnoreCase)]
    private static partial Regex AmazonGenericRegex();

    /// <summary>
    /// Used only for exclusion; it never adds to a score.
    /// </summary>
    [GeneratedRegex(@"AWS|AMAZON\s*WEB\s*SERVICES", RegexOptions.IgnoreCase)]
    private static partial Regex AwsRegex();

    /// <summary>
    /// The capture takes the letters and digits after the asterisk and stops at the first other
    /// character, such as a space.
    /// </summary>
    [GeneratedRegex(@"AMZN\s*MKTP\s*US\*([A-Za-z0-9]+)", RegexOptions.IgnoreCase)]
    private static partial Regex PaymentRefIdMktpRegex();

    [GeneratedRegex(@"AMAZON\.COM\*([A-Za-z0-9]+)", RegexOptions.IgnoreCase)]
    private static partial Regex PaymentRefIdAmazonComRegex();

    /// <summary>
    /// Requires the asterisk right after AMZN and optional whitespace. It does not fire on the
    /// marketplace form, where other words sit between AMZN and the asterisk.
    /// </summary>
    [GeneratedRegex(@"AMZN\s*\*([A-Za-z0-9]+)", RegexOptions.IgnoreCase)]
    private static partial Regex PaymentRefIdAmznRegex();

    [GeneratedRegex(@"AMAZON\s*PRIME\*([A-Za-z0-9]+)", RegexOptions.IgnoreCase)]
    private static partial Regex PaymentRefIdPrimeRegex();

    /// <summary>
    /// Extracts the last 4 digits from an account name like "CITI CARD (5958)" or "VISA-7148".
    /// </summary>
    [GeneratedRegex(@"[-\s(](\d{4})\)?$")]
    private static partial Regex AccountNameLast4Pattern();

    /// <summary>
    /// Listed first in SubscriptionPatterns, so a Prime Video descriptor is never classed as Prime
    /// membership. The second alternative also matches PRIME VIDEO without the AMAZON prefix.
    /// </summary>
    [GeneratedRegex(@"(AMAZON\s*PRIME\s*VIDEO|PRIME\s*VIDEO)", RegexOptions.IgnoreCase)]
    private static partial Regex AmazonPrimeVideoRegex();

    [GeneratedRegex(@"AMAZON\s*KINDLE|KINDLE\s*UNLIMITED", RegexOptions.IgnoreCase)]
    private static partial Regex AmazonKindleRegex();

    /// <summary>
    /// The bare AUDIBLE alternative matches descriptors that lack the AMAZON prefix.
    /// </summary>
    [GeneratedRegex(@"AMAZON\s*AUDIBLE|AUDIBLE", RegexOptions.IgnoreCase)]
    private static partial Regex AmazonAudibleRegex();

    /// <summary>
    /// The lookaheads reject PRIME followed by VIDEO, MKTP or NOW, with or without spaces in
    /// between, so those descriptors are not taken as membership fees.
    /// </summary>
    [GeneratedRegex(@"AMAZON\s*PRIME(?!\s*VIDEO)(?!\s*MKTP)(?!\s*NOW)", RegexOptions.IgnoreCase)]
    private static partial Regex AmazonPrimeMemberRegex();

    /// <summary>
    /// Matches both the business-prefixed and the B2B form of the Prime descriptor, which are typed
    /// as Business Prime.
    /// </summary>
    [GeneratedRegex(@"AMAZON\s*BUSINESS\s*PRIME|B2B\s*PRIME", RegexOptions.IgnoreCase)]
    private static partial Regex AmazonBusinessPrimeRegex();

    /// <summary>
    /// Second in AmazonPatterns, giving B2B charges 18 pattern points in the pattern-weighted
    /// scorers.
    /// </summary>
    [GeneratedRegex(@"B2B\s*PRIME", RegexOptions.IgnoreCase)]
    private static partial Regex B2BPrimeRegex();

    /// <summary>
    /// Accepts both the WARRANTEE and the WARRANTY spelling after AMAZON.
    /// </summary>
    [GeneratedRegex(@"AMAZON\s*WARRANT(?:EE|Y)", RegexOptions.IgnoreCase)]
    private static partial Regex AmazonWarrantyRegex();

    [GeneratedRegex(@"AMAZON\s*MUSIC", RegexOptions.IgnoreCase)]
    private static partial Regex AmazonMusicRegex();

    /// <summary>
    /// Matches the same AMZN DIGITAL text as AmazonDigitalRegex, plus an AMAZON DIGITAL form. It is
    /// last in SubscriptionPatterns, so it applies only when no named service matched first.
    /// </summary>
    [GeneratedRegex(@"AMAZON\s*DIGITAL|AMZN\s*DIGITAL", RegexOptions.IgnoreCase)]
    private static partial Regex AmazonDigitalServiceRegex();

    /// <summary>
    /// Matches the generic [AMAZON BUSINESS] descriptor with small amounts (possible varying subscription).
    /// Excludes Amazon Business Prime which is handled by the explicit "Business Prime" pattern.
    /// </summary>
    [GeneratedRegex(@"\[?AMAZON\s*BUSINESS\]?(?!\s*PRIME)", RegexOptions.IgnoreCase)]
    private static partial Regex AmazonBusinessRegex();
}
