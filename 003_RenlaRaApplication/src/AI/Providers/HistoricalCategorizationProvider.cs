using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Banking.Services;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Providers;

/// <summary>
/// Tier 0 categorization provider that looks up payee-category mappings
/// from historical transaction data and the Payee Master.
/// 
/// This is the highest priority, lowest-cost provider because:
/// - No external API calls (FREE)
/// - Instant response (<1ms from cache)
/// - Leverages existing user categorization history
/// - High accuracy when the payee has been seen before
/// - Detects transfers (payee name = account name in different case)
/// 
/// Uses Payee Master as the primary source of truth for payee-category mappings.
/// </summary>
public class HistoricalCategorizationProvider : IAICategorizationProvider
{
    private readonly IPayeeMasterRepository _payeeMasterRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IAccountRepository? _accountRepository;
    private readonly ICategorizationCache? _sharedCache;
    private readonly ILogger<HistoricalCategorizationProvider> _logger;
    private readonly ICategoryAuditLogger? _auditLogger;

    // Keywords that indicate a transfer when combined with an account name
    // These are used when the payee name doesn't match an account name directly
    private static readonly string[] TransferKeywords =
    [
        "transfer", "xfer", "trnsfr", "trnsf",
        "payment to", "payment from",
        "send money", "receive money",
        "zelle", "venmo", "paypal", "cash app",
        "wire", "ach transfer",
        "internal transfer", "external transfer",
        "move money", "funds transfer"
    ];

    // Credit card payment specific keywords
    private static readonly string[] CreditCardPaymentKeywords =
    [
        "payment thank you", "payment - thank you", "thank you for your payment",
        "online payment", "mobile payment", "phone payment",
        "autopay", "auto pay", "auto-pay", "automatic payment",
        "payment received", "payment posted",
        "bill pay", "billpay", "web payment",
        "ach payment", "electronic payment"
    ];

    // Keywords that indicate a refund or return
    // These suggest the transaction should be categorized similar to the merchant's regular transactions
    private static readonly string[] RefundKeywords =
    [
        "refund", "return", "credit", "reversal",
        "chargeback", "reimbursement", "rebate",
        "cashback", "cash back", "adjustment",
        "correction", "dispute credit"
    ];

    // Payee cache entry with PayeeMaster data
    private sealed record PayeeMasterCacheEntry(
        Guid Id,
        string DisplayName,
        Guid? CategoryId,
        BusinessType BusinessType,
        int UsageCount);

    // Category cache entry for path lookups
    private sealed record CategoryCacheEntry(
        Guid Id,
        string Name,
        string FullPath);

    // Account cache entry for transfer detection
    private sealed record AccountCacheEntry(
        Guid Id,
        string Name,
        AccountType AccountType);

    private ConcurrentDictionary<string, PayeeMasterCacheEntry>? _payeeLookup;
    private ConcurrentDictionary<string, AccountCacheEntry>? _accountLookup;
    private IReadOnlyDictionary<Guid, CategoryCacheEntry>? _categoryLookup;
    private DateTime _cacheExpiry = DateTime.MinValue;
    private const int CacheMinutes = 10; // Shorter cache to pick up new PayeeMaster entries
    private readonly SemaphoreSlim _cacheLock = new(1, 1);

    public HistoricalCategorizationProvider(
        IPayeeMasterRepository payeeMasterRepository,
        ICategoryRepository categoryRepository,
        ILogger<HistoricalCategorizationProvider> logger,
        IAccountRepository? accountRepository = null,
        ICategorizationCache? sharedCache = null,
        ICategoryAuditLogger? auditLogger = null)
    {
        _payeeMasterRepository = payeeMasterRepository;
        _categoryRepository = categoryRepository;
        _accountRepository = accountRepository;
        _sharedCache = sharedCache;
        _logger = logger;
        _auditLogger = auditLogger;
    }

    public string Name => "Historical Lookup";
    public int Tier => 0;
    public bool IsEnabled => true;
    public bool SupportsBatchProcessing => true;

    public Task<bool> IsAvailableAsync(CancellationToken ct = default)
    {
        // Always available - uses database lookups with internal caching
        return Task.FromResult(true);
    }

