/*
 * A dialog lets the user pick one transaction to link to an invoice. InitializeAsync must run
 * first: it stores the invoice number and balance due, sets the date filter from the issue date up
 * to today, loads the account list and then fetches the first page. Each page load sends a search
 * query through MediatR, rebuilds Transactions and marks rows whose amount equals the balance due.
 * Selecting or cancelling sets Result and calls OnClose, so a caller can read Result once the
 * dialog closes.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Transactions.Queries.SearchTransactions;

namespace RenlaRa.Desktop.ViewModels.Invoices;

public partial class TransactionPickerDialogViewModel : ViewModelBase
{
    private readonly IMediator _mediator;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private Guid? _selectedAccountId;

    [ObservableProperty]
    private DateTime? _filterStartDate;

    [ObservableProperty]
    private DateTime? _filterEndDate;

    [ObservableProperty]
    private bool _showIncomeOnly = true;

    [ObservableProperty]
    private TransactionPickerItemViewModel? _selectedTransaction;

    [ObservableProperty]
    private int _currentPage = 1;

    [ObservableProperty]
    private int _totalPages = 1;

    [ObservableProperty]
    private int _totalCount;

    /// <summary>
    /// Plain property with no change notification, so InitializeAsync raises the change for
    /// FormattedBalanceDue itself after setting it.
    /// </summary>
    public decimal BalanceDue { get; private set; }
    public string FormattedBalanceDue => BalanceDue.ToString("C");
    public string InvoiceNumber { get; private set; } = string.Empty;

    public ObservableCollection<AccountFilterItem> Accounts { get; } = [];
    public ObservableCollection<TransactionPickerItemViewModel> Transactions { get; } = [];

    /// <summary>
    /// Derived from CurrentPage and TotalPages; LoadPageAsync raises both changes after every load
    /// so paging buttons refresh.
    /// </summary>
    public bool HasPreviousPage => CurrentPage > 1;
    public bool HasNextPage => CurrentPage < TotalPages;
    public bool CanSelect => SelectedTransaction != null;

    /// <summary>
    /// Null until SelectTransaction runs, and reset to null by Cancel.
    /// </summary>
    public SelectedTransactionInfo? Result { get; private set; }

    public Action? OnClose { get; set; }

    public TransactionPickerDialogViewModel(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>
    /// CanSelect is computed from SelectedTransaction, so bindings only see its new value through
    /// this notification.
    /// </summary>
    partial void OnSelectedTransactionChanged(TransactionPickerItemViewModel? value)
    {
        OnPropertyChanged(nameof(CanSelect));
    }

    public async Task InitializeAsync(string invoiceNumber, DateOnly issueDate, decimal balanceDue)
    {
        InvoiceNumber = invoiceNumber;
        BalanceDue = balanceDue;
        // Midnight of the issue date, for example issue date 2024-03-05 becomes 2024-03-05 00:00,
        // and LoadPageAsync turns it back into a DateOnly.
        FilterStartDate = issueDate.ToDateTime(TimeOnly.MinValue);
        FilterEndDate = DateTime.Today;
        OnPropertyChanged(nameof(FormattedBalanceDue));

        // Accounts must be filled before LoadPageAsync, because GetAccountName looks up each row's
        // account name in that collection.
        await LoadAccountsAsync();
        await LoadPageAsync();
    }

    private async Task LoadAccountsAsync()
    {
        try
        {
            var result = await _mediator.Send(new GetAllAccountsQuery(false, false));
            Accounts.Clear();
            // The entry with a null Id comes first so the filter can select no account.
            Accounts.Add(new AccountFilterItem(null, "All Accounts"));
            foreach (var account in result.Where(a => a.Status == "Active"))
            {
                Accounts.Add(new AccountFilterItem(account.Id, $"{account.Name} ({account.AccountType})"));
            }
        }
        catch
        {
            // Account filter is optional
        }
    }

    [RelayCommand]
    private async Task SearchAsync()
    {
        // Going back to page 1 keeps a new filter from asking for a page past its new total.
        CurrentPage = 1;
        await LoadPageAsync();
    }

    private async Task LoadPageAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            DateRange? dateRange = null;
            // The date range is applied only when both dates are set; clearing either one searches
            // without a date limit.
            if (FilterStartDate.HasValue && FilterEndDate.HasValue)
            {
                dateRange = DateRange.Custom(
                    DateOnly.FromDateTime(FilterStartDate.Value),
                    DateOnly.FromDateTime(FilterEndDate.Value));
            }

            // Passes the account filter, the date range, the search text (trimmed, or null when
            // blank), ShowIncomeOnly, the current page and a page size of 50.
            var query = new SearchTransactionsQuery(
                SelectedAccountId,
                dateRange,
                null,
                null,
                string.IsNullOrWhiteSpace(SearchText) ? null : SearchText.Trim(),
                null,
                null,
                null,
                null,
                true,
                null,
                false,
                false,
                ShowIncomeOnly,
                false,
                null,
                null,
                false,
                false,
                CurrentPage,
                50);

            var result = await _mediator.Send(query);

            Transactions.Clear();
            foreach (var item in result.Items)
            {
                var accountName = GetAccountName(item.AccountId);
                // The tolerance is strict: with a balance due of 125.00, an amount of 124.995
                // differs by 0.005 and matches, while 124.99 differs by exactly 0.01 and does not.
                var isAmountMatch = Math.Abs(item.Amount - BalanceDue) < 0.01m;
                Transactions.Add(new TransactionPickerItemViewModel(
                    item.Id,
                    item.Date,
                    item.PayeeDisplayName,
                    item.Amount,
                    accountName,
                    item.CategoryName,
                    isAmountMatch));
            }

            TotalCount = result.TotalCount;
            TotalPages = result.TotalPages;
            OnPropertyChanged(nameof(HasPreviousPage));
            OnPropertyChanged(nameof(HasNextPage));
        }
        catch (Exception ex)
        {
            SetError($"Failed to search transactions: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    private string GetAccountName(Guid accountId)
    {
        var account = Accounts.FirstOrDefault(a => a.Id == accountId);
        // Accounts holds only active accounts, so rows from other accounts also get the fallback
        // name.
        return account?.DisplayName ?? "Unknown Account";
    }

    [RelayCommand]
    private async Task PreviousPageAsync()
    {
        if (HasPreviousPage)
        {
            CurrentPage--;
            await LoadPageAsync();
        }
    }

    [RelayCommand]
    private async Task NextPageAsync()
    {
        if (HasNextPage)
        {
            CurrentPage++;
            await LoadPageAsync();
        }
    }

    [RelayCommand]
    private void SelectTransaction()
    {
        if (SelectedTransaction == null) return;

        Result = new SelectedTransactionInfo(
            SelectedTransaction.Id,
            SelectedTransaction.Payee,
            SelectedTransaction.AccountName,
            SelectedTransaction.Date,
            SelectedTransaction.Amount);
        // OnClose may be unset, in which case Result is still stored but nothing closes.
        OnClose?.Invoke();
    }

    [RelayCommand]
    private void Cancel()
    {
        Result = null;
        OnClose?.Invoke();
    }
}

public class TransactionPickerItemViewModel : ObservableObject
{
    public Guid Id { get; }
    public DateOnly Date { get; }
    public string FormattedDate => Date.ToString("MM/dd/yyyy");
    public string Payee { get; }
    public decimal Amount { get; }
    public string FormattedAmount => Amount.ToString("C");
    public string AccountName { get; }
    public string? CategoryName { get; }
    public bool IsAmountMatch { get; }
    public IReadOnlyList<decimal> SplitAmounts { get; }

    public TransactionPickerItemViewModel(
        Guid id,
        DateOnly date,
        string payee,
        decimal amount,
        string accountName,
        string? categoryName,
        bool isAmountMatch,
        IReadOnlyList<decimal>? splitAmounts = null)
    {
        Id = id;
        Date = date;
        Payee = payee;
        Amount = amount;
        AccountName = accountName;
        CategoryName = categoryName;
        IsAmountMatch = isAmountMatch;
        // A null argument becomes an empty list, so readers of SplitAmounts never meet null.
        SplitAmounts = splitAmounts ?? [];
    }
}

/// <summary>
/// A null Id means no account filter.
/// </summary>
public record AccountFilterItem(Guid? Id, string DisplayName);
