/*
 * Loads a dashboard summary of transactions with no category. LoadAsync sends one MediatR query
 * and stores a count and a summed amount in observable properties. The read-only HasUncategorized
 * and TotalAmountDisplay follow those properties through the generated change hooks at the end of
 * the class. The review command works only when a navigation service was supplied.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Transactions.Queries.GetUncategorizedTransactions;
using RenlaRa.Desktop.Services;
using MediatR;
using RenlaRa.Desktop.ViewModels.Transactions;

namespace RenlaRa.Desktop.ViewModels.Dashboard.Widgets;

/// <summary>
/// ViewModel for the Uncategorized Transactions widget showing count
/// of transactions without category assignments.
/// </summary>
public partial class UncategorizedTransactionsWidgetViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly INavigationService? _navigationService;

    [ObservableProperty]
    private bool _isExpanded = true;

    [ObservableProperty]
    private int _uncategorizedCount;

    [ObservableProperty]
    private decimal _totalAmount;

    public bool HasUncategorized => UncategorizedCount > 0;

    public string TotalAmountDisplay => $"{TotalAmount:C}";

    public UncategorizedTransactionsWidgetViewModel(IMediator mediator, INavigationService? navigationService = null)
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
    public async Task LoadAsync()
    {
        IsLoading = true;
        ClearError();

        try
        {
            // AccountId null applies no account filter; only the first page of up to 1000 items
            // comes back.
            var query = new GetUncategorizedTransactionsQuery(AccountId: null, Page: 1, PageSize: 1000);
            var result = await _mediator.Send(query);

            // The count comes from the result's TotalCount, but the amount below sums only the
            // items on the returned page.
            UncategorizedCount = result.TotalCount;
            // Math.Abs adds every amount as a positive value, so amounts of -40 and 25 give 65.
            TotalAmount = result.Items.Sum(t => Math.Abs(t.Amount));

            OnPropertyChanged(nameof(HasUncategorized));
            OnPropertyChanged(nameof(TotalAmountDisplay));
        }
        catch (Exception ex)
        {
            // Any failure is shown through the base class's error text; the previous count and
            // amount are kept.
            SetError($"Failed to load uncategorized transactions: {ex.Message}");
        }
        finally
        {
            IsLoading = false;
        }
    }

    [RelayCommand]
    private void ReviewUncategorized()
    {
        // Does nothing when no navigation service was injected; "uncategorized" is passed to the
        // transaction list as its parameter.
        _navigationService?.NavigateTo<TransactionListViewModel>("uncategorized");
    }

    /// <summary>
    /// The toolkit calls this hook only when the value actually changes, so setting the same count
    /// raises nothing.
    /// </summary>
    partial void OnUncategorizedCountChanged(int value)
    {
        OnPropertyChanged(nameof(HasUncategorized));
    }

    partial void OnTotalAmountChanged(decimal value)
    {
        OnPropertyChanged(nameof(TotalAmountDisplay));
    }
}
