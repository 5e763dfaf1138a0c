/*
 * Asks each enabled provider that reports itself available to classify the same context
 * concurrently, logs provider exceptions and treats them as missing results, then merges what
 * remains. A single surviving result is returned unchanged; two or more go through a vote on
 * merchant name, subscription flag and category, with confidence scaled down as agreement weakens.
 * Null means no provider could or did answer.
 */
using Microsoft.Extensions.Logging;

namespace RenlaRa.Application.Subscriptions.AI;

/// <summary>
/// Runs all available AI providers and returns a consensus result.
/// When only one provider is configured, its result is returned directly.
/// When multiple providers are configured, results are merged by consensus.
/// </summary>
public class SubscriptionAIEnrichmentService : ISubscriptionAIEnrichmentService
{
    private readonly IReadOnlyList<ISubscriptionAIProvider> _providers;
    private readonly ILogger<SubscriptionAIEnrichmentService> _logger;

    public SubscriptionAIEnrichmentService(
        IEnumerable<ISubscriptionAIProvider> providers,
        ILogger<SubscriptionAIEnrichmentService> logger)
    {
        // The list is built once here, and its order decides which group wins ties in the
        // consensus.
        _providers = providers.ToList();
        _logger = logger;
    }

    public async Task<SubscriptionAIResult?> EnrichAsync(
        SubscriptionAIContext context,
        CancellationToken ct = default)
    {
        var availableProviders = new List<ISubscriptionAIProvider>();

        foreach (var p in _providers)
        {
            // Availability is awaited one provider at a time, before any classification starts.
            if (p.IsEnabled && await p.IsAvailableAsync(ct))
                availableProviders.Add(p);
        }

        if (availableProviders.Count == 0)
            return null;

        var tasks = availableProviders
            .Select(p => SafeClassify(p, context, ct))
            .ToList();

        var allResults = await Task.WhenAll(tasks);
        // Task.WhenAll keeps provider order, so surviving results stay in that order.
        var results = allResults.Where(r => r != null).Cast<SubscriptionAIResult>().ToList();

        if (results.Count == 0)
            return null;

        if (results.Count == 1)
            return results[0];

        return ResolveConsensus(results);
    }

    /// <summary>
    /// Lists enabled providers whether or not they are currently available.
    /// </summary>
    public string GetProviderSummary()
    {
        var names = _providers.Where(p => p.IsEnabled).Select(p => p.Name).ToList();
        return names.Count switch
        {
            0 => "None",
            1 => names[0],
            _ => string.Join(" + ", names) + " (consensus)"
        };
    }

    /// <summary>
    /// Example with three results Alpha 0.9, alpha 0.8 and Beta 0.6: the case-insensitive group of
    /// two is more than 1.5, so the merchant is Alpha and confidence is 0.85 × 0.9 = 0.765.
    /// </summary>
    static SubscriptionAIResult ResolveConsensus(List<SubscriptionAIResult> results)
    {
        var merchantGroups = results
            .Where(r => r.MerchantName != null)
            .GroupBy(r => r.MerchantName!.ToLowerInvariant())
            .OrderByDescending(g => g.Count())
            .ToList();

        string? bestMerchant = null;
        decimal mergedConfidence;

        if (merchantGroups.Count > 0)
        {
            var top = merchantGroups[0];
            if (top.Count() == results.Count)
            {
                bestMerchant = top.First().MerchantName;
                mergedConfidence = top.Average(r => r.Confidence);
            }
            else if (top.Count() > results.Count * 0.5m)
            {
                bestMerchant = top.First().MerchantName;
                mergedConfidence = top.Average(r => r.Confidence) * 0.9m;
            }
            else
            {
                bestMerchant = null;
                // Two disagreeing results at 0.8 and 0.6 give 0.7 × 0.5 = 0.35.
                mergedConfidence = results.Average(r => r.Confidence) * 0.5m;
            }
        }
        else
        {
            // No result named a merchant, so confidence is zero whatever the providers reported.
            mergedConfidence = 0;
        }

        // Also a strict majority, so an even split yields false.
        var isSubscription = results.Count(r => r.IsSubscription) > results.Count * 0.5m;

        // Category needs only the highest count, not a majority; on equal counts the category seen
        // first wins, since the sort is stable.
        var categoryGroups = results
            .Where(r => r.SuggestedCategory != null)
            .GroupBy(r => r.SuggestedCategory)
            .OrderByDescending(g => g.Count())
            .FirstOrDefault();

        var category = categoryGroups?.Key;

        return new SubscriptionAIResult(bestMerchant, isSubscription, Math.Round(mergedConfidence, 4), category);
    }

    private async Task<SubscriptionAIResult?> SafeClassify(
        ISubscriptionAIProvider provider,
        SubscriptionAIContext context,
        CancellationToken ct)
    {
        try
        {
            return await provider.ClassifyAsync(context, ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Subscription AI provider {Name} failed", provider.Name);
            return null;
        }
    }
}
