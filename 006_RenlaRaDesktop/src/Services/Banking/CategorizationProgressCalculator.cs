using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Domain.Banking.Specifications;

namespace RenlaRa.Desktop.Services.Banking;

/// <summary>
/// Pure business logic for calculating categorization progress and statistics.
/// </summary>
public static class CategorizationProgressCalculator
{
    private static readonly AmazonTransactionSpecification _amazonSpec = new();

    /// <summary>
    /// Checks if a transaction needs categorization.
    /// A transaction needs categorization if:
    /// - It is not marked as a transfer, AND
    /// - It is not marked as a split with categorized splits, AND
    /// - It doesn't have a category AND no splits with categories
    /// </summary>
    public static bool NeedsCategorization(PendingTransactionDto? transaction)
    {
        // A null transaction is treated as not needing work, so filters and counts skip it instead
        // of throwing.
        if (transaction == null) return false;

        // Skip if marked as a transfer - transfers don't need categorization
        if (transaction.IsTransfer) return false;

        // If it's a split transaction, check if any split lacks a category
        if (transaction.IsSplit)
        {
            // A split Amazon transaction counts as done even if some splits lack a category, so
            // per-item splits are not reopened.
            if (IsAmazonTransaction(transaction)) return false;
            // Splits is dereferenced without a null check here, unlike the null-safe count in
            // IsAmazonTransactionWithoutSplits.
            return transaction.Splits.Any(s => !s.CategoryId.HasValue);
        }

        // Not a split - needs categorization if there's no category
        if (!transaction.AssignedCategoryId.HasValue) return true;

        // Amazon transactions with a single category but no splits — still needs
        // categorization so that intelligent split generation can fire per item.
        return IsAmazonTransactionWithoutSplits(transaction);
    }

    private static bool IsAmazonTransaction(PendingTransactionDto transaction)
    {
        return _amazonSpec.IsSatisfiedBy(transaction.PayeeName, transaction.MerchantName);
    }

    private static bool IsAmazonTransactionWithoutSplits(PendingTransactionDto transaction)
    {
        // A transaction already split, or carrying any split rows, is never sent back for per-item
        // split generation.
        if (transaction.IsSplit || (transaction.Splits?.Count ?? 0) > 0)
            return false;

        return IsAmazonTransaction(transaction);
    }

    /// <summary>
    /// Calculates the progress percentage.
    /// </summary>
    public static double CalculateProgressPercentage(int processedCount, int totalCount)
    {
        // Zero or negative totals give 0 rather than dividing by zero; processed above total
        // yields more than 100, for example 12 of 10 gives 120.
        if (totalCount <= 0) return 0;
        return (double)processedCount / totalCount * 100;
    }

    /// <summary>
    /// Calculates the total number of auto-matched transactions.
    /// </summary>
    public static int CalculateTotalAutoMatched(int ruleMatchedCount, int historyMatchedCount)
    {
        return ruleMatchedCount + historyMatchedCount;
    }

    /// <summary>
    /// Calculates the total number of categorized transactions.
    /// </summary>
    public static int CalculateTotalCategorized(int ruleMatchedCount, int historyMatchedCount, int userDecisionCount)
    {
        return ruleMatchedCount + historyMatchedCount + userDecisionCount;
    }

    /// <summary>
    /// Calculates complete summary statistics from processing results.
    /// </summary>
    public static CategorizationSummaryStats CalculateSummaryStats(
        int totalTransactions,
        int processedCount,
        int ruleMatchedCount,
        int historyMatchedCount,
        int userDecisionCount,
        int aiRequestedCount,
        int skippedCount,
        int patternsSavedCount,
        int amazonMatchesCreated,
        int amazonSplitsGenerated,
        int amazonAutoMatchedCount,
        int amazonUnmatchedCount)
    {
        // Totals and the percentage repeat the formulas of the helper methods above inline, so a
        // change to one must be mirrored in the other.
        return new CategorizationSummaryStats
        {
            TotalTransactions = totalTransactions,
            ProcessedCount = processedCount,
            RuleMatchedCount = ruleMatchedCount,
            HistoryMatchedCount = historyMatchedCount,
            UserDecisionCount = userDecisionCount,
            AIRequestedCount = aiRequestedCount,
            SkippedCount = skippedCount,
            PatternsSavedCount = patternsSavedCount,
            AmazonMatchesCreated = amazonMatchesCreated,
            AmazonSplitsGenerated = amazonSplitsGenerated,
            AmazonAutoMatchedCount = amazonAutoMatchedCount,
            AmazonUnmatchedCount = amazonUnmatchedCount,
            TotalAutoMatched = ruleMatchedCount + historyMatchedCount,
            TotalCategorized = ruleMatchedCount + historyMatchedCount + userDecisionCount,
            ProgressPercentage = totalTransactions > 0
                ? (double)processedCount / totalTransactions * 100
                : 0,
            HasAIRequests = aiRequestedCount > 0,
            HasSkipped = skippedCount > 0,
            HasPatternsSaved = patternsSavedCount > 0,
            HasAmazonStats = amazonMatchesCreated > 0,
            HasAmazonAutoMatches = amazonAutoMatchedCount > 0,
            HasAmazonUnmatched = amazonUnmatchedCount > 0
        };
    }

    /// <summary>
    /// Filters transactions to only those needing categorization.
    /// </summary>
    public static IEnumerable<PendingTransactionDto> FilterUncategorized(
        IEnumerable<PendingTransactionDto> transactions)
    {
        // Deferred: the predicate runs on each enumeration of the result, not when this method is
        // called.
        return transactions.Where(NeedsCategorization);
    }

    /// <summary>
    /// Counts uncategorized transactions.
    /// </summary>
    public static int CountUncategorized(IEnumerable<PendingTransactionDto> transactions)
    {
        return transactions.Count(NeedsCategorization);
    }
}

/// <summary>
/// Summary statistics from categorization processing.
/// </summary>
public record CategorizationSummaryStats
{
    public int TotalTransactions { get; init; }
    public int ProcessedCount { get; init; }
    public int RuleMatchedCount { get; init; }
    public int HistoryMatchedCount { get; init; }
    public int UserDecisionCount { get; init; }
    public int AIRequestedCount { get; init; }
    public int SkippedCount { get; init; }
    public int PatternsSavedCount { get; init; }
    public int AmazonMatchesCreated { get; init; }
    public int AmazonSplitsGenerated { get; init; }
    public int AmazonAutoMatchedCount { get; init; }
    public int AmazonUnmatchedCount { get; init; }

    // Calculated properties
    public int TotalAutoMatched { get; init; }
    public int TotalCategorized { get; init; }
    public double ProgressPercentage { get; init; }
    public bool HasAIRequests { get; init; }
    public bool HasSkipped { get; init; }
    public bool HasPatternsSaved { get; init; }
    public bool HasAmazonStats { get; init; }
    public bool HasAmazonAutoMatches { get; init; }
    public bool HasAmazonUnmatched { get; init; }
}
