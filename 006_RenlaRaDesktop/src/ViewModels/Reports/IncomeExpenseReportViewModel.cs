/*
 * Holds display state for an income and expense report: one flat row per month for a summary
 * table, plus a nested tree in which a month group holds income and expense sections, each section
 * holds category rows, and each category row holds transaction rows. Each field marked
 * ObservableProperty gets a generated public property that raises change notification, so bound
 * views update when those values are set.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class MonthlyIncomeExpenseRowViewModel : ViewModelBase
{
    [ObservableProperty] private DateTime _month;
    [ObservableProperty] private string _monthLabel = string.Empty;
    [ObservableProperty] private decimal _income;
    [ObservableProperty] private decimal _expenses;
    [ObservableProperty] private decimal _net;
    [ObservableProperty] private decimal _savingsRate;
    [ObservableProperty] private bool _isNetPositive;

    /// <summary>
    /// Clamps the rate to the range 0 to 100 for use as a bar width, so -25 gives 0, 140 gives 100
    /// and 37.5 stays 37.5.
    /// </summary>
    public double SavingsRateBarWidth => Math.Min(Math.Max((double)SavingsRate, 0), 100);
}

public partial class MonthDetailGroupViewModel : ViewModelBase
{
    [ObservableProperty] private string _monthLabel = string.Empty;
    [ObservableProperty] private decimal _income;
    [ObservableProperty] private decimal _expenses;
    [ObservableProperty] private decimal _net;
    [ObservableProperty] private bool _isNetPositive;
    [ObservableProperty] private int _transactionCount;
    [ObservableProperty] private bool _isExpanded = true;
    public ObservableCollection<IncomeExpenseSectionViewModel> Sections { get; } = [];
}

public partial class IncomeExpenseSectionViewModel : ViewModelBase
{
    [ObservableProperty] private string _sectionName = string.Empty;
    [ObservableProperty] private decimal _amount;
    [ObservableProperty] private bool _isIncome;
    [ObservableProperty] private int _transactionCount;
    [ObservableProperty] private bool _isExpanded = true;
    public ObservableCollection<IncomeExpenseCategoryRowViewModel> Categories { get; } = [];
}

public partial class IncomeExpenseCategoryRowViewModel : ViewModelBase
{
    [ObservableProperty] private string _categoryName = string.Empty;
    [ObservableProperty] private decimal _amount;
    [ObservableProperty] private bool _isIncome;
    [ObservableProperty] private int _transactionCount;
    /// <summary>
    /// Category rows start collapsed, unlike month groups and sections, which start expanded.
    /// </summary>
    [ObservableProperty] private bool _isExpanded;
    public ObservableCollection<TransactionRowViewModel> Transactions { get; } = [];
}
