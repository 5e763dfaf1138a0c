/*
 * Backs a dialog that finds transactions on other accounts and links them to one loan account as
 * payments. The constructor starts loading non-archived accounts in the background. SearchAsync
 * sends a search query, then filters the returned items locally by account, absolute amount and
 * payee or memo text, wrapping each kept item in a selectable row whose selection changes refresh
 * the count and flag properties. LinkAsync walks the selected rows, creating a negative mirror
 * transaction on the loan account and confirming a transfer match between the pair, and deletes
 * the mirror when confirmation fails. OnLinked fires only when every selected row linked, and
 * OnCancel is raised only by Cancel.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Banking.Commands;
using RenlaRa.Application.Transactions.Commands.CreateTransaction;
using RenlaRa.Application.Transactions.Commands.DeleteTransaction;
using RenlaRa.Application.Transactions.Queries.SearchTransactions;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Transactions;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Desktop.ViewModels.Loans;

/// <summary>ViewModel for the Link Existing Payment dialog.</summary>
public partial class LinkExistingPaymentViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly ILogger<LinkExistingPaymentViewModel>? _logger;
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    /// <summary>
    /// Target of every mirror transaction; items already on this account are dropped from search
    /// results.
    /// </summary>
    private readonly Guid _loanAccountId;

    [ObservableProperty] private EditorAccountItem? _selectedAccount;
    [ObservableProperty] private string? _searchText;
    [ObservableProperty] private decimal? _searchAmount;
    [ObservableProperty] private bool _allSelected;
    [ObservableProperty] private bool _isSearching;
    [ObservableProperty] private bool _isLinking;
    [ObservableProperty] private string? _statusMessage;
    /// <summary>
    /// Set on the first search and never reset, so HasNoResults stays false until the user has
    /// searched once.
    /// </summary>
    private bool _hasSearched;

    /// <summary>
    /// These are computed on each read and are not observable fields, so their change notifications
    /// are raised by hand in SearchAsync and RaiseSelectionChanged.
    /// </summary>
    public int SelectedCount => SearchResults.Count(r => r.IsSelected);
    public bool HasSelectedResults => SelectedCount > 0;
    public bool HasResults => SearchResults.Count > 0;
    public bool HasNoResults => !IsSearching && !HasResults && _hasSearched;

    public ObservableCollection<EditorAccountItem> Accounts { get; } = [];
    public ObservableCollection<TransactionSearchResultViewModel> SearchResults { get; } = [];

    public Action? OnLinked { get; set; }
    public Action? OnCancel { get; set; }

    public LinkExistingPaymentViewModel(
        IMediator mediator,
        Guid loanAccountId,
        ILogger<LinkExistingPaymentViewModel>? logger = null,
        ICacheInvalidationService? cacheInvalidationService = null)
    {
        _mediator = mediator;
        _loanAccountId = loanAccountId;
        _logger = logger;
        _cacheInvalidationService = cacheInvalidationService;
        // Not awaited, so Accounts may still be empty during an early search; LoadAccountsAsync
        // catches its own exceptions.
        _ = LoadAccountsAsync();
    }

    [RelayCommand]
    private async Task SearchAsync()
    {
        // The old results and selection are cleared before the query so the dialog shows an empty,
        // busy state while it waits.
        IsSearching = true;
        StatusMessage = null;
        SearchResults.Clear();
        AllSelected = false;
        _hasSearched = true;
        OnPropertyChanged(nameof(HasResults));
        OnPropertyChanged(nameof(HasNoResults));
        RaiseSelectionChanged();

        try
        {
            // Loan payments are negative; amount is absolute value
            decimal? searchAmountExact = null;
            decimal? searchAmountMax = null;
            // A zero or negative SearchAmount means no amount filter. For 250, the query gets -250
            // and 250 in its third and fourth arguments.
            if (SearchAmount.HasValue && SearchAmount.Value > 0)
            {
                var absAmount = Math.Abs(SearchAmount.Value);
                searchAmountExact = -absAmount;
                searchAmountMax = absAmount;
            }

            // The arguments are positional, so their order must match the query constructor
            // exactly.
            var query = new SearchTransactionsQuery(
                SelectedAccount?.Id,
                null,
                searchAmountExact,
                searchAmountMax,
                null,
                null,
                null,
                null,
                null,
                true,
                null,
                false,
                false,
                false,
                false,
                null,
                null,
                false,
                false,
                1,
                10000);

            var result = await _mediator.Send(query);

            if (result?.Items != null)
            {
                // Used only to show account names on rows; an item whose account is missing here
                // gets a null name.
                var accountNames = Accounts.ToDictionary(a => a.Id, a => a.Name);
                var searchTerm = SearchText?.Trim();
                var hasSearchTerm = !string.IsNullOrWhiteSpace(searchTerm);

                foreach (var item in result.Items)
                {
                    // Exclude transactions from the loan account itself
                    if (item.AccountId == _loanAccountId) continue;

                    // Filter by amount — include exact match or if amount was 0 / not set, include all
                    if (SearchAmount.HasValue && SearchAmount.Value > 0)
                    {
                        // Compares the absolute value, so with SearchAmount 250, items of -250 and
                        // 250 are kept and -250.01 is dropped.
                        if (Math.Abs(item.Amount) != SearchAmount.Value) continue;
                    }

                    // Filter by text search
                    if (hasSearchTerm)
                    {
                        // The null-forgiving operator holds because hasSearchTerm is checked
                        // first; a null payee or memo counts as no match.
                        var payeeMatch = item.PayeeDisplayName?.Contains(searchTerm!, StringComparison.OrdinalIgnoreCase) ?? false;
                        var memoMatch = item.Memo?.Contains(searchTerm!, StringComparison.OrdinalIgnoreCase) ?? false;
                        if (!payeeMatch && !memoMatch) continue;
                    }

                    accountNames.TryGetValue(item.AccountId, out var acctName);
                    var vm = new TransactionSearchResultViewModel
                    {
                        Id = item.Id,
                        Date = item.Date,
                        PayeeName = item.PayeeDisplayName,
                        Amount = item.Amount,
                        Memo = item.Memo,
                        AccountName = acctName,
                        AccountId = item.AccountId,
                        Status = item.Status
                    };
                    // Keeps SelectedCount, HasSelectedResults and AllSelected in step when a row's
                    // checkbox is toggled in the list.
                    vm.PropertyChanged += (_, e) =>
                    {
                        if (e.PropertyName == nameof(TransactionSearchResultViewModel.IsSelected))
                            RaiseSelectionChanged();
                    };
                    SearchResults.Add(vm);
                }
            }

            // Set only when the search completed; the catch sets its own message instead.
            StatusMessage = SearchResults.Count == 0 ? "No matching transactions found." : null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[LinkPayment] Search failed");
            StatusMessage = $"Search failed: {ex.Message}";
        }
        finally
        {
            // Runs on failure too, so the busy flag is cleared and the empty-state flags are
            // re-evaluated after the results are filled.
            IsSearching = false;
            OnPropertyChanged(nameof(HasResults));
            OnPropertyChanged(nameof(HasNoResults));
        }
    }

    [RelayCommand]
    private async Task LinkAsync()
    {
        // Snapshotted into a list because rows are deselected inside the loop below.
        var selected = SearchResults.Where(r => r.IsSelected).ToList();
        if (selected.Count == 0) return;

        IsLinking = true;
        StatusMessage = null;

        try
        {
            var linked = 0;
            var total = selected.Count;
            var failed = 0;

            foreach (var item in selected)
            {
                // Counts attempts, not successes: the second of three rows shows "Linking 2 of
                // 3...".
                StatusMessage = $"Linking {++linked} of {total}...";

                // Step 1: Create a mirror negative transaction on the loan account
                var createCmd = new CreateTransactionCommand(new RenlaRa.Application.Transactions.DTOs.CreateTransactionRequest
                {
                    AccountId = _loanAccountId,
                    Date = item.Date,
                    Amount = -Math.Abs(item.Amount), // negative for loan accounts
                    Payee = item.PayeeName,
                    Memo = $"Linked from {item.AccountName ?? "another account"}",
                    AutoCategorize = false
                });
                // The loan transaction is created before the match is confirmed. If the confirm
                // call fails, it is deleted again, and the loop keeps going.
                var loanTxnId = await _mediator.Send(createCmd);

                // Step 2: Confirm the transfer match (marks both as linked, no new transfer transaction)
                var confirmResult = await _mediator.Send(new ConfirmTransferMatchCommand(
                    TransferLinkId: null,
                    OutgoingTransactionId: item.Id,
                    IncomingTransactionId: loanTxnId));

                // A failed match is logged, its loan transaction removed, counted as failed and left selected.
                if (!confirmResult.Success)
                {
                    // The mirror is deleted only after this warning; if the delete throws, the
                    // catch below ends the whole run.
                    _logger?.LogWarning("[LinkPayment] Transfer link failed for {Id}: {Error}", item.Id, confirmResult.ErrorMessage);
                    await _mediator.Send(new DeleteTransactionCommand(loanTxnId));
                    failed++;
                    continue;
                }

                // Update the search result to reflect the link
                item.IsSelected = false;

                _logger?.LogInformation("[LinkPayment] Linked transaction {SourceId} to loan account {LoanId} as {LoanTxnId}",
                    item.Id, _loanAccountId, loanTxnId);
            }

            // With 3 selected and 1 failed the message reads "Linked 2 of 3 payments; 1 failed to
            // link."
            StatusMessage = failed == 0
                ? $"Linked {total} payment{(total == 1 ? "" : "s")} successfully."
                : $"Linked {total - failed} of {total} payments; {failed} failed to link.";
            // Runs after partial failures too, but not when an exception reaches the catch, which
            // also skips any remaining rows.
            _cacheInvalidationService?.InvalidateTransactions("LoanPaymentLinked");
            // On partial failure the dialog stays open, with the failed rows still selected.
            if (failed == 0)
                OnLinked?.Invoke();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[LinkPayment] Failed to link transactions");
            StatusMessage = $"Failed to link payments: {ex.Message}";
        }
        finally
        {
            IsLinking = false;
        }
    }

    [RelayCommand]
    private void ToggleSelectAll()
    {
        // If every row is already selected this clears them all; otherwise it selects them all. An
        // empty list gives false.
        var newVal = !SearchResults.All(r => r.IsSelected);
        foreach (var item in SearchResults)
            item.IsSelected = newVal;
        // Each IsSelected change already updates AllSelected through RaiseSelectionChanged; this
        // assignment also covers the empty list.
        AllSelected = newVal;
    }

    [RelayCommand]
    private void Cancel()
    {
        OnCancel?.Invoke();
    }

    private void RaiseSelectionChanged()
    {
        OnPropertyChanged(nameof(SelectedCount));
        OnPropertyChanged(nameof(HasSelectedResults));
        // The count check is needed because All() returns true for an empty list.
        AllSelected = SearchResults.Count > 0 && SearchResults.All(r => r.IsSelected);
    }

    private async Task LoadAccountsAsync()
    {
        try
        {
            var accounts = await _mediator.Send(new GetAllAccountsQuery(false, false));
            // Compares the status to the exact string "Archived"; any other value is listed.
            foreach (var a in accounts.Where(a => a.Status != "Archived"))
                Accounts.Add(new EditorAccountItem(a.Id, a.Name));
        }
        catch (Exception ex)
        {
            // On failure, Accounts stays empty: searches still run, but rows show no account names
            // and linked memos say "another account".
            _logger?.LogWarning(ex, "[LinkPayment] Failed to load accounts");
        }
    }
}
