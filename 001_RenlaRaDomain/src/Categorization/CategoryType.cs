namespace RenlaRa.Domain.Categorization;

/// <summary>
/// Accounting type of a category.
/// </summary>
public enum CategoryType
{
    /// <summary>
    /// Values are explicit, so members can be reordered without changing stored numbers.
    /// </summary>
    Income = 0,
    CostOfGoodsSold = 1,
    Expense = 2,
    OtherIncome = 3,
    OtherExpense = 4,
    Transfer = 5,
    Asset = 6,
    Liability = 7,
    Equity = 8
}
