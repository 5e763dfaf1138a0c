/*
 * Holds one month's income and expenses and derives the net and the savings rate from them.
 */
using System;

namespace RenlaRa.Desktop.ViewModels.Reports;

public class MonthlyIncomeExpense
{
    public DateTime Month { get; init; }
    public string MonthLabel { get; init; } = string.Empty;
    public decimal Income { get; init; }
    public decimal Expenses { get; init; }
    public decimal Net => Income - Expenses;
    /// <summary>
    /// Percent of income kept: income 2000 and expenses 1500 give 500 / 2000 * 100 = 25; zero or
    /// negative income yields 0 instead of dividing.
    /// </summary>
    public decimal SavingsRate => Income > 0 ? (Net / Income) * 100 : 0;
}
