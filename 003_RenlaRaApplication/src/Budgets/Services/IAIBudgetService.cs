// RenlaRa.Application/Budgets/Services/IAIBudgetService.cs
using RenlaRa.Application.Budgets.DTOs;

namespace RenlaRa.Application.Budgets.Services;

/// <summary>
/// Service for AI-optimized budget suggestions on monthly basis
/// </summary>
public interface IAIBudgetService
{
    /// <summary>
    /// Get AI-powered budget suggestions for monthly allocations
    /// </summary>
    Task<AIBudgetSuggestionDto> GetBudgetSuggestionsAsync(
        SpendingAnalysisSummaryDto spendingAnalysis,
        decimal? monthlyIncome = null,
        List<string>? goals = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Get insights and recommendations for current spending patterns
    /// </summary>
    Task<SpendingInsightsDto> GetSpendingInsightsAsync(
        SpendingAnalysisSummaryDto spendingAnalysis,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Check if AI services are available for AI budget suggestions
    /// </summary>
    bool IsAvailable { get; }
}