    public async Task<CategorizationSuggestionDto> CategorizeAsync(
        CategorizationContextDto context,
        CancellationToken ct = default)
    {
        // Transfer and refund detection read the account and category lookups, so the cache must
        // be loaded before any check runs.
        await EnsureCacheLoadedAsync(ct);

        // Check for transfer FIRST (account-to-account or credit card payment)
        var transferSuggestion = DetectTransfer(context);
        if (transferSuggestion != null)
        {
            _logger.LogDebug(
                "[Historical] Transfer detected: '{Payee}' -> '{Account}'",
                context.PayeeName, transferSuggestion.TransferAccountName);
            return transferSuggestion;
        }

        // Check for refund/return patterns
        var refundSuggestion = DetectRefund(context);
        if (refundSuggestion != null)
        {
            _logger.LogDebug(
                "[Historical] Refund detected: '{Payee}' -> '{Category}'",
                context.PayeeName, refundSuggestion.SuggestedCategoryName);
            return refundSuggestion;
        }

        var suggestion = LookupPayeeMaster(context);

        if (suggestion != null)
        {
            _logger.LogDebug(
                "[Historical] PayeeMaster match: '{Payee}' -> '{Category}' (confidence: {Confidence:P0})",
                context.PayeeName, suggestion.SuggestedCategoryName, suggestion.Confidence);
        }
        // Callers always get a result. A miss is returned as a zero-confidence suggestion with no
        // category, never as null.
        return suggestion ?? CreateEmptySuggestion();
    }

    public async Task<IReadOnlyList<CategorizationSuggestionDto>> CategorizeBatchAsync(
        IReadOnlyList<CategorizationContextDto> contexts,
        CancellationToken ct = default,
        IProgress<(int completed, int total, int retriesUsed)>? progress = null)
    {
        // For an empty batch, nothing is loaded and no progress is reported.
        if (contexts.Count == 0)
            return Array.Empty<CategorizationSuggestionDto>();

        await EnsureCacheLoadedAsync(ct);

        var results = new CategorizationSuggestionDto[contexts.Count];
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var matchCount = 0;
        var transferCount = 0;
        var refundCount = 0;

        // Each row goes through the same transfer, refund and payee order as CategorizeAsync, so
        // single and batch calls give the same answers.
        for (var i = 0; i < contexts.Count; i++)
        {
            var context = contexts[i];

            // Check for transfer FIRST
            var transfer = DetectTransfer(context);
            if (transfer != null)
            {
                results[i] = transfer;
                transferCount++;
                matchCount++;
                continue;
            }

            // Check for refund patterns
            var refund = DetectRefund(context);
            if (refund != null)
            {
                results[i] = refund;
                refundCount++;
                matchCount++;
                continue;
            }

            var suggestion = LookupPayeeMaster(context);

            if (suggestion != null)
            {
                results[i] = suggestion;
                matchCount++;
            }
            else
            {
                results[i] = CreateEmptySuggestion();
            }
        }

        sw.Stop();
        _logger.LogInformation(
            "[Historical] Batch processed {Total} in {ElapsedMs}ms: {Matched} matched ({Transfers} transfers, {Refunds} refunds), {Unmatched} unmatched",
            contexts.Count, sw.ElapsedMilliseconds, matchCount, transferCount, refundCount, contexts.Count - matchCount);

        // Progress is reported once, after the whole batch. The third value passes the total
        // count, not matchCount.
        progress?.Report((1, 1, contexts.Count));

        return results;
    }

