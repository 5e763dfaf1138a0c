/*
 * Builds a summary of income over a date range so a budget can be based on it. Handle splits the
 * range into calendar months, fetches each month's income transactions from the calculation
 * service, and totals them per month. It groups transactions into sources by a normalized payee
 * name and derives the average, median, lowest and highest monthly totals. A coefficient of
 * variation on those totals picks a stability level, which in turn chooses how conservative the
 * recommended budgetable income is and what assessment text is returned. An empty month range or
 * no transactions short-circuits to a fixed "insufficient data" result.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;

namespace RenlaRa.Application.Budgets.Queries.GetIncomeAnalysis;

/// <summary>
/// Handler for GetIncomeAnalysisQuery.
/// Analyzes income transactions to provide budget guidance.
/// </summary>
public class GetIncomeAnalysisQueryHandler : IRequestHandler<GetIncomeAnalysisQuery, IncomeAnalysisSummaryDto>
{
    /// <summary>
    /// Supplies the per-month income transactions that every figure in the summary is built from.
    /// </summary>
    private readonly IBudgetCalculationService _calculationService;
    /// <summary>
    /// Used only to map category Ids to display names for the sources.
    /// </summary>
    private readonly ICategoryRepository _categoryRepository;
    private readonly ILogger<GetIncomeAnalysisQueryHandler> _logger;

    /// <summary>
    /// Minimum number of occurrences to consider a source "regular".
    /// </summary>
    private const int MinOccurrencesForRegular = 2;
    
    /// <summary>
    /// Known income-related keywords.
    /// </summary>
    private static readonly string[] IncomePatterns =
    [
        "income", "salary", "wage", "paycheck", "payroll", "deposit",
        "transfer in", "refund", "reimbursement", "dividend", "interest",
        "commission", "bonus", "freelance", "consulting"
    ];

    /// <summary>
    /// Minimum amount to consider a transaction "income" (filters out small refunds).
    /// </summary>
    private const decimal MinIncomeAmount = 100m;

    /// <summary>
    /// All three collaborators are stored without checks.
    /// </summary>
    public GetIncomeAnalysisQueryHandler(
        IBudgetCalculationService calculationService,
        ICategoryRepository categoryRepository,
        ILogger<GetIncomeAnalysisQueryHandler> logger)
    {
        _calculationService = calculationService;
        _categoryRepository = categoryRepository;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<IncomeAnalysisSummaryDto> Handle(GetIncomeAnalysisQuery query, CancellationToken cancellationToken)
    {
        _logger.LogInformation(
            "Analyzing income from {StartDate} to {EndDate}",
            query.StartDate,
            query.EndDate);

        // Get all categories for lookup
        var allCategories = await _categoryRepository.GetHierarchyAsync(false, cancellationToken);
        // ToDictionary throws if two categories share an Id. A transaction whose category is
        // missing from this map simply gets an empty category name.
        var categories = allCategories.ToDictionary(c => c.Id.Value, c => c.Name);

        // Calculate number of months in range
        var months = GetMonthsInRange(query.StartDate, query.EndDate);
        var monthCount = months.Count;

        // Happens when the end date's month is before the start date's month.
        if (monthCount == 0)
        {
            return CreateInsufficientDataResult(query.StartDate, query.EndDate);
        }

        // Collect all income transactions month by month
        var monthlyData = new Dictionary<(int year, int month), List<IncomeTransactionInfo>>();
        var allTransactions = new List<IncomeTransactionInfo>();

        foreach (var (year, month) in months)
        {
            // Calls are awaited one after another, so a range of N months makes N sequential
            // service calls.
            var transactions = await _calculationService.GetMonthlyIncomeTransactionsAsync(
                year, month, cancellationToken);
            
            // Every month in the range gets an entry, even an empty list. The monthly breakdown
            // below relies on this when it indexes monthlyData for each month.
            monthlyData[(year, month)] = transactions.ToList();
            allTransactions.AddRange(transactions);
            
            // Logged per month at debug level, with the total shown in currency format.
            _logger.LogDebug(
                "Month {Year}-{Month}: Found {Count} income transactions totaling {Total:C}",
                year, month, transactions.Count, transactions.Sum(t => t.Amount));
        }

        if (!allTransactions.Any())
        {
            // Every month in the range was fetched but none held income.
            _logger.LogWarning("No income transactions found in date range");
            return CreateInsufficientDataResult(query.StartDate, query.EndDate);
        }

        // Analyze income sources (group by payee and category)
        var incomeSources = AnalyzeIncomeSources(allTransactions, categories, monthCount);

        // Calculate monthly breakdown
        var monthlyBreakdown = months.Select(m => new MonthlyIncomeDto
        {
            Year = m.year,
            Month = m.month,
            TotalIncome = monthlyData[(m.year, m.month)].Sum(t => t.Amount),
            TransactionCount = monthlyData[(m.year, m.month)].Count
        }).ToList();

        // Calculate statistics
        var totalIncome = monthlyBreakdown.Sum(m => m.TotalIncome);
        // The totals are sorted ascending here because CalculateMedian assumes sorted input and
        // because lowest and highest are read from the two ends.
        var monthlyTotals = monthlyBreakdown.Select(m => m.TotalIncome).OrderBy(a => a).ToList();
        // monthCount is at least 1 at this point, so the division is by the full number of
        // calendar months, including months without income.
        var averageMonthly = monthCount > 0 ? totalIncome / monthCount : 0;
        var medianMonthly = CalculateMedian(monthlyTotals);
        var lowestMonth = monthlyTotals.FirstOrDefault();
        var highestMonth = monthlyTotals.LastOrDefault();

        // Determine stability
        var (stability, stabilityDescription) = DetermineStability(monthlyTotals, averageMonthly);

        // Calculate recommended budgetable income
        var recommendedIncome = CalculateRecommendedIncome(stability, averageMonthly, medianMonthly, lowestMonth);

        // Generate assessment
        var assessment = GenerateAssessment(incomeSources, stability, averageMonthly, monthCount);

        _logger.LogInformation(
            "Income analysis complete: {SourceCount} sources, Total: {Total:C}, Monthly Avg: {Avg:C}, Stability: {Stability}",
            incomeSources.Count, totalIncome, averageMonthly, stability);

        return new IncomeAnalysisSummaryDto
        {
            StartDate = query.StartDate,
            EndDate = query.EndDate,
            MonthsCovered = monthCount,
            TotalIncome = totalIncome,
            AverageMonthlyIncome = averageMonthly,
            MedianMonthlyIncome = medianMonthly,
            LowestMonthIncome = lowestMonth,
            HighestMonthIncome = highestMonth,
            IncomeSources = incomeSources,
            MonthlyBreakdown = monthlyBreakdown,
            Stability = stability,
            StabilityDescription = stabilityDescription,
            RecommendedBudgetableIncome = recommendedIncome,
            IncomeAssessment = assessment
        };
    }

    /// <summary>
    /// Analyzes and groups income transactions into sources.
    /// </summary>
    private List<IncomeSourceDto> AnalyzeIncomeSources(
        List<IncomeTransactionInfo> transactions,
        Dictionary<Guid, string> categories,
        int monthCount)
    {
        // This total covers all transactions, including groups dropped below by the minimum-amount
        // filter. PercentOfTotal is therefore a share of all income, and the kept sources can sum
        // to under 100%.
        var totalIncome = transactions.Sum(t => t.Amount);

        // Group by normalized payee name
        return transactions
            .GroupBy(t => NormalizePayeeName(t.PayeeName))
            .Where(g => g.Sum(t => t.Amount) >= MinIncomeAmount) // Filter out tiny refunds
            .Select(g =>
            {
                var totalAmount = g.Sum(t => t.Amount);
                var occurrences = g.Count();
                // The category comes from whichever transaction is first in the group; other
                // transactions' categories are ignored.
                var categoryId = g.First().CategoryId;
                
                string? categoryName = null;
                if (categoryId.HasValue && categories.TryGetValue(categoryId.Value, out var name))
                {
                    categoryName = name;
                }

                // MonthlyAverage spreads the source over every month in the range. For example,
                // 1200 over 6 months gives 200 even if it arrived in only two months. IsRegular
                // needs at least two occurrences and consistent day-of-month timing.
                return new IncomeSourceDto
                {
                    CategoryId = categoryId,
                    CategoryName = categoryName ?? "",
                    PayeeName = g.Key,
                    TotalAmount = totalAmount,
                    MonthlyAverage = monthCount > 0 ? totalAmount / monthCount : totalAmount,
                    OccurrenceCount = occurrences,
                    EstimatedFrequency = EstimateFrequency(occurrences, monthCount),
                    IsRegular = occurrences >= MinOccurrencesForRegular && IsConsistentTiming(g.ToList()),
                    PercentOfTotal = totalIncome > 0 ? Math.Round((totalAmount / totalIncome) * 100, 1) : 0
                };
            })
            .OrderByDescending(s => s.TotalAmount)
            .ToList();
    }

    /// <summary>
    /// Normalizes payee names to group similar sources together.
    /// </summary>
    private static string NormalizePayeeName(string? payeeName)
    {
        // Null, empty and whitespace payees all fall into a single "Unknown" source.
        if (string.IsNullOrWhiteSpace(payeeName))
            return "Unknown";

        // The first replacement shortens "direct deposit" before "direct dep" is expanded. Without
        // it, "direct deposit" would turn into "direct depositosit". Traced: "Direct Deposit" →
        // "direct deposit" → "direct dep" → "direct deposit".
        var normalized = payeeName.ToLowerInvariant().Trim();
        
        // Common variations to normalize
        normalized = normalized
            .Replace("direct deposit", "direct dep")
            .Replace("direct dep", "direct deposit")
            .Replace("dir dep", "direct deposit")
            .Replace("ach ", "")
            .Replace("wire ", "");
        
        // Collapse repeated spaces
        while (normalized.Contains("  "))
            normalized = normalized.Replace("  ", " ");
        
        // Title-casing uses the current culture, so group keys and displayed payee names depend on
        // the thread's culture.
        return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(normalized);
    }

    /// <summary>
    /// Attempts to determine the frequency of income from a source.
    /// </summary>
    private static IncomeFrequency EstimateFrequency(int occurrences, int months)
    {
        if (months == 0) return IncomeFrequency.Irregular;

        // Example: 6 occurrences over 3 months gives 2.0, which is BiWeekly. 5 over 3 gives 1.67,
        // which is SemiMonthly. 2 over 3 gives 0.67, which is Irregular.
        var occurrencesPerMonth = (decimal)occurrences / months;

        return occurrencesPerMonth switch
        {
            >= 3.5m => IncomeFrequency.Weekly,        // ~4 per month = weekly
            >= 1.8m => IncomeFrequency.BiWeekly,      // ~2 per month = biweekly
            >= 1.5m => IncomeFrequency.SemiMonthly,   // ~1.5-1.8 per month = semimonthly
            >= 0.8m => IncomeFrequency.Monthly,       // ~1 per month = monthly
            _ => IncomeFrequency.Irregular            // Less than monthly = irregular
        };
    }

    /// <summary>
    /// Checks if transactions occur at consistent times (e.g., same day of month).
    /// </summary>
    private static bool IsConsistentTiming(List<IncomeTransactionInfo> transactions)
    {
        // A single transaction can never count as consistent.
        if (transactions.Count < 2) return false;

        // Only the day of month is compared; month and year are ignored.
        var daysOfMonth = transactions.Select(t => t.Date.Day).ToList();
        var avgDay = daysOfMonth.Average();
        
        // Average distance of each day from the average day
        var deviations = daysOfMonth.Select(d => Math.Abs(d - avgDay)).ToList();
        // Example: days 15, 15 and 16 average 15.33 with a mean deviation of 0.44, so they count
        // as consistent. Days 1, 2 and 30 average 11 with a mean deviation of about 12.7, so they
        // do not.
        var avgDeviation = deviations.Average();

        return avgDeviation < 5; // Less than 5 days deviation = consistent timing
    }

    /// <summary>
    /// Determines income stability based on monthly variation.
    /// </summary>
    private static (IncomeStability, string) DetermineStability(List<decimal> monthlyAmounts, decimal average)
    {
        // One month alone, or a zero average, cannot give a meaningful variation and would make
        // the ratio below divide by zero.
        if (monthlyAmounts.Count < 2 || average == 0)
        {
            return (IncomeStability.Insufficient, "Not enough data to determine income stability.");
        }

        // Calculate coefficient of variation (CV)
        var standardDev = (decimal)Math.Sqrt(monthlyAmounts.Average(a => Math.Pow((double)(a - average), 2)));
        var cv = average > 0 ? standardDev / average : 0;

        // Example: totals of 1000 and 1200 give an average of 1100 and a deviation of 100. The
        // ratio 0.091 falls in the Stable band.
        return cv switch
        {
            < 0.05m => (IncomeStability.VeryStable, "Your income is very stable with minimal month-to-month variation."),
            < 0.15m => (IncomeStability.Stable, "Your income is stable with some minor fluctuations."),
            < 0.30m => (IncomeStability.Variable, "Your income varies moderately between months."),
            _ => (IncomeStability.HighlyVariable, "Your income is highly variable. Consider using the lowest month for budgeting.")
        };
    }

    /// <summary>
    /// Calculates recommended monthly income to use for budgeting.
    /// </summary>
    private static decimal CalculateRecommendedIncome(
        IncomeStability stability,
        decimal average,
        decimal median,
        decimal lowest)
    {
        // Insufficient and any other value give 0, which is also what CreateInsufficientDataResult
        // reports.
        decimal recommended = stability switch
        {
            // Very stable: use average
            IncomeStability.VeryStable => average,
            
            // Stable: use slightly conservative average
            IncomeStability.Stable => average * 0.95m,
            
            // Variable: use lower of reduced average and median
            IncomeStability.Variable => Math.Min(average * 0.85m, median),
            
            // Highly variable: use conservative estimate based on lowest
            IncomeStability.HighlyVariable => Math.Max(lowest * 0.75m, 0),
            
            _ => 0
        };

        // Round to nearest $10 for cleaner budget numbers
        return Math.Round(recommended / 10) * 10;
    }

    /// <summary>
    /// Expects values already sorted ascending. Example: 900, 1000, 1200, 1300 gives (1000 + 1200)
    /// / 2 = 1100. An empty list gives 0.
    /// </summary>
    private static decimal CalculateMedian(List<decimal> values)
    {
        if (!values.Any()) return 0;
        
        int count = values.Count;
        if (count % 2 == 0)
        {
            return (values[(count / 2) - 1] + values[count / 2]) / 2;
        }
        return values[count / 2];
    }

    private static string GenerateAssessment(
        List<IncomeSourceDto> sources,
        IncomeStability stability,
        decimal average,
        int months)
    {
        var regularSources = sources.Where(s => s.IsRegular).ToList();
        
        // Sources can be empty even when transactions exist, because every group may total less
        // than MinIncomeAmount.
        if (sources.Count == 0)
        {
            return "No significant income sources detected. Please enter your monthly income manually.";
        }

        if (regularSources.Count == 0)
        {
            return $"Found {sources.Count} income source(s) but no regular pattern detected. " +
                   "Consider using a conservative budget based on your lowest earning month.";
        }

        // Sources arrive sorted by descending total, so the first one is the largest, whether or
        // not it is regular.
        var primarySource = sources.First();
        var assessment = $"Primary income: {primarySource.PayeeName} ({primarySource.PercentOfTotal}% of total). ";
        
        if (regularSources.Count > 1)
        {
            // The count subtracts one on the assumption that the primary source is among the
            // regular ones, which the code does not check.
            assessment += $"Plus {regularSources.Count - 1} additional regular source(s). ";
        }

        assessment += stability switch
        {
            IncomeStability.VeryStable => "Excellent income stability - safe to budget with full average.",
            IncomeStability.Stable => "Good income stability - recommended to budget at 95% of average.",
            IncomeStability.Variable => "Moderate variability - recommended to budget conservatively.",
            IncomeStability.HighlyVariable => "High variability - strongly recommend budgeting based on lowest month.",
            _ => ""
        };

        return assessment;
    }

    /// <summary>
    /// Monthly figures, sources and breakdown are left at their defaults. MonthsCovered is 0 even
    /// when months were scanned but held no income.
    /// </summary>
    private static IncomeAnalysisSummaryDto CreateInsufficientDataResult(DateOnly startDate, DateOnly endDate)
    {
        return new IncomeAnalysisSummaryDto
        {
            StartDate = startDate,
            EndDate = endDate,
            MonthsCovered = 0,
            Stability = IncomeStability.Insufficient,
            StabilityDescription = "No income data found in the selected period.",
            IncomeAssessment = "Please enter your monthly income manually to continue.",
            RecommendedBudgetableIncome = 0
        };
    }

    /// <summary>
    /// Dates are snapped to the first of their month, so partial months count in full. For example,
    /// Jan 15 to Mar 3 yields January, February and March. An end month earlier than the start
    /// month yields an empty list.
    /// </summary>
    private static List<(int year, int month)> GetMonthsInRange(DateOnly startDate, DateOnly endDate)
    {
        var months = new List<(int, int)>();
        
        var current = new DateOnly(startDate.Year, startDate.Month, 1);
        var end = new DateOnly(endDate.Year, endDate.Month, 1);
        
        while (current <= end)
        {
            months.Add((current.Year, current.Month));
            // AddMonths on the first of a month always lands on the first of the next month, so
            // the loop cannot skip a month.
            current = current.AddMonths(1);
        }
        
        return months;
    }
}
