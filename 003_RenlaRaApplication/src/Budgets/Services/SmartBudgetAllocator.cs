/*
 * Builds a monthly budget from past per-category spending and a monthly income, handing out money
 * tier by tier: essentials, then important, then savings, then discretionary. Each category is
 * tiered and ranked by the priority service, and each phase draws down one shared running balance
 * (remainingAfterEssentials) that starts at income minus the emergency buffer. The phases must run
 * in this order because each one sees only what the earlier ones left. Once all four phases have
 * run, an optional step trims discretionary spending to fit the budgetable income, a health score
 * is chosen, and warnings, recommendations and totals are packed into the result.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Domain.Budgeting.ValueObjects;

namespace RenlaRa.Application.Budgets.Services;

/// <summary>
/// Smart budget allocator that creates a realistic household budget based on spending history.
/// Enforces income limits, prioritizes essentials, and provides actionable recommendations.
/// </summary>
public class SmartBudgetAllocator : ISmartBudgetAllocator
{
    /// <summary>
    /// Maps a category name to its tier, its score for ordering, its rank within the tier and
    /// whether it is fixed; every category passes through it once per allocation.
    /// </summary>
    private readonly ICategoryPriorityService _priorityService;
    private readonly ILogger<SmartBudgetAllocator> _logger;

    public SmartBudgetAllocator(
        ICategoryPriorityService priorityService,
        ILogger<SmartBudgetAllocator> logger)
    {
        _priorityService = priorityService;
        _logger = logger;
    }

    /// <inheritdoc />
    public SmartBudgetAllocationResult AllocateBudget(
        decimal monthlyIncome,
        SpendingAnalysisSummaryDto spendingHistory,
        SmartBudgetOptions? options = null)
    {
        // A null options argument falls back to the shared defaults, so the rest of the method can
        // read options without null checks.
        options ??= SmartBudgetOptions.Default;

        // Zero or negative income is rejected up front; every later percentage divides by
        // monthlyIncome.
        if (monthlyIncome <= 0)
        {
            return SmartBudgetAllocationResult.Failed("Monthly income must be greater than zero.");
        }

        if (spendingHistory.Categories.Count == 0)
        {
            return SmartBudgetAllocationResult.Failed("No spending history available for budget allocation.");
        }

        // Logs the income, the category count and the buffer rate (as a whole percent) before any
        // money is allocated.
        _logger.LogInformation(
            "Starting smart budget allocation: Income={Income:C}, Categories={Count}, Buffer={Buffer:P0}",
            monthlyIncome, spendingHistory.Categories.Count, options.EmergencyBufferRate);

        var allocations = new List<BudgetAllocationDto>();
        var warnings = new List<string>();
        var recommendations = new List<string>();

        // Calculate budgetable income (income minus emergency buffer)
        var emergencyBuffer = monthlyIncome * options.EmergencyBufferRate;
        // For example, with income 5000 and a buffer rate of 0.10, the buffer is 500 and 4500 is
        // budgetable; the buffer is never allocated to any category.
        var budgetableIncome = monthlyIncome - emergencyBuffer;
        // Despite its name, this balance keeps shrinking through every phase, not just essentials,
        // and later phases rely on it.
        var remainingAfterEssentials = budgetableIncome;

        // Classify all categories by priority
        var categoriesWithPriority = spendingHistory.Categories
            .Select(c => new
            {
                Category = c,
                Priority = _priorityService.GetPriority(c.CategoryName)
            })
            .OrderBy(c => c.Priority.PriorityScore)
            .ThenByDescending(c => c.Category.MonthlyAverage)
            .ToList();

        // Phase 1: Allocate Essential Tier (Rent, Utilities, Insurance)
        var totalEssentials = 0m;
        // The ordering above carries into this list, so essentials with a lower priority score,
        // and among equal scores the larger historical average, are funded first and feel the cap
        // least.
        var essentialCategories = categoriesWithPriority
            .Where(c => c.Priority.Tier == ExpenseTier.Essential)
            .ToList();

        foreach (var cat in essentialCategories)
        {
            // Essentials get full historical amount, but cap at 90% of remaining budget
            var maxEssential = remainingAfterEssentials * 0.90m;
            // Each essential takes its history but at most 90% of what is left. From 4500, rent at
            // 3000 gets 3000, leaving 1500; utilities at 2000 are then capped at 1350, leaving
            // 150.
            var allocation = Math.Min(cat.Category.MonthlyAverage, maxEssential);

            allocations.Add(CreateAllocation(cat.Category, cat.Priority, allocation, monthlyIncome));
            remainingAfterEssentials -= allocation;
            totalEssentials += allocation;

            // The 90% cap leaves a tenth of a positive balance each time, so this exit is reached
            // only when the balance is already zero or below.
            if (remainingAfterEssentials <= 0)
            {
                _logger.LogWarning("Budget exhausted while funding essentials");
                break;
            }
        }

        // Check housing percentage
        var housingTotal = allocations
            .Where(a => IsHousingCategory(a.CategoryName))
            .Sum(a => a.AllocatedAmount);

        // Only essentials have been allocated so far, so housing here means essential categories
        // whose names match the housing keywords.
        if (housingTotal > monthlyIncome * options.MaxHousingPercent)
        {
            warnings.Add($"Housing costs ({housingTotal / monthlyIncome:P0} of income) exceed the recommended {options.MaxHousingPercent:P0} threshold.");
        }

        // Phase 2: Allocate Important Tier (Food, Transport) - 25% max total
        var importantBudgetCap = monthlyIncome * 0.25m;
        var importantCategories = categoriesWithPriority
            .Where(c => c.Priority.Tier == ExpenseTier.Important)
            .ToList();

        var totalImportant = 0m;
        // The important tier is skipped entirely when essentials used everything, so those
        // categories then get no allocation entry at all.
        if (remainingAfterEssentials > 0 && importantCategories.Any())
        {
            // The tier pot is the smaller of the balance and a quarter of income; with income 5000
            // and 3000 left, the pot is 1250.
            var importantBudget = Math.Min(remainingAfterEssentials, importantBudgetCap);
            var importantHistorical = importantCategories.Sum(c => c.Category.MonthlyAverage);

            foreach (var cat in importantCategories)
            {
                // Proportionally allocate based on historical spending
                var proportion = importantHistorical > 0
                    ? cat.Category.MonthlyAverage / importantHistorical
                    : 1m / importantCategories.Count;

                // Splits the pot by each category's share of the tier's history, with an even
                // split when that history totals zero. Food 1200 and transport 800 of a 1250 pot
                // get 750 and 500.
                var allocation = Math.Min(importantBudget * proportion, remainingAfterEssentials);
                // Don't exceed historical spending (don't over-budget without reason)
                allocation = Math.Min(allocation, cat.Category.MonthlyAverage);

                allocations.Add(CreateAllocation(cat.Category, cat.Priority, allocation, monthlyIncome));
                remainingAfterEssentials -= allocation;
                totalImportant += allocation;
            }
        }

        // Phase 3: Allocate Savings Tier (Goals, Investments)
        var savingsTarget = monthlyIncome * options.TargetSavingsRate;
        // Both rates are fractions of total income, not of the budgetable amount.
        var minSavings = monthlyIncome * options.MinimumSavingsRate;

        var savingsCategories = categoriesWithPriority
            .Where(c => c.Priority.Tier == ExpenseTier.Savings)
            .ToList();

        var actualSavings = Math.Min(savingsTarget, remainingAfterEssentials * 0.5m);
        // Savings aim for the target but take at most half the balance, while still reaching the
        // minimum if the balance allows. With target 1000, minimum 500 and 1200 left: min(1000,
        // 600) = 600, then max(600, min(500, 1200)) = 600.
        actualSavings = Math.Max(actualSavings, Math.Min(minSavings, remainingAfterEssentials));

        var totalSavings = 0m;
        if (savingsCategories.Any())
        {
            var savingsHistorical = savingsCategories.Sum(c => c.Category.MonthlyAverage);

            foreach (var cat in savingsCategories)
            {
                var proportion = savingsHistorical > 0
                    ? cat.Category.MonthlyAverage / savingsHistorical
                    : 1m / savingsCategories.Count;

                // Unlike the other tiers, savings categories are not capped at their history; the
                // whole savings amount is split by historical share.
                var allocation = actualSavings * proportion;

                allocations.Add(CreateAllocation(cat.Category, cat.Priority, allocation, monthlyIncome));
                remainingAfterEssentials -= allocation;
                totalSavings += allocation;
            }
        }
        else if (actualSavings > 0)
        {
            // No savings categories from history, create generic savings allocation
            allocations.Add(new BudgetAllocationDto
            {
                CategoryId = Guid.Empty,
                CategoryName = "Savings",
                Tier = ExpenseTier.Savings,
                PriorityOrder = 1,
                HistoricalAverage = 0,
                AllocatedAmount = actualSavings,
                PercentOfIncome = Math.Round(actualSavings / monthlyIncome * 100, 1),
                AdjustmentReason = "Recommended savings allocation",
                IsReducedFromHistory = false,
                IsFixed = false
            });

            // A single "Savings" entry with an empty category id stands in when history has no
            // savings categories, so the savings amount still shows up in the allocations and
            // totals.
            totalSavings = actualSavings;
            remainingAfterEssentials -= actualSavings;
        }

        // Check savings rate
        if (totalSavings < minSavings)
        {
            // Below the minimum warns; a total of at least 75% of the target earns praise instead,
            // and anything between gets neither.
            warnings.Add($"Savings ({totalSavings / monthlyIncome:P0}) is below the recommended minimum of {options.MinimumSavingsRate:P0}.");
        }
        else if (totalSavings >= savingsTarget * 0.75m)
        {
            recommendations.Add("Great job on savings! You're on track for financial security.");
        }

        // Phase 4: Allocate Discretionary Tier (Entertainment, Shopping, Dining Out)
        var discretionaryCategories = categoriesWithPriority
            .Where(c => c.Priority.Tier == ExpenseTier.Discretionary)
            .ToList();

        var totalDiscretionary = 0m;
        // Discretionary categories may share out the whole remaining balance, split by historical
        // share.
        if (remainingAfterEssentials > 0 && discretionaryCategories.Any())
        {
            var discretionaryHistorical = discretionaryCategories.Sum(c => c.Category.MonthlyAverage);

            // Calculate how much of remaining we can allocate to discretionary
            var maxDiscretionary = remainingAfterEssentials;

            foreach (var cat in discretionaryCategories)
            {
                var proportion = discretionaryHistorical > 0
                    ? cat.Category.MonthlyAverage / discretionaryHistorical
                    : 1m / discretionaryCategories.Count;

                // A category's share is cut first to 110% of its history, then possibly lower by
                // the rule below.
                var allocation = maxDiscretionary * proportion;

                // Cap at historical spending plus small headroom
                var cappedAtHistory = cat.Category.MonthlyAverage * 1.10m;
                var isReduced = false;
                string? adjustmentReason = null;

                if (allocation > cappedAtHistory)
                {
                    allocation = cappedAtHistory;
                }

                // Apply maximum category percentage rule
                if (cat.Category.MonthlyAverage > monthlyIncome * options.MaxDiscretionaryCategoryPercent)
                {
                    // A category whose history exceeds the per-category share of income is held to
                    // 85% of that history. With income 5000 and a limit of 0.10, shopping at 800
                    // is over 500, so it is held to 680 unless its share is already smaller.
                    var reducedAmount = cat.Category.MonthlyAverage * 0.85m;
                    if (reducedAmount < allocation)
                    {
                        allocation = reducedAmount;
                        isReduced = true;
                        adjustmentReason = "Reduced from historical (high spending)";
                        recommendations.Add($"Consider reducing '{cat.Category.CategoryName}' spending - it's {cat.Category.MonthlyAverage / monthlyIncome:P0} of your income.");
                    }
                }

                // Built inline rather than through CreateAllocation, so only the high-spending
                // rule flags a reduction here; the 110% cap alone does not.
                allocations.Add(new BudgetAllocationDto
                {
                    CategoryId = cat.Category.CategoryId,
                    CategoryName = cat.Category.CategoryName,
                    Tier = cat.Priority.Tier,
                    PriorityOrder = cat.Priority.OrderWithinTier,
                    HistoricalAverage = cat.Category.MonthlyAverage,
                    AllocatedAmount = allocation,
                    PercentOfIncome = Math.Round(allocation / monthlyIncome * 100, 1),
                    AdjustmentReason = adjustmentReason,
                    IsReducedFromHistory = isReduced,
                    IsFixed = cat.Priority.IsFixed
                });

                totalDiscretionary += allocation;
            }

            // Subtracted once after the loop, because every share was worked out from the same
            // starting balance.
            remainingAfterEssentials -= totalDiscretionary;
        }

        var totalAllocated = totalEssentials + totalImportant + totalSavings + totalDiscretionary;

        // Final income enforcement
        if (options.EnforceIncomeLimit && totalAllocated > budgetableIncome)
        {
            // Reduce discretionary proportionally to fit
            var overspend = totalAllocated - budgetableIncome;
            // Trimming happens only if discretionary spending alone can absorb the overspend;
            // otherwise the allocations stay as they are and the overspend shows up in the health
            // score.
            if (totalDiscretionary > overspend)
            {
                // Every discretionary entry is scaled by one factor. With 1000 discretionary and
                // 200 over, the factor is 0.8 and each entry keeps 80%.
                var reductionFactor = (totalDiscretionary - overspend) / totalDiscretionary;
                for (var i = 0; i < allocations.Count; i++)
                {
                    var alloc = allocations[i];
                    if (alloc.Tier == ExpenseTier.Discretionary)
                    {
                        var newAmount = alloc.AllocatedAmount * reductionFactor;
                        // Records are immutable, so each trimmed entry is replaced in the list
                        // with a modified copy.
                        allocations[i] = alloc with
                        {
                            AllocatedAmount = newAmount,
                            PercentOfIncome = Math.Round(newAmount / monthlyIncome * 100, 1),
                            IsReducedFromHistory = true,
                            AdjustmentReason = "Reduced to fit within income"
                        };
                    }
                }
                totalDiscretionary -= overspend;
                totalAllocated = budgetableIncome;
                remainingAfterEssentials = 0;
                warnings.Add("Discretionary spending was reduced to fit within your income.");
            }
        }

        // Determine health score
        var healthScore = CalculateHealthScore(totalEssentials, totalSavings, monthlyIncome, totalAllocated, budgetableIncome, options);

        // Funded essentials are capped, so compare historical essential spending directly
        if (essentialCategories.Sum(c => c.Category.MonthlyAverage) > budgetableIncome)
        {
            // Funded essentials are capped below the balance, so the check inside
            // CalculateHealthScore would rarely trip on them; raw historical essentials above
            // budgetable income force the worst score here.
            healthScore = BudgetHealthScore.Insufficient;
        }

        if (healthScore == BudgetHealthScore.Insufficient)
        {
            // Inserted at the front so the most serious warning comes before any warnings added
            // earlier.
            warnings.Insert(0, "Your essential expenses exceed your income. Consider finding ways to reduce costs or increase income.");
        }
        else if (healthScore == BudgetHealthScore.Critical)
        {
            warnings.Insert(0, "Your budget is critically tight. There is very little room for unexpected expenses.");
        }

        _logger.LogInformation(
            "Budget allocation complete: Essential={Essential:C}, Important={Important:C}, Savings={Savings:C}, Discretionary={Discretionary:C}, Health={Health}",
            totalEssentials, totalImportant, totalSavings, totalDiscretionary, healthScore);

        // Allocations are returned in tier order and then rank within tier, not in the order they
        // were funded. Unallocated never goes below zero. A positive gap means past monthly
        // spending was above the income.
        return new SmartBudgetAllocationResult
        {
            Success = true,
            MonthlyIncome = monthlyIncome,
            BudgetableIncome = budgetableIncome,
            EmergencyBuffer = emergencyBuffer,
            Allocations = allocations.OrderBy(a => a.Tier).ThenBy(a => a.PriorityOrder).ToList(),
            TotalEssentials = totalEssentials,
            TotalImportant = totalImportant,
            TotalSavings = totalSavings,
            TotalDiscretionary = totalDiscretionary,
            TotalAllocated = totalAllocated,
            Unallocated = Math.Max(0, budgetableIncome - totalAllocated),
            HealthScore = healthScore,
            Warnings = warnings,
            Recommendations = recommendations,
            HistoricalMonthlySpending = spendingHistory.AverageMonthlyTotal,
            SpendingVsIncomeGap = spendingHistory.AverageMonthlyTotal - monthlyIncome
        };
    }

    /// <summary>
    /// Flags an entry as reduced whenever it is below the category's history, for whatever reason
    /// it was cut.
    /// </summary>
    private BudgetAllocationDto CreateAllocation(
        CategorySpendingSummaryDto category,
        ExpensePriority priority,
        decimal allocation,
        decimal monthlyIncome)
    {
        return new BudgetAllocationDto
        {
            CategoryId = category.CategoryId,
            CategoryName = category.CategoryName,
            Tier = priority.Tier,
            PriorityOrder = priority.OrderWithinTier,
            HistoricalAverage = category.MonthlyAverage,
            AllocatedAmount = allocation,
            PercentOfIncome = Math.Round(allocation / monthlyIncome * 100, 1),
            AdjustmentReason = allocation < category.MonthlyAverage ? "Reduced due to budget constraints" : null,
            IsReducedFromHistory = allocation < category.MonthlyAverage,
            IsFixed = priority.IsFixed
        };
    }

    /// <summary>
    /// Matches any category whose name contains one of these words, in any letter case.
    /// </summary>
    private static bool IsHousingCategory(string categoryName)
    {
        var lower = categoryName.ToLowerInvariant();
        return lower.Contains("rent") || lower.Contains("mortgage") ||
               lower.Contains("housing") || lower.Contains("home");
    }

    /// <summary>
    /// Rules are checked in order and the first match wins. With income 5000, essentials of 3250
    /// (65%) and savings at the minimum, the result is Concerning. Essentials under 50% with
    /// savings at target give Excellent; anything else is Good.
    /// </summary>
    private static BudgetHealthScore CalculateHealthScore(
        decimal totalEssentials,
        decimal totalSavings,
        decimal monthlyIncome,
        decimal totalAllocated,
        decimal budgetableIncome,
        SmartBudgetOptions options)
    {
        // Guards the divisions below; AllocateBudget has already rejected such income before it
        // calls here.
        if (monthlyIncome <= 0) return BudgetHealthScore.Insufficient;

        var essentialsRatio = totalEssentials / monthlyIncome;
        // Savings are measured against full income, the same base as MinimumSavingsRate and
        // TargetSavingsRate.
        var savingsRatio = totalSavings / monthlyIncome;

        // Insufficient: Essentials alone exceed budgetable income
        if (totalEssentials > budgetableIncome)
        {
            return BudgetHealthScore.Insufficient;
        }

        // Critical: Allocations exceed budgetable income by more than 10%
        if (totalAllocated > budgetableIncome * 1.10m)
        {
            return BudgetHealthScore.Critical;
        }

        // Critical: Essentials over 70% of income
        if (essentialsRatio > 0.70m)
        {
            return BudgetHealthScore.Critical;
        }

        // Concerning: Essentials 60-70% or savings below minimum
        if (essentialsRatio > 0.60m || savingsRatio < options.MinimumSavingsRate)
        {
            return BudgetHealthScore.Concerning;
        }

        // Excellent: Essentials under 50% AND savings at or above target
        if (essentialsRatio < 0.50m && savingsRatio >= options.TargetSavingsRate)
        {
            return BudgetHealthScore.Excellent;
        }

        // Good: Everything else
        return BudgetHealthScore.Good;
    }
}
