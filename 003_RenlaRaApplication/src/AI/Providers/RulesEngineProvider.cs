/*
 * Tries to categorize a transaction from stored knowledge alone, in two steps with a fixed order.
 * CategorizeAsync first looks up a PayeeMaster for the payee and, if its default category still
 * exists, suggests it at 0.95 confidence. Otherwise it walks the enabled rules and returns the
 * first match that yields a review flag or an existing category, at 0.90. When neither step yields
 * a suggestion it returns an empty one with zero confidence rather than null. CategorizeBatchAsync
 * sends every row through that same path, one after another. The only state is the injected
 * repositories and logger.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Providers;

/// <summary>
/// Tier 1 categorization provider - learns from user history.
/// Checks PayeeMaster patterns and user-defined rules.
/// One decision: Can I categorize from learned patterns?
/// </summary>
public class RulesEngineProvider : IAICategorizationProvider
{
    private readonly IPayeeMasterRepository _payeeMasterRepository;
    /// <summary>
    /// Resolves category ids from both PayeeMaster defaults and rules into category records. An id
    /// that no longer resolves makes that match count as no match.
    /// </summary>
    private readonly ICategoryRepository _categoryRepository;
    private readonly ICategoryRuleRepository _ruleRepository;
    private readonly ILogger<RulesEngineProvider> _logger;

    public RulesEngineProvider(
        IPayeeMasterRepository payeeMasterRepository,
        ICategoryRepository categoryRepository,
        ICategoryRuleRepository ruleRepository,
        ILogger<RulesEngineProvider> logger)
    {
        _payeeMasterRepository = payeeMasterRepository;
        _categoryRepository = categoryRepository;
        _ruleRepository = ruleRepository;
        _logger = logger;
    }

    /// <summary>
    /// Name and Tier are copied into every suggestion this class returns, the empty one included.
    /// </summary>
    public string Name => "Rules Engine";
    public int Tier => 1;
    public bool IsEnabled => true; // Always enabled
    /// <summary>
    /// Batch support is advertised, but CategorizeBatchAsync still processes rows sequentially.
    /// </summary>
    public bool SupportsBatchProcessing => true;

    public Task<bool> IsAvailableAsync(CancellationToken ct = default)
        => Task.FromResult(true); // Always available

    /// <summary>
    /// Precedence is PayeeMaster first, then rules. A payee with a usable learned category never
    /// reaches rule evaluation, even if a rule would also match it.
    /// </summary>
    public async Task<CategorizationSuggestionDto> CategorizeAsync(
        CategorizationContextDto context, CancellationToken ct = default)
    {
        _logger.LogDebug("[RulesEngine] CategorizeAsync called for '{PayeeName}'", context.PayeeName);

        // 1. Check PayeeMaster for learned patterns
        _logger.LogDebug("[RulesEngine] Checking PayeeMaster for learned patterns...");
        var payeeMatch = await CheckPayeeMasterAsync(context, ct);
        if (payeeMatch is not null)
        {
            _logger.LogDebug("[RulesEngine] PayeeMaster match found: '{Category}' (confidence: {Confidence:P0})",
                payeeMatch.SuggestedCategoryName, payeeMatch.Confidence);
            return payeeMatch;
        }
        _logger.LogDebug("[RulesEngine] No PayeeMaster match found");

        // 2. Check user-defined rules
        _logger.LogDebug("[RulesEngine] Checking user-defined rules...");
        var ruleMatch = await CheckUserDefinedRulesAsync(context, ct);
        if (ruleMatch is not null)
        {
            _logger.LogDebug("[RulesEngine] User rule match found: '{Category}' (confidence: {Confidence:P0})",
                ruleMatch.SuggestedCategoryName, ruleMatch.Confidence);
            return ruleMatch;
        }
        _logger.LogDebug("[RulesEngine] No user-defined rule match found");

        // 3. No learned pattern - defer to next provider
        _logger.LogDebug("[RulesEngine] No learned pattern found for '{PayeeName}', deferring to next provider",
            context.PayeeName);
        // Callers detect a miss by the 0.0 confidence or the null category fields, since the
        // result itself is never null.
        return CreateEmptySuggestion();
    }

    public async Task<IReadOnlyList<CategorizationSuggestionDto>> CategorizeBatchAsync(
        IReadOnlyList<CategorizationContextDto> contexts,
        CancellationToken ct = default,
        IProgress<(int completed, int total, int retriesUsed)>? progress = null)
    {
        // An empty input returns an empty array without touching any repository.
        if (contexts.Count == 0)
            return [];

        // Results are written by index, so output order matches input order.
        var results = new CategorizationSuggestionDto[contexts.Count];

        // One row at a time: every row queries through the same scoped DbContext, which allows
        // only one operation at once.
        for (var index = 0; index < contexts.Count; index++)
        {
            results[index] = await CategorizeAsync(contexts[index], ct);
            // The third tuple value is the running count of completed rows, so it always equals
            // the first; the 3rd of 10 rows reports (3, 10, 3).
            progress?.Report((index + 1, contexts.Count, index + 1));
        }

        return results;
    }

    private async Task<CategorizationSuggestionDto?> CheckPayeeMasterAsync(
        CategorizationContextDto context, CancellationToken ct)
    {
        // OriginalPayeeName is preferred, and PayeeName is used only when it is null; an empty
        // original name is still used as is.
        var payeeName = context.OriginalPayeeName ?? context.PayeeName;
        // The normalized form only appears in log messages. The repository lookup below receives
        // the unnormalized name.
        var normalizedPayee = PayeeMaster.NormalizeName(payeeName);

        _logger.LogDebug("[RulesEngine] Looking up PayeeMaster for '{PayeeName}' (normalized: '{Normalized}')",
            payeeName, normalizedPayee);

        // Look up a matching PayeeMaster for the payee name
        var payeeMaster = await _payeeMasterRepository.FindMatchingAsync(payeeName, ct);

        if (payeeMaster is null)
        {
            _logger.LogDebug("[RulesEngine] No PayeeMaster found for '{PayeeName}'", payeeName);
            return null;
        }

        _logger.LogDebug("[RulesEngine] Found PayeeMaster: Id={Id}, Name='{Name}', DefaultCategoryId={CategoryId}",
            payeeMaster.Id.Value, payeeMaster.Name, payeeMaster.DefaultCategoryId?.Value);

        // Found learned pattern - look up the category
        if (payeeMaster.DefaultCategoryId is not null)
        {
            var category = await _categoryRepository.GetByIdAsync(payeeMaster.DefaultCategoryId, ct);
            if (category is not null)
            {
                _logger.LogDebug("[RulesEngine] PayeeMaster match for '{Payee}': {Category} (used {Count} times)",
                    normalizedPayee, category.GetFullPath(), payeeMaster.UsageCount);

                // Confidence is a fixed 0.95 whatever the UsageCount, so a payee seen once scores
                // the same as one seen many times. SuggestedCategoryName holds only the category's
                // own name, while the full path comes from GetFullPath.
                return new CategorizationSuggestionDto
                {
                    SuggestedCategoryId = category.Id.Value,
                    SuggestedCategoryName = category.Name,
                    SuggestedCategoryFullPath = category.GetFullPath(),
                    SuggestedBusinessType = payeeMaster.DefaultBusinessType,
                    Confidence = 0.95m, // High confidence from learned pattern
                    Reasoning = $"Previously categorized as {category.Name} ({payeeMaster.UsageCount} times)",
                    ProviderName = Name,
                    ProviderTier = Tier,
                    CategorySource = "History"
                };
            }
            else
            {
                // A default category id that no longer resolves is only logged. The method then
                // returns null, which lets CategorizeAsync go on to the rules.
                _logger.LogWarning("[RulesEngine] PayeeMaster has DefaultCategoryId={CategoryId} but category not found in DB!",
                    payeeMaster.DefaultCategoryId.Value);
            }
        }
        else
        {
            _logger.LogDebug("[RulesEngine] PayeeMaster found but has no DefaultCategoryId");
        }

        return null;
    }

    /// <summary>
    /// Checks user-defined categorization rules for a match.
    /// Rules are evaluated in the order the repository returns them.
    /// </summary>
    private async Task<CategorizationSuggestionDto?> CheckUserDefinedRulesAsync(
        CategorizationContextDto context, CancellationToken ct)
    {
        var payeeName = context.OriginalPayeeName ?? context.PayeeName;
        var amount = context.Amount;

        _logger.LogDebug("[RulesEngine] Checking user-defined rules for '{PayeeName}', amount={Amount}",
            payeeName, amount);

        // Get all enabled rules from database
        var rules = await _ruleRepository.GetEnabledRulesAsync(ct);

        if (rules.Count == 0)
        {
            _logger.LogDebug("[RulesEngine] No user-defined rules configured");
            return null;
        }

        _logger.LogDebug("[RulesEngine] Evaluating {RuleCount} user-defined rules", rules.Count);

        // Evaluate rules in the order returned; first match wins
        foreach (var rule in rules)
        {
            // Both name forms are passed to Matches (the context's PayeeName and the preferred
            // name computed above), together with the amount and the account id.
            if (rule.Matches(context.PayeeName, payeeName, amount, context.AccountId))
            {
                _logger.LogDebug("[RulesEngine] Rule '{RuleName}' (Priority={Priority}) matched",
                    rule.Name, rule.Priority);

                // If rule requires manual review, return a suggestion without a category
                // so the user can double-check the categorization
                if (rule.RequiresManualReview)
                {
                    _logger.LogDebug("[RulesEngine] Rule '{RuleName}' requires manual review", rule.Name);
                    // The review flag is checked before CategoryId, so a flagged rule suggests no
                    // category even when it has one. It still reports 0.90 confidence and the
                    // rule's business type, or BusinessType.None when that is unset.
                    return new CategorizationSuggestionDto
                    {
                        SuggestedCategoryId = null,
                        SuggestedCategoryName = null,
                        SuggestedCategoryFullPath = null,
                        SuggestedBusinessType = rule.DefaultBusinessType ?? BusinessType.None,
                        Confidence = 0.90m,
                        Reasoning = $"Rule '{rule.Name}' requires manual review",
                        ProviderName = Name,
                        ProviderTier = Tier,
                        CategorySource = "Rule",
                        MatchedRuleName = rule.Name
                    };
                }

                // A matching rule with no CategoryId and no review flag returns nothing, and the
                // loop moves on to the next rule. So does a rule whose category no longer exists.
                // "First match wins" therefore means the first match that yields a result.
                if (rule.CategoryId is not null)
                {
                    var category = await _categoryRepository.GetByIdAsync(rule.CategoryId, ct);
                    if (category is not null)
                    {
                        // This hit is logged at Information level, while the PayeeMaster hit is
                        // logged only at Debug.
                        _logger.LogInformation(
                            "[RulesEngine] User rule '{RuleName}' matched: {Category}",
                            rule.Name, category.GetFullPath());

                        return new CategorizationSuggestionDto
                        {
                            SuggestedCategoryId = category.Id.Value,
                            SuggestedCategoryName = category.Name,
                            SuggestedCategoryFullPath = category.GetFullPath(),
                            SuggestedBusinessType = rule.DefaultBusinessType ?? BusinessType.None,
                            Confidence = 0.90m, // Slightly lower than PayeeMaster (0.95)
                            Reasoning = $"Matched rule '{rule.Name}'",
                            ProviderName = Name,
                            ProviderTier = Tier,
                            CategorySource = "Rule",
                            MatchedRuleName = rule.Name
                        };
                    }
                    else
                    {
                        _logger.LogWarning("[RulesEngine] Rule '{RuleName}' has CategoryId={CategoryId} but category not found",
                            rule.Name, rule.CategoryId.Value);
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Creates an empty suggestion with zero confidence.
    /// Indicates this provider couldn't categorize - defer to next tier.
    /// </summary>
    private CategorizationSuggestionDto CreateEmptySuggestion()
    {
        // CategorySource and MatchedRuleName are left unset here, unlike in the success paths.
        return new CategorizationSuggestionDto
        {
            SuggestedCategoryId = null,
            SuggestedCategoryName = null,
            SuggestedCategoryFullPath = null,
            SuggestedBusinessType = BusinessType.None,
            Confidence = 0.0m, // Zero confidence = defer to next provider
            Reasoning = "No matching rule found",
            ProviderName = Name,
            ProviderTier = Tier
        };
    }
}
