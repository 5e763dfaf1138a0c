/*
 * Builds a spending-by-category report. LoadReportDataAsync fetches the filtered transactions,
 * expands splits and caches them. From the expense subset it computes the total, one row and one
 * pie slice per category, and the category tree when a tree view is active. The cache then serves
 * everything that happens without a reload: the subcategory breakdown for a selected row,
 * drill-down lists, and rebuilding the Detail or Transactions tree on a mode switch. Category
 * names are split at their first colon into top-level and subcategory parts. CSV export and the
 * PDF data are built from those same rows and that same tree.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using MediatR;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Transactions.Queries;
using SkiaSharp;
using System.Text;
using RenlaRa.Desktop.Services;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class SpendingByCategoryReportViewModel : ReportViewModelBase
{
    /// <summary>
    /// Colours are handed out by position, and the index wraps modulo 10, so the eleventh category
    /// reuses the first colour. Rows are coloured in descending amount order, so a category's
    /// colour can change when its rank changes between loads.
    /// </summary>
    private static readonly string[] CategoryColors =
    {
        "#3B82F6", "#10B981", "#F59E0B", "#EF4444", "#8B5CF6",
        "#EC4899", "#06B6D4", "#84CC16", "#F97316", "#6366F1"
    };

    /// <summary>
    /// Set on every load by GetPeriodLabel from the current date range.
    /// </summary>
    [ObservableProperty]
    private string _periodLabel = string.Empty;

    [ObservableProperty]
    private CategoryGroupingOption? _selectedGroupingOption;

    /// <summary>
    /// Spending summed over all expense transactions from the last load. It is the denominator for
    /// every percentage, and when it is zero each percentage is reported as 0.
    /// </summary>
    [ObservableProperty]
    private decimal _totalSpending;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedCategory))]
    private CategorySpendingRowViewModel? _selectedCategory;

    /// <summary>
    /// True only when a row is selected and grouping is by parent. In Show All mode a row can be
    /// selected while this stays false, because the breakdown looks up transactions by top-level
    /// name.
    /// </summary>
    public bool HasSelectedCategory => SelectedCategory is not null && SelectedGroupingOption?.Mode == CategoryGroupingMode.GroupByParent;

    /// <summary>
    /// Holds the split-expanded transactions from the last load, including non-expense ones, so
    /// every consumer filters with IsExpenseTransaction again. Only LoadReportDataAsync replaces
    /// it. It starts empty, so builders called before a load produce empty results.
    /// </summary>
    private IReadOnlyList<TransactionListItemDto> _cachedTransactions = Array.Empty<TransactionListItemDto>();

    /// <summary>
    /// The constructor selects index 0, so parent grouping is the default. LoadReportDataAsync
    /// treats a null selection the same way.
    /// </summary>
    public ObservableCollection<CategoryGroupingOption> GroupingOptions { get; } = new()
    {
        new CategoryGroupingOption { DisplayName = "Group by Parent", Mode = CategoryGroupingMode.GroupByParent },
        new CategoryGroupingOption { DisplayName = "Show All Categories", Mode = CategoryGroupingMode.ShowAll }
    };

    /// <summary>
    /// One row per category, built in descending amount order and later reordered by
    /// ApplyCurrentSort; each row carries SelectCategoryCommand.
    /// </summary>
    public ObservableCollection<CategorySpendingRowViewModel> CategorySpending { get; } = new();
    /// <summary>
    /// Filled by LoadSubcategoryBreakdown for the selected row and cleared whenever the selection
    /// is cleared.
    /// </summary>
    public ObservableCollection<SubcategorySpendingRowViewModel> SubcategoryBreakdown { get; } = new();
    /// <summary>
    /// Holds one pie series per CategorySpending row, in the same order and with the same colour.
    /// </summary>
    public ObservableCollection<ISeries> ChartSeries { get; } = new();

    /// <summary>
    /// The four Show flags are derived from this. The attributes raise their change notices when it
    /// changes, and ShowTreeToolbar is true for both tree modes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowSummary))]
    [NotifyPropertyChangedFor(nameof(ShowDetail))]
    [NotifyPropertyChangedFor(nameof(ShowTransactions))]
    [NotifyPropertyChangedFor(nameof(ShowTreeToolbar))]
    private SpendingReportViewMode _viewMode;

    public bool ShowSummary => ViewMode == SpendingReportViewMode.Summary;
    public bool ShowDetail => ViewMode == SpendingReportViewMode.Detail;
    public bool ShowTransactions => ViewMode == SpendingReportViewMode.Transactions;
    public bool ShowTreeToolbar => ShowDetail || ShowTransactions;

    /// <summary>
    /// Shared by the Detail and Transactions views. Each builder clears and refills it, so
    /// switching modes discards the previous tree together with its expansion state.
    /// </summary>
    public ObservableCollection<CategoryDetailGroupViewModel> CategoryDetailGroups { get; } = new();

    /// <summary>
    /// The constructor selects index 1, which matches the field default DatePayeeMemoAmount.
    /// </summary>
    public ObservableCollection<TransactionColumnSetOption> TransactionColumnSetOptions { get; } = new()
    {
        new TransactionColumnSetOption { DisplayName = "Date, Payee, Amount", Value = TransactionColumnSet.DatePayeeAmount },
        new TransactionColumnSetOption { DisplayName = "+ Memo", Value = TransactionColumnSet.DatePayeeMemoAmount },
        new TransactionColumnSetOption { DisplayName = "+ Account, Memo", Value = TransactionColumnSet.DatePayeeAccountMemoAmount },
    };

    /// <summary>
    /// This affects only which transactions BuildReportData copies into the PDF in Transactions
    /// mode; the on-screen tree does not depend on it.
    /// </summary>
    public ObservableCollection<PdfTransactionScopeOption> PdfTransactionScopeOptions { get; } = new()
    {
        new PdfTransactionScopeOption { DisplayName = "PDF: Match screen", Value = PdfTransactionScope.MatchScreen },
        new PdfTransactionScopeOption { DisplayName = "PDF: Include all transactions", Value = PdfTransactionScope.IncludeAll },
    };

    /// <summary>
    /// Copied from SelectedColumnSetOption by its change handler, and the two column flags follow
    /// it. DatePayeeAmount hides both the memo and the account column.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowMemoColumn))]
    [NotifyPropertyChangedFor(nameof(ShowAccountColumn))]
    private TransactionColumnSet _transactionColumnSet = TransactionColumnSet.DatePayeeMemoAmount;

    [ObservableProperty]
    private PdfTransactionScope _pdfTransactionScope = PdfTransactionScope.IncludeAll;

    /// <summary>
    /// Bound selection. Its change handler pushes the chosen value into TransactionColumnSet.
    /// </summary>
    [ObservableProperty]
    private TransactionColumnSetOption? _selectedColumnSetOption;

    /// <summary>
    /// Bound selection. Its change handler pushes the chosen value into PdfTransactionScope.
    /// </summary>
    [ObservableProperty]
    private PdfTransactionScopeOption? _selectedPdfScopeOption;

    public bool ShowMemoColumn => TransactionColumnSet is TransactionColumnSet.DatePayeeMemoAmount or TransactionColumnSet.DatePayeeAccountMemoAmount;
    /// <summary>
    /// The account column appears only in the set that also shows memos.
    /// </summary>
    public bool ShowAccountColumn => TransactionColumnSet == TransactionColumnSet.DatePayeeAccountMemoAmount;

    public SpendingByCategoryReportViewModel(
        IMediator mediator,
        INavigationService? navigationService = null,
        IDesktopSettingsService? settingsService = null,
        ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, settingsService, cacheInvalidationService)
    {
        ReportTitle = "Spending by Category";
        HasGraph = true;
        // This assignment runs OnSelectedGroupingOptionChanged, and its _isConstructing check
        // keeps it from starting a refresh here.
        SelectedGroupingOption = GroupingOptions[0];
        // Index 1 is the memo set. Its handler copies the value into TransactionColumnSet, which
        // already holds the same default.
        SelectedColumnSetOption = TransactionColumnSetOptions[1];
        // Picks the IncludeAll entry; its handler copies that value into PdfTransactionScope.
        SelectedPdfScopeOption = PdfTransactionScopeOptions.First(o => o.Value == PdfTransactionScope.IncludeAll);
    }

    partial void OnSelectedGroupingOptionChanged(CategoryGroupingOption? value)
    {
        // Any later change of grouping reloads the data, because LoadReportDataAsync uses the
        // grouping to key its rows.
        if (!_isConstructing)
        {
            RefreshDataAsync();
        }
    }

    partial void OnSelectedColumnSetOptionChanged(TransactionColumnSetOption? value)
    {
        // A null selection keeps the previous column set.
        if (value is not null)
        {
            TransactionColumnSet = value.Value;
        }
    }

    partial void OnSelectedPdfScopeOptionChanged(PdfTransactionScopeOption? value)
    {
        // A null selection keeps the previous PDF scope.
        if (value is not null)
        {
            PdfTransactionScope = value.Value;
        }
    }

    [RelayCommand]
    private void SetViewMode(SpendingReportViewMode mode)
    {
        // Entering Detail or Transactions rebuilds the tree from the cache without a reload.
        // Summary leaves CategoryDetailGroups untouched.
        ViewMode = mode;
        if (mode == SpendingReportViewMode.Detail)
        {
            BuildDetailGroups();
        }
        else if (mode == SpendingReportViewMode.Transactions)
        {
            BuildTransactionsGroups();
        }
    }

    /// <summary>
    /// Sets both levels of the tree. In Transactions mode with the PDF scope set to match the
    /// screen, this expansion state decides which subcategories carry their transactions into the
    /// PDF.
    /// </summary>
    [RelayCommand]
    private void ExpandAll()
    {
        foreach (var group in CategoryDetailGroups)
        {
            group.IsExpanded = true;
            foreach (var sub in group.Subcategories)
            {
                sub.IsExpanded = true;
            }
        }
    }

    /// <summary>
    /// Collapses both levels. Under the match-screen PDF scope, every subcategory then exports with
    /// an empty transaction list.
    /// </summary>
    [RelayCommand]
    private void CollapseAll()
    {
        foreach (var group in CategoryDetailGroups)
        {
            group.IsExpanded = false;
            foreach (var sub in group.Subcategories)
            {
                sub.IsExpanded = false;
            }
        }
    }

    /// <summary>
    /// Replaces the tree with amount-only groups. The new objects start with groups expanded, so
    /// any previous collapse state is lost.
    /// </summary>
    private void BuildDetailGroups()
    {
        CategoryDetailGroups.Clear();
        foreach (var group in ComputeDetailGroups())
        {
            CategoryDetailGroups.Add(group);
        }
    }

    /// <summary>
    /// Replaces the tree with groups whose subcategories hold transaction rows and start collapsed.
    /// </summary>
    private void BuildTransactionsGroups()
    {
        CategoryDetailGroups.Clear();
        foreach (var group in ComputeTransactionsGroups())
        {
            CategoryDetailGroups.Add(group);
        }
    }

    /// <summary>
    /// Builds the same tree as ComputeDetailGroups, and adds each subcategory's transactions with
    /// their account names. Percentages are taken against TotalSpending from the last load, so this
    /// gives meaningful shares only after LoadReportDataAsync has set that total.
    /// </summary>
    private List<CategoryDetailGroupViewModel> ComputeTransactionsGroups()
    {
        var result = new List<CategoryDetailGroupViewModel>();
        var detailData = _cachedTransactions.Where(IsExpenseTransaction).ToList();

        // GroupBy before ToDictionary keeps the first name for a repeated id, where ToDictionary
        // alone would throw on the duplicate key. Accounts with no id are left out, and their
        // transactions get a null account name.
        var accountNameById = Accounts
            .Where(a => a.Id.HasValue)
            .GroupBy(a => a.Id!.Value)
            .ToDictionary(g => g.Key, g => g.First().Name);

        // These totals only decide the group order, largest spend first. For example, Food at -120
        // and -30 and Rent at -900 give Rent 900 followed by Food 150.
        var topLevelGroups = detailData
            .GroupBy(t => GetTopLevelCategory(t.CategoryName) ?? "Uncategorized")
            .Select(g => new
            {
                TopLevel = g.Key,
                Amount = g.Sum(t => -t.Amount),
            })
            .OrderByDescending(g => g.Amount)
            .ToList();

        var colorIndex = 0;
        foreach (var topLevel in topLevelGroups)
        {
            // Rescans the expense list for each group using the same key rule as the grouping
            // above, so the members match exactly.
            var groupTransactions = detailData
                .Where(t => (GetTopLevelCategory(t.CategoryName) ?? "Uncategorized") == topLevel.TopLevel)
                .ToList();

            var groupAmount = groupTransactions.Sum(t => -t.Amount);
            // Rounded to one decimal: 150 of 1050 is 14.2857…, which becomes 14.3. A zero total
            // yields 0 instead of dividing by zero.
            var groupPercentage = TotalSpending > 0
                ? Math.Round(groupAmount / TotalSpending * 100, 1)
                : 0;

            var color = CategoryColors[colorIndex % CategoryColors.Length];

            // Grouping is by full category name, so Food:Groceries and Food:Dining become separate
            // rows, and a transaction categorised just Food forms its own row named Food.
            var subcategoryGroups = groupTransactions
                .GroupBy(t => t.CategoryName ?? "Uncategorized")
                .Select(g =>
                {
                    var row = new SubcategoryDetailRowViewModel
                    {
                        SubcategoryName = GetSubcategoryName(g.Key),
                        Amount = g.Sum(t => -t.Amount),
                        Percentage = TotalSpending > 0
                            ? Math.Round(g.Sum(t => -t.Amount) / TotalSpending * 100, 1)
                            : 0,
                        TransactionCount = g.Count(),
                        IsExpanded = false
                    };

                    // Newest first. On the same date, ThenByDescending on the negated amount puts
                    // the larger spend first, so -80 comes before -20.
                    foreach (var t in g.OrderByDescending(t => t.Date).ThenByDescending(t => -t.Amount))
                    {
                        row.Transactions.Add(new TransactionRowViewModel
                        {
                            Date = t.Date,
                            Payee = t.PayeeDisplayName ?? string.Empty,
                            Memo = t.Memo,
                            AccountName = accountNameById.TryGetValue(t.AccountId, out var name) ? name : null,
                            Amount = -t.Amount
                        });
                    }

                    return row;
                })
                .OrderByDescending(s => s.Amount)
                .ToList();

            var group = new CategoryDetailGroupViewModel
            {
                CategoryName = topLevel.TopLevel,
                Amount = groupAmount,
                Percentage = groupPercentage,
                Color = color,
                TransactionCount = groupTransactions.Count,
                IsExpanded = true
            };

            foreach (var s in subcategoryGroups)
            {
                group.Subcategories.Add(s);
            }

            result.Add(group);
            colorIndex++;
        }

        return result;
    }

    /// <summary>
    /// Builds the category tree with amounts, shares and counts but no transaction rows;
    /// subcategory expansion keeps its default.
    /// </summary>
    private List<CategoryDetailGroupViewModel> ComputeDetailGroups()
    {
        var result = new List<CategoryDetailGroupViewModel>();
        var detailData = _cachedTransactions.Where(IsExpenseTransaction).ToList();

        var topLevelGroups = detailData
            .GroupBy(t => GetTopLevelCategory(t.CategoryName) ?? "Uncategorized")
            .Select(g => new
            {
                TopLevel = g.Key,
                Amount = g.Sum(t => -t.Amount),
            })
            .OrderByDescending(g => g.Amount)
            .ToList();

        var colorIndex = 0;
        foreach (var topLevel in topLevelGroups)
        {
            var groupTransactions = detailData
                .Where(t => (GetTopLevelCategory(t.CategoryName) ?? "Uncategorized") == topLevel.TopLevel)
                .ToList();

            var groupAmount = groupTransactions.Sum(t => -t.Amount);
            var groupPercentage = TotalSpending > 0
                ? Math.Round(groupAmount / TotalSpending * 100, 1)
                : 0;

            var color = CategoryColors[colorIndex % CategoryColors.Length];

            // Subcategory percentages are shares of the overall total, not of their group, so the
            // subcategories of a group add up to roughly that group's share.
            var subcategoryGroups = groupTransactions
                .GroupBy(t => t.CategoryName ?? "Uncategorized")
                .Select(g => new SubcategoryDetailRowViewModel
                {
                    SubcategoryName = GetSubcategoryName(g.Key),
                    Amount = g.Sum(t => -t.Amount),
                    Percentage = TotalSpending > 0
                        ? Math.Round(g.Sum(t => -t.Amount) / TotalSpending * 100, 1)
                        : 0,
                    TransactionCount = g.Count()
                })
                .OrderByDescending(s => s.Amount)
                .ToList();

            var group = new CategoryDetailGroupViewModel
            {
                CategoryName = topLevel.TopLevel,
                Amount = groupAmount,
                Percentage = groupPercentage,
                Color = color,
                TransactionCount = groupTransactions.Count,
                IsExpanded = true
            };

            foreach (var s in subcategoryGroups)
            {
                group.Subcategories.Add(s);
            }

            result.Add(group);
            colorIndex++;
        }

        return result;
    }

    /// <summary>
    /// Order matters here: the cache and TotalSpending must be set before the rows are built and
    /// before the tree is rebuilt at the end, because both read those values.
    /// </summary>
    protected override async Task LoadReportDataAsync()
    {
        var transactions = await GetFilteredTransactionsAsync();
        var expanded = ExpandSplitsForReporting(transactions);
        // The expanded list, not the raw one, is cached, so every later view works from the same
        // lines as the totals.
        _cachedTransactions = expanded;

        var spendingTransactions = expanded.Where(IsExpenseTransaction).ToList();

        // Negating each amount turns a -45.00 expense into 45.00 of spending.
        TotalSpending = spendingTransactions.Sum(t => -t.Amount);

        PeriodLabel = GetPeriodLabel();

        // A null selection counts as parent grouping; only ShowAll keys the rows by full category
        // name.
        var groupByParent = SelectedGroupingOption?.Mode != CategoryGroupingMode.ShowAll;

        // A null key becomes Uncategorized after grouping, so transactions with no category
        // collect in a single row.
        var grouped = spendingTransactions
            .GroupBy(t => groupByParent ? GetTopLevelCategory(t.CategoryName) : t.CategoryName)
            .Select(g => new
            {
                Category = g.Key ?? "Uncategorized",
                Amount = g.Sum(t => -t.Amount),
                Count = g.Count()
            })
            .OrderByDescending(g => g.Amount)
            .ToList();

        // Both collections are cleared before refilling so the rows and the pie slices stay
        // one-to-one and in the same order.
        CategorySpending.Clear();
        ChartSeries.Clear();

        var colorIndex = 0;
        var pieSeries = new List<PieSeries<decimal>>();

        foreach (var item in grouped)
        {
            var percentage = TotalSpending > 0
                ? Math.Round((item.Amount / TotalSpending) * 100, 1)
                : 0;

            var color = CategoryColors[colorIndex % CategoryColors.Length];

            CategorySpending.Add(new CategorySpendingRowViewModel
            {
                CategoryName = item.Category,
                Amount = item.Amount,
                Percentage = percentage,
                Color = color,
                TransactionCount = item.Count,
                SelectCommand = SelectCategoryCommand
            });

            // Each series has a single value, so each category becomes one slice. The formatter
            // captures this iteration's percentage and prints it with no decimals, so a 14.3 share
            // is labelled 14%.
            pieSeries.Add(new PieSeries<decimal>
            {
                Values = new[] { item.Amount },
                Name = item.Category,
                Fill = new SolidColorPaint(SKColor.Parse(color)),
                DataLabelsSize = 12,
                DataLabelsPosition = LiveChartsCore.Measure.PolarLabelsPosition.ChartCenter,
                DataLabelsFormatter = point => $"{percentage:F0}%"
            });

            colorIndex++;
        }

        // Rounding each share to one decimal can leave the sum off 100, and the gap goes to the
        // largest row. Three equal categories give 33.3 each, a sum of 99.9, so the top row
        // becomes 33.4. Pie labels keep the values they captured earlier.
        if (CategorySpending.Count > 0 && TotalSpending > 0)
        {
            var totalPercentage = CategorySpending.Sum(c => c.Percentage);
            if (totalPercentage != 100)
            {
                var topCategory = CategorySpending.OrderByDescending(c => c.Amount).First();
                topCategory.Percentage += 100 - totalPercentage;
            }
        }

        foreach (var series in pieSeries)
        {
            ChartSeries.Add(series);
        }

        // Resets the sort state to Amount descending, which is also the order in which the rows
        // were just built.
        RestoreDefaultSort();

        // Refreshes an open tree view so it reflects the new data. In Summary the tree stays as it
        // was until a mode switch rebuilds it.
        if (ViewMode == SpendingReportViewMode.Detail)
        {
            BuildDetailGroups();
        }
        else if (ViewMode == SpendingReportViewMode.Transactions)
        {
            BuildTransactionsGroups();
        }
    }

    protected override void RestoreDefaultSort()
    {
        SortColumn = "Amount";
        SortAscending = false;
    }

    /// <summary>
    /// Sorts a copy and refills the collection, so bound views see one Clear followed by one Add
    /// per row. A column name not in the switch leaves the order unchanged, and an empty collection
    /// returns early.
    /// </summary>
    protected override void ApplyCurrentSort()
    {
        if (string.IsNullOrEmpty(SortColumn) || CategorySpending.Count == 0)
        {
            return;
        }

        List<CategorySpendingRowViewModel>? sorted = SortColumn switch
        {
            nameof(CategorySpendingRowViewModel.CategoryName) => SortAscending
                ? CategorySpending.OrderBy(x => x.CategoryName).ToList()
                : CategorySpending.OrderByDescending(x => x.CategoryName).ToList(),
            nameof(CategorySpendingRowViewModel.Amount) => SortAscending
                ? CategorySpending.OrderBy(x => x.Amount).ToList()
                : CategorySpending.OrderByDescending(x => x.Amount).ToList(),
            nameof(CategorySpendingRowViewModel.Percentage) => SortAscending
                ? CategorySpending.OrderBy(x => x.Percentage).ToList()
                : CategorySpending.OrderByDescending(x => x.Percentage).ToList(),
            nameof(CategorySpendingRowViewModel.TransactionCount) => SortAscending
                ? CategorySpending.OrderBy(x => x.TransactionCount).ToList()
                : CategorySpending.OrderByDescending(x => x.TransactionCount).ToList(),
            _ => null
        };

        if (sorted is not null)
        {
            CategorySpending.Clear();
            foreach (var item in sorted)
            {
                CategorySpending.Add(item);
            }
        }
    }

    /// <summary>
    /// Within one calendar month the label is the full month name and year. Otherwise it is an
    /// abbreviated month-and-day range with the year only on the end date. Both use the current
    /// culture.
    /// </summary>
    private string GetPeriodLabel()
    {
        if (StartDate.Month == EndDate.Month && StartDate.Year == EndDate.Year)
        {
            return StartDate.ToString("MMMM yyyy");
        }
        return $"{StartDate:MMM d} - {EndDate:MMM d, yyyy}";
    }

    /// <summary>
    /// Takes the text before the first colon: Food:Groceries gives Food, and A:B:C gives A. With no
    /// colon, or a colon at position 0, the whole string comes back. Null or empty returns null so
    /// callers can substitute Uncategorized.
    /// </summary>
    private static string? GetTopLevelCategory(string? category)
    {
        if (string.IsNullOrEmpty(category))
        {
            return null;
        }

        var colonIndex = category.IndexOf(':');
        return colonIndex > 0 ? category[..colonIndex] : category;
    }

    [RelayCommand]
    private void SelectCategory(CategorySpendingRowViewModel? category)
    {
        if (category is null)
        {
            SelectedCategory = null;
            SubcategoryBreakdown.Clear();
            return;
        }

        SelectedCategory = category;
        LoadSubcategoryBreakdown(category.CategoryName);
    }

    /// <summary>
    /// Matches transactions by top-level name, which is what row names are under parent grouping.
    /// Each full category under that parent becomes one entry, named by its part after the first
    /// colon, largest spend first.
    /// </summary>
    private void LoadSubcategoryBreakdown(string categoryName)
    {
        var breakdown = _cachedTransactions
            .Where(t => IsExpenseTransaction(t) && (GetTopLevelCategory(t.CategoryName) ?? "Uncategorized") == categoryName)
            .GroupBy(t => t.CategoryName ?? "Uncategorized")
            .Select(g => new
            {
                Category = GetSubcategoryName(g.Key),
                Amount = g.Sum(t => -t.Amount)
            })
            .OrderByDescending(g => g.Amount)
            .ToList();

        SubcategoryBreakdown.Clear();
        foreach (var item in breakdown)
        {
            SubcategoryBreakdown.Add(new SubcategorySpendingRowViewModel
            {
                SubcategoryName = item.Category,
                Amount = item.Amount
            });
        }
    }

    /// <summary>
    /// Returns everything after the first colon: Food:Groceries gives Groceries, and A:B:C gives
    /// B:C. With no colon, or a colon at position 0, the whole name comes back, so a parent used
    /// directly appears under its own name.
    /// </summary>
    private static string GetSubcategoryName(string fullCategory)
    {
        var colonIndex = fullCategory.IndexOf(':');
        return colonIndex > 0 ? fullCategory[(colonIndex + 1)..] : fullCategory;
    }

    [RelayCommand]
    private void ClearSelection()
    {
        // Unlike SelectCategory, this needs no argument; it resets the same two pieces of state.
        SelectedCategory = null;
        SubcategoryBreakdown.Clear();
    }

    [RelayCommand]
    private void DrillDownToTransactions(CategorySpendingRowViewModel? category)
    {
        if (category is null)
        {
            return;
        }

        if (SelectedGroupingOption?.Mode != CategoryGroupingMode.ShowAll)
        {
            var topLevelName = category.CategoryName;
            var transactions = _cachedTransactions
                .Where(t => IsExpenseTransaction(t) && (GetTopLevelCategory(t.CategoryName) ?? "Uncategorized") == topLevelName)
                .OrderBy(t => t.Date)
                .Select(t => new TransactionDrilldownItem
                {
                    TransactionId = t.Id,
                    Date = t.Date.ToDateTime(TimeOnly.MinValue),
                    Payee = t.PayeeDisplayName ?? string.Empty,
                    Category = t.CategoryName ?? "Uncategorized",
                    Amount = Math.Abs(t.Amount),
                    AccountName = string.Empty
                });

            ShowTransactionDrilldown($"Transactions - {topLevelName}", transactions);
        }
        else
        {
            var categoryName = category.CategoryName;
            var transactions = _cachedTransactions
                .Where(t => IsExpenseTransaction(t) && (t.CategoryName ?? "Uncategorized") == categoryName)
                .OrderBy(t => t.Date)
                .Select(t => new TransactionDrilldownItem
                {
                    TransactionId = t.Id,
                    Date = t.Date.ToDateTime(TimeOnly.MinValue),
                    Payee = t.PayeeDisplayName ?? string.Empty,
                    Category = t.CategoryName ?? "Uncategorized",
                    Amount = Math.Abs(t.Amount),
                    AccountName = string.Empty
                });

            ShowTransactionDrilldown($"Transactions - {categoryName}", transactions);
        }
    }

    /// <summary>
    /// Only CSV is handled here, and every other format goes to the base class. Rows are written in
    /// the current on-screen order, with percentages after the rounding adjustment.
    /// </summary>
    protected override async Task PerformExportAsync(ExportFormat format)
    {
        if (format == ExportFormat.Csv)
        {
            var csv = new StringBuilder();
            csv.AppendLine("Category,Amount,Percentage,Transaction Count");

            foreach (var item in CategorySpending)
            {
                // The category name is wrapped in double quotes so a comma inside it stays in one
                // field. Invariant formatting keeps a dot as the decimal separator, as in
                // "Food",150.00,14.3%,2.
                csv.AppendLine(FormattableString.Invariant($"\"{item.CategoryName}\",{item.Amount:F2},{item.Percentage:F1}%,{item.TransactionCount}"));
            }

            await SaveCsvAsync(csv.ToString());
            return;
        }

        await base.PerformExportAsync(format);
    }

    /// <summary>
    /// Builds the report data from the current view state and renders it with the spending
    /// document, together with the base class's company name.
    /// </summary>
    protected override byte[] GeneratePdfBytes()
    {
        var report = BuildReportData();
        var document = new RenlaRa.Desktop.Services.Reporting.Documents.SpendingByCategoryReportDocument(report, ReportCompanyName);
        return document.GeneratePdf();
    }

    /// <summary>
    /// Chooses the payload by ViewMode: the tree for Detail or Transactions, and the summary rows
    /// otherwise. Any other mode prints as Summary.
    /// </summary>
    internal RenlaRa.Desktop.Services.Reporting.SpendingByCategoryReportData BuildReportData()
    {
        var printViewMode = ViewMode switch
        {
            SpendingReportViewMode.Detail => RenlaRa.Desktop.Services.Reporting.SpendingReportPrintViewMode.Detail,
            SpendingReportViewMode.Transactions => RenlaRa.Desktop.Services.Reporting.SpendingReportPrintViewMode.Transactions,
            _ => RenlaRa.Desktop.Services.Reporting.SpendingReportPrintViewMode.Summary
        };

        if (ViewMode == SpendingReportViewMode.Detail)
        {
            // Prefer the on-screen built tree so the PDF matches what the user is currently viewing.
            var detailSnapshot = CategoryDetailGroups.Count > 0
                ? CategoryDetailGroups.ToList()
                : ComputeDetailGroups();

            // Only amounts, shares and counts are copied, so detail groups carry no transaction
            // lists.
            var detailGroups = detailSnapshot.Select(g => new RenlaRa.Desktop.Services.Reporting.CategoryDetailGroupData
            {
                Category = g.CategoryName,
                Amount = g.Amount,
                Percentage = g.Percentage,
                TransactionCount = g.TransactionCount,
                Subcategories = g.Subcategories.Select(s => new RenlaRa.Desktop.Services.Reporting.SubcategoryDetailData
                {
                    Subcategory = s.SubcategoryName,
                    Amount = s.Amount,
                    Percentage = s.Percentage,
                    TransactionCount = s.TransactionCount,
                }).ToList()
            }).ToList();

            return new RenlaRa.Desktop.Services.Reporting.SpendingByCategoryReportData
            {
                Title = ReportTitle,
                StartDate = StartDate,
                EndDate = EndDate,
                PeriodLabel = PeriodLabel,
                ViewMode = printViewMode,
                DetailGroups = detailGroups,
                TotalSpending = TotalSpending,
            };
        }

        if (ViewMode == SpendingReportViewMode.Transactions)
        {
            // Same preference as the Detail branch. The computed fallback has every subcategory
            // collapsed, so under MatchScreen it contributes no transactions.
            var transactionSnapshot = CategoryDetailGroups.Count > 0
                ? CategoryDetailGroups.ToList()
                : ComputeTransactionsGroups();

            // With IncludeAll every subcategory's transactions are copied. With MatchScreen only
            // expanded subcategories contribute theirs, and collapsed ones keep their totals and
            // counts with an empty list.
            var includeAll = PdfTransactionScope == PdfTransactionScope.IncludeAll;

            var transactionGroups = transactionSnapshot.Select(g => new RenlaRa.Desktop.Services.Reporting.CategoryDetailGroupData
            {
                Category = g.CategoryName,
                Amount = g.Amount,
                Percentage = g.Percentage,
                TransactionCount = g.TransactionCount,
                Subcategories = g.Subcategories.Select(s => new RenlaRa.Desktop.Services.Reporting.SubcategoryDetailData
                {
                    Subcategory = s.SubcategoryName,
                    Amount = s.Amount,
                    Percentage = s.Percentage,
                    TransactionCount = s.TransactionCount,
                    Transactions = includeAll || s.IsExpanded
                        ? s.Transactions.Select(t => new RenlaRa.Desktop.Services.Reporting.TransactionDetailData
                        {
                            Date = t.Date,
                            Payee = t.Payee,
                            Memo = t.Memo,
                            AccountName = t.AccountName,
                            Amount = t.Amount
                        }).ToList()
                        : new List<RenlaRa.Desktop.Services.Reporting.TransactionDetailData>()
                }).ToList()
            }).ToList();

            // This is the only branch that passes a column set, mapped to the reporting enum.
            return new RenlaRa.Desktop.Services.Reporting.SpendingByCategoryReportData
            {
                Title = ReportTitle,
                StartDate = StartDate,
                EndDate = EndDate,
                PeriodLabel = PeriodLabel,
                ViewMode = printViewMode,
                DetailGroups = transactionGroups,
                TotalSpending = TotalSpending,
                TransactionColumnSet = MapColumnSet(TransactionColumnSet),
            };
        }

        // Summary takes the rows in their current sort order and with their adjusted percentages.
        var categories = CategorySpending.Select(c => new RenlaRa.Desktop.Services.Reporting.CategorySpendingData
        {
            Category = c.CategoryName,
            Amount = c.Amount,
            Percentage = c.Percentage,
        }).ToList();

        return new RenlaRa.Desktop.Services.Reporting.SpendingByCategoryReportData
        {
            Title = ReportTitle,
            StartDate = StartDate,
            EndDate = EndDate,
            PeriodLabel = PeriodLabel,
            ViewMode = printViewMode,
            Categories = categories,
            TotalSpending = TotalSpending,
        };
    }

    /// <summary>
    /// Maps the two memo sets by name. DatePayeeAmount, and any other value, falls to the default
    /// arm.
    /// </summary>
    private static RenlaRa.Desktop.Services.Reporting.SpendingTransactionColumnSet MapColumnSet(TransactionColumnSet columnSet) => columnSet switch
    {
        TransactionColumnSet.DatePayeeMemoAmount => RenlaRa.Desktop.Services.Reporting.SpendingTransactionColumnSet.DatePayeeMemoAmount,
        TransactionColumnSet.DatePayeeAccountMemoAmount => RenlaRa.Desktop.Services.Reporting.SpendingTransactionColumnSet.DatePayeeAccountMemoAmount,
        _ => RenlaRa.Desktop.Services.Reporting.SpendingTransactionColumnSet.DatePayeeAmount
    };
}
