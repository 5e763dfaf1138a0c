/*
 * Immutable records that carry AI call and token usage totals with an estimated US dollar cost,
 * broken down by provider and by month, plus a record for an alternative category suggestion with
 * its business type, path and confidence; the imported namespace supplies BusinessType.
 */
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.DTOs;

public record AIUsageSummaryDto
{
    public int TotalCalls { get; init; }
    public int TotalInputTokens { get; init; }
    public int TotalOutputTokens { get; init; }
    public int TotalTokens { get; init; }
    public decimal TotalEstimatedCostUsd { get; init; }
    public DateTime PricingAsOf { get; init; }
    /// <summary>
    /// Both breakdown lists default to empty arrays, so a summary built without them gives empty
    /// lists instead of null.
    /// </summary>
    public IReadOnlyList<AIUsageByProviderDto> ByProvider { get; init; } = Array.Empty<AIUsageByProviderDto>();
    public IReadOnlyList<AIUsageByMonthDto> ByMonth { get; init; } = Array.Empty<AIUsageByMonthDto>();
}

public record AIUsageByProviderDto
{
    /// <summary>
    /// The null! initializer only silences nullable warnings; the value stays null unless an object
    /// initializer sets it.
    /// </summary>
    public string ProviderName { get; init; } = null!;
    public int Calls { get; init; }
    public int TotalTokens { get; init; }
    public decimal EstimatedCostUsd { get; init; }
}

public record AIUsageByMonthDto
{
    public string Month { get; init; } = null!;
    public int Calls { get; init; }
    public int TotalTokens { get; init; }
    public decimal EstimatedCostUsd { get; init; }
}

public record AlternativeSuggestionDto
{
    public Guid CategoryId { get; init; }
    public string CategoryName { get; init; } = null!;
    public BusinessType BusinessType { get; init; }
    public string CategoryFullPath { get; init; } = null!;
    public decimal Confidence { get; init; }
}
