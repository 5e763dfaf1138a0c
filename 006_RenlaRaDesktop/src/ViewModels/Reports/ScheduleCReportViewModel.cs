using System.Collections.ObjectModel;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetCategoryTree;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Transactions.Queries.SearchTransactions;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Reporting;
using RenlaRa.Desktop.Services.Reporting.Documents;
using RenlaRa.Domain.Tax;
using RenlaRa.Domain.Accounts;
using Avalonia.Threading;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// ViewModel for the Schedule C: Profit or Loss from Business report (IRS F1040).
/// Displays income and expense lines with transaction drill-down capability.
/// Supports category-to-line mapping persistence and business type filtering.
/// </summary>
public partial class ScheduleCReportViewModel : ReportViewModelBase
{
    private readonly IScheduleCMappingService? _mappingService;
    private ILogger<ScheduleCReportViewModel>? _logger;

    /// <summary>
    /// Lazily resolves the logger, falling back to the DI container when none was injected.
    /// </summary>
    private ILogger<ScheduleCReportViewModel>? GetLogger()
    {
        // The resolved logger is cached in the field, so the container is asked at most until it
        // succeeds once.
        if (_logger != null) return _logger;
        try
        {
            // Any resolution error is swallowed so that logging can never break construction or
            // loading.
            _logger = App.GetService<ILoggerFactory>()?.CreateLogger<ScheduleCReportViewModel>();
        }
        catch { }
        return _logger;
    }

    #region Observable Properties

    /// <summary>
    /// Available tax years for selection.
    /// </summary>
    public ObservableCollection<TaxYearItem> TaxYears { get; } = [];

    /// <summary>
    /// Income lines for Part I.
    /// </summary>
    public ObservableCollection<ScheduleCLineItemViewModel> IncomeLines { get; } = [];

    /// <summary>
    /// Expense lines for Part II.
    /// </summary>
    public ObservableCollection<ScheduleCLineItemViewModel> ExpenseLines { get; } = [];

    /// <summary>
    /// Other expenses (Line 27a detail).
    /// </summary>
    public ObservableCollection<OtherExpenseItemViewModel> OtherExpenses { get; } = [];

    /// <summary>
    /// Unmapped transaction groups that need attention.
    /// </summary>
    public ObservableCollection<UnmappedTransactionGroupViewModel> UnmappedGroups { get; } = [];

    /// <summary>
    /// Category mappings for the mapping dialog.
    /// </summary>
    public ObservableCollection<CategoryMappingViewModel> CategoryMappings { get; } = [];

    /// <summary>
    /// The selected tax year.
    /// </summary>
    [ObservableProperty]
    private TaxYearItem? _selectedTaxYear;

    /// <summary>
    /// Whether Part I (Income) section is expanded.
    /// </summary>
    [ObservableProperty]
    private bool _isPartIExpanded = true;

    /// <summary>
    /// Whether Part II (Expenses) section is expanded.
    /// </summary>
    [ObservableProperty]
    private bool _isPartIIExpanded = true;

    /// <summary>
    /// Total gross income (Line 7).
    /// </summary>
    [ObservableProperty]
    private decimal _grossIncome;

    /// <summary>
    /// Total expenses (Line 28).
    /// </summary>
    [ObservableProperty]
    private decimal _totalExpenses;

    /// <summary>
    /// Net profit or loss (Line 31).
    /// </summary>
    [ObservableProperty]
    private decimal _netProfit;

    /// <summary>
    /// Whether there are unmapped transactions.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowUnmappedWarning))]
    private bool _hasUnmappedTransactions;

    /// <summary>
    /// Count of unmapped transactions.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowUnmappedWarning))]
    private int _unmappedTransactionCount;

    /// <summary>
    /// Total amount of unmapped transactions.
    /// </summary>
    [ObservableProperty]
    private decimal _unmappedTransactionTotal;

    /// <summary>
    /// Whether to show the unmapped transactions warning banner.
    /// </summary>
    public bool ShowUnmappedWarning => HasUnmappedTransactions && UnmappedTransactionCount > 0;

    /// <summary>
    /// Currently selected line for drill-down.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedLine))]
    [NotifyPropertyChangedFor(nameof(ShowLineDetail))]
    private ScheduleCLineItemViewModel? _selectedLine;

    /// <summary>
    /// Whether a line is selected for drill-down.
    /// </summary>
    public bool HasSelectedLine => SelectedLine != null;

    /// <summary>
    /// Whether to show the line detail panel.
    /// </summary>
    public bool ShowLineDetail => SelectedLine != null && SelectedLine.HasTransactions;

    /// <summary>
    /// Whether there are other expenses (Line 27a detail).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowOtherExpensesDetail))]
    private bool _hasOtherExpenses;

