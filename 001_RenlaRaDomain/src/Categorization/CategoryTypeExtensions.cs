/*
 * Sorts CategoryType values into overlapping groups and turns each value into a readable label.
 * Transfer sits in neither the profit-and-loss group nor the balance-sheet group.
 */
namespace RenlaRa.Domain.Categorization;

public static class CategoryTypeExtensions
{
    /// <summary>
    /// These five types are exactly the union of IsIncomeLike and IsExpenseLike, and those two sets
    /// do not overlap, so each profit-and-loss type is one or the other.
    /// </summary>
    public static bool IsProfitAndLoss(this CategoryType type) => type is
        CategoryType.Income or CategoryType.Expense or
        CategoryType.OtherIncome or CategoryType.CostOfGoodsSold or
        CategoryType.OtherExpense;

    public static bool IsIncomeLike(this CategoryType type) => type is
        CategoryType.Income or CategoryType.OtherIncome;

    /// <summary>
    /// Cost of goods sold counts here, though IsAIAssignable leaves it out.
    /// </summary>
    public static bool IsExpenseLike(this CategoryType type) => type is
        CategoryType.Expense or CategoryType.OtherExpense or CategoryType.CostOfGoodsSold;

    public static bool IsBalanceSheet(this CategoryType type) => type is
        CategoryType.Asset or CategoryType.Liability or CategoryType.Equity;

    // Only Income and Expense categories are eligible for automatic assignment
    public static bool IsAIAssignable(this CategoryType type) => type is
        CategoryType.Income or CategoryType.Expense;

    /// <summary>
    /// A value without its own arm, such as an undefined number cast to the enum, falls back to
    /// ToString().
    /// </summary>
    public static string ToDisplayString(this CategoryType type) => type switch
    {
        CategoryType.Income           => "Income",
        CategoryType.CostOfGoodsSold  => "Cost of Goods Sold",
        CategoryType.Expense          => "Expense",
        CategoryType.OtherIncome      => "Other Income",
        CategoryType.OtherExpense     => "Other Expense",
        CategoryType.Transfer         => "Transfer",
        CategoryType.Asset            => "Asset",
        CategoryType.Liability        => "Liability",
        CategoryType.Equity           => "Equity",
        _                             => type.ToString()
    };
}
