/*
 * Declares the budget spending queries: spent, income and projected amounts for one category, by
 * calendar month or by a DateOnly range, with an optional business-type filter, plus a
 * per-category breakdown and a month's income transactions.
 */
using RenlaRa.Application.Budgets.DTOs;

namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Service for budget calculations and spending tracking.
/// </summary>
public interface IBudgetCalculationService
{
    Task<decimal> GetSpentAmountAsync(Guid categoryId, int year, int month, string? businessTypeFilter = null, CancellationToken cancellationToken = default);
    Task<decimal> GetSpentAmountAsync(Guid categoryId, DateOnly startDate, DateOnly endDate, string? businessTypeFilter = null, CancellationToken cancellationToken = default);
    Task<decimal> GetIncomeAmountAsync(Guid categoryId, int year, int month, string? businessTypeFilter = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Keyed by category ID; unlike the single-category queries it takes no business-type filter
    /// and returns a CategorySpendingByType for each key.
    /// </summary>
    Task<IDictionary<Guid, CategorySpendingByType>> GetAllCategorySpendingAsync(int year, int month, CancellationToken cancellationToken = default);
    Task<decimal> GetProjectedSpendingAsync(Guid categoryId, int year, int month, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all income transactions for a given month.
    /// </summary>
    Task<IReadOnlyList<IncomeTransactionInfo>> GetMonthlyIncomeTransactionsAsync(int year, int month, CancellationToken cancellationToken = default);
}
