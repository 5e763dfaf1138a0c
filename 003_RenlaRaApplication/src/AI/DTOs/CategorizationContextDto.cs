namespace RenlaRa.Application.AI.DTOs;

/// <summary>
/// Context for AI categorization of a transaction. Contains all information needed
/// for any provider (local or external) to suggest a category.
/// </summary>
public record CategorizationContextDto
{
    /// <summary>The payee name (cleaned/aliased).</summary>
    public string PayeeName { get; init; } = string.Empty;

    /// <summary>Original payee name before alias rewriting.</summary>
    public string? OriginalPayeeName { get; init; }

    /// <summary>Transaction amount.</summary>
    public decimal Amount { get; init; }

    /// <summary>Transaction date.</summary>
    public DateOnly Date { get; init; }

    /// <summary>Optional memo text.</summary>
    public string? Memo { get; init; }

    /// <summary>Account type (e.g., "Bank", "CreditCard").</summary>
    public string AccountType { get; init; } = string.Empty;

    /// <summary>Account ID (for history lookup).</summary>
    public Guid AccountId { get; init; }

    // ── Web Research Enrichment ──────────────────────────────────

    /// <summary>True if web research found relevant business/domain info.</summary>
    public bool HasWebResearch { get; init; }

    /// <summary>Business description from web research (e.g., "payment processor").</summary>
    public string? WebResearchDescription { get; init; }

    /// <summary>Business type from web research (e.g., "subscription service").</summary>
    public string? WebResearchBusinessType { get; init; }

    /// <summary>Industry from web research (e.g., "financial technology").</summary>
    public string? WebResearchIndustry { get; init; }

    /// <summary>Raw text snippets from web research for LLM context.</summary>
    public IReadOnlyList<string>? WebResearchSnippets { get; init; }

    /// <summary>User's detected location (country/region) for geo-relevant web searches.</summary>
    public string? UserLocation { get; init; }

    /// <summary>Category full-path prefixes to exclude (e.g., "Income > " for expenses).</summary>
    public IReadOnlySet<string>? ExcludedCategoryPrefixes { get; init; }

    /// <summary>Brief summary of active conflict rules for LLM context.</summary>
    public string? ConflictSummary { get; init; }

    /// <summary>
    /// Session-resolved payees: mapping of coordinate string (accountType|payee|bucket)
    /// to profile JSON (category path + confidence) for geometric reinforcement.
    /// </summary>
    public IReadOnlyDictionary<string, string>? SessionResolvedPayees { get; init; }
}