    /// <summary>
    /// Whether to show the other expenses detail.
    /// </summary>
    public bool ShowOtherExpensesDetail => HasOtherExpenses && OtherExpenses.Count > 0;

    /// <summary>
    /// Whether the mapping dialog is open.
    /// </summary>
    [ObservableProperty]
    private bool _isMappingDialogOpen;

    /// <summary>
    /// Number of unmapped categories that need attention.
    /// </summary>
    [ObservableProperty]
    private int _unmappedCategoryCount;

    #endregion

    public ScheduleCReportViewModel(
        IMediator mediator,
        IScheduleCMappingService mappingService,
        INavigationService? navigationService = null,
        IDesktopSettingsService? settingsService = null,
        ILogger<ScheduleCReportViewModel>? logger = null,
        ICacheInvalidationService? cacheInvalidationService = null)
        : base(mediator, navigationService, settingsService, cacheInvalidationService)
    {
        _mappingService = mappingService;
        _logger = logger;
        // Logs whether the mapping service was supplied, since every mapping lookup below quietly
        // degrades to "unmapped" when it is null.
        GetLogger()?.LogInformation("[ScheduleC] ViewModel created. MappingService type: {Type}, IsNull: {IsNull}", mappingService?.GetType().FullName ?? "NULL", mappingService == null);
        ReportTitle = "Schedule C - Profit or Loss";

        // Selecting the default year here fires OnSelectedTaxYearChanged, which starts the first
        // load.
        InitializeTaxYears();

        // Schedule C is for Business filtering. Lock to Business since this report
        // only shows expenses categorized as Business Expenses.
        SelectedBusinessTypeFilter = BusinessTypeFilters.FirstOrDefault(f => f.FilterValue == "Business");
        IsBusinessTypeFilterLocked = true;
    }

    /// <summary>
    /// Toggles the Part I (Income) section.
    /// </summary>
    public void TogglePartI()
    {
        IsPartIExpanded = !IsPartIExpanded;
    }

    /// <summary>
    /// Toggles the Part II (Expenses) section.
    /// </summary>
    public void TogglePartII()
    {
        IsPartIIExpanded = !IsPartIIExpanded;
    }

    /// <summary>
    /// Initializes available tax years.
    /// </summary>
    private void InitializeTaxYears()
    {
        TaxYears.Clear();

        var currentYear = DateTime.Today.Year;

        // Add current year and previous 4 years
        for (var year = currentYear; year >= currentYear - 4; year--)
        {
            TaxYears.Add(new TaxYearItem
            {
                Year = year,
                DisplayName = year.ToString()
            });
        }

        // Select current year by default
        SelectedTaxYear = TaxYears.FirstOrDefault();
    }

