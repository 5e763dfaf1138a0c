/*
 * Builds a per-category activity summary covering every calendar month touched by the query's date
 * range. The handler loads the category hierarchy once, asks the calculation service for each
 * month's per-category figures, and accumulates them into a private CategorySpendingData keyed by
 * category id. Income-like categories contribute their income amount and all others their spending
 * amount, while zero amounts and ids missing from the hierarchy are dropped. The accumulated data
 * is then sorted by total descending and mapped to DTOs, with averages divided by the number of
 * months in the range and a budget suggestion rounded up to a tier.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Budgets.Queries.GetSpendingByCategory;

public class GetSpendingByCategoryQueryHandler
    : IRequestHandler<GetSpendingByCategoryQuery, SpendingAnalysisSummaryDto>
{
    private readonly IBudgetCalculationService _calculationService;
    private readonly ICategoryRepository _categoryRepository;
    private readonly ILogger<GetSpendingByCategoryQueryHandler> _logger;

    public GetSpendingByCategoryQueryHandler(
        IBudgetCalculationService calculationService,
        ICategoryRepository categoryRepository,
        ILogger<GetSpendingByCategoryQueryHandler> logger)
    {
        _calculationService = calculationService;
        _categoryRepository = categoryRepository;
        _logger = logger;
    }

    public async Task<SpendingAnalysisSummaryDto> Handle(
        GetSpendingByCategoryQuery query,
        CancellationToken cancellationToken)
    {
        _logger.LogInformation(
            "Analyzing spending from {StartDate} to {EndDate}",
            query.StartDate, query.EndDate);

        var categories = await _categoryRepository.GetHierarchyAsync(false, cancellationToken);
        // Keyed by the raw Guid so it matches the keys returned by the calculation service;
        // ToDictionary throws if two categories share an id.
        var categoryDict = categories.ToDictionary(c => c.Id.Value);

        _logger.LogDebug("Found {CategoryCount} categories in system", categoryDict.Count);

        // If the end month precedes the start month the list is empty and monthCount is zero,
        // which every later division checks for.
        var months = GetMonthsInRange(query.StartDate, query.EndDate);
        var monthCount = months.Count;

        var categoryData = new Dictionary<Guid, CategorySpendingData>();

        foreach (var (year, month) in months)
        {
            // Months are fetched one at a time in calendar order, so MonthlyAmounts is appended in
            // order, though it is re-sorted later anyway.
            var monthlySpending = await _calculationService.GetAllCategorySpendingAsync(
                year, month, cancellationToken);

            _logger.LogDebug(
                "Month {Year}-{Month}: {Count} categories with activity",
                year, month, monthlySpending.Count);

            foreach (var (categoryId, spending) in monthlySpending)
            {
                // Check if this category exists in our hierarchy
                if (!categoryDict.TryGetValue(categoryId, out var category))
                    continue;

                // Determine spending amount based on category type:
                // income-like categories use the income amount, others the spending amount
                var displayAmount = category.Type.IsIncomeLike()
                    ? spending.IncomeAmount
                    : spending.SpendingAmount;

                // Skip if no activity for this month
                if (displayAmount == 0)
                    continue;

                // A category gets an entry only in its first month with a nonzero amount, so
                // categories with no activity in the range never appear in the result.
                if (!categoryData.TryGetValue(categoryId, out var data))
                {
                    data = new CategorySpendingData
                    {
                        CategoryId = categoryId,
                        CategoryName = category.Name
                    };
                    categoryData[categoryId] = data;
                }

                data.TotalSpent += displayAmount;
                data.MonthlyAmounts.Add(new MonthlySpendingDto
                {
                    Year = year,
                    Month = month,
                    Amount = displayAmount,
                    TransactionCount = 0
                });

                if (displayAmount > data.HighestMonth)
                    data.HighestMonth = displayAmount;

                // Zero acts as "not yet set" here, which holds because zero amounts were skipped
                // above; the first month sets the value and later months can only lower it.
                if (data.LowestMonth == 0 || displayAmount < data.LowestMonth)
                    data.LowestMonth = displayAmount;
            }
        }

        // Convert to result DTOs and sort
        var result = categoryData.Values
            .OrderByDescending(c => c.TotalSpent)
            .Select(c => new CategorySpendingSummaryDto
            {
                CategoryId = c.CategoryId,
                CategoryName = c.CategoryName,
                TotalSpent = c.TotalSpent,
                MonthlyAverage = monthCount > 0 ? c.TotalSpent / monthCount : 0,
                HighestMonth = c.HighestMonth,
                LowestMonth = c.LowestMonth,
                TransactionCount = c.MonthlyAmounts.Count, // Use months with activity as proxy
                MonthsWithSpending = c.MonthlyAmounts.Count,
                SuggestedBudget = CalculateSuggestedBudget(
                    monthCount > 0 ? c.TotalSpent / monthCount : 0),
                MonthlyBreakdown = c.MonthlyAmounts
                    .OrderBy(m => m.Year)
                    .ThenBy(m => m.Month)
                    .ToList()
            })
            .ToList();

        // Sums the category totals, so it covers only categories that exist in the hierarchy and
        // had nonzero activity.
        var totalSpending = result.Sum(c => c.TotalSpent);

        _logger.LogInformation(
            "Spending analysis complete: {CategoryCount} categories, Total: {TotalSpending:C}, " +
            "Monthly Avg: {MonthlyAvg:C}",
            result.Count, totalSpending, monthCount > 0 ? totalSpending / monthCount : 0);

        if (result.Count == 0)
        {
            _logger.LogWarning(
                "No categorized activity found in date range {StartDate} to {EndDate}",
                query.StartDate, query.EndDate);
        }

        // AverageMonthlyTotal divides by every month in the range, including months with no
        // activity, as the per-category averages do.
        return new SpendingAnalysisSummaryDto
        {
            StartDate = query.StartDate,
            EndDate = query.EndDate,
            MonthsCovered = monthCount,
            TotalSpending = totalSpending,
            AverageMonthlyTotal = monthCount > 0 ? totalSpending / monthCount : 0,
            Categories = result
        };
    }

    /// <summary>
    /// Both dates are moved to the first of their month, so the day is ignored; for example Jan 15
    /// to Mar 2 yields Jan, Feb and Mar, with both ends included.
    /// </summary>
    private static List<(int Year, int Month)> GetMonthsInRange(DateOnly startDate, DateOnly endDate)
    {
        var months = new List<(int, int)>();
        var current = new DateOnly(startDate.Year, startDate.Month, 1);
        var end = new DateOnly(endDate.Year, endDate.Month, 1);

        while (current <= end)
        {
            months.Add((current.Year, current.Month));
            current = current.AddMonths(1);
        }

        return months;
    }

    /// <summary>
    /// Rounds a positive average up to a multiple of 10 below 100, of 25 below 500, and of 50
    /// otherwise; for example 95.5 gives 100, 240 gives 250 and 730 gives 750.
    /// </summary>
    private static decimal CalculateSuggestedBudget(decimal monthlyAverage)
    {
        // Simple rounding to nearest tier for budget suggestions
        if (monthlyAverage <= 0) return 0;

        // Round up to nearest 10, 25, or 50 depending on amount
        if (monthlyAverage < 100)
            return Math.Ceiling(monthlyAverage / 10) * 10;
        if (monthlyAverage < 500)
            return Math.Ceiling(monthlyAverage / 25) * 25;
        return Math.Ceiling(monthlyAverage / 50) * 50;
    }

    /// <summary>
    /// Mutable accumulator that exists only during one Handle call, holding a running total, the
    /// extreme monthly amounts and the per-month entries for one category.
    /// </summary>
    private class CategorySpendingData
    {
        public Guid CategoryId { get; set; }
        public string CategoryName { get; set; } = string.Empty;
        public decimal TotalSpent { get; set; }
        public decimal HighestMonth { get; set; }
        public decimal LowestMonth { get; set; }
        public List<MonthlySpendingDto> MonthlyAmounts { get; } = new();
    }
}
