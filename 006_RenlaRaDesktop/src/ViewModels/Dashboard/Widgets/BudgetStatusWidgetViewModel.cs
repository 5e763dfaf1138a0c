/*
 * Loads the current month's budget status through a mediator query and exposes it to a dashboard
 * widget as bindable totals, derived figures and category alerts. LoadDataAsync sends the query
 * for today's year and month, copies the totals into observable properties, then rebuilds
 * Categories and Alerts from the approaching-limit and over-budget lists. Remaining, PercentUsed
 * and IsOverBudget have no backing fields, so the change hooks for TotalBudget and TotalSpent
 * re-announce them. BudgetCategoryStatusItemViewModel carries one category's figures and derives
 * its warning flags.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Budgets.DTOs;
using RenlaRa.Application.Budgets.Queries.GetBudgetStatus;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Dashboard.Widgets;

public partial class BudgetStatusWidgetViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly INavigationService _navigationService;

    /// <summary>
    /// The widget starts expanded; ToggleExpanded flips this flag.
    /// </summary>
    [ObservableProperty] private bool _isExpanded = true;
    [ObservableProperty] private string _budgetName = string.Empty;
    [ObservableProperty] private string _monthName = string.Empty;
    [ObservableProperty] private decimal _totalBudget;
    [ObservableProperty] private decimal _totalSpent;
    [ObservableProperty] private bool _hasBudget;
    [ObservableProperty] private int _daysRemaining;

    public decimal Remaining => TotalBudget - TotalSpent;
    /// <summary>
    /// Truncates toward zero and caps at 100, and a zero budget gives 0 instead of dividing by
    /// zero: budget 400 and spent 150 gives 37.5, shown as 37; spent 500 gives 125, capped to 100.
    /// </summary>
    public int PercentUsed => TotalBudget > 0 ? (int)Math.Min(100, TotalSpent / TotalBudget * 100) : 0;
    public bool IsOverBudget => TotalSpent > TotalBudget;

    public ObservableCollection<BudgetCategoryStatusItemViewModel> Categories { get; } = new();
    public ObservableCollection<BudgetCategoryStatusItemViewModel> Alerts { get; } = new();

    public BudgetStatusWidgetViewModel(IMediator mediator, INavigationService navigationService)
    {
        _mediator = mediator;
        _navigationService = navigationService;
    }

    [RelayCommand]
    private void ToggleExpanded()
    {
        IsExpanded = !IsExpanded;
    }

    [RelayCommand]
    public async Task LoadDataAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            var now = DateTime.Today;
            // Uses the local date, so the month shown is the one the machine's calendar is in when
            // the load runs.
            var query = new GetBudgetStatusQuery(null, now.Year, now.Month);
            var result = await _mediator.Send(query);

            if (result == null)
            {
                HasBudget = false;
                return;
            }

            HasBudget = true;
            BudgetName = result.BudgetName;
            MonthName = $"{result.MonthName} {result.Year}";
            TotalBudget = result.TotalBudget;
            TotalSpent = result.TotalSpent;
            DaysRemaining = result.DaysRemaining;

            // Both collections are emptied before refilling, so repeated loads replace the items
            // rather than appending to them.
            Categories.Clear();
            Alerts.Clear();

            // Each source list contributes at most three items, so each collection holds at most
            // six. The same instance goes into both collections.
            foreach (var item in result.ApproachingLimit.Take(3))
            {
                var vm = new BudgetCategoryStatusItemViewModel
                {
                    CategoryId = item.CategoryId,
                    CategoryName = item.CategoryName,
                    BudgetAmount = item.Budget,
                    SpentAmount = item.Spent,
                    RemainingAmount = item.Remaining,
                    PercentUsed = (int)item.PercentageSpent,
                    IsApproaching = true
                };
                Categories.Add(vm);
                Alerts.Add(vm);
            }

            foreach (var item in result.OverBudget.Take(3))
            {
                var vm = new BudgetCategoryStatusItemViewModel
                {
                    CategoryId = item.CategoryId,
                    CategoryName = item.CategoryName,
                    BudgetAmount = item.Budget,
                    SpentAmount = item.Spent,
                    RemainingAmount = item.Remaining,
                    PercentUsed = (int)item.PercentageSpent,
                    IsOver = true
                };
                // A category already added from the approaching list keeps that entry, flagged
                // IsApproaching. Its over-budget entry is dropped, so it never shows as IsOver
                // here.
                if (!Categories.Any(c => c.CategoryId == vm.CategoryId))
                    Categories.Add(vm);
                if (!Alerts.Any(a => a.CategoryId == vm.CategoryId))
                    Alerts.Add(vm);
            }
        }
        catch (Exception ex)
        {
            // HasBudget is reset so the widget does not present the partly loaded totals as a
            // valid budget. The finally block clears IsLoading on every path, including the early
            // return for a null result.
            SetError(ex.Message);
            HasBudget = false;
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void NavigateToBudget()
    {
        _navigationService.NavigateTo("AnnualBudget", null);
    }

    [RelayCommand]
    private void NavigateToCategory(BudgetCategoryStatusItemViewModel category)
    {
        // Goes to the same AnnualBudget route as NavigateToBudget.
        _navigationService.NavigateTo("AnnualBudget", null);
    }

    /// <summary>
    /// Remaining, PercentUsed and IsOverBudget are computed from this value. Without these
    /// notifications, bindings to them would keep showing stale figures.
    /// </summary>
    partial void OnTotalBudgetChanged(decimal value)
    {
        OnPropertyChanged(nameof(Remaining));
        OnPropertyChanged(nameof(PercentUsed));
        OnPropertyChanged(nameof(IsOverBudget));
    }

    /// <summary>
    /// Mirrors OnTotalBudgetChanged, because each derived figure depends on both totals.
    /// </summary>
    partial void OnTotalSpentChanged(decimal value)
    {
        OnPropertyChanged(nameof(Remaining));
        OnPropertyChanged(nameof(PercentUsed));
        OnPropertyChanged(nameof(IsOverBudget));
    }
}

public partial class BudgetCategoryStatusItemViewModel : ObservableObject
{
    [ObservableProperty] private Guid _categoryId;
    [ObservableProperty] private string _categoryName = string.Empty;
    [ObservableProperty] private decimal _budgetAmount;
    [ObservableProperty] private decimal _spentAmount;
    [ObservableProperty] private decimal _remainingAmount;
    [ObservableProperty] private int _percentUsed;
    [ObservableProperty] private bool _isApproaching;
    [ObservableProperty] private bool _isOver;

    public bool IsOverBudget => IsOver;
    /// <summary>
    /// When both flags are set, the item counts as over budget rather than as a warning.
    /// </summary>
    public bool IsWarning => IsApproaching && !IsOver;
}
