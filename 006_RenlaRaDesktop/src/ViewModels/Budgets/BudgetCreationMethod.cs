namespace RenlaRa.Desktop.ViewModels.Budgets;

/// <summary>
/// How the budget wizard builds a new budget; Quick (the default) starts from a name and year only.
/// </summary>
public enum BudgetCreationMethod
{
    Quick,
    FromHistory,
    FromTemplate,
    CopyExisting
}

/// <summary>
/// How far back the wizard looks at spending history; Custom uses the wizard's own start and end dates.
/// </summary>
public enum HistoryDateRange
{
    Last3Months,
    Last6Months,
    Last12Months,
    Custom
}
