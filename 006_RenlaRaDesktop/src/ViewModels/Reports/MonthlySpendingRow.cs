/*
 * Plain data records for a monthly spending report, with init-only properties: each row holds a
 * year, month, label, per-category amounts, a total and a change percentage.
 */
using System.Collections.Generic;

namespace RenlaRa.Desktop.ViewModels.Reports;

public class MonthlySpendingRow
{
    public int Year { get; init; }
    public int Month { get; init; }
    public string MonthLabel { get; init; } = string.Empty;
    public List<CategoryAmount> CategoryAmounts { get; init; } = new();
    public decimal TotalAmount { get; init; }
    public decimal ChangePercent { get; init; }
    /// <summary>
    /// The code here does not derive this flag from ChangePercent, so whoever builds the row must
    /// keep the two consistent.
    /// </summary>
    public bool IsChangePositive { get; init; }
}

public class CategoryAmount
{
    public string Name { get; init; } = string.Empty;
    public decimal Amount { get; init; }
}
