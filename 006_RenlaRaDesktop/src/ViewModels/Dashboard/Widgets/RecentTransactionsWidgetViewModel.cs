/*
 * Fetches recent transactions through MediatR, filters them by the current view mode, and buckets
 * them into date groups for a collapsible dashboard widget. LoadDataAsync sends the search query,
 * projects each result into a flat anonymous record, filters, then groups with GetDateGroupKey and
 * rebuilds TransactionGroups from TransactionGroupViewModel and TransactionItemViewModel
 * instances. IsLoading and the error state are set around the load, and the navigation commands
 * open the "Banking" screen.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Transactions.Queries.SearchTransactions;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Dashboard.Widgets;

/// <summary>
/// ViewModel for the Recent Transactions dashboard widget.
/// Displays transactions grouped by date.
/// </summary>
public partial class RecentTransactionsWidgetViewModel : ViewModelBase
{
    private readonly IMediator? _mediator;
    private readonly IViewModeService? _viewModeService;
    private readonly INavigationService? _navigationService;

    /// <summary>
    /// UX-3.1: Whether the widget content is expanded or collapsed.
    /// </summary>
    [ObservableProperty]
    private bool _isExpanded = true;

    /// <summary>
    /// UX-3.1: Toggles the widget expanded/collapsed state.
    /// </summary>
    [RelayCommand]
    private void ToggleExpanded() => IsExpanded = !IsExpanded;

    /// <summary>
    /// Transaction groups by date (Today, Yesterday, This Week, etc.)
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<TransactionGroupViewModel> _transactionGroups = [];

    public RecentTransactionsWidgetViewModel(
        IMediator mediator,
        IViewModeService viewModeService,
        INavigationService navigationService)
    {
        _mediator = mediator;
        _viewModeService = viewModeService;
        _navigationService = navigationService;
    }

    // Design-time constructor
    public RecentTransactionsWidgetViewModel()
    {
        // With every service left null here, LoadDataAsync returns at once and the navigation
        // commands do nothing because of their null-conditional calls.
        _mediator = null;
    }

    /// <summary>
    /// Loads recent transactions grouped by date.
    /// </summary>
    [RelayCommand]
    public async Task LoadDataAsync()
    {
        // Returns before touching IsLoading, so a design-time instance never shows a loading
        // state.
        if (_mediator is null) return;

        IsLoading = true;
        ClearError();

        try
        {
            // The arguments are positional, so reordering the query's constructor parameters would
            // silently change this search without a compile error.
            var query = new SearchTransactionsQuery(
                null, null, null, null, null, null, null, null, null,
                true, null, false, false, false, false, null, null,
                false, false, 1, 50);

            var result = await _mediator.Send(query);
            // The date becomes midnight of that day so it compares exactly with DateTime.Today, a
            // null category shows as "Uncategorized", and only the exact string "Business" marks a
            // business item.
            var tx = result.Items.Select(t => new
            {
                t.Id,
                Payee = t.PayeeDisplayName,
                t.Amount,
                Category = t.CategoryName ?? "Uncategorized",
                Date = t.Date.ToDateTime(TimeOnly.MinValue),
                IsBusiness = t.BusinessType == "Business",
                t.HasAISuggestion
            }).ToList();

            // When no view mode service exists or the mode is neither Business nor Personal, every
            // transaction is kept.
            var filtered = _viewModeService?.CurrentMode switch
            {
                ViewMode.Business => tx.Where(t => t.IsBusiness),
                ViewMode.Personal => tx.Where(t => !t.IsBusiness),
                _ => tx
            };

            var groups = filtered.ToList();

            // Existing groups are cleared only after the query and projection succeed, so a failed
            // query leaves the previous list on screen.
            TransactionGroups.Clear();
            var today = DateTime.Today;

            // Ordering by the numeric key puts Today (0) first and Earlier (3) last, and buckets
            // with no transactions produce no group.
            foreach (var group in groups
                .GroupBy(t => GetDateGroupKey(t.Date, today))
                .OrderBy(g => g.Key.Item2))
            {
                var vm = new TransactionGroupViewModel
                {
                    DateLabel = group.Key.Item1
                };
                // Within a group, newer dates come first.
                foreach (var t in group.OrderByDescending(t => t.Date))
                {
                    vm.Transactions.Add(new TransactionItemViewModel
                    {
                        Id = t.Id,
                        Payee = t.Payee,
                        Amount = t.Amount,
                        Category = t.Category,
                        IsAISuggested = t.HasAISuggestion
                    });
                }
                TransactionGroups.Add(vm);
            }
        }
        catch (Exception ex)
        {
            SetError(ex.Message);
        }
        finally
        {
            // Runs on success and on error alike, so the widget never stays in a loading state.
            IsLoading = false;
        }
    }

    /// <summary>
    /// With today the 10th: the 10th is Today, the 9th is Yesterday, the 3rd through the 8th are
    /// This Week, and the 2nd or earlier is Earlier. A date after today also satisfies the third
    /// check and lands in This Week.
    /// </summary>
    private static (string, int) GetDateGroupKey(DateTime date, DateTime today)
    {
        if (date.Date == today) return ("Today", 0);
        if (date.Date == today.AddDays(-1)) return ("Yesterday", 1);
        if (date.Date >= today.AddDays(-7)) return ("This Week", 2);
        return ("Earlier", 3);
    }

    [RelayCommand]
    private void ViewAllTransactions() => _navigationService?.NavigateTo("Banking");

    [RelayCommand]
    private void EditTransaction(TransactionItemViewModel transaction) =>
        _navigationService?.NavigateTo("Banking");
}

public partial class TransactionGroupViewModel : ObservableObject
{
    [ObservableProperty]
    private string _dateLabel = string.Empty;

    [ObservableProperty]
    private ObservableCollection<TransactionItemViewModel> _transactions = [];
}

public partial class TransactionItemViewModel : ObservableObject
{
    [ObservableProperty]
    private Guid _id;

    [ObservableProperty]
    private string _payee = string.Empty;

    [ObservableProperty]
    private decimal _amount;

    [ObservableProperty]
    private string _category = string.Empty;

    [ObservableProperty]
    private bool _isAISuggested;
}
