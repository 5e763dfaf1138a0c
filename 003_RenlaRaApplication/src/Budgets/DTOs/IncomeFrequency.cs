namespace RenlaRa.Application.Budgets.DTOs;

/// <summary>
/// Frequency classification of income sources based on payment regularity
/// </summary>
public enum IncomeFrequency
{
    /// <summary>Weekly paycheck (every 7-8 days, ~52x per year)</summary>
    Weekly,
    /// <summary>Bi-weekly paycheck (every 14-16 days, ~26x per year)</summary>
    BiWeekly,
    /// <summary>Semi-monthly paycheck (twice per month, ~24x per year)</summary>
    SemiMonthly,
    /// <summary>Monthly income (once per month, ~12x per year)</summary>
    Monthly,
    /// <summary>Irregular income (freelance, commission, variable)</summary>
    Irregular
}
