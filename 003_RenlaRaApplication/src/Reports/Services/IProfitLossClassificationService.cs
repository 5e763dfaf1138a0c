using RenlaRa.Domain.Entities;

namespace RenlaRa.Application.Reports.Services;

/// <summary>
/// Service for classifying IRS category codes into P&L sections
/// </summary>
public interface IProfitLossClassificationService
{
    /// <summary>
    /// Classifies a category into a P&L section based on its name and type
    /// </summary>
    /// <param name="categoryName">IRS category code (e.g., "SCH-C:GROSS-RECEIPTS")</param>
    /// <param name="amount">Transaction amount</param>
    /// <param name="categoryType">Optional category type hint (INC/EXP)</param>
    PLClassification Classify(string categoryName, decimal amount, string? categoryType = null);

    /// <summary>
    /// Determines if a category represents a transfer between accounts
    /// </summary>
    bool IsTransfer(string categoryName, bool isTransferFlag, string? categoryType = null);

    /// <summary>
    /// Gets the ordered list of expense group names
    /// </summary>
    IReadOnlyList<string> GetExpenseGroupNames();
}

/// <summary>
/// Section of the P&L statement a category falls into
/// </summary>
public enum PLSectionType
{
    /// <summary>
    /// Top-line sales, such as Schedule C gross receipts.
    /// </summary>
    Revenue,
    /// <summary>
    /// Direct costs subtracted from revenue to give gross profit.
    /// </summary>
    CostOfGoodsSold,
    /// <summary>
    /// Ordinary running costs, grouped by the expense group names.
    /// </summary>
    OperatingExpense,
    /// <summary>
    /// Income outside the main business, kept below operating profit.
    /// </summary>
    OtherIncome,
    /// <summary>
    /// Expenses outside the main business, kept below operating profit.
    /// </summary>
    OtherExpense,
    /// <summary>
    /// Money moved between accounts; neither income nor expense.
    /// </summary>
    Transfer,
    /// <summary>
    /// Categories the classifier could not place in any section.
    /// </summary>
    Uncategorized
}
