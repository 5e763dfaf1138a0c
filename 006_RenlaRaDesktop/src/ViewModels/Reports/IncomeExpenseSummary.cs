/*
 * Holds income and expense totals with optional change percentages; the net is derived, and a zero
 * net counts as positive.
 */
namespace RenlaRa.Desktop.ViewModels.Reports;

public class IncomeExpenseSummary
{
    public decimal TotalIncome { get; init; }
    public decimal TotalExpenses { get; init; }
    public decimal NetAmount => TotalIncome - TotalExpenses;
    public decimal? IncomeChangePercent { get; init; }
    public decimal? ExpenseChangePercent { get; init; }
    public bool IsPositive => NetAmount >= 0;
}
