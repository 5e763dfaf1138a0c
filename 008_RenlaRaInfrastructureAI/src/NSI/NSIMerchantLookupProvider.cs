/*
 * Suggests a tax category for a transaction by looking up its payee in the merchant index through
 * INSIMerchantLookupService and filtering the hit. The single-item path runs in order: check
 * enablement, skip payees whose cleaned name reads like a bank movement, look up the raw name
 * (falling back to the cleaned one), then drop matches below the configured confidence or whose
 * category reliability is under 0.50. The batch path looks up all non-blank names in one call and
 * applies the same filters. Instead of scoring each category for reliability, it drops any
 * category in the reliability service's rejected set. A declined item gets an empty suggestion
 * rather than being omitted.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.AI.Providers;

namespace RenlaRa.Infrastructure.AI.NSI;

public class NSIMerchantLookupProvider : AICategorizationProviderBase
{
    private readonly INSIMerchantLookupService _lookupService;
    private readonly ICategoryReliabilityService _reliabilityService;
    private readonly NSISettings _settings;
    
    /// <summary>
    /// Used only by the single-item path; a category scoring 0.49 is declined, while one scoring
    /// exactly 0.50 passes.
    /// </summary>
    private static readonly decimal MinReliabilityThreshold = 0.50m;
    
    /// <summary>
    /// Matched as substrings, ignoring case, so a cleaned payee such as "Mobile Deposit 42" or
    /// "Online Transfer" counts as non-merchant and is never looked up.
    /// </summary>
    private static readonly HashSet<string> ExcludedPayeeTerms = new(StringComparer.OrdinalIgnoreCase)
    {
        "deposit", "withdrawal", "transfer", "payment", "check",
        "direct deposit", "mobile deposit", "ach", "wire", "autopay",
        "automatic payment"
    };

    public NSIMerchantLookupProvider(
        INSIMerchantLookupService lookupService,
        ICategoryReliabilityService reliabilityService,
        IOptions<NSISettings> settings,
        ILogger<NSIMerchantLookupProvider> logger) : base(logger)
    {
        _lookupService = lookupService;
        _reliabilityService = reliabilityService;
        _settings = settings.Value;
    }

    public override string Name => "NSI Merchant Lookup";
    public override int Tier => 2;
    /// <summary>
    /// Needs both the configuration switch and a built index; the lookup service only becomes ready
    /// after a rebuild that found at least one merchant.
    /// </summary>
    public override bool IsEnabled => _settings.Enabled && _lookupService.IsReady;
    public override bool SupportsBatchProcessing => true;

    /// <summary>
    /// Mirrors IsEnabled without any I/O, so the token has no effect here.
    /// </summary>
    public override Task<bool> IsAvailableAsync(CancellationToken ct = default)
    {
        return Task.FromResult(IsEnabled);
    }

    public override async Task<CategorizationSuggestionDto> CategorizeAsync(
        CategorizationContextDto context,
        CancellationToken ct = default)
    {
        if (!IsEnabled)
        {
            return CreateEmptySuggestion();
        }

        // Exclusion is judged on the cleaned PayeeName, while the lookup text below prefers the
        // raw OriginalPayeeName.
        if (IsExcludedPayee(context.PayeeName))
        {
            Logger.LogDebug("[NSI] Skipping '{Payee}' - cleaned name indicates non-merchant transaction", 
                context.PayeeName);
            return CreateEmptySuggestion();
        }

        var payeeName = context.OriginalPayeeName ?? context.PayeeName;
        
        if (string.IsNullOrWhiteSpace(payeeName))
        {
            return CreateEmptySuggestion();
        }

        var result = _lookupService.Lookup(payeeName);
        
        if (result == null)
        {
            Logger.LogDebug("[NSI] No match found for '{Payee}'", payeeName);
            return CreateEmptySuggestion();
        }

        // With the default MinMatchConfidence of 0.70, prefix hits (0.85) pass, and fuzzy hits
        // (0.70 to 0.80) pass as well.
        if (result.Confidence < _settings.MinMatchConfidence)
        {
            Logger.LogDebug(
                "[NSI] Match for '{Payee}' below threshold: {Confidence:P0} < {Threshold:P0}",
                payeeName, result.Confidence, _settings.MinMatchConfidence);
            return CreateEmptySuggestion();
        }

        // Reliability is looked up per tax category, not per merchant, with one awaited call for
        // each categorized transaction.
        var merchantReliability = await _reliabilityService.GetReliabilityAsync(
            result.Merchant.TaxCategory, ct);
        
        if (merchantReliability < MinReliabilityThreshold)
        {
            Logger.LogDebug(
                "[NSI] Category '{Category}' rejected due to low reliability: {Reliability:P0}",
                result.Merchant.TaxCategory, merchantReliability);
            return CreateEmptySuggestion();
        }

        var businessType = context.Amount < 0 
            ? RenlaRa.Domain.Transactions.BusinessType.Business 
            : RenlaRa.Domain.Transactions.BusinessType.Business;

        Logger.LogInformation(
            "[NSI] Match: '{Payee}' -> '{Brand}' -> '{Category}' ({MatchType}, {Confidence:P0})",
            payeeName, result.Merchant.DisplayName, result.Merchant.TaxCategory,
            result.MatchType, result.Confidence);

        // No category id is set; name and path both carry the same raw tax category string from
        // the merchant entry.
        return CreateSuggestion(
            categoryId: null,
            categoryName: result.Merchant.TaxCategory,
            categoryPath: result.Merchant.TaxCategory,
            businessType: businessType,
            confidence: result.Confidence,
            reasoning: $"Matched '{result.Merchant.DisplayName}' from NSI ({result.MatchType} match)");
    }

    public override async Task<IReadOnlyList<CategorizationSuggestionDto>> CategorizeBatchAsync(
        IReadOnlyList<CategorizationContextDto> contexts,
        CancellationToken ct = default,
        IProgress<(int completed, int total, int retriesUsed)>? progress = null)
    {
        // An empty input yields an empty list, and a disabled provider yields one empty suggestion
        // per context, so the output always lines up index-for-index with the input.
        if (!IsEnabled || contexts.Count == 0)
        {
            return contexts.Select(_ => CreateEmptySuggestion()).ToList();
        }

        Logger.LogDebug("[NSI] Batch processing {Count} transactions", contexts.Count);

        // Fetched once for the whole batch and checked with Contains below, replacing the per-item
        // reliability score used in CategorizeAsync.
        var rejectedCategories = await _reliabilityService.GetRejectedCategoriesAsync(ct);

        // Blank names are filtered out before the lookup, so contexts without a usable name never
        // get a key in the results and fall to the empty suggestion below.
        var payeeNames = contexts
            .Select(c => c.OriginalPayeeName ?? c.PayeeName)
            .Where(p => !string.IsNullOrWhiteSpace(p))
            .ToList()!;

        // Every non-blank name is looked up here, including ones excluded in the loop. A name that
        // appears twice simply overwrites its own key with the same result.
        var results = _lookupService.BatchLookup(payeeNames!);

        var suggestions = new CategorizationSuggestionDto[contexts.Count];
        var matchCount = 0;

        for (var i = 0; i < contexts.Count; i++)
        {
            // Checked once per item; cancelling mid-loop throws and discards every suggestion
            // built so far.
            ct.ThrowIfCancellationRequested();

            var context = contexts[i];
            var payeeName = context.OriginalPayeeName ?? context.PayeeName;

            if (IsExcludedPayee(context.PayeeName))
            {
                suggestions[i] = CreateEmptySuggestion();
                continue;
            }

            // Results are keyed by the exact string passed to BatchLookup, so the key must be
            // built with the same OriginalPayeeName-then-PayeeName fallback as above.
            if (string.IsNullOrWhiteSpace(payeeName) || !results.TryGetValue(payeeName, out var lookupResult) || lookupResult == null)
            {
                suggestions[i] = CreateEmptySuggestion();
                continue;
            }

            if (lookupResult.Confidence < _settings.MinMatchConfidence)
            {
                suggestions[i] = CreateEmptySuggestion();
                continue;
            }

            if (rejectedCategories.Contains(lookupResult.Merchant.TaxCategory))
            {
                Logger.LogDebug(
                    "[NSI] Batch[{Index}]: Category '{Category}' is rejected",
                    i, lookupResult.Merchant.TaxCategory);
                suggestions[i] = CreateEmptySuggestion();
                continue;
            }

            var businessType = context.Amount < 0 
                ? RenlaRa.Domain.Transactions.BusinessType.Business 
                : RenlaRa.Domain.Transactions.BusinessType.Business;

            suggestions[i] = CreateSuggestion(
                categoryId: null,
                categoryName: lookupResult.Merchant.TaxCategory,
                categoryPath: lookupResult.Merchant.TaxCategory,
                businessType: businessType,
                confidence: lookupResult.Confidence,
                reasoning: $"Matched '{lookupResult.Merchant.DisplayName}' from NSI ({lookupResult.MatchType} match)");

            matchCount++;
        }

        Logger.LogInformation(
            "[NSI] Batch complete: {MatchCount}/{Total} matched",
            matchCount, contexts.Count);

        // Progress is reported once, after every item has been handled, not per transaction.
        progress?.Report((1, 1, contexts.Count));

        return suggestions;
    }

    /// <summary>
    /// Checks if the cleaned payee name indicates a non-merchant transaction (deposit, transfer, etc.)
    /// that should be skipped by NSI lookup.
    /// </summary>
    private static bool IsExcludedPayee(string? cleanedPayeeName)
    {
        // A null or blank cleaned name is not treated as excluded; the caller's own blank-name
        // check decides what happens to it.
        if (string.IsNullOrWhiteSpace(cleanedPayeeName))
            return false;

        var lower = cleanedPayeeName.ToLowerInvariant();
        
        // Stops at the first term found; the order of the set does not change the result.
        foreach (var term in ExcludedPayeeTerms)
        {
            if (lower.Contains(term, StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }
}
