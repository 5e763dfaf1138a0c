/*
 * Holds the state of a transaction filter panel, filters transaction rows in memory, and keeps a
 * set of removable filter chips in sync with that state. After construction, a change to any
 * filter property runs its change handler. The handler rebuilds the chips through
 * RefreshActiveFilters and calls DebouncedFilterChanged, which invokes the owner's callback once
 * changes have been quiet for 600 ms. ApplyFilters reads the same properties when the owner asks
 * it to filter a row list, and it can skip the checks a server query already applied.
 * UpdateAccounts and UpdateCategories refill the account and category lists from outside while
 * keeping the current selection. SelectedDateRange stays paired with its list item, and
 * SelectedTransactionType stays paired with TransactionType, through their change handlers.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.ViewModels.Common;
using RenlaRa.Domain.Transactions;
using System.Collections.ObjectModel;

namespace RenlaRa.Desktop.ViewModels.Transactions;

public partial class TransactionFilterViewModel : ViewModelBase
{
    /// <summary>
    /// Invoked by DebouncedFilterChanged only after 600 ms pass with no newer filter change.
    /// </summary>
    private readonly Action _onFilterChanged;
    /// <summary>
    /// Receives IsExpanded changes made after construction; when null, those changes are reported
    /// nowhere.
    /// </summary>
    private readonly Action<bool>? _onExpandedChanged;
    /// <summary>
    /// Applied at construction and restored by ClearAllFilters; removing the date chip sets AllTime
    /// instead.
    /// </summary>
    private readonly DateRangePreset _defaultDateRange;
    /// <summary>
    /// Holds the pending debounce delay; each new change cancels it and replaces it, so only the
    /// latest change ends in a callback.
    /// </summary>
    private CancellationTokenSource? _filterDebounceCts;

    /// <summary>
    /// Computed from ActiveFilters, so it raises no change event by itself; RefreshActiveFilters
    /// raises it along with ActiveFilterCount.
    /// </summary>
    public bool HasActiveFilters => ActiveFilters.Count > 0;

    /// <summary>
    /// A count of 1234 reads "Uncategorized (1,234)" under a culture that groups digits with
    /// commas; a count of zero or less drops the suffix. The count is set from outside, and each
    /// change re-raises this label.
    /// </summary>
    public string UncategorizedLabel => UncategorizedFilterCount > 0
        ? $"Uncategorized ({UncategorizedFilterCount:N0})"
        : "Uncategorized";

    public string AttachmentsLabel => AttachmentsFilterCount > 0
        ? $"Attachments ({AttachmentsFilterCount:N0})"
        : "Attachments";

    /// <summary>
    /// Plain property with no change notification; ApplyFilters reads it once per call to decide
    /// whether split parent rows get the relaxed checks.
    /// </summary>
    public bool ShowSplitsActive { get; set; }

    [ObservableProperty]
    private bool _isExpanded = true;

    [ObservableProperty]
    private string _searchText = string.Empty;

    /// <summary>
    /// Raised from OnPayeeSearchChanged before the initialization guard, so it stays current even
    /// during construction.
    /// </summary>
    public bool HasPayeeSearch => !string.IsNullOrWhiteSpace(PayeeSearch);

    [ObservableProperty]
    private string _payeeSearch = string.Empty;

    /// <summary>
    /// Only the label and watermark react to this flag. It has no change handler, so the chips and
    /// the filter callback see a new value on the next other filter change.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PayeeSearchLabel))]
    [NotifyPropertyChangedFor(nameof(PayeeSearchWatermark))]
    private bool _includeMemoInPayeeSearch;

    public string PayeeSearchLabel => IncludeMemoInPayeeSearch ? "Payee / Memo" : "Payee";
    public string PayeeSearchWatermark => IncludeMemoInPayeeSearch ? "Search payee or memo..." : "Search payee...";

    public bool HasCategorySearch => !string.IsNullOrWhiteSpace(CategorySearch);

    [ObservableProperty]
    private string _categorySearch = string.Empty;

    public bool HasTagSearch => !string.IsNullOrWhiteSpace(TagSearch);

    [ObservableProperty]
    private string _tagSearch = string.Empty;

    public bool HasAmountSearch => !string.IsNullOrWhiteSpace(AmountSearch);

    [ObservableProperty]
    private string _amountSearch = string.Empty;

    [ObservableProperty]
    private AccountFilterItem? _selectedAccount;

    [ObservableProperty]
    private CategoryFilterItem? _selectedCategory;

    [ObservableProperty]
    private StatusFilterItem? _selectedStatus;

    [ObservableProperty]
    private CategoryTypeFilterItem? _selectedCategoryType;

    /// <summary>
    /// Field default; the full constructor overwrites the field directly with the caller's preset,
    /// so no change handler runs for it.
    /// </summary>
    [ObservableProperty]
    private DateRangePreset _selectedDateRange = DateRangePreset.Last60Days;

    public bool IsCustomDateRange => SelectedDateRange == DateRangePreset.Custom;

    /// <summary>
    /// Mirrors SelectedDateRange for the grouped preset list, which also holds separator rows; the
    /// two change handlers keep the pair in step.
    /// </summary>
    [ObservableProperty]
    private DateRangePresetItem? _selectedDateRangePreset;

    [ObservableProperty]
    private DateTime? _customStartDate;

    [ObservableProperty]
    private DateTime? _customEndDate;

    [ObservableProperty]
    private decimal? _minAmount;

    [ObservableProperty]
    private decimal? _maxAmount;

    [ObservableProperty]
    private TransactionTypeFilter _transactionType = TransactionTypeFilter.All;

    /// <summary>
    /// Built by the field initializer before any constructor body runs, so InitializeFilterOptions
    /// can already select its first entry.
    /// </summary>
    public ObservableCollection<TransactionTypeFilterItem> TransactionTypes { get; } = new()
    {
        new TransactionTypeFilterItem { Value = TransactionTypeFilter.All, DisplayName = "All Types" },
        new TransactionTypeFilterItem { Value = TransactionTypeFilter.IncomeOnly, DisplayName = "Income Only" },
        new TransactionTypeFilterItem { Value = TransactionTypeFilter.ExpenseOnly, DisplayName = "Expense Only" }
    };

    /// <summary>
    /// The item the UI selects. Its handler copies Value into TransactionType, which is the
    /// property ApplyFilters and the chips read.
    /// </summary>
    [ObservableProperty]
    private TransactionTypeFilterItem? _selectedTransactionType;

    [ObservableProperty]
    private bool _uncategorizedOnly;

    [ObservableProperty]
    private bool _hasAISuggestionOnly;

    [ObservableProperty]
    private bool _hasAttachmentsOnly;

    [ObservableProperty]
    private CategoryMethodFilterItem? _selectedCategoryMethod;

    /// <summary>
    /// Starting instance that is not in PageSizeOptions; InitializeFilterOptions replaces it with
    /// the first list entry.
    /// </summary>
    [ObservableProperty]
    private PageSizeOption _selectedPageSize = new() { Size = 1000, DisplayName = "1,000" };

    /// <summary>
    /// Set by the owner and used only for the label; it plays no part in filtering.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(UncategorizedLabel))]
    private int _uncategorizedFilterCount;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AttachmentsLabel))]
    private int _attachmentsFilterCount;

    public ObservableCollection<PageSizeOption> PageSizeOptions { get; } = new();

    /// <summary>
    /// Index 0 of Accounts, Categories, Statuses, CategoryTypes and CategoryMethods is the
    /// catch-all entry added by this class. ApplyFilters, RefreshActiveFilters and the chip remove
    /// commands treat that entry as "no filter", and compare against it by reference for categories
    /// and providers.
    /// </summary>
    public ObservableCollection<AccountFilterItem> Accounts { get; } = new();
    public ObservableCollection<CategoryFilterItem> Categories { get; } = new();
    public ObservableCollection<StatusFilterItem> Statuses { get; } = new();
    public ObservableCollection<CategoryTypeFilterItem> CategoryTypes { get; } = new();
    public ObservableCollection<DateRangePresetItem> DateRangePresets { get; } = new();
    public ObservableCollection<CategoryMethodFilterItem> CategoryMethods { get; } = new();
    /// <summary>
    /// Cleared and rebuilt on every RefreshActiveFilters call; each chip carries a command that
    /// resets only its own filter.
    /// </summary>
    public ObservableCollection<FilterChipViewModel> ActiveFilters { get; } = new();

    public int ActiveFilterCount => ActiveFilters.Count;

    /// <summary>
    /// True while a constructor fills the option lists, so the handlers set off by those first
    /// selections build no chips and schedule no callback.
    /// </summary>
    private bool _isInitializing = true;

    /// <summary>
    /// Sets the date field directly before building the options; an omitted defaultDateRange means
    /// Last60Days. The flag is cleared only after every initial selection, so construction never
    /// invokes onFilterChanged.
    /// </summary>
    public TransactionFilterViewModel(Action onFilterChanged, Action<bool>? onExpandedChanged = null, DateRangePreset? defaultDateRange = null)
    {
        _onFilterChanged = onFilterChanged;
        _onExpandedChanged = onExpandedChanged;
        _defaultDateRange = defaultDateRange ?? DateRangePreset.Last60Days;

        _selectedDateRange = _defaultDateRange;
        InitializeFilterOptions();
        _isInitializing = false;
    }

    /// <summary>
    /// Variant with a callback that does nothing and no expansion listener; the date range keeps
    /// the field's Last60Days default.
    /// </summary>
    public TransactionFilterViewModel()
    {
        _onFilterChanged = () => { };
        _onExpandedChanged = null;
        _defaultDateRange = DateRangePreset.Last60Days;
        InitializeFilterOptions();
        _isInitializing = false;
    }

    /// <summary>
    /// Fills the fixed option lists and selects the catch-all entry of each; it runs while
    /// _isInitializing is still true.
    /// </summary>
    private void InitializeFilterOptions()
    {
        Statuses.Add(new StatusFilterItem { Status = null, DisplayName = "All Statuses" });
        Statuses.Add(new StatusFilterItem { Status = TransactionStatus.Pending, DisplayName = "Pending" });
        Statuses.Add(new StatusFilterItem { Status = TransactionStatus.Cleared, DisplayName = "Cleared" });
        Statuses.Add(new StatusFilterItem { Status = TransactionStatus.Reconciled, DisplayName = "Reconciled" });
        SelectedStatus = Statuses[0];

        CategoryTypes.Add(new CategoryTypeFilterItem { CategoryUsageType = null, DisplayName = "All Types" });
        CategoryTypes.Add(new CategoryTypeFilterItem { CategoryUsageType = "Personal", DisplayName = "Personal" });
        CategoryTypes.Add(new CategoryTypeFilterItem { CategoryUsageType = "Business", DisplayName = "Business" });
        // The stored value "Either" is shown as "Not Set". ApplyFilters compares it
        // case-insensitively with each row's CategoryUsageType.
        CategoryTypes.Add(new CategoryTypeFilterItem { CategoryUsageType = "Either", DisplayName = "Not Set" });
        SelectedCategoryType = CategoryTypes[0];

        foreach (var preset in DateRangePresetExtensions.BuildGroupedPresets())
        {
            DateRangePresets.Add(preset);
        }
        // If the requested default has no entry in the grouped list, this falls back to the
        // Last60Days entry. Selecting that entry runs OnSelectedDateRangePresetChanged, which then
        // aligns SelectedDateRange with it.
        SelectedDateRangePreset = DateRangePresets.FirstOrDefault(d => d.Preset == _defaultDateRange)
                                 ?? DateRangePresets.FirstOrDefault(d => d.Preset == DateRangePreset.Last60Days);

        PageSizeOptions.Add(new PageSizeOption { Size = 1000, DisplayName = "1,000" });
        PageSizeOptions.Add(new PageSizeOption { Size = 2000, DisplayName = "2,000" });
        PageSizeOptions.Add(new PageSizeOption { Size = 3000, DisplayName = "3,000" });
        PageSizeOptions.Add(new PageSizeOption { Size = 4000, DisplayName = "4,000" });
        PageSizeOptions.Add(new PageSizeOption { Size = 5000, DisplayName = "5,000" });
        PageSizeOptions.Add(new PageSizeOption { Size = null, DisplayName = "All" });
        SelectedPageSize = PageSizeOptions[0];
        SelectedTransactionType = TransactionTypes[0];

        // Only the catch-all exists until UpdateCategories supplies real names and the
        // Uncategorized entry.
        Categories.Add(new CategoryFilterItem { Category = null, DisplayName = "All Categories" });
        SelectedCategory = Categories[0];

        Accounts.Add(new AccountFilterItem { Id = null, Name = "All Accounts", AccountType = null });
        SelectedAccount = Accounts[0];

        // ApplyFilters matches a provider by case-insensitive substring against each row's
        // CategoryMethod. For example, "Rule" matches any method text that contains "rule".
        CategoryMethods.Add(new CategoryMethodFilterItem { Method = null, DisplayName = "All Providers" });
        CategoryMethods.Add(new CategoryMethodFilterItem { Method = "Manual", DisplayName = "Manual" });
        CategoryMethods.Add(new CategoryMethodFilterItem { Method = "Rule", DisplayName = "Rule" });
        CategoryMethods.Add(new CategoryMethodFilterItem { Method = "History", DisplayName = "History" });
        CategoryMethods.Add(new CategoryMethodFilterItem { Method = "XGBoost", DisplayName = "XGBoost ML" });
        CategoryMethods.Add(new CategoryMethodFilterItem { Method = "Google Gemini", DisplayName = "Google Gemini" });
        CategoryMethods.Add(new CategoryMethodFilterItem { Method = "OpenAI", DisplayName = "OpenAI" });
        CategoryMethods.Add(new CategoryMethodFilterItem { Method = "LocalLlama", DisplayName = "Local LLM" });
        SelectedCategoryMethod = CategoryMethods[0];
    }

    /// <summary>
    /// The selected Id is captured before the list is cleared. Entries without an Id are dropped so
    /// that only the leading "All Accounts" item has a null Id. Afterwards the selection is
    /// restored by Id, or falls back to "All Accounts" if that account is gone.
    /// </summary>
    public void UpdateAccounts(IEnumerable<AccountFilterItem> accounts)
    {
        var selectedId = SelectedAccount?.Id;
        Accounts.Clear();
        Accounts.Add(new AccountFilterItem { Id = null, Name = "All Accounts", AccountType = null });

        foreach (var account in accounts.Where(a => a.Id.HasValue))
        {
            Accounts.Add(account);
        }

        SelectedAccount = Accounts.FirstOrDefault(a => a.Id == selectedId) ?? Accounts[0];
    }

    /// <summary>
    /// Rebuilds the list as "All Categories", then an Uncategorized entry whose Category is the
    /// empty string, then the real names. ApplyFilters and the chips read that empty value as
    /// "uncategorized".
    /// </summary>
    public void UpdateCategories(IEnumerable<string> categories)
    {
        var selectedCategory = SelectedCategory?.Category;
        Categories.Clear();
        Categories.Add(new CategoryFilterItem { Category = null, DisplayName = "All Categories" });
        Categories.Add(new CategoryFilterItem { Category = "", DisplayName = "Uncategorized" });

        // Removes duplicates and sorts the names. Null or empty names and "[Transfer]" are
        // skipped, so the empty value appears only as the Uncategorized entry above.
        foreach (var category in categories.Distinct().OrderBy(c => c))
        {
            if (!string.IsNullOrEmpty(category) && category != "[Transfer]")
            {
                Categories.Add(new CategoryFilterItem { Category = category, DisplayName = category });
            }
        }

        // Restores the selection by category text, so a prior Uncategorized ("") choice survives;
        // otherwise it falls back to "All Categories".
        SelectedCategory = Categories.FirstOrDefault(c => c.Category == selectedCategory) ?? Categories[0];
    }

    /// <summary>
    /// For Custom, returns the two picker values unchanged, and either may be null. Every other
    /// preset is converted by GetNullableDateRange.
    /// </summary>
    public (DateTime? startDate, DateTime? endDate) GetDateRange()
    {
        return SelectedDateRange == DateRangePreset.Custom
            ? (CustomStartDate, CustomEndDate)
            : SelectedDateRange.GetNullableDateRange();
    }

    /// <summary>
    /// Runs every active filter in one pass and builds a new list. When serverFiltersAlreadyApplied
    /// is true, the status, provider, uncategorized-only, AI, income/expense, date and min/max
    /// checks are skipped. Account, category, category type, attachment and all text searches
    /// always run here.
    /// </summary>
    public IEnumerable<TransactionRowViewModel> ApplyFilters(IEnumerable<TransactionRowViewModel> transactions, bool serverFiltersAlreadyApplied = false)
    {
        var hasSearch = !string.IsNullOrWhiteSpace(SearchText);
        var hasPayeeSearch = !string.IsNullOrWhiteSpace(PayeeSearch);
        var hasCategorySearch = !string.IsNullOrWhiteSpace(CategorySearch);
        var hasTagSearch = !string.IsNullOrWhiteSpace(TagSearch);
        var hasAmountSearch = !string.IsNullOrWhiteSpace(AmountSearch);
        var hasAccountFilter = SelectedAccount?.Id != null;
        var hasCategoryFilter = SelectedCategory != null && SelectedCategory != Categories[0];
        var hasAttachmentsFilter = HasAttachmentsOnly;
        var hasCategoryTypeFilter = SelectedCategoryType?.CategoryUsageType != null;
        var hasStatusFilter = !serverFiltersAlreadyApplied && SelectedStatus?.Status != null;
        var hasCategoryMethodFilter = !serverFiltersAlreadyApplied && SelectedCategoryMethod != null && SelectedCategoryMethod != CategoryMethods[0];
        var hasUncategorizedFilter = !serverFiltersAlreadyApplied && UncategorizedOnly;
        var hasAIFilter = !serverFiltersAlreadyApplied && HasAISuggestionOnly;
        var hasIncomeFilter = !serverFiltersAlreadyApplied && TransactionType == TransactionTypeFilter.IncomeOnly;
        var hasExpenseFilter = !serverFiltersAlreadyApplied && TransactionType == TransactionTypeFilter.ExpenseOnly;
        DateTime? filterStartDate = null, filterEndDate = null;
        if (!serverFiltersAlreadyApplied)
        {
            var (start, end) = GetDateRange();
            filterStartDate = start;
            // Stretches the end date to the last second of its day. An end of 00:00 becomes
            // 23:59:59 on that day, so rows timed later that day still pass the tx.Date > end
            // test.
            filterEndDate = end?.AddDays(1).AddSeconds(-1);
        }
        var hasDateStartFilter = !serverFiltersAlreadyApplied && filterStartDate.HasValue;
        var hasDateEndFilter = !serverFiltersAlreadyApplied && filterEndDate.HasValue;
        var hasMinAmountFilter = !serverFiltersAlreadyApplied && MinAmount.HasValue;
        var hasMaxAmountFilter = !serverFiltersAlreadyApplied && MaxAmount.HasValue;

        // With nothing active, the input sequence itself is returned rather than a list, so the
        // caller gets back exactly what it passed in.
        if (!hasSearch && !hasPayeeSearch && !hasCategorySearch && !hasTagSearch && !hasAmountSearch
            && !hasAccountFilter && !hasCategoryFilter && !hasAttachmentsFilter && !hasCategoryTypeFilter && !hasStatusFilter && !hasCategoryMethodFilter && !hasUncategorizedFilter && !hasAIFilter
            && !hasIncomeFilter && !hasExpenseFilter
            && !hasDateStartFilter && !hasDateEndFilter && !hasMinAmountFilter && !hasMaxAmountFilter)
        {
            return transactions;
        }

        var amountFilter = hasAmountSearch ? AmountSearch.Trim() : null;
        var categoryMethodFilter = hasCategoryMethodFilter ? SelectedCategoryMethod!.Method : null;

        var accountId = hasAccountFilter ? SelectedAccount!.Id : null;
        // The empty-string Uncategorized entry turns into a check of the row's IsUncategorized
        // flag. Any other category is compared exactly, and case-sensitively, with tx.Category.
        var isUncategorizedFilter = hasCategoryFilter && string.IsNullOrEmpty(SelectedCategory!.Category);
        var categoryFilter = hasCategoryFilter && !isUncategorizedFilter ? SelectedCategory!.Category : null;
        var showSplits = ShowSplitsActive;

        var filtered = new List<TransactionRowViewModel>();
        foreach (var tx in transactions)
        {
            // With ShowSplitsActive, a split row skips the amount, type, uncategorized, category
            // type, provider, category and category-search checks. It also skips the memo,
            // category and amount parts of the general search. The account, date, status, AI,
            // attachment, payee and tag checks still apply to it.
            var isSplitParent = showSplits && tx.IsSplit;

            if (hasAccountFilter && tx.AccountId != accountId) continue;
            if (!isSplitParent)
            {
                // A zero amount fails both the income and the expense filter.
                if (hasIncomeFilter && tx.Amount <= 0) continue;
                if (hasExpenseFilter && tx.Amount >= 0) continue;
                // The bounds compare absolute values, so -75.00 and 75.00 both pass a Min of 50
                // and a Max of 100.
                if (hasMinAmountFilter && Math.Abs(tx.Amount) < MinAmount!.Value) continue;
                if (hasMaxAmountFilter && Math.Abs(tx.Amount) > MaxAmount!.Value) continue;
            }
            if (hasDateStartFilter && tx.Date < filterStartDate) continue;
            if (hasDateEndFilter && tx.Date > filterEndDate) continue;
            // Status cannot be null here, because hasStatusFilter already required
            // SelectedStatus?.Status to be non-null.
            if (hasStatusFilter && tx.Status != SelectedStatus!.Status!.Value) continue;
            if (!isSplitParent && hasUncategorizedFilter && !tx.IsUncategorized) continue;
            if (hasAIFilter && !tx.IsAISuggested) continue;
            if (hasAttachmentsFilter && !tx.HasAttachments) continue;
            if (!isSplitParent && hasCategoryTypeFilter && !string.Equals(tx.CategoryUsageType, SelectedCategoryType!.CategoryUsageType, StringComparison.OrdinalIgnoreCase)) continue;
            if (!isSplitParent && hasCategoryMethodFilter && (tx.CategoryMethod == null || !tx.CategoryMethod.Contains(categoryMethodFilter!, StringComparison.OrdinalIgnoreCase))) continue;

            // When server filters were applied, the Uncategorized choice is not checked again
            // here, but a named category is still compared.
            if (!isSplitParent && hasCategoryFilter && ((isUncategorizedFilter && !serverFiltersAlreadyApplied && !tx.IsUncategorized) || (categoryFilter != null && tx.Category != categoryFilter))) continue;

            // Case-insensitive substring match over payee, memo, category, check number and amount
            // text. An amount of -1234.5 formats as "1,234.50" and loses its commas to become
            // "1234.50", so "1234.5" matches but "1,234" does not.
            if (hasSearch)
            {
                var searchSpan = SearchText.AsSpan();
                bool matches = (tx.Payee != null && tx.Payee.Contains(searchSpan, StringComparison.OrdinalIgnoreCase))
                    || (!isSplitParent && tx.Memo != null && tx.Memo.Contains(searchSpan, StringComparison.OrdinalIgnoreCase))
                    || (!isSplitParent && tx.Category != null && tx.Category.Contains(searchSpan, StringComparison.OrdinalIgnoreCase))
                    || (tx.CheckNumber != null && tx.CheckNumber.Contains(searchSpan, StringComparison.OrdinalIgnoreCase))
                    || (!isSplitParent && Math.Abs(tx.Amount).ToString("N2").Replace(",", "").Contains(SearchText, StringComparison.OrdinalIgnoreCase));

                // A split parent is kept even when no field matches.
                if (!matches && !isSplitParent) continue;
            }

            if (hasPayeeSearch)
            {
                var searchSpan = PayeeSearch.AsSpan();
                bool matches = tx.Payee != null && tx.Payee.Contains(searchSpan, StringComparison.OrdinalIgnoreCase);
                // The memo is consulted only when the payee did not match and
                // IncludeMemoInPayeeSearch is on.
                if (!matches && IncludeMemoInPayeeSearch)
                {
                    matches = tx.Memo != null && tx.Memo.Contains(searchSpan, StringComparison.OrdinalIgnoreCase);
                }

                if (!matches) continue;
            }

            // Rows with a null Category drop out whenever a category search is active.
            if (!isSplitParent && hasCategorySearch && (tx.Category == null || !tx.Category.Contains(CategorySearch, StringComparison.OrdinalIgnoreCase))) continue;

            if (hasTagSearch)
            {
                var tagSpan = TagSearch.AsSpan();
                bool found = false;
                // A row with no tags, or a null tag list, always fails an active tag search; one
                // matching tag name is enough to keep the row.
                if (tx.TagNames is { Count: > 0 })
                {
                    foreach (var name in tx.TagNames)
                    {
                        if (name.AsSpan().Contains(tagSpan, StringComparison.OrdinalIgnoreCase))
                        {
                            found = true;
                            break;
                        }
                    }
                }
                if (!found) continue;
            }

            // AmountSearch is applied only while the general search is empty, so with both set the
            // general search alone decides. It uses the same comma-free amount text and the
            // trimmed search value.
            if (!isSplitParent && hasAmountSearch && !hasSearch)
            {
                var amountStr = Math.Abs(tx.Amount).ToString("N2").Replace(",", "");
                if (!amountStr.Contains(amountFilter!, StringComparison.OrdinalIgnoreCase)) continue;
            }

            filtered.Add(tx);
        }

        return filtered;
    }

    /// <summary>
    /// Rebuilds the chips from the current state in a fixed order. A category choice and a category
    /// search each give a Category chip, and min/max and the amount search each give an Amount
    /// chip. A remove command only sets a property; that property's change handler then rebuilds
    /// the chips and schedules the callback.
    /// </summary>
    public void RefreshActiveFilters()
    {
        ActiveFilters.Clear();

        if (SelectedAccount?.Id != null)
        {
            ActiveFilters.Add(new FilterChipViewModel
            {
                FilterType = FilterType.Account,
                Label = $"Account: {SelectedAccount.Name}",
                RemoveCommand = new RelayCommand(() => SelectedAccount = Accounts[0])
            });
        }

        if (SelectedCategory != null && SelectedCategory != Categories[0])
        {
            var label = string.IsNullOrEmpty(SelectedCategory.Category) ? "Uncategorized" : $"Category: {SelectedCategory.DisplayName}";
            ActiveFilters.Add(new FilterChipViewModel
            {
                FilterType = FilterType.Category,
                Label = label,
                RemoveCommand = new RelayCommand(() => SelectedCategory = Categories[0])
            });
        }

        if (SelectedStatus?.Status != null)
        {
            ActiveFilters.Add(new FilterChipViewModel
            {
                FilterType = FilterType.Status,
                Label = $"Status: {SelectedStatus.DisplayName}",
                RemoveCommand = new RelayCommand(() => SelectedStatus = Statuses[0])
            });
        }

        // Any preset other than AllTime gets a chip, including the default one.
        if (SelectedDateRange != DateRangePreset.AllTime)
        {
            string dateLabel;
            // A Custom range missing either date falls back to the preset's display name, or to
            // "Date Range" when no entry is found.
            if (SelectedDateRange == DateRangePreset.Custom && CustomStartDate.HasValue && CustomEndDate.HasValue)
            {
                dateLabel = $"{CustomStartDate.Value:MM/dd/yy} - {CustomEndDate.Value:MM/dd/yy}";
            }
            else
            {
                dateLabel = DateRangePresets.FirstOrDefault(d => d.Preset == SelectedDateRange)?.DisplayName ?? "Date Range";
            }
            ActiveFilters.Add(new FilterChipViewModel
            {
                FilterType = FilterType.DateRange,
                Label = dateLabel,
                RemoveCommand = new RelayCommand(() => SelectedDateRange = DateRangePreset.AllTime)
            });
        }

        if (MinAmount.HasValue || MaxAmount.HasValue)
        {
            // A Min of 100 with a Max of 2500 reads "$100 - $2,500". N0 rounds, so a Min of 99.6
            // shows as "$100+".
            var label = MinAmount.HasValue && MaxAmount.HasValue ? $"${MinAmount:N0} - ${MaxAmount:N0}"
                : MinAmount.HasValue ? $"${MinAmount:N0}+"
                : MaxAmount.HasValue ? $"Up to ${MaxAmount:N0}"
                : "Amount";
            ActiveFilters.Add(new FilterChipViewModel
            {
                FilterType = FilterType.Amount,
                Label = label,
                RemoveCommand = new RelayCommand(() => { MinAmount = null; MaxAmount = null; })
            });
        }

        if (TransactionType != TransactionTypeFilter.All)
        {
            // Removal goes through SelectedTransactionType, whose handler copies the All value
            // into TransactionType.
            var label = TransactionType == TransactionTypeFilter.IncomeOnly ? "Income Only" : "Expense Only";
            ActiveFilters.Add(new FilterChipViewModel
            {
                FilterType = FilterType.Type,
                Label = label,
                RemoveCommand = new RelayCommand(() => SelectedTransactionType = TransactionTypes[0])
            });
        }

        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            ActiveFilters.Add(new FilterChipViewModel
            {
                FilterType = FilterType.Search,
                Label = $"Search: {SearchText}",
                RemoveCommand = new RelayCommand(() => SearchText = string.Empty)
            });
        }

        if (!string.IsNullOrWhiteSpace(PayeeSearch))
        {
            ActiveFilters.Add(new FilterChipViewModel
            {
                FilterType = FilterType.Payee,
                Label = IncludeMemoInPayeeSearch ? $"Payee/Memo: {PayeeSearch}" : $"Payee: {PayeeSearch}",
                RemoveCommand = new RelayCommand(() => PayeeSearch = string.Empty)
            });
        }

        if (!string.IsNullOrWhiteSpace(CategorySearch))
        {
            ActiveFilters.Add(new FilterChipViewModel
            {
                FilterType = FilterType.Category,
                Label = $"Category: {CategorySearch}",
                RemoveCommand = new RelayCommand(() => CategorySearch = string.Empty)
            });
        }

        if (!string.IsNullOrWhiteSpace(TagSearch))
        {
            ActiveFilters.Add(new FilterChipViewModel
            {
                FilterType = FilterType.Tag,
                Label = $"Tag: {TagSearch}",
                RemoveCommand = new RelayCommand(() => TagSearch = string.Empty)
            });
        }

        if (!string.IsNullOrWhiteSpace(AmountSearch))
        {
            ActiveFilters.Add(new FilterChipViewModel
            {
                FilterType = FilterType.Amount,
                Label = $"Amount: {AmountSearch}",
                RemoveCommand = new RelayCommand(() => AmountSearch = string.Empty)
            });
        }

        if (UncategorizedOnly)
        {
            ActiveFilters.Add(new FilterChipViewModel
            {
                FilterType = FilterType.Uncategorized,
                Label = "Uncategorized Only",
                RemoveCommand = new RelayCommand(() => UncategorizedOnly = false)
            });
        }

        if (HasAISuggestionOnly)
        {
            ActiveFilters.Add(new FilterChipViewModel
            {
                FilterType = FilterType.AISuggestion,
                Label = "Has AI Suggestion",
                RemoveCommand = new RelayCommand(() => HasAISuggestionOnly = false)
            });
        }

        if (HasAttachmentsOnly)
        {
            ActiveFilters.Add(new FilterChipViewModel
            {
                FilterType = FilterType.Attachment,
                Label = "Has Attachments",
                RemoveCommand = new RelayCommand(() => HasAttachmentsOnly = false)
            });
        }

        if (SelectedCategoryMethod != null && SelectedCategoryMethod != CategoryMethods[0])
        {
            ActiveFilters.Add(new FilterChipViewModel
            {
                FilterType = FilterType.CategoryMethod,
                Label = $"Provider: {SelectedCategoryMethod.DisplayName}",
                RemoveCommand = new RelayCommand(() => SelectedCategoryMethod = CategoryMethods[0])
            });
        }

        // Changes to ActiveFilters do not raise these computed properties, so both are raised
        // here.
        OnPropertyChanged(nameof(HasActiveFilters));
        OnPropertyChanged(nameof(ActiveFilterCount));
    }

    /// <summary>
    /// The new value reaches _onExpandedChanged through OnIsExpandedChanged.
    /// </summary>
    [RelayCommand]
    private void ToggleExpanded()
    {
        IsExpanded = !IsExpanded;
    }

    /// <summary>
    /// Each assignment fires its own handler, and each handler rebuilds the chips and restarts the
    /// debounce, so the owner gets one callback 600 ms after the last step. The date range returns
    /// to the constructor default, while the page size and the memo flag are left unchanged.
    /// </summary>
    [RelayCommand]
    private void ClearAllFilters()
    {
        SearchText = string.Empty;
        PayeeSearch = string.Empty;
        CategorySearch = string.Empty;
        TagSearch = string.Empty;
        AmountSearch = string.Empty;
        SelectedAccount = Accounts.FirstOrDefault();
        SelectedCategory = Categories.FirstOrDefault();
        SelectedStatus = Statuses.FirstOrDefault();
        SelectedCategoryType = CategoryTypes.FirstOrDefault();
        SelectedDateRange = _defaultDateRange;
        CustomStartDate = null;
        CustomEndDate = null;
        MinAmount = null;
        MaxAmount = null;
        // Both are set because the selection handler writes TransactionType only when the selected
        // item actually changes.
        SelectedTransactionType = TransactionTypes[0];
        TransactionType = TransactionTypeFilter.All;
        UncategorizedOnly = false;
        HasAISuggestionOnly = false;
        HasAttachmentsOnly = false;
        SelectedCategoryMethod = CategoryMethods.FirstOrDefault();
        RefreshActiveFilters();
        DebouncedFilterChanged();
    }

    /// <summary>
    /// Declared async void so that handlers call it without waiting. Each call cancels the previous
    /// delay, and that canceled delay ends in the swallowed TaskCanceledException. For example,
    /// three changes 200 ms apart produce a single callback 600 ms after the third.
    /// </summary>
    private async void DebouncedFilterChanged()
    {
        _filterDebounceCts?.Cancel();
        _filterDebounceCts = new CancellationTokenSource();
        try
        {
            await Task.Delay(600, _filterDebounceCts.Token);
            _onFilterChanged();
        }
        catch (TaskCanceledException) { }
    }

    /// <summary>
    /// This and the other clear commands only empty their text; the matching change handler does
    /// the chip refresh and the callback.
    /// </summary>
    [RelayCommand]
    private void ClearSearch()
    {
        SearchText = string.Empty;
    }

    [RelayCommand]
    private void ClearPayeeSearch()
    {
        PayeeSearch = string.Empty;
    }

    [RelayCommand]
    private void ClearCategorySearch()
    {
        CategorySearch = string.Empty;
    }

    [RelayCommand]
    private void ClearTagSearch()
    {
        TagSearch = string.Empty;
    }

    [RelayCommand]
    private void ClearAmountSearch()
    {
        AmountSearch = string.Empty;
    }

    /// <summary>
    /// The date range handler then selects the matching item in DateRangePresets.
    /// </summary>
    [RelayCommand]
    private void SetDateRangePreset(DateRangePreset preset)
    {
        SelectedDateRange = preset;
    }

    /// <summary>
    /// Expansion is reported only after construction.
    /// </summary>
    partial void OnIsExpandedChanged(bool value)
    {
        if (_isInitializing) return;
        _onExpandedChanged?.Invoke(value);
    }

    partial void OnSearchTextChanged(string value)
    {
        if (_isInitializing) return;
        RefreshActiveFilters();
        DebouncedFilterChanged();
    }

    /// <summary>
    /// The HasPayeeSearch flag is raised before the initialization guard, unlike the chip refresh
    /// and the callback.
    /// </summary>
    partial void OnPayeeSearchChanged(string value)
    {
        OnPropertyChanged(nameof(HasPayeeSearch));
        if (_isInitializing) return;
        RefreshActiveFilters();
        DebouncedFilterChanged();
    }

    partial void OnCategorySearchChanged(string value)
    {
        OnPropertyChanged(nameof(HasCategorySearch));
        if (_isInitializing) return;
        RefreshActiveFilters();
        DebouncedFilterChanged();
    }

    partial void OnTagSearchChanged(string value)
    {
        OnPropertyChanged(nameof(HasTagSearch));
        if (_isInitializing) return;
        RefreshActiveFilters();
        DebouncedFilterChanged();
    }

    partial void OnAmountSearchChanged(string value)
    {
        OnPropertyChanged(nameof(HasAmountSearch));
        if (_isInitializing) return;
        RefreshActiveFilters();
        DebouncedFilterChanged();
    }

    partial void OnSelectedAccountChanged(AccountFilterItem? value)
    {
        if (_isInitializing) return;
        RefreshActiveFilters();
        DebouncedFilterChanged();
    }

    partial void OnSelectedCategoryChanged(CategoryFilterItem? value)
    {
        if (_isInitializing) return;
        RefreshActiveFilters();
        DebouncedFilterChanged();
    }

    partial void OnSelectedStatusChanged(StatusFilterItem? value)
    {
        if (_isInitializing) return;
        RefreshActiveFilters();
        DebouncedFilterChanged();
    }

    partial void OnSelectedCategoryTypeChanged(CategoryTypeFilterItem? value)
    {
        if (_isInitializing) return;
        RefreshActiveFilters();
        DebouncedFilterChanged();
    }

    /// <summary>
    /// Raises IsCustomDateRange and selects the matching non-separator list item, even during
    /// initialization. The inequality test, together with the one in
    /// OnSelectedDateRangePresetChanged, stops the two handlers from setting each other endlessly.
    /// </summary>
    partial void OnSelectedDateRangeChanged(DateRangePreset value)
    {
        OnPropertyChanged(nameof(IsCustomDateRange));
        var presetItem = DateRangePresets.FirstOrDefault(d => !d.IsSeparator && d.Preset == value);
        if (presetItem != null && SelectedDateRangePreset != presetItem)
        {
            SelectedDateRangePreset = presetItem;
        }
        if (_isInitializing) return;
        RefreshActiveFilters();
        DebouncedFilterChanged();
    }

    /// <summary>
    /// A separator row can never stay selected: picking one reselects the entry for the current
    /// range. A null value is ignored.
    /// </summary>
    partial void OnSelectedDateRangePresetChanged(DateRangePresetItem? value)
    {
        if (value == null) return;
        if (value.IsSeparator)
        {
            var current = DateRangePresets.FirstOrDefault(d => !d.IsSeparator && d.Preset == SelectedDateRange);
            if (current != null) SelectedDateRangePreset = current;
            return;
        }
        if (SelectedDateRange != value.Preset)
        {
            SelectedDateRange = value.Preset;
        }
    }

    /// <summary>
    /// Edits to the picker count only while Custom is selected. Otherwise they are stored quietly,
    /// and switching to Custom later triggers the refresh through OnSelectedDateRangeChanged.
    /// </summary>
    partial void OnCustomStartDateChanged(DateTime? value)
    {
        if (_isInitializing) return;
        if (SelectedDateRange == DateRangePreset.Custom)
        {
            RefreshActiveFilters();
            DebouncedFilterChanged();
        }
    }

    partial void OnCustomEndDateChanged(DateTime? value)
    {
        if (_isInitializing) return;
        if (SelectedDateRange == DateRangePreset.Custom)
        {
            RefreshActiveFilters();
            DebouncedFilterChanged();
        }
    }

    partial void OnMinAmountChanged(decimal? value)
    {
        if (_isInitializing) return;
        RefreshActiveFilters();
        DebouncedFilterChanged();
    }

    partial void OnMaxAmountChanged(decimal? value)
    {
        if (_isInitializing) return;
        RefreshActiveFilters();
        DebouncedFilterChanged();
    }

    partial void OnTransactionTypeChanged(TransactionTypeFilter value)
    {
        if (_isInitializing) return;
        RefreshActiveFilters();
        DebouncedFilterChanged();
    }

    /// <summary>
    /// Ignored during initialization, which leaves TransactionType at its All default. Later,
    /// writing TransactionType sets off its own handler, which refreshes the chips and schedules
    /// the callback.
    /// </summary>
    partial void OnSelectedTransactionTypeChanged(TransactionTypeFilterItem? value)
    {
        if (_isInitializing || value == null) return;
        TransactionType = value.Value;
    }

    partial void OnUncategorizedOnlyChanged(bool value)
    {
        if (_isInitializing) return;
        RefreshActiveFilters();
        DebouncedFilterChanged();
    }

    partial void OnHasAISuggestionOnlyChanged(bool value)
    {
        if (_isInitializing) return;
        RefreshActiveFilters();
        DebouncedFilterChanged();
    }

    partial void OnHasAttachmentsOnlyChanged(bool value)
    {
        if (_isInitializing) return;
        RefreshActiveFilters();
        DebouncedFilterChanged();
    }

    partial void OnSelectedCategoryMethodChanged(CategoryMethodFilterItem? value)
    {
        if (_isInitializing) return;
        RefreshActiveFilters();
        DebouncedFilterChanged();
    }

    /// <summary>
    /// Page size has no chip, so only the callback is scheduled.
    /// </summary>
    partial void OnSelectedPageSizeChanged(PageSizeOption value)
    {
        if (_isInitializing) return;
        DebouncedFilterChanged();
    }
}
