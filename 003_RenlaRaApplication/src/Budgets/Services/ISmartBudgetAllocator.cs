using RenlaRa.Application.Budgets.DTOs;

namespace RenlaRa.Application.Budgets.Services;

/// <summary>
/// Service for analyzing spending patterns and allocating actual monthly income into budget categories.
/// Uses priority-based allocation and spending history analysis.
/// </summary>
public interface ISmartBudgetAllocator
{
    /// <summary>
    /// Allocates monthly income into budget categories based on actual spending history and priorities.
    /// </summary>
    SmartBudgetAllocationResult AllocateBudget(
        decimal monthlyIncome,
        SpendingAnalysisSummaryDto spendingHistory,
        SmartBudgetOptions? options = null);
}