    /// <summary>
    /// Loads the Schedule C report data from transactions.
    /// </summary>
    protected override async Task LoadReportDataAsync()
    {
        // Falls back to the current year when nothing is selected. The range is 1 January to 31
        // December inclusive.
        var year = SelectedTaxYear?.Year ?? DateTime.Today.Year;
        var startDate = DateOnly.FromDateTime(new DateTime(year, 1, 1));
        var endDate = DateOnly.FromDateTime(new DateTime(year, 12, 31));

        GetLogger()?.LogInformation("[ScheduleC] LoadReportDataAsync started for year {Year}", year);

        // Query ALL transactions for the year - filter in memory
        var dateRange = DateRange.Custom(startDate, endDate);
        var query = new SearchTransactionsQuery(
            AccountId: null,
            DateRange: dateRange,
            MinAmount: null,
            MaxAmount: null,
            BusinessType: null,
            Status: null,
            UncategorizedOnly: false,
            Page: 1,
            PageSize: 50000);

        var result = await Mediator.Send(query);

        // Only include Cleared, Pending, and Reconciled transactions (exclude voided and draft)
        var transactions = result.Items.Where(t =>
            t.Status == "Pending" || t.Status == "Cleared" || t.Status == "Reconciled").ToList();
        GetLogger()?.LogInformation("[ScheduleC] Total transactions returned: {Count}", transactions.Count);
        var bizTypeSummary = transactions.GroupBy(t => t.BusinessType ?? "(null)")
            .Select(g => $"{g.Key}={g.Count()}").ToList();
        GetLogger()?.LogInformation("[ScheduleC] BusinessType distribution: {Distribution}",
            string.Join(", ", bizTypeSummary));
        foreach (var t in transactions.Take(20))
        {
            GetLogger()?.LogDebug("[ScheduleC] Sample txn: Payee={Payee}, Amount={Amount}, BusinessType={BizType}, Category={Cat}, IsTransfer={IsTransfer}",
                t.PayeeDisplayName, t.Amount, t.BusinessType, t.CategoryName, t.IsTransfer);
        }
        
        // Load category deductible percentages
        var categoryDeductibleLookup = new Dictionary<Guid, decimal>();
        // If the category tree fails to load, the lookup stays empty and every transaction is
        // treated as 100% deductible instead of failing the report.
        try
        {
            var categoryTree = await Mediator.Send(new GetCategoryTreeQuery(IncludeHidden: false));
            FlattenCategoryTree(categoryTree, categoryDeductibleLookup);
        }
        catch (Exception ex)
        {
            GetLogger()?.LogWarning(ex, "[ScheduleC] Failed to load category tree for DeductiblePercent lookup; falling back to 100% for all");
        }

        // Load all accounts to get AccountType and filter out ineligible account types.
        var accounts = (await Mediator.Send(new GetAllAccountsQuery(IncludeClosed: true, IncludeArchived: true)))!;
        // ToDictionary throws if two accounts share an Id.
        var accountLookup = accounts.ToDictionary(a => a.Id, a => a);
        var eligibleAccountIds = new HashSet<Guid>();
        var excludedAccounts = new List<string>();

        foreach (var acc in accounts)
        {
            // An AccountType string that does not parse to the enum excludes the account, the same
            // as an ineligible type.
            if (Enum.TryParse<RenlaRa.Domain.Accounts.AccountType>(acc.AccountType, out var accountType) &&
                accountType.IsScheduleCEligible())
            {
                eligibleAccountIds.Add(acc.Id);
            }
            else
            {
                excludedAccounts.Add($"{acc.Name} ({acc.AccountType})");
            }
        }

        GetLogger()?.LogInformation("[ScheduleC] Eligible accounts: {EligibleCount} of {TotalCount}. Excluded: {Excluded}",
            eligibleAccountIds.Count, accounts.Count, string.Join(", ", excludedAccounts));

        // Expand split transactions for proper per-line/per-category aggregation
        var expandedTransactions = ExpandSplitsForReporting(transactions);
        GetLogger()?.LogInformation("[ScheduleC] After ExpandSplitsForReporting: {Count} (from {OrigCount})",
            expandedTransactions.Count, transactions.Count);

        // Filter out transactions from ineligible account types
        var eligibleTransactions = expandedTransactions
            .Where(t => eligibleAccountIds.Contains(t.AccountId))
            .ToList();
        GetLogger()?.LogInformation("[ScheduleC] After account-type filter: {Count} (excluded {ExcludedCount} from ineligible accounts)",
            eligibleTransactions.Count, expandedTransactions.Count - eligibleTransactions.Count);

        // The match is exact, so rows with a null or differently cased BusinessType are left out
        // of the report.
        var businessTransactions = eligibleTransactions.Where(t => t.BusinessType == "Business").ToList();
        GetLogger()?.LogInformation("[ScheduleC] Business transactions after filter: {Count}", businessTransactions.Count);
        foreach (var t in businessTransactions)
        {
            GetLogger()?.LogInformation("[ScheduleC] BizTxn: Payee={Payee}, Amount={Amount:F2}, Category={Cat}, BusinessType={BizType}",
                t.PayeeDisplayName, t.Amount, t.CategoryName, t.BusinessType);
        }
        var transactionData = businessTransactions.Select(t =>
        {
            // Transactions whose account is not in the lookup get the account name "Unknown".
            accountLookup.TryGetValue(t.AccountId, out var account);
            return new ScheduleCTransactionData
        {
            Id = t.Id,
            Date = t.Date.ToDateTime(TimeOnly.MinValue),
            Payee = t.PayeeDisplayName,
            Amount = t.Amount,
            Category = t.CategoryName,
            CategoryType = t.CategoryType,
            AccountId = t.AccountId,
            AccountName = account?.Name ?? "Unknown",
            IsTransfer = t.IsTransfer,
            DeductiblePercent = t.CategoryId.HasValue && categoryDeductibleLookup.TryGetValue(t.CategoryId.Value, out var pct) ? pct : 100m
        };
        }).ToList();

        // Build lines
        var incomeLines = BuildIncomeLines(transactionData);
        var expenseLines = BuildExpenseLines(transactionData);
        var otherExpenses = BuildOtherExpenses(transactionData);
        var unmappedGroups = BuildUnmappedGroups(transactionData);

        // Both totals are read back from the built lines instead of being recomputed, so the
        // summary always matches the displayed Line 7 and Line 28. A missing line yields 0.
        var grossIncome = incomeLines.FirstOrDefault(l => l.Line == ScheduleCLine.Line7_GrossIncome)?.Amount ?? 0;
        var totalExpenses = expenseLines.FirstOrDefault(l => l.Line == ScheduleCLine.Line31_TotalExpenses)?.Amount ?? 0;
        GetLogger()?.LogInformation("[ScheduleC] Final totals: GrossIncome={Income:F2}, TotalExpenses={Expenses:F2}, NetProfit={Net:F2}",
            grossIncome, totalExpenses, grossIncome - totalExpenses);
        GetLogger()?.LogInformation("[ScheduleC] OtherExpenses count={OtherCount}, UnmappedGroups count={UnmappedCount}",
            otherExpenses.Count, unmappedGroups.Count);

        // Update UI on main thread
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            // Populate income lines
            IncomeLines.Clear();
            foreach (var line in incomeLines)
            {
                IncomeLines.Add(new ScheduleCLineItemViewModel(line, SelectLineCommand, isIncome: true));
            }

            // Populate expense lines
            ExpenseLines.Clear();
            foreach (var line in expenseLines)
            {
                ExpenseLines.Add(new ScheduleCLineItemViewModel(line, SelectLineCommand, isIncome: false));
            }

            // Populate other expenses
            OtherExpenses.Clear();
            foreach (var other in otherExpenses)
            {
                OtherExpenses.Add(new OtherExpenseItemViewModel
                {
                    Description = other.Description,
                    Amount = other.Amount,
                    Category = other.Category
                });
            }

            // Populate unmapped groups
            UnmappedGroups.Clear();
            foreach (var group in unmappedGroups)
            {
                UnmappedGroups.Add(new UnmappedTransactionGroupViewModel
                {
                    Category = group.Category,
                    TransactionCount = group.TransactionCount,
                    Amount = group.Amount,
                    Reason = group.Reason
                });
            }

            // Set totals
            GrossIncome = grossIncome;
            TotalExpenses = totalExpenses;
            NetProfit = grossIncome - totalExpenses;

            // Check for unmapped transactions
            HasUnmappedTransactions = unmappedGroups.Count > 0;
            UnmappedTransactionCount = unmappedGroups.Sum(g => g.TransactionCount);
            // Group amounts are signed sums of expense rows, so they are negative; negating them
            // shows the unmapped total as a positive figure.
            UnmappedTransactionTotal = unmappedGroups.Sum(g => -g.Amount); // Negate: expenses are negative, show positive

            // Check for other expenses
            HasOtherExpenses = otherExpenses.Count > 0;

            // Load category mappings for mapping dialog
            LoadCategoryMappings(transactionData);
        });
    }

    /// <summary>
    /// Builds the income section lines (Part I).
    /// </summary>
    private List<ScheduleCLineItem> BuildIncomeLines(List<ScheduleCTransactionData> transactions)
    {
        var lines = new List<ScheduleCLineItem>();

        var incomeTransactions = transactions.Where(t => IsScheduleCIncomeTransaction(t)).ToList();

        // Separate business income transactions from other income
        // Line 6 (Other Income) should be explicitly mapped, not a catch-all
        var otherIncomeTransactionsForLine6 = incomeTransactions
            .Where(t => _mappingService?.GetMapping(t.Category ?? "") == ScheduleCLine.Line6_OtherIncome)
            .ToList();

        // Line 1 and Line 6 are split by transaction Id, so an income row lands on Line 6 only
        // when its category is explicitly mapped there. Everything else counts as gross receipts.
        var otherIncomeIds = new HashSet<Guid>(otherIncomeTransactionsForLine6.Select(t => t.Id));
        var businessIncomeTransactions = incomeTransactions.Where(t => !otherIncomeIds.Contains(t.Id)).ToList();
        // Income amounts are positive here and are summed as-is, unlike expenses, which are
        // negated.
        var grossReceiptsTotal = businessIncomeTransactions.Sum(t => t.Amount);

        // Line 1: Gross receipts or sales (business income only)
        lines.Add(new ScheduleCLineItem
        {
            Line = ScheduleCLine.Line1_GrossReceipts,
            Amount = grossReceiptsTotal,
            Transactions = businessIncomeTransactions.Select(t => new ScheduleCTransactionDetail
            {
                TransactionId = t.Id,
                Date = t.Date,
                Payee = t.Payee,
                Category = t.Category ?? "Uncategorized",
                Amount = t.Amount,
                AccountName = t.AccountName
            }).ToList()
        });

        // Line 2: Returns and allowances (not tracked separately, set to 0)
        lines.Add(new ScheduleCLineItem
        {
            Line = ScheduleCLine.Line2_ReturnsAndAllowances,
            Amount = 0
        });

        // Line 3: Subtract line 2 from line 1 (same as line 1 when no returns)
        lines.Add(new ScheduleCLineItem
        {
            Line = ScheduleCLine.Line3_SubtractLine2FromLine1,
            Amount = grossReceiptsTotal
        });

        // Line 4: Cost of goods sold (not tracked, set to 0)
        lines.Add(new ScheduleCLineItem
        {
            Line = ScheduleCLine.Line4_CostOfGoodsSold,
            Amount = 0
        });

        // Line 5: Add income transactions not used in computing COGS
        lines.Add(new ScheduleCLineItem
        {
            Line = ScheduleCLine.Line5_GrossProfit,
            Amount = grossReceiptsTotal
        });

        // Line 6: Other income (income explicitly mapped to Line 6)
        var otherIncomeTotal = otherIncomeTransactionsForLine6.Sum(t => t.Amount);

        lines.Add(new ScheduleCLineItem
        {
            Line = ScheduleCLine.Line6_OtherIncome,
            Amount = otherIncomeTotal,
            Transactions = otherIncomeTransactionsForLine6.Select(t => new ScheduleCTransactionDetail
            {
                TransactionId = t.Id,
                Date = t.Date,
                Payee = t.Payee,
                Category = t.Category ?? "Uncategorized",
                Amount = t.Amount,
                AccountName = t.AccountName
            }).ToList()
        });

        // Line 7: Gross income
        lines.Add(new ScheduleCLineItem
        {
            Line = ScheduleCLine.Line7_GrossIncome,
            Amount = grossReceiptsTotal + otherIncomeTotal
        });

        return lines;
    }

    /// <summary>
    /// Builds the expenses section lines (Part II) by grouping expense transactions per mapped line.
    /// </summary>
    private List<ScheduleCLineItem> BuildExpenseLines(List<ScheduleCTransactionData> transactions)
    {
        var lines = new List<ScheduleCLineItem>();

        // Get all expense transactions
        var expenseTransactions = transactions.Where(t => IsScheduleCExpenseTransaction(t)).ToList();
        GetLogger()?.LogInformation("[ScheduleC] BuildExpenseLines: {ExpCount} expense transactions from {TotalCount} total",
            expenseTransactions.Count, transactions.Count);

        // Group transactions by their Schedule C line (derived from mapping)
        var transactionsByLine = new Dictionary<ScheduleCLine, List<ScheduleCTransactionData>>();
        foreach (var txn in expenseTransactions)
        {
            var category = txn.Category ?? "";

            // Get mapped line — prefer explicit mapping, fall back to suggestion
            var mappedLine = _mappingService?.GetMapping(category);
            // SuggestMapping is only consulted when no explicit mapping exists, so a saved choice
            // always wins over a suggestion.
            var suggestedLine = mappedLine == null ? _mappingService?.SuggestMapping(category) : null;
            // A category with neither a saved mapping nor a suggestion lands on Line 27a.
            // BuildOtherExpenses applies the same mapped, then suggested, then 27a order, so the
            // 27a detail sums to the 27a line; the two must change together.
            var scheduleCLine = mappedLine ?? suggestedLine ?? ScheduleCLine.Line30_OtherExpenses;

            // Log the mapping for each transaction
            GetLogger()?.LogInformation("[ScheduleC] Mapping: Category='{Category}' => GetMapping={GetMapping}, SuggestMapping={Suggest}, FinalLine={Line} | Payee={Payee}, Amount={Amount:F2}",
                category, mappedLine?.ToString() ?? "null", suggestedLine?.ToString() ?? "(not called)", scheduleCLine.GetDisplayName(), txn.Payee, txn.Amount);

            if (!transactionsByLine.ContainsKey(scheduleCLine))
            {
                transactionsByLine[scheduleCLine] = new List<ScheduleCTransactionData>();
            }

            transactionsByLine[scheduleCLine].Add(txn);
        }

        GetLogger()?.LogInformation("[ScheduleC] Grouping summary: {LineCount} distinct lines used", transactionsByLine.Count);
        foreach (var kvp in transactionsByLine.OrderBy(l => l.Key.GetLineNumber()))
        {
            GetLogger()?.LogInformation("[ScheduleC]   Line {Line} ({Name}): {Count} transactions, total={Total:F2}",
                kvp.Key.GetLineNumber(), kvp.Key.GetDisplayName(), kvp.Value.Count, kvp.Value.Sum(t => -t.Amount));
        }

        // Create a line for every expense line
        var expenseLines = Enum.GetValues<ScheduleCLine>()
            .Where(l => l.IsExpenseLine())
            .OrderBy(l => l.GetLineNumber())
            .ToList();

        decimal totalExpenses = 0;

        foreach (var line in expenseLines)
        {
            var lineTransactions = transactionsByLine.GetValueOrDefault(line, new List<ScheduleCTransactionData>());

            // Calculate amount with deductible percentage applied
            var amount = lineTransactions.Sum(t => -t.Amount * (t.DeductiblePercent / 100m));

            // Calculate effective percentage for display (amount / total * 100)
            var totalAmount = lineTransactions.Sum(t => -t.Amount);
            // Shows the blended deductible rate of the line, not a per-category rate. For example,
            // 100 at 50% plus 100 at 100% gives an amount of 150 over a total of 200, which shows
            // as 75.0. A line with no transactions, or whose amounts cancel to zero, shows 100
            // rather than dividing by zero.
            var deductiblePercentage = totalAmount != 0 ? Math.Round((amount / totalAmount) * 100, 1) : 100m;

            lines.Add(new ScheduleCLineItem
            {
                Line = line,
                Amount = amount,
                DeductiblePercentage = deductiblePercentage,
                Transactions = lineTransactions.Select(t => new ScheduleCTransactionDetail
                {
                    TransactionId = t.Id,
                    Date = t.Date,
                    Payee = t.Payee,
                    Category = t.Category ?? "Uncategorized",
                    Amount = -t.Amount, // Show as positive expense amounts
                    AccountName = t.AccountName
                }).ToList()
            });

            // The total adds the deductible amounts, not the raw spend, so Line 28 already
            // reflects partial deductibility.
            totalExpenses += amount;
        }

        // Line 28: Total expenses
        lines.Add(new ScheduleCLineItem
        {
            Line = ScheduleCLine.Line31_TotalExpenses,
            Amount = totalExpenses
        });

        GetLogger()?.LogInformation("[ScheduleC] BuildExpenseLines complete: TotalExpenses={Total:F2}, lines with amounts: {NonZero}",
            totalExpenses, string.Join(", ", lines.Where(l => l.Amount > 0 && l.Line != Domain.Tax.ScheduleCLine.Line31_TotalExpenses).Select(l => $"L{l.Line.GetLineNumber()}=${l.Amount:F2}")));

        return lines;
    }

    /// <summary>
    /// Builds the Other Expenses detail (Line 27a).
    /// </summary>
    private List<OtherExpenseItem> BuildOtherExpenses(List<ScheduleCTransactionData> transactions)
    {
        var otherExpenses = transactions
            .Where(t => IsScheduleCExpenseTransaction(t))
            .Where(t =>
            {
                var category = t.Category ?? "";
                var mappedLine = _mappingService?.GetMapping(category);
                var suggestedLine = _mappingService?.SuggestMapping(category);
                // Must resolve to the same line as BuildExpenseLines does, or the detail list and
                // the Line 27a amount will disagree.
                var effectiveLine = mappedLine ?? suggestedLine ?? ScheduleCLine.Line30_OtherExpenses;
                return effectiveLine == ScheduleCLine.Line30_OtherExpenses;
            })
            .GroupBy(t => t.Category ?? "Uncategorized")
            .Select(g => new OtherExpenseItem
            {
                Description = GetOtherExpenseDescription(g.Key),
                Category = g.Key,
                Amount = g.Sum(t => -t.Amount * (t.DeductiblePercent / 100m))
            })
            .OrderByDescending(e => e.Amount)
            .ToList();

        return otherExpenses;
    }

    /// <summary>
    /// Gets a description for other expense based on category name.
    /// </summary>
    private string GetOtherExpenseDescription(string category)
    {
        // Extract the last part of the category path (e.g., "Expenses:Supplies" -> "Supplies")
        if (category.Contains(':'))
        {
            // The part after the last colon is used. A trailing colon, as in "A:", yields an empty
            // description.
            var parts = category.Split(':');
            return parts.LastOrDefault()?.Trim() ?? category;
        }
        return category;
    }

    /// <summary>
    /// Builds the list of unmapped/uncategorized transaction groups.
    /// </summary>
    private List<UnmappedTransactionGroup> BuildUnmappedGroups(List<ScheduleCTransactionData> transactions)
    {
        var groups = new List<UnmappedTransactionGroup>();

        // Find uncategorized EXPENSE transactions only (income transactions don't need Schedule C mapping)
        var uncategorized = transactions
            .Where(t => IsScheduleCExpenseTransaction(t) && string.IsNullOrEmpty(t.Category))
            .ToList();

        if (uncategorized.Any())
        {
            groups.Add(new UnmappedTransactionGroup
            {
                Category = "Uncategorized",
                TransactionCount = uncategorized.Count,
                Amount = uncategorized.Sum(t => t.Amount),
                Reason = "needs categorization"
            });
        }

        // Find categories without an explicit Schedule C mapping.
        // Skip the business category groups (Office Expenses:, Professional Services:, etc.).
        var unmappedCategories = transactions
            .Where(t => IsScheduleCExpenseTransaction(t) && !string.IsNullOrEmpty(t.Category)
                        && !t.Category.StartsWith("Office Expenses:", StringComparison.OrdinalIgnoreCase)
                        && !t.Category.StartsWith("Professional Services:", StringComparison.OrdinalIgnoreCase)
                        && !t.Category.StartsWith("Marketing & Advertising:", StringComparison.OrdinalIgnoreCase)
                        && !t.Category.StartsWith("Business Insurance:", StringComparison.OrdinalIgnoreCase)
                        && !t.Category.StartsWith("Income:", StringComparison.OrdinalIgnoreCase)
                        && _mappingService?.GetMapping(t.Category!) == null)  // skip categories with explicit (user-confirmed) mappings only
            .GroupBy(t => t.Category)
            .Where(g => g.Count() >= 2)
            .ToList();

        foreach (var group in unmappedCategories)
        {
            groups.Add(new UnmappedTransactionGroup
            {
                Category = group.Key ?? "Unknown",
                TransactionCount = group.Count(),
                Amount = group.Sum(t => t.Amount),
                Reason = "needs mapping"
            });
        }

        return groups;
    }

    #region Income/Expense Classification Helpers

    /// <summary>
    /// Determines whether a transaction should be included as income
    /// for Schedule C reporting, based on its category type and amount.
    /// </summary>
    private static bool IsScheduleCIncomeTransaction(ScheduleCTransactionData t)
    {
        return IsIncomeByTypeAndAmount(t.CategoryType, t.Amount);
    }

    /// <summary>
    /// Determines whether a transaction should be included as expense
    /// for Schedule C reporting, based on its category type and amount.
    /// </summary>
    private static bool IsScheduleCExpenseTransaction(ScheduleCTransactionData t)
    {
        return IsExpenseByTypeAndAmount(t.CategoryType, t.Amount);
    }

    #endregion

    /// <summary>
    /// Loads category mappings for the mapping dialog.
    /// Shows ALL business expense categories (both mapped and unmapped) so users can verify their selections.
    /// </summary>
    private void LoadCategoryMappings(List<ScheduleCTransactionData> transactions)
    {
        // Load ALL expense categories, not just unmapped ones
        var allCategories = transactions
            .Where(t => IsScheduleCExpenseTransaction(t) && !string.IsNullOrEmpty(t.Category))
            .GroupBy(t => t.Category)
            .Select(g => new
            {
                Category = g.Key ?? "Unknown",
                TransactionCount = g.Count(),
                Amount = g.Sum(t => -t.Amount)
            })
            .OrderBy(c => c.Category)
            .ToList();

        CategoryMappings.Clear();
        var unmappedCount = 0;

        foreach (var category in allCategories)
        {
            var currentMapping = _mappingService?.GetMapping(category.Category);
            var suggestedMapping = _mappingService?.SuggestMapping(category.Category);

            var vm = new CategoryMappingViewModel
            {
                Category = category.Category,
                TransactionCount = category.TransactionCount,
                TransactionTotal = category.Amount,
                SelectedLine = currentMapping,  // Pre-populate with saved mapping
                SuggestedLine = suggestedMapping,
                AvailableLines = new ObservableCollection<ScheduleCLineOption>(GetScheduleCLineOptions())
            };

            CategoryMappings.Add(vm);

            // Count unmapped (no explicit mapping)
            if (currentMapping == null)
            {
                unmappedCount++;
            }
        }

        UnmappedCategoryCount = unmappedCount;
    }

    /// <summary>
    /// Gets available Schedule C line options for the mapping dialog.
    /// </summary>
    private IEnumerable<ScheduleCLineOption> GetScheduleCLineOptions()
    {
        // The null option comes first so a category can be set back to unmapped from the dialog.
        yield return new ScheduleCLineOption { Line = null, DisplayName = "(Not mapped)" };

        var availableLines = _mappingService?.GetAvailableExpenseLines();
        // With no mapping service, the dialog offers only "(Not mapped)".
        foreach (var line in availableLines ?? Enumerable.Empty<ScheduleCLine>())
        {
            yield return new ScheduleCLineOption
            {
                Line = line,
                DisplayName = $"Line {line.GetLineNumber()}: {line.GetDisplayName()}"
            };
        }
    }

    #region Commands

    /// <summary>
    /// Command to select a line for drill-down.
    /// </summary>
    [RelayCommand]
    private void SelectLine(ScheduleCLineItemViewModel? line)
    {
        // A null or non-clickable line clears the drill-down instead of keeping the previous
        // selection.
        if (line == null || !line.IsClickable)
        {
            SelectedLine = null;
            return;
        }

        SelectedLine = line;
    }

    /// <summary>
    /// Command to close the line detail panel.
    /// </summary>
    [RelayCommand]
    private void CloseLineDetail()
    {
        SelectedLine = null;
    }

    /// <summary>
    /// Command to open the category mapping dialog.
    /// </summary>
    [RelayCommand]
    private void OpenMappingDialog()
    {
        IsMappingDialogOpen = true;
    }

    /// <summary>
    /// Command to close the category mapping dialog.
    /// </summary>
    [RelayCommand]
    private void CloseMappingDialog()
    {
        IsMappingDialogOpen = false;
    }

    /// <summary>
    /// Command to save all category mappings.
    /// </summary>
    [RelayCommand]
    private async Task SaveMappingsAsync()
    {
        if (_mappingService != null)
        {
            // Save each category mapping
            foreach (var mapping in CategoryMappings)
            {
                // Every row is written, including null selections for rows left on "(Not mapped)",
                // before a single persist call.
                _mappingService.SetMapping(mapping.Category, mapping.SelectedLine);
            }

            // Persist to storage
            await _mappingService.SaveMappingsAsync();
        }

        IsMappingDialogOpen = false;

        // Refresh data to reflect new mappings
        await RefreshDataAsync();
    }

    /// <summary>
    /// Command to auto-suggest mappings for all unmapped categories.
    /// </summary>
    [RelayCommand]
    private void AutoSuggestMappings()
    {
        foreach (var mapping in CategoryMappings.Where(m => !m.SelectedLine.HasValue))
        {
            // Only empty rows are filled, and a null suggestion leaves the row unmapped, so the
            // count below can stay above zero.
            mapping.SelectedLine = mapping.SuggestedLine;
        }

        UnmappedCategoryCount = CategoryMappings.Count(m => !m.SelectedLine.HasValue);
    }

    /// <summary>
    /// Command to review unmapped transactions in the mapping dialog.
    /// </summary>
    [RelayCommand]
    private void ReviewUnmappedTransactions()
    {
        // Open mapping dialog which shows unmapped transactions
        OpenMappingDialog();
    }

    #endregion

    /// <summary>
    /// Called when the selected tax year changes.
    /// </summary>
    partial void OnSelectedTaxYearChanged(TaxYearItem? value)
    {
        // A null year is ignored and keeps the current data. Otherwise the base date range is
        // aligned to the calendar year before reloading.
        if (value != null)
        {
            StartDate = new DateTime(value.Year, 1, 1);
            EndDate = new DateTime(value.Year, 12, 31);
            // The reload is started without awaiting, because a partial change handler cannot be
            // async.
            _ = RefreshDataAsync();
        }
    }

    /// <summary>
    /// Performs export to the specified format.
    /// </summary>
    protected override async Task PerformExportAsync(ExportFormat format)
    {
        if (format == ExportFormat.Csv)
        {
            // Build custom CSV content for Schedule C
            var csvContent = new StringBuilder();

            // Header
            csvContent.AppendLine($"Schedule C Report - Tax Year {SelectedTaxYear?.Year}");
            csvContent.AppendLine();

            // Part I - Income
            csvContent.AppendLine("PART I - INCOME");
            csvContent.AppendLine("Line,Description,Amount");

            foreach (var line in IncomeLines)
            {
                csvContent.AppendLine($"{line.LineNumberDisplay},\"{line.Description}\",{line.Amount:F2}");
            }

            csvContent.AppendLine();

            // Part II - Expenses
            csvContent.AppendLine("PART II - EXPENSES");
            csvContent.AppendLine("Line,Description,Amount");

            foreach (var line in ExpenseLines)
            {
                csvContent.AppendLine($"{line.LineNumberDisplay},\"{line.Description}\",{line.Amount:F2}");
            }

            csvContent.AppendLine();

            // Summary
            csvContent.AppendLine("SUMMARY");
            csvContent.AppendLine($"Gross Income,{GrossIncome:F2}");
            csvContent.AppendLine($"Total Expenses,{TotalExpenses:F2}");
            csvContent.AppendLine($"Net Profit,{NetProfit:F2}");

            await SaveCsvAsync(csvContent.ToString());
        }
        else
        {
            // Use base implementation for other formats
            await base.PerformExportAsync(format);
        }
    }

    /// <summary>
    /// Generates PDF report bytes.
    /// </summary>
    protected override byte[] GeneratePdfBytes()
    {
        // The PDF is built from the bound collections, so it reflects the last completed load, not
        // a fresh query.
        var year = SelectedTaxYear?.Year ?? DateTime.Today.Year;

        var reportData = new RenlaRa.Desktop.Services.Reporting.ScheduleCReportData
        {
            Title = ReportTitle,
            TaxYear = year,
            StartDate = new DateTime(year, 1, 1),
            EndDate = new DateTime(year, 12, 31),
            IncomeLines = IncomeLines.Select(l => new ScheduleCLineData
            {
                LineNumber = l.LineNumberDisplay,
                Description = l.Description,
                Amount = l.Amount
            }).ToList(),
            ExpenseLines = ExpenseLines.Select(l => new ScheduleCLineData
            {
                LineNumber = l.LineNumberDisplay,
                Description = l.Description,
                Amount = l.Amount
            }).ToList(),
            OtherExpenses = OtherExpenses.Select(e => new OtherExpenseData
            {
                Description = e.Description,
                Amount = e.Amount
            }).ToList(),
            GrossIncome = GrossIncome,
            TotalExpenses = TotalExpenses
        };

        // ReportCompanyName comes from the base view model and is printed with the report.
        var document = new ScheduleCReportDocument(reportData, ReportCompanyName);
        return document.GeneratePdf();
    }
}
