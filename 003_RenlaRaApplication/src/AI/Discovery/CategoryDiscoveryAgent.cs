/*
 * Proposes a category list from sample transactions and scores it. First it keeps one transaction
 * per normalized payee name. It then asks an injected LLM function, through the prompt builder,
 * for category names and parses the reply. Next it forces the required names in and pads or trims
 * the list toward 8–15 entries. Finally it rates the list with a keyword-based coverage heuristic.
 * An empty sample, a missing LLM function or any exception instead returns a fixed default list
 * with a fixed coverage value and an error message.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Prompting;
using RenlaRa.Application.AI.Prompting.Models;

namespace RenlaRa.Application.AI.Discovery;

/// <summary>
/// AI agent for discovering and proposing category structures.
/// </summary>
public class CategoryDiscoveryAgent : ICategoryDiscoveryAgent
{
    private readonly IPromptBuilder _promptBuilder;
    private readonly ILogger<CategoryDiscoveryAgent> _logger;
    /// <summary>
    /// Raw LLM call taking the system message, the user message and a token, and returning the
    /// reply text; when it is null, discovery never reaches the prompt builder and falls back to
    /// the defaults.
    /// </summary>
    private readonly Func<string, string, CancellationToken, Task<string>>? _llmGenerateFunc;

    /// <summary>
    /// Below this count the list is padded; ValidateCoverageAsync also uses the same value, written
    /// as a literal 8, as its baseline.
    /// </summary>
    private const int MinCategories = 8;
    private const int MaxCategories = 15;
    /// <summary>
    /// Caps how many deduplicated transactions go into the discovery prompt.
    /// </summary>
    private const int SampleSize = 50;

    /// <summary>
    /// EnsureDefaults adds these names if they are absent (case-insensitive), and trimming never
    /// drops them, so every LLM-derived list contains them.
    /// </summary>
    private static readonly string[] RequiredCategories = new[]
    {
        "Income",
        "Transfer",
        "Uncategorized"
    };

    public CategoryDiscoveryAgent(
        IPromptBuilder promptBuilder,
        ILogger<CategoryDiscoveryAgent> logger,
        Func<string, string, CancellationToken, Task<string>>? llmGenerateFunc = null)
    {
        _promptBuilder = promptBuilder;
        _logger = logger;
        _llmGenerateFunc = llmGenerateFunc;
    }

    /// <summary>
    /// Analyzes sample transactions and proposes category structure.
    /// </summary>
    public async Task<CategoryDiscoveryResult> ProposeSchemaAsync(
        IReadOnlyList<CategorizationContextDto> sampleTransactions,
        CancellationToken ct = default)
    {
        // Reports 0 analyzed and 0.5 coverage; the error message makes IsSuccess false.
        if (sampleTransactions.Count == 0)
        {
            _logger.LogWarning("No transactions provided for category discovery");
            return new CategoryDiscoveryResult(
                GetDefaultCategories(),
                0,
                0.5m,
                "No transactions provided - using default categories");
        }

        // Grouping keeps the first transaction per normalized payee, so "Store 123" and "STORE
        // 456" both become "STORE" and count once; at most 50 groups survive, in first-seen order.
        try
        {
            // Deduplicate transactions by normalized description
            var uniqueTransactions = sampleTransactions
                .GroupBy(t => NormalizeDescription(t.PayeeName))
                .Select(g => g.First())
                .Take(SampleSize)
                .ToList();

            _logger.LogInformation(
                "Analyzing {Count} unique transactions for category discovery",
                uniqueTransactions.Count);

            // Reports the deduplicated count with a fixed 0.7 coverage; because an error message
            // is set, IsSuccess is still false.
            if (_llmGenerateFunc == null)
            {
                _logger.LogWarning("No LLM function available - using default categories");
                return new CategoryDiscoveryResult(
                    GetDefaultCategories(),
                    uniqueTransactions.Count,
                    0.7m,
                    "LLM not available - using default categories");
            }

            var discoveryPrompt = _promptBuilder.BuildDiscoveryPrompt(uniqueTransactions);

            var llmResponse = await _llmGenerateFunc(
                discoveryPrompt.SystemMessage,
                discoveryPrompt.UserMessage,
                ct);

            // Malformed JSON yields an empty list rather than an exception, so the size rules
            // below still produce a usable result.
            var proposedCategories = ParseCategoryList(llmResponse);

            // Runs before the size checks so the required names count toward the minimum and are
            // in place when trimming protects them.
            EnsureDefaults(proposedCategories);

            if (proposedCategories.Count < MinCategories)
            {
                _logger.LogWarning(
                    "LLM proposed only {Count} categories, padding with defaults",
                    proposedCategories.Count);
                // An empty parse, for example, becomes Income, Transfer and Uncategorized plus the
                // first five defaults, through "Transportation", giving exactly 8.
                PadWithDefaults(proposedCategories);
            }

            if (proposedCategories.Count > MaxCategories)
            {
                _logger.LogWarning(
                    "LLM proposed {Count} categories, trimming to {Max}",
                    proposedCategories.Count, MaxCategories);
                // The required categories are always kept; the remaining slots take the first of
                // the other names.
                var required = proposedCategories
                    .Where(c => RequiredCategories.Contains(c, StringComparer.OrdinalIgnoreCase))
                    .ToList();
                // For example, 18 names including the 3 required ones keep the first 12 others,
                // followed by the required names at the end, for 15 in total.
                proposedCategories = proposedCategories
                    .Where(c => !RequiredCategories.Contains(c, StringComparer.OrdinalIgnoreCase))
                    .Take(MaxCategories - required.Count)
                    .Concat(required)
                    .ToList();
            }

            // Coverage is scored on the final padded or trimmed list; the call completes
            // synchronously.
            var coverage = await ValidateCoverageAsync(proposedCategories, uniqueTransactions, ct);

            _logger.LogInformation(
                "Category discovery complete: {Count} categories, {Coverage:P0} estimated coverage",
                proposedCategories.Count, coverage);

            return new CategoryDiscoveryResult(
                proposedCategories,
                uniqueTransactions.Count,
                coverage);
        }
        catch (Exception ex)
        {
            // An OperationCanceledException thrown by the LLM call also lands here; this path
            // reports the original sample count, not the deduplicated one.
            _logger.LogError(ex, "Category discovery failed");
            return new CategoryDiscoveryResult(
                GetDefaultCategories(),
                sampleTransactions.Count,
                0.5m,
                $"Discovery failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Validates category coverage against sample transactions.
    /// </summary>
    public Task<decimal> ValidateCoverageAsync(
        IReadOnlyList<string> proposedCategories,
        IReadOnlyList<CategorizationContextDto> sampleTransactions,
        CancellationToken ct = default)
    {
        // An empty list on either side scores 0, before any keyword checks.
        if (proposedCategories.Count == 0 || sampleTransactions.Count == 0)
        {
            return Task.FromResult(0m);
        }

        // Each flag is a case-insensitive substring test over all names, so "Transportation:Gas &
        // Fuel" or "Income:Salary" also satisfy the flags for their themes.
        var hasFoodDining = proposedCategories.Any(c =>
            c.Contains("Food", StringComparison.OrdinalIgnoreCase) ||
            c.Contains("Dining", StringComparison.OrdinalIgnoreCase) ||
            c.Contains("Restaurant", StringComparison.OrdinalIgnoreCase));
        var hasTransportation = proposedCategories.Any(c =>
            c.Contains("Transport", StringComparison.OrdinalIgnoreCase) ||
            c.Contains("Gas", StringComparison.OrdinalIgnoreCase) ||
            c.Contains("Auto", StringComparison.OrdinalIgnoreCase));
        var hasShopping = proposedCategories.Any(c =>
            c.Contains("Shopping", StringComparison.OrdinalIgnoreCase));
        var hasUtilities = proposedCategories.Any(c =>
            c.Contains("Utilities", StringComparison.OrdinalIgnoreCase) ||
            c.Contains("Bills", StringComparison.OrdinalIgnoreCase));
        var hasEntertainment = proposedCategories.Any(c =>
            c.Contains("Entertainment", StringComparison.OrdinalIgnoreCase) ||
            c.Contains("Subscription", StringComparison.OrdinalIgnoreCase));
        var hasIncome = proposedCategories.Any(c =>
            c.Contains("Income", StringComparison.OrdinalIgnoreCase) ||
            c.Contains("Salary", StringComparison.OrdinalIgnoreCase));
        var hasTransfer = proposedCategories.Any(c =>
            c.Contains("Transfer", StringComparison.OrdinalIgnoreCase));

        var coreCategoryCount = new[] { hasFoodDining, hasTransportation, hasShopping, hasUtilities, hasEntertainment, hasIncome, hasTransfer }.Count(b => b);
        // Base score is the share of the seven themes found; five themes give 5/7 ≈ 0.714.
        var baseCoverage = (decimal)coreCategoryCount / 7.0m;

        // Each name containing ':' counts as a subcategory worth 0.02, and the bonus caps at 0.15,
        // which is reached with 8 such names.
        var categoriesWithHierarchy = proposedCategories.Count(c => c.Contains(':'));
        var hierarchyBonus = Math.Min(categoriesWithHierarchy * 0.02m, 0.15m);

        // Lists shorter than 8 make this bonus negative; 6 names subtract 0.04.
        var extraCategories = proposedCategories.Count - 8;
        var extraCategoryBonus = Math.Min(extraCategories * 0.02m, 0.10m);

        // For the 17 default names, all seven themes give 1.0, the 8 subcategories give 0.16
        // capped to 0.15, and the 9 extras give 0.18 capped to 0.10; the total of 1.25 is clamped
        // to 0.95.
        var coverage = Math.Min(baseCoverage + hierarchyBonus + extraCategoryBonus, 0.95m);

        return Task.FromResult(coverage);
    }

    /// <summary>
    /// Removes digits, collapses whitespace runs to one space, trims and upper-cases invariantly;
    /// null or blank payees map to the empty string and so share one group.
    /// </summary>
    private static string NormalizeDescription(string description)
    {
        if (string.IsNullOrWhiteSpace(description))
            return string.Empty;

        var normalized = Regex.Replace(description, @"\d+", "");
        normalized = Regex.Replace(normalized, @"\s+", " ");
        return normalized.Trim().ToUpperInvariant();
    }

    private List<string> ParseCategoryList(string response)
    {
        var categories = new List<string>();

        try
        {
            // The greedy match spans from the first '[' to the last ']', capturing the array even
            // when it is wrapped in prose; if that span is not a JSON string array, the
            // JsonException is caught below.
            var jsonMatch = Regex.Match(response, @"\[[\s\S]*\]", RegexOptions.Singleline);
            if (jsonMatch.Success)
            {
                var parsed = JsonSerializer.Deserialize<List<string>>(jsonMatch.Value);
                if (parsed != null)
                {
                    categories.AddRange(parsed.Where(c => !string.IsNullOrWhiteSpace(c)));
                }
            }
            else
            {
                // Used only when no bracketed span exists; each line is trimmed, stripped of
                // leading bullets, and kept if it is non-blank, under 50 characters and does not
                // start with '[' or '{'.
                var lines = response.Split('\n', StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    var clean = line.Trim().TrimStart('-', '*', '•', ' ');
                    if (!string.IsNullOrWhiteSpace(clean) &&
                        !clean.StartsWith('[') &&
                        !clean.StartsWith('{') &&
                        clean.Length < 50)
                    {
                        categories.Add(clean);
                    }
                }
            }
        }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Failed to parse category list JSON");
        }

        return categories;
    }

    /// <summary>
    /// Missing names are appended at the end in the order Income, Transfer, Uncategorized.
    /// </summary>
    private static void EnsureDefaults(List<string> categories)
    {
        foreach (var required in RequiredCategories)
        {
            if (!categories.Any(c => c.Equals(required, StringComparison.OrdinalIgnoreCase)))
            {
                categories.Add(required);
            }
        }
    }

    private static void PadWithDefaults(List<string> categories)
    {
        var defaults = new[]
        {
            "Food & Dining",
            "Food & Dining:Groceries",
            "Food & Dining:Restaurants",
            "Food & Dining:Fast Food",
            "Transportation",
            "Transportation:Gas & Fuel",
            "Shopping",
            "Utilities",
            "Utilities:Electric",
            "Utilities:Phone",
            "Entertainment",
            "Entertainment:Subscriptions",
            "Health & Wellness",
            "Personal Care"
        };

        foreach (var def in defaults)
        {
            // Stops as soon as the minimum is reached; defaults already present in any letter case
            // are skipped.
            if (categories.Count >= MinCategories)
                break;

            if (!categories.Any(c => c.Equals(def, StringComparison.OrdinalIgnoreCase)))
            {
                categories.Add(def);
            }
        }
    }

    /// <summary>
    /// Builds a new 17-name list on each call; the fallback paths return it directly, so it never
    /// passes through padding or trimming.
    /// </summary>
    private static IReadOnlyList<string> GetDefaultCategories()
    {
        return new List<string>
        {
            "Income",
            "Income:Salary",
            "Transfer",
            "Food & Dining",
            "Food & Dining:Groceries",
            "Food & Dining:Restaurants",
            "Food & Dining:Fast Food",
            "Transportation",
            "Transportation:Gas & Fuel",
            "Shopping",
            "Utilities",
            "Utilities:Electric",
            "Utilities:Phone",
            "Entertainment",
            "Entertainment:Subscriptions",
            "Health & Wellness",
            "Uncategorized"
        };
    }
}