    /// <summary>
    /// Detects if a transaction is a transfer based on:
    /// 1. Payee name matching an account name (case-insensitive)
    /// 2. Payee name containing transfer keywords with an account name
    /// 3. Credit card payment patterns (positive amount on credit card from external source)
    /// </summary>
    private CategorizationSuggestionDto? DetectTransfer(CategorizationContextDto context)
    {
        // The payee is lower-cased so it can be compared with the lower-cased, space-stripped
        // account keys. The keyword checks below ignore case anyway.
        var payeeLower = context.PayeeName.ToLowerInvariant();
        var memoLower = context.Memo?.ToLowerInvariant() ?? "";
        var combinedText = payeeLower + " " + memoLower;

        // Check if this is a credit card account receiving a payment
        // This is a CRITICAL case - credit card payments look different depending on source:
        // - From your bank = transfer between your accounts (Financial:Credit Card Payment)
        // - From employer/government = income going to a credit card (unusual but exists)
        // - From merchant = refund (handled elsewhere)
        var isCreditCard = context.AccountType?.Equals("CreditCard", StringComparison.OrdinalIgnoreCase) == true;
        // On a card account a positive amount is money paid in. Only then can a payment keyword
        // mark the row as a card payment. A zero or negative amount skips this branch.
        var isCredit = context.Amount > 0; // Positive = money coming INTO the credit card

        if (isCreditCard && isCredit)
        {
            // Check for credit card payment keywords in the description
            var hasPaymentKeyword = ContainsCreditCardPaymentKeyword(combinedText);

            if (hasPaymentKeyword)
            {
                _logger.LogDebug(
                    "[Historical] Credit card payment detected: '{Payee}' (amount: +{Amount})",
                    context.PayeeName, context.Amount);

                // The suggestion names the account by its display name, never by its Id. If there
                // is no account repository, or no active Checking, Savings or Cash account, the
                // code falls back to the literal name "Checking" below.
                var sourceAccount = FindBestPaymentSourceAccount();

                if (sourceAccount != null)
                {
                    return CreateTransferSuggestion(
                        sourceAccount,
                        confidence: 0.90m,
                        reasoning: $"Credit card payment - likely from '{sourceAccount}'");
                }

                // No source account found - suggest Checking as default
                // User can change to Savings or another account if needed
                return CreateTransferSuggestion(
                    accountName: "Checking",
                    confidence: 0.85m,
                    reasoning: "Credit card payment detected (suggest linking to bank account)");
            }
        }

        // Check for direct account name match in payee (first lookup attempt)
        if (_accountLookup != null && !_accountLookup.IsEmpty)
        {
            // Account keys are lower-cased with spaces stripped, so the payee is checked both
            // ways: a key inside the payee, or the space-stripped payee inside a key. A very short
            // payee can match many accounts, and the first one the dictionary yields wins, so the
            // order is not fixed.
            foreach (var (accountNameNormalized, accountEntry) in _accountLookup)
            {
                // Check if payee name matches an account name
                if (payeeLower.Contains(accountNameNormalized) ||
                    (payeeLower.Replace(" ", "").Length > 0 &&
                     accountNameNormalized.Contains(payeeLower.Replace(" ", ""))))
                {
                    return CreateTransferSuggestion(
                        accountName: accountEntry.Name,
                        confidence: 0.92m,
                        reasoning: $"Payee matches account '{accountEntry.Name}'");
                }
            }
        }

        // Check for transfer keywords + account name pattern
        // E.g., "TRANSFER TO CHECKING", "PAYMENT FROM SAVINGS"
        if (ContainsTransferKeyword(combinedText) && _accountLookup != null)
        {
            // This pass runs only if a transfer keyword appears. It matches the space-stripped
            // account key against text that still has its spaces, so an account named "My
            // Checking" (key "mychecking") is not found in "transfer to my checking".
            foreach (var (accountNameNormalized, accountEntry) in _accountLookup)
            {
                // Check if the description contains the account name
                if (combinedText.Contains(accountNameNormalized))
                {
                    return CreateTransferSuggestion(
                        accountName: accountEntry.Name,
                        confidence: 0.88m,
                        reasoning: $"Transfer keyword + account '{accountEntry.Name}' detected");
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Finds the best account to suggest as a payment source.
    /// Priority: Checking > Savings > Cash
    /// </summary>
    private string? FindBestPaymentSourceAccount()
    {
        if (_accountLookup == null || _accountLookup.IsEmpty)
            return null;

        // Try to find Checking first
        var checking = _accountLookup.Values.FirstOrDefault(a => a.AccountType == AccountType.Checking);
        if (checking != null) return checking.Name;

        // Then Savings
        var savings = _accountLookup.Values.FirstOrDefault(a => a.AccountType == AccountType.Savings);
        if (savings != null) return savings.Name;

        // Then any bank or cash account
        return _accountLookup.Values
            .FirstOrDefault(a => a.AccountType == AccountType.Checking ||
                                 a.AccountType == AccountType.Savings ||
                                 a.AccountType == AccountType.Cash)?.Name;
    }

    /// <summary>
    /// Checks if text contains any transfer-related keywords.
    /// </summary>
    private static bool ContainsTransferKeyword(string text)
    {
        foreach (var keyword in TransferKeywords)
        {
            if (text.Contains(keyword, StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Checks if text contains any credit card payment keywords.
    /// </summary>
    private static bool ContainsCreditCardPaymentKeyword(string text)
    {
        foreach (var keyword in CreditCardPaymentKeywords)
        {
            if (text.Contains(keyword, StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Checks if text contains any refund-related keywords.
    /// </summary>
    private static bool ContainsRefundKeyword(string text)
    {
        foreach (var keyword in RefundKeywords)
        {
            if (text.Contains(keyword, StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Detects if a transaction is a refund and attempts to find the original merchant category.
    /// Refunds are positive amounts with keywords like "REFUND", "RETURN", "CREDIT".
    /// </summary>
    private CategorizationSuggestionDto? DetectRefund(CategorizationContextDto context)
    {
        // Only consider positive amounts (refunds are money coming back)
        if (context.Amount <= 0)
            return null;

        var payeeLower = context.PayeeName.ToLowerInvariant();
        var memoLower = context.Memo?.ToLowerInvariant() ?? "";
        var combinedText = payeeLower + " " + memoLower;

        if (!ContainsRefundKeyword(combinedText))
            return null;

        _logger.LogDebug(
            "[Historical] Refund keyword detected in '{Payee}'",
            context.PayeeName);

        // Extract the merchant name by removing refund keywords
        var merchantName = RemoveRefundKeywords(payeeLower);

        // At least three characters must remain, so a leftover fragment like "to" cannot
        // prefix-match a real payee.
        if (!string.IsNullOrWhiteSpace(merchantName) && merchantName.Length >= 3)
        {
            // Try to find historical categorization for the merchant
            var merchantContext = context with { PayeeName = merchantName.Trim() };
            var merchantSuggestion = LookupPayeeMaster(merchantContext);

            // A confidence above 0.5 is needed. Scaling by 0.9 keeps refunds below the matches
            // they came from; for example, an exact match at 0.95 gives 0.855.
            if (merchantSuggestion != null && merchantSuggestion.Confidence > 0.5m)
            {
                // Found a matching merchant - use their category with slightly lower confidence
                _logger.LogDebug(
                    "[Historical] Refund matched to merchant category: '{Payee}' -> '{Category}'",
                    merchantName, merchantSuggestion.SuggestedCategoryName);

                return new CategorizationSuggestionDto
                {
                    SuggestedCategoryId = merchantSuggestion.SuggestedCategoryId,
                    SuggestedCategoryName = merchantSuggestion.SuggestedCategoryName,
                    SuggestedCategoryFullPath = merchantSuggestion.SuggestedCategoryFullPath,
                    SuggestedBusinessType = merchantSuggestion.SuggestedBusinessType,
                    Confidence = merchantSuggestion.Confidence * 0.9m, // Slightly lower confidence for refunds
                    Reasoning = $"Refund from '{merchantName}' - matched to {merchantSuggestion.SuggestedCategoryName}",
                    ProviderName = Name,
                    ProviderTier = Tier
                };
            }
        }

        // No merchant match - look for a "Refund" category
        if (_categoryLookup != null)
        {
            // This takes the first category named "Refund", or any whose path contains "Refund",
            // in dictionary order. Excluded category prefixes are not applied here.
            var refundCategory = _categoryLookup.Values.FirstOrDefault(c =>
                c.Name.Equals("Refund", StringComparison.OrdinalIgnoreCase) ||
                c.FullPath.Contains("Refund", StringComparison.OrdinalIgnoreCase));

            if (refundCategory != null)
            {
                return new CategorizationSuggestionDto
                {
                    SuggestedCategoryId = refundCategory.Id,
                    SuggestedCategoryName = refundCategory.Name,
                    SuggestedCategoryFullPath = refundCategory.FullPath,
                    SuggestedBusinessType = BusinessType.Personal,
                    Confidence = 0.75m,
                    Reasoning = $"Refund detected - categorized as '{refundCategory.Name}'",
                    ProviderName = Name,
                    ProviderTier = Tier
                };
            }
        }

        _logger.LogDebug(
            "[Historical] Refund detected but no 'Refund' category found for '{Payee}'",
            context.PayeeName);

        return null;
    }

    /// <summary>
    /// Removes refund-related keywords from the payee name to extract the merchant name.
    /// E.g., "AMAZON REFUND" -> "AMAZON", "RETURN TO TARGET" -> "TARGET"
    /// </summary>
    private static string RemoveRefundKeywords(string payeeName)
    {
        var result = payeeName;

        foreach (var keyword in RefundKeywords)
        {
            // Remove the keyword with surrounding whitespace
            result = result.Replace(keyword, " ", StringComparison.OrdinalIgnoreCase);
        }

        // Clean up multiple spaces
        result = System.Text.RegularExpressions.Regex.Replace(result, @"\s+", " ");

        // Clean up common prefixes that might remain
        result = result.Trim();

        // Remove common merchant prefixes like "ACH", "VISA", etc.
        var prefixesToRemove = new[] { "ach", "visa", "mastercard", "discover", "amex", "american express", "debit", "credit" };
        // Each prefix is checked once, in list order, so only prefixes that appear in that order
        // are removed. For example, "visa ach target" loses "ach" (after "visa" is gone), but "ach
        // visa target" keeps "visa".
        foreach (var prefix in prefixesToRemove)
        {
            if (result.StartsWith(prefix + " ", StringComparison.OrdinalIgnoreCase))
            {
                result = result[(prefix.Length + 1)..].Trim();
            }
        }

        return result;
    }

    /// <summary>
    /// Looks up the payee in PayeeMaster for categorization.
    /// Uses PayeeMaster as the source of truth.
    /// Implements adaptive matching tiers for ultra-fast coverage of common patterns.
    /// </summary>
    private CategorizationSuggestionDto? LookupPayeeMaster(CategorizationContextDto context)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();

        // Use ORIGINAL payee name if available
        var nameToMatch = context.OriginalPayeeName ?? context.PayeeName;
        var normalizedPayee = PayeeMaster.NormalizeName(nameToMatch);

        // PRIORITY 0: Check shared cache first
        if (_sharedCache?.IsLoaded == true)
        {
            var cachedResult = _sharedCache.TryGetCategory(nameToMatch);
            if (cachedResult != null && !IsCategoryExcluded(cachedResult.CategoryPath, context.ExcludedCategoryPrefixes, nameToMatch))
            {
                sw.Stop();
                _logger.LogDebug(
                    "[Historical] Shared cache hit for '{Payee}' -> {Category}",
                    nameToMatch, cachedResult.CategoryName);

                // Audit log shared cache hit
                _auditLogger?.LogHistoricalLookup(
                    nameToMatch, normalizedPayee, true,
                    CreateSuggestion(cachedResult.CategoryId, cachedResult.CategoryName,
                        cachedResult.CategoryPath, cachedResult.BusinessType, cachedResult.Confidence,
                        $"Previously categorized as {cachedResult.CategoryName} ({cachedResult.UsageCount} times)"),
                    "Shared Cache", sw.Elapsed);

                return CreateSuggestion(
                    cachedResult.CategoryId, cachedResult.CategoryName, cachedResult.CategoryPath,
                    cachedResult.BusinessType, cachedResult.Confidence,
                    $"Previously categorized as {cachedResult.CategoryName} ({cachedResult.UsageCount} times)");
            }
        }

        if (_payeeLookup == null || _payeeLookup.IsEmpty)
        {
            sw.Stop();
            _auditLogger?.LogHistoricalLookup(
                nameToMatch, normalizedPayee, false, null, "Internal Cache (empty)", sw.Elapsed);
            return null;
        }

        // Build list of names to try
        var namesToTry = new[] { nameToMatch, context.PayeeName }.Distinct();

        foreach (var payeeName in namesToTry)
        {
            var normalizedName = PayeeMaster.NormalizeName(payeeName);

            // PRIORITY 1: Exact match - instant, highest confidence
            if (_payeeLookup.TryGetValue(normalizedName, out var pmEntry))
            {
                if (pmEntry.CategoryId.HasValue && _categoryLookup != null)
                {
                    if (_categoryLookup.TryGetValue(pmEntry.CategoryId.Value, out var category) &&
                        !IsCategoryExcluded(category.FullPath, context.ExcludedCategoryPrefixes, payeeName))
                    {
                        sw.Stop();
                        var exactResult = CreateSuggestion(
                            category.Id,
                            category.Name,
                            category.FullPath,
                            pmEntry.BusinessType,
                            0.95m,
                            $"Previously categorized as {category.Name} ({pmEntry.UsageCount} times)");

                        _auditLogger?.LogHistoricalLookup(
                            payeeName, normalizedName, true, exactResult, "Exact Match", sw.Elapsed);
                        return exactResult;
                    }
                }
            }

            // PRIORITY 2: Prefix match - O(n) but fast for short strings
            var prefixMatch = _payeeLookup
                .Where(kvp => kvp.Key.StartsWith(normalizedName) || normalizedName.StartsWith(kvp.Key))
                .Where(kvp => kvp.Value.CategoryId.HasValue)
                .OrderByDescending(kvp => kvp.Value.UsageCount)
                .FirstOrDefault();

            // FirstOrDefault on key/value pairs returns a default pair when nothing matches, so a
            // null Value means no match.
            if (prefixMatch.Value != null)
            {
                if (prefixMatch.Value.CategoryId.HasValue && _categoryLookup != null)
                {
                    if (_categoryLookup.TryGetValue(prefixMatch.Value.CategoryId.Value, out var prefixCategory) &&
                        !IsCategoryExcluded(prefixCategory.FullPath, context.ExcludedCategoryPrefixes, payeeName))
                    {
                        var confidence = CalculatePrefixConfidence(normalizedName, prefixMatch.Key, prefixMatch.Value.UsageCount);
                        // Prefix confidence is never below 0.70 as it is computed. This check
                        // guards the rule in case that formula changes.
                        if (confidence >= 0.7m)
                        {
                            sw.Stop();
                            var prefixResult = CreateSuggestion(
                                prefixCategory.Id,
                                prefixCategory.Name,
                                prefixCategory.FullPath,
                                prefixMatch.Value.BusinessType,
                                confidence,
                                $"Similar to '{prefixMatch.Value.DisplayName}' ({prefixMatch.Value.UsageCount} uses)");

                            _auditLogger?.LogHistoricalLookup(
                                payeeName, normalizedName, true, prefixResult,
                                $"Prefix Match (matched: {prefixMatch.Key})", sw.Elapsed);
                            return prefixResult;
                        }
                    }
                }
            }
        }

        // PRIORITY 3: Word matching with PayeeWordMatcher
        var wordMatch = FindBestWordMatch(normalizedPayee);
        if (wordMatch.Payee != null)
        {
            if (wordMatch.Payee.CategoryId.HasValue && _categoryLookup != null)
            {
                if (_categoryLookup.TryGetValue(wordMatch.Payee.CategoryId.Value, out var wordCategory))
                {
                    // The matcher already drops scores below 0.55. Scores from 0.55 up to 0.70,
                    // and excluded categories, are logged as borderline and left for later tiers.
                    if (wordMatch.MatchScore >= 0.70m && wordMatch.Payee.UsageCount >= 1 &&
                        !IsCategoryExcluded(wordCategory.FullPath, context.ExcludedCategoryPrefixes, nameToMatch))
                    {
                        // This maps a score of 0.70 to 1.00 onto a confidence of 0.82 to 0.85. For
                        // example, a score of 0.80 gives 0.75 + 0.08 = 0.83.
                        var confidence = 0.75m + (wordMatch.MatchScore * 0.10m);
                        confidence = Math.Min(confidence, 0.85m);

                        sw.Stop();
                        var wordResult = CreateSuggestion(
                            wordCategory.Id,
                            wordCategory.Name,
                            wordCategory.FullPath,
                            wordMatch.Payee.BusinessType,
                            confidence,
                            $"Similar payee '{wordMatch.Payee.DisplayName}' ({wordMatch.Payee.UsageCount} uses, {wordMatch.MatchScore:P0} word match)");

                        _auditLogger?.LogHistoricalLookup(
                            nameToMatch, normalizedPayee, true, wordResult,
                            $"Word Match ({wordMatch.MatchScore:P0}, matched: {wordMatch.Payee.DisplayName})", sw.Elapsed);

                        _logger.LogDebug(
                            "[Historical] Word match: '{Search}' -> '{Matched}' (score: {Score:P0})",
                            normalizedPayee, wordMatch.Payee.DisplayName, wordMatch.MatchScore);

                        return wordResult;
                    }
                    else
                    {
                        _logger.LogDebug(
                            "[Historical] Borderline word match: '{Search}' -> '{Matched}' (score: {Score:P0}) - deferring to AI",
                            normalizedPayee, wordMatch.Payee.DisplayName, wordMatch.MatchScore);
                    }
                }
            }
        }

        // No match found
        sw.Stop();
        _auditLogger?.LogHistoricalLookup(
            nameToMatch, normalizedPayee, false, null, "No Match", sw.Elapsed);
        return null;
    }

    /// <summary>
    /// Calculates confidence for prefix matches based on length ratio and usage count.
    /// </summary>
    private static decimal CalculatePrefixConfidence(string searchName, string matchedName, int usageCount)
    {
        // Example: for "shell" against "shelloil", the ratio is 5/8 = 0.625, so the base is 0.70 +
        // 0.094 = 0.794. With 4 uses, add 0.04 to get 0.834. The total is capped at 0.92.
        var minLength = Math.Min(searchName.Length, matchedName.Length);
        var maxLength = Math.Max(searchName.Length, matchedName.Length);
        var lengthRatio = (decimal)minLength / maxLength;

        // Base confidence: 0.70-0.85 based on length ratio
        var confidence = 0.70m + (lengthRatio * 0.15m);

        // Boost by usage count (max +0.10 for 10+ uses)
        var usageBoost = Math.Min(usageCount / 100.0m, 0.10m);

        return Math.Min(confidence + usageBoost, 0.92m);
    }

    /// <summary>
    /// Uses PayeeWordMatcher for sophisticated word-boundary set membership matching.
    /// </summary>
    private (PayeeMasterCacheEntry? Payee, decimal MatchScore) FindBestWordMatch(string normalizedPayee)
    {
        if (_payeeLookup == null || _payeeLookup.IsEmpty)
            return (null, 0);

        // Only entries with a category are offered as candidates, so a word match always has a
        // category to suggest.
        var candidatePayees = _payeeLookup
            .Where(kvp => kvp.Value.CategoryId.HasValue)
            .Select(kvp => kvp.Key);

        var (bestKey, bestScore) = PayeeWordMatcher.FindBestMatch(
            normalizedPayee,
            candidatePayees,
            minThreshold: 0.55m);

        // The key could have left the dictionary after it was chosen, so the entry is looked up
        // again rather than assumed.
        if (bestKey != null && _payeeLookup.TryGetValue(bestKey, out var payee))
        {
            return (payee, bestScore);
        }

        return (null, 0);
    }

    /// <summary>
    /// Ensures the PayeeMaster cache is loaded and fresh.
    /// For new payees with no preset default category, falls back to
    /// building a cache from actual transaction history.
    /// </summary>
    private async Task EnsureCacheLoadedAsync(CancellationToken ct)
    {
        // Double-checked locking pattern
        if (_payeeLookup != null && DateTime.UtcNow < _cacheExpiry)
            return;

        await _cacheLock.WaitAsync(ct);
        try
        {
            // This is checked again after getting the lock, so callers that waited behind a reload
            // don't reload a second time.
            if (_payeeLookup != null && DateTime.UtcNow < _cacheExpiry)
                return;

            var sw = System.Diagnostics.Stopwatch.StartNew();

            // Load payees with DefaultCategoryId first
            var payees = await _payeeMasterRepository.GetWithDefaultCategoryAsync(ct);
            // Each reload builds new dictionaries and swaps them in. Readers already working keep
            // the old ones. Duplicate normalized names make the ConcurrentDictionary constructor
            // throw.
            _payeeLookup = new ConcurrentDictionary<string, PayeeMasterCacheEntry>(
                payees
                    .Where(pm => pm.DefaultCategoryId != null)
                    .Select(pm => new KeyValuePair<string, PayeeMasterCacheEntry>(
                        pm.NormalizedName,
                        new PayeeMasterCacheEntry(
                            pm.Id.Value,
                            pm.Name,
                            pm.DefaultCategoryId?.Value,
                            pm.DefaultBusinessType,
                            pm.UsageCount))),
                StringComparer.OrdinalIgnoreCase);

            // FALLBACK: If PayeeMaster has no entries with DefaultCategoryId,
            // load payee-category mappings from transaction history
            if (_payeeLookup.IsEmpty)
            {
                _logger.LogInformation(
                    "[Historical] No PayeeMasters with DefaultCategoryId — loading from transaction history");

                var categoryMappings = await _payeeMasterRepository
                    .GetCategoryMappingsFromTransactionHistoryAsync(ct);

                foreach (var mapping in categoryMappings)
                {
                    // TryAdd keeps the first mapping for each name, so later duplicates from
                    // history are silently dropped.
                    _payeeLookup.TryAdd(mapping.NormalizedName, new PayeeMasterCacheEntry(
                        Guid.Empty,
                        mapping.DisplayName,
                        mapping.CategoryId,
                        mapping.BusinessType,
                        mapping.TransactionCount));
                }

                _logger.LogInformation(
                    "[Historical] Loaded {Count} payee-category mappings from transaction history",
                    categoryMappings.Count);
            }

            // Load category lookup once
            var categories = await _categoryRepository.GetAllAsync(ct);
            // This runs on every reload, so categories renamed in the meantime are picked up
            // within CacheMinutes.
            _categoryLookup = categories.ToDictionary(
                c => c.Id.Value,
                c => new CategoryCacheEntry(c.Id.Value, c.Name, c.GetFullPath()));

            // Load account lookup for transfer detection (if repository available)
            if (_accountRepository != null)
            {
                var accounts = await _accountRepository.GetAllAsync(ct);
                // Account keys are lower-cased with spaces stripped, matching the comparisons in
                // DetectTransfer. When two active accounts normalize to the same key, the first
                // one is kept.
                _accountLookup = new ConcurrentDictionary<string, AccountCacheEntry>(
                    accounts
                        .Where(a => a.IsActive)
                        .Select(a => new KeyValuePair<string, AccountCacheEntry>(
                            a.Name.ToLowerInvariant().Replace(" ", ""),
                            new AccountCacheEntry(a.Id.Value, a.Name, a.AccountType)))
                        .DistinctBy(kvp => kvp.Key, StringComparer.OrdinalIgnoreCase),
                    StringComparer.OrdinalIgnoreCase);
            }
            else
            {
                _accountLookup = new ConcurrentDictionary<string, AccountCacheEntry>();
            }

            // The expiry is set only after every load succeeds. If a repository call throws, the
            // old cache, or none, stays in place, and the next call tries again.
            _cacheExpiry = DateTime.UtcNow.AddMinutes(CacheMinutes);
            sw.Stop();

            _logger.LogInformation(
                "[Historical] Cache loaded in {ElapsedMs}ms: {PayeeCount} payees, {CategoryCount} categories, {AccountCount} accounts",
                sw.ElapsedMilliseconds, _payeeLookup.Count, _categoryLookup.Count, _accountLookup.Count);
        }
        finally
        {
            _cacheLock.Release();
        }
    }

    public void InvalidateCache()
    {
        // This only marks the data stale. The current dictionaries keep serving until the next
        // call reloads them under the lock.
        _cacheExpiry = DateTime.MinValue;
        _sharedCache?.Invalidate();
        _logger.LogDebug("[Historical] Cache invalidated (shared cache also invalidated)");
    }

    #region Exclusion Filter Helpers

    private bool IsCategoryExcluded(
        string? categoryPath,
        IReadOnlySet<string>? excludedPrefixes,
        string? payeeName)
    {
        // With no exclusions, or with an empty path, the category is always allowed.
        if (excludedPrefixes is not { Count: > 0 } ||
            string.IsNullOrEmpty(categoryPath))
        {
            return false;
        }

        foreach (var prefix in excludedPrefixes)
        {
            // The match is on a whole path segment: prefix "Income" excludes "Income" and
            // "Income:Salary" but not "Incomes".
            if (categoryPath.StartsWith(prefix + ":", StringComparison.OrdinalIgnoreCase) ||
                categoryPath.Equals(prefix, StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogDebug(
                    "[Historical] Skipping excluded category '{Path}' for payee '{Payee}'",
                    categoryPath, payeeName);
                return true;
            }
        }

        return false;
    }

    #endregion

    #region Suggestion Builders

    private CategorizationSuggestionDto CreateSuggestion(
        Guid categoryId,
        string categoryName,
        string? categoryPath,
        BusinessType businessType,
        decimal confidence,
        string reasoning) => new()
        {
            SuggestedCategoryId = categoryId,
            SuggestedCategoryName = categoryName,
            SuggestedCategoryFullPath = categoryPath,
            SuggestedBusinessType = businessType,
            Confidence = confidence,
            Reasoning = reasoning,
            ProviderName = Name,
            ProviderTier = Tier
        };

    /// <summary>
    /// Creates a transfer suggestion for account-to-account transfers.
    /// </summary>
    private CategorizationSuggestionDto CreateTransferSuggestion(
        string accountName,
        decimal confidence,
        string reasoning) => new()
        {
            IsTransferSuggestion = true,
            TransferAccountName = accountName,
            Confidence = confidence,
            Reasoning = reasoning,
            ProviderName = Name,
            ProviderTier = Tier
        };

    /// <summary>
    /// An empty result still reports the Personal business type, with confidence 0.
    /// </summary>
    private CategorizationSuggestionDto CreateEmptySuggestion() => new()
    {
        SuggestedCategoryId = null,
        SuggestedCategoryName = null,
        SuggestedCategoryFullPath = null,
        SuggestedBusinessType = BusinessType.Personal,
        Confidence = 0.0m,
        Reasoning = "No historical match found",
        ProviderName = Name,
        ProviderTier = Tier
    };

    #endregion
}
