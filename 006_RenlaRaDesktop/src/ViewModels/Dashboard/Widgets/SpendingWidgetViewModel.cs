/*
 * Loads transactions for the chosen date range through MediatR, sums every negative amount per
 * category name as given, and fills Categories with the eight largest totals. Each row gets a
 * colour and a whole-number percentage. Each load reads the range set by SetDateRange, defaulting
 * to the current month. Names are not split on colons and no category is excluded. Without a
 * mediator, as after the design-time constructor, loading is skipped, and navigation only happens
 * when a navigation service was supplied.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Transactions.Queries.SearchTransactions;
using RenlaRa.Desktop.Services;
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Dashboard.Widgets;

/// <summary>
/// Widget showing spending by category.
/// </summary>
public partial class SpendingWidgetViewModel : ViewModelBase
{
    private static readonly string[] CategoryColors =
    [
        "#3B82F6", // Blue
        "#10B981", // Emerald
        "#F59E0B", // Amber
        "#EF4444", // Red
        "#8B5CF6", // Violet
        "#EC4899", // Pink
        "#14B8A6", // Teal
        "#F97316", // Orange
        "#6366F1", // Indigo
        "#64748B"  // Slate
    ];

    /// <summary>
    /// Null after the parameterless constructor, and in that case LoadDataAsync returns at once.
    /// </summary>
    private readonly IMediator? _mediator;
    /// <summary>
    /// Null at design time, where the ?. in NavigateToCategory turns the command into a no-op.
    /// </summary>
    private readonly INavigationService? _navigationService;
    /// <summary>
    /// Null until SetDateRange is called. It is read on every load, so a new range only shows after
    /// LoadDataAsync runs again.
    /// </summary>
    private DateRange? _dateRange;

    [ObservableProperty]
    private bool _isExpanded = true;

    [ObservableProperty]
    private ObservableCollection<CategorySpendingItemViewModel> _categories = [];

    [ObservableProperty]
    private decimal _totalSpending;

    /// <summary>
    /// Creates the spending widget with required dependencies.
    /// </summary>
    public SpendingWidgetViewModel(IMediator mediator, INavigationService navigationService)
    {
        _mediator = mediator;
        _navigationService = navigationService;
    }

    /// <summary>
    /// Parameterless constructor for design-time support.
    /// </summary>
    public SpendingWidgetViewModel()
    {
        _mediator = null;
        _navigationService = null;
    }

    /// <summary>
    /// Sets the date range for filtering transactions.
    /// </summary>
    public void SetDateRange(DateRange dateRange)
    {
        _dateRange = dateRange;
    }

    [RelayCommand]
    private void ToggleExpanded()
    {
        IsExpanded = !IsExpanded;
    }

    [RelayCommand]
    public async Task LoadDataAsync()
    {
        if (_mediator is null) return;

        IsLoading = true;
        ClearError();

        try
        {
            // Use provided date range or default to this month
            var dateRange = _dateRange ?? DateRange.ThisMonth();

            // Search transactions for date range
            var result = await _mediator.Send(new SearchTransactionsQuery(
                null, dateRange, null, null, null, null, null, null, null, true,
                null, false, false, false, false, null, null, false, false, 1, 1000));

            // Group by category and calculate totals (expenses are negative amounts)
            var expensesByCategory = result.Items
                .Where(t => t.Amount < 0) // Only expenses (negative amounts)
                .GroupBy(t => t.CategoryName ?? "Uncategorized")
                .Select(g => new
                {
                    Category = g.Key,
                    Amount = Math.Abs(g.Sum(t => t.Amount))
                })
                .OrderByDescending(c => c.Amount)
                .Take(8) // Top 8 categories
                .ToList();

            // Sums only the up to eight shown categories, so percentages are shares of the shown
            // total rather than of all spending.
            var total = expensesByCategory.Sum(c => c.Amount);
            TotalSpending = total;

            // The existing collection instance is cleared and refilled in place, so the view bound
            // to Categories receives change notifications instead of a replaced object.
            Categories.Clear();
            var index = 0;
            foreach (var item in expensesByCategory)
            {
                // The share is rounded to a whole number. Math.Round defaults to rounding half to
                // even, so 12.5 becomes 12. For example, 200 of 300 is 66.67, which becomes 67,
                // and shown percentages may not add up to exactly 100.
                var percentage = total > 0 ? (int)Math.Round(item.Amount / total * 100) : 0;
                // The rank index picks the colour, and eight rows never reach past the ten
                // entries.
                Categories.Add(new CategorySpendingItemViewModel
                {
                    Category = item.Category,
                    Amount = item.Amount,
                    Color = CategoryColors[index % CategoryColors.Length],
                    Percentage = percentage
                });
                index++;
            }
        }
        catch (Exception ex)
        {
            SetError(ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void NavigateToCategory(CategorySpendingItemViewModel category)
    {
        // Opens the "Transactions" page with a null parameter whichever row invoked the command.
        _navigationService?.NavigateTo("Transactions", null);
    }
}
