/*
 * Shows a history of investment transactions fetched through the mediator, then filtered, searched
 * and sorted in memory for display. Account, security and date selections go into the query, so
 * changing them starts a fresh load, while the type filter, search text and sort only rework the
 * cached list in ApplyFilterAndSort. Each load fills the account and security pickers if they are
 * still empty, queries transactions, rebuilds the visible rows and recomputes the buy, sell and
 * dividend totals. A version counter lets loads overlap while only the most recent one updates the
 * list, the error and the loading state. Adding and editing go through a dialog view model whose
 * save callback closes the dialog and reloads.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Investments.Commands.DeleteInvestmentTransaction;
using RenlaRa.Application.Investments.DTOs;
using RenlaRa.Application.Investments.Queries.GetInvestmentTransactions;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Investments;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Investments;

/// <summary>
/// ViewModel for the Investment Transactions history view.
/// </summary>
public partial class InvestmentTransactionsViewModel : ViewModelBase, INavigationAware
{
    private readonly IMediator _mediator;
    /// <summary>
    /// Unfiltered result of the last applied query; the type, search and sort steps and the summary
    /// totals all read this cache rather than querying again.
    /// </summary>
    private List<InvestmentTransactionDto> _allTransactions = [];
    /// <summary>
    /// Incremented at the start of each load; a load whose captured number no longer matches has
    /// been superseded and leaves the view state alone.
    /// </summary>
    private int _loadVersion;

    public ObservableCollection<InvestmentTransactionItemViewModel> Transactions { get; } = [];
    public ObservableCollection<AccountFilterItem> AccountFilters { get; } = [];
    public ObservableCollection<SecurityFilterItem> SecurityFilters { get; } = [];

    /// <summary>
    /// Filter options.
    /// </summary>
    public static InvestmentTransactionFilter[] FilterOptions { get; } = Enum.GetValues<InvestmentTransactionFilter>();

    /// <summary>
    /// Sort options.
    /// </summary>
    public static InvestmentTransactionSort[] SortOptions { get; } = Enum.GetValues<InvestmentTransactionSort>();

    #region Observable Properties

    [ObservableProperty]
    private InvestmentTransactionItemViewModel? _selectedTransaction;

    [ObservableProperty]
    private InvestmentTransactionFilter _filter = InvestmentTransactionFilter.All;

    [ObservableProperty]
    private InvestmentTransactionSort _sort = InvestmentTransactionSort.DateDesc;

    [ObservableProperty]
    private AccountFilterItem? _selectedAccount;

    [ObservableProperty]
    private SecurityFilterItem? _selectedSecurity;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private DateTimeOffset? _startDate;

    [ObservableProperty]
    private DateTimeOffset? _endDate;

    [ObservableProperty]
    private int _transactionCount;

    [ObservableProperty]
    private decimal _totalBuys;

    [ObservableProperty]
    private decimal _totalSells;

    [ObservableProperty]
    private decimal _totalDividends;

    [ObservableProperty]
    private bool _isDialogOpen;

    [ObservableProperty]
    private InvestmentTransactionDialogViewModel? _transactionDialogViewModel;

    #endregion

    /// <summary>
    /// Computed, so bound views only see a change when ApplyFilterAndSort raises the notification
    /// for it explicitly.
    /// </summary>
    public bool HasTransactions => Transactions.Count > 0;
    /// <summary>
    /// Depends on IsLoading, and is re-raised from ApplyFilterAndSort and when a load ends.
    /// </summary>
    public bool ShowEmptyState => !HasTransactions && !IsLoading;

    /// <summary>
    /// Index 0 of each picker holds an entry with a null Id; LoadFilterOptionsAsync treats a count
    /// of one as not loaded yet, and ClearFilters selects that first entry to mean no restriction.
    /// </summary>
    public InvestmentTransactionsViewModel(IMediator mediator)
    {
        _mediator = mediator;

        // Add default filter items
        AccountFilters.Add(new AccountFilterItem(null, "All Accounts"));
        SecurityFilters.Add(new SecurityFilterItem(null, "All Securities"));
    }

    public void OnNavigatedTo(object? parameter)
    {
        // Not awaited; a failure surfaces through SetError inside the load rather than here.
        _ = LoadTransactionsAsync();
    }

    public void OnNavigatedFrom()
    {
    }

    [RelayCommand]
    private async Task LoadTransactionsAsync()
    {
        var version = ++_loadVersion;
        IsLoading = true;
        ClearError();

        // The query below reduces dates to DateOnly from each value's own clock time, ignoring the
        // offset, so 9 March 23:00 at +02:00 queries 9 March.
        try
        {
            // Build filter options
            await LoadFilterOptionsAsync();

            // Build query
            var query = new GetInvestmentTransactionsQuery
            {
                AccountId = SelectedAccount?.Id,
                SecurityId = SelectedSecurity?.Id,
                StartDate = StartDate.HasValue ? DateOnly.FromDateTime(StartDate.Value.DateTime) : null,
                EndDate = EndDate.HasValue ? DateOnly.FromDateTime(EndDate.Value.DateTime) : null
            };

            var transactions = await _mediator.Send(query);
            // For example, if a date change starts load 5 while load 4 is still waiting on its
            // query, load 4 sees 4 != 5 here and discards its result; the finally block then also
            // does nothing for it.
            if (version != _loadVersion) return;
            _allTransactions = transactions.ToList();

            ApplyFilterAndSort();
            CalculateSummary();
        }
        catch (Exception ex)
        {
            // Only the latest load reports an error, so a failed superseded load cannot overwrite
            // the state of a newer one.
            if (version == _loadVersion) SetError($"Failed to load transactions: {ex.Message}");
        }
        finally
        {
            // An older load finishing must not clear the loading indicator while a newer one is
            // still running; ShowEmptyState is raised again because it depends on IsLoading.
            if (version == _loadVersion)
            {
                IsLoading = false;
                OnPropertyChanged(nameof(ShowEmptyState));
            }
        }
    }

    /// <summary>
    /// Errors are swallowed so a failing lookup leaves only the placeholder entry and the
    /// transaction load still goes ahead; the next load retries because the count is still one.
    /// </summary>
    private async Task LoadFilterOptionsAsync()
    {
        // Load accounts (only investment accounts)
        if (AccountFilters.Count <= 1)
        {
            try
            {
                var accounts = await _mediator.Send(new GetAllAccountsQuery(IncludeArchived: false));
                // The DTO carries the account type as a string; it is parsed case-insensitively,
                // and accounts whose type fails to parse or is not an investment account are left
                // out.
                foreach (var account in accounts.Where(a =>
                    Enum.TryParse<RenlaRa.Domain.Accounts.AccountType>(a.AccountType, true, out var type) && type.IsInvestmentAccount()))
                {
                    AccountFilters.Add(new AccountFilterItem(account.Id, account.Name));
                }
            }
            catch { }
        }

        // Load securities
        if (SecurityFilters.Count <= 1)
        {
            try
            {
                // All securities are listed, each labelled as "Symbol - Name".
                var securities = await _mediator.Send(new RenlaRa.Application.Investments.Queries.GetAllSecurities.GetAllSecuritiesQuery());
                foreach (var security in securities)
                {
                    SecurityFilters.Add(new SecurityFilterItem(security.Id, $"{security.Symbol} - {security.Name}"));
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Dividends also match Distribution and Fees also match Interest; any filter value not listed,
    /// including All, keeps every cached transaction.
    /// </summary>
    private void ApplyFilterAndSort()
    {
        var filtered = _allTransactions.AsEnumerable();

        // Apply type filter
        filtered = Filter switch
        {
            InvestmentTransactionFilter.Buys => filtered.Where(t => t.Type == InvestmentTransactionType.Buy),
            InvestmentTransactionFilter.Sells => filtered.Where(t => t.Type == InvestmentTransactionType.Sell),
            InvestmentTransactionFilter.Dividends => filtered.Where(t => t.Type == InvestmentTransactionType.Dividend || t.Type == InvestmentTransactionType.Distribution),
            InvestmentTransactionFilter.Transfers => filtered.Where(t => t.Type == InvestmentTransactionType.Transfer),
            InvestmentTransactionFilter.Fees => filtered.Where(t => t.Type == InvestmentTransactionType.Fee || t.Type == InvestmentTransactionType.Interest),
            InvestmentTransactionFilter.Other => filtered.Where(t => t.Type == InvestmentTransactionType.Other),
            _ => filtered
        };

        // Apply search filter
        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            // Both sides are lowercased with the invariant culture, so "aapl" matches "AAPL"; a
            // transaction is kept if any of its four text fields contains the text, and null
            // fields never match.
            var searchLower = SearchText.ToLowerInvariant();
            filtered = filtered.Where(t =>
                (t.Symbol?.ToLowerInvariant().Contains(searchLower) ?? false) ||
                (t.SecurityName?.ToLowerInvariant().Contains(searchLower) ?? false) ||
                (t.Name?.ToLowerInvariant().Contains(searchLower) ?? false) ||
                (t.Memo?.ToLowerInvariant().Contains(searchLower) ?? false));
        }

        // Apply sort
        filtered = Sort switch
        {
            InvestmentTransactionSort.DateDesc => filtered.OrderByDescending(t => t.Date),
            InvestmentTransactionSort.DateAsc => filtered.OrderBy(t => t.Date),
            InvestmentTransactionSort.Symbol => filtered.OrderBy(t => t.Symbol ?? ""),
            InvestmentTransactionSort.Amount => filtered.OrderByDescending(t => Math.Abs(t.Amount)),
            InvestmentTransactionSort.Type => filtered.OrderBy(t => t.Type),
            _ => filtered.OrderByDescending(t => t.Date)
        };

        // Amount sorts by magnitude, so a -500 row comes before a 200 row; a missing symbol sorts
        // as an empty string, ahead of every symbol.
        var result = filtered.ToList();

        // Update collection
        Transactions.Clear();
        foreach (var transaction in result)
        {
            Transactions.Add(new InvestmentTransactionItemViewModel(transaction));
        }

        // Counts only the rows visible after type and search filtering, not the whole cache.
        TransactionCount = Transactions.Count;
        OnPropertyChanged(nameof(HasTransactions));
        OnPropertyChanged(nameof(ShowEmptyState));
    }

    /// <summary>
    /// Totals use the whole cache, so type and search filters leave them unchanged while account,
    /// security and date filters change them; absolute values are summed, so sells of -300 and -200
    /// give 500.
    /// </summary>
    private void CalculateSummary()
    {
        TotalBuys = _allTransactions
            .Where(t => t.Type == InvestmentTransactionType.Buy)
            .Sum(t => Math.Abs(t.Amount));

        TotalSells = _allTransactions
            .Where(t => t.Type == InvestmentTransactionType.Sell)
            .Sum(t => Math.Abs(t.Amount));

        TotalDividends = _allTransactions
            .Where(t => t.Type == InvestmentTransactionType.Dividend || t.Type == InvestmentTransactionType.Distribution)
            .Sum(t => Math.Abs(t.Amount));
    }

    /// <summary>
    /// The first picker entries are the null-Id placeholders, so this selects all accounts and
    /// securities; a property set to the value it already holds raises no change, so only filters
    /// that actually differ cause a reload or re-filter.
    /// </summary>
    [RelayCommand]
    private void ClearFilters()
    {
        SelectedAccount = AccountFilters.FirstOrDefault();
        SelectedSecurity = SecurityFilters.FirstOrDefault();
        StartDate = null;
        EndDate = null;
        SearchText = string.Empty;
        Filter = InvestmentTransactionFilter.All;
        Sort = InvestmentTransactionSort.DateDesc;
    }

    [RelayCommand]
    private void OpenAddTransaction()
    {
        // A new dialog with no existing transaction; saving closes it and reloads, cancelling just
        // closes it.
        TransactionDialogViewModel = new InvestmentTransactionDialogViewModel(_mediator)
        {
            OnSaved = OnTransactionSaved,
            OnCancelled = CloseDialog
        };
        IsDialogOpen = true;
    }

    [RelayCommand]
    private async Task OpenEditTransactionAsync(Guid transactionId)
    {
        IsLoading = true;
        try
        {
            // Callbacks are attached once the async factory returns, and the dialog opens only if
            // loading the transaction succeeded; otherwise the error is shown and the dialog state
            // is left as it was.
            TransactionDialogViewModel = await InvestmentTransactionDialogViewModel.CreateForEditAsync(_mediator, transactionId);
            TransactionDialogViewModel.OnSaved = OnTransactionSaved;
            TransactionDialogViewModel.OnCancelled = CloseDialog;
            IsDialogOpen = true;
        }
        catch (Exception ex)
        {
            SetError($"Failed to load transaction: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void CloseDialog()
    {
        IsDialogOpen = false;
        // Dropping the instance means the next open always builds a fresh dialog view model.
        TransactionDialogViewModel = null;
    }

    [RelayCommand]
    private async Task DeleteTransactionAsync(Guid transactionId)
    {
        // Nothing is deleted unless the user confirms.
        var confirmed = await ShowConfirmationAsync(
            "Delete Transaction",
            "Are you sure you want to delete this investment transaction?\n\nThis action cannot be undone.",
            "Delete");
        if (!confirmed) return;

        try
        {
            await _mediator.Send(new DeleteInvestmentTransactionCommand(transactionId));
            // The reload reports its own failures, so this catch mainly reports a failed delete
            // command.
            await LoadTransactionsAsync();
        }
        catch (Exception ex)
        {
            SetError($"Failed to delete transaction: {ex.Message}");
        }
    }

    private void OnTransactionSaved()
    {
        // The dialog closes before the reload starts; the reload is not awaited because this
        // callback is synchronous.
        CloseDialog();
        _ = LoadTransactionsAsync();
    }

    [RelayCommand]
    private void SetDateRange(string range)
    {
        var now = DateTimeOffset.Now;
        // An unrecognised range string leaves both dates unchanged; otherwise StartDate and
        // EndDate are set in turn, each starting a load, and only the second is applied.
        switch (range)
        {
            case "30":
                StartDate = now.AddDays(-30);
                EndDate = now;
                break;
            case "90":
                StartDate = now.AddDays(-90);
                EndDate = now;
                break;
            case "YTD":
                // Midnight on 1 January of the current year, in the current offset.
                StartDate = new DateTimeOffset(now.Year, 1, 1, 0, 0, 0, now.Offset);
                EndDate = now;
                break;
            case "1Y":
                StartDate = now.AddYears(-1);
                EndDate = now;
                break;
            case "All":
                StartDate = null;
                EndDate = null;
                break;
        }
    }

    /// <summary>
    /// Type and sort changes only re-filter the cache; the summary totals stay as they are.
    /// </summary>
    partial void OnFilterChanged(InvestmentTransactionFilter value) => ApplyFilterAndSort();
    partial void OnSortChanged(InvestmentTransactionSort value) => ApplyFilterAndSort();
    /// <summary>
    /// Account, security and date filters are applied by the query, so changing them reloads from
    /// the mediator. Type, search and sort only re-filter the cached list. ClearFilters can trigger
    /// up to four reloads, one per server-side property it changes; only the latest is applied.
    /// </summary>
    partial void OnSelectedAccountChanged(AccountFilterItem? value) => _ = LoadTransactionsAsync();
    partial void OnSelectedSecurityChanged(SecurityFilterItem? value) => _ = LoadTransactionsAsync();
    partial void OnSearchTextChanged(string value) => ApplyFilterAndSort();
    partial void OnStartDateChanged(DateTimeOffset? value) => _ = LoadTransactionsAsync();
    partial void OnEndDateChanged(DateTimeOffset? value) => _ = LoadTransactionsAsync();
}
