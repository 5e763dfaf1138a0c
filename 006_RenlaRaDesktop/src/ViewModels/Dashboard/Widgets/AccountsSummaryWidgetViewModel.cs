/*
 * Loads a dashboard widget's list of non-archived accounts and its asset and liability totals
 * through two MediatR queries, and offers commands to collapse the widget or navigate away.
 * LoadDataAsync sets the loading flag and clears any error. It then rebuilds Accounts from the
 * accounts query before fetching the totals separately. Any exception becomes the widget's error
 * message. Account type strings are mapped to icons when each item is built.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using MediatR;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Accounts.Queries.GetAccountBalanceSummary;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Dashboard.Widgets;

/// <summary>
/// ViewModel for the accounts summary dashboard widget
/// Displays compact account list with balances and totals
/// </summary>
public partial class AccountsSummaryWidgetViewModel : ViewModelBase
{
    private readonly IMediator _mediator;
    private readonly INavigationService _navigationService;

    [ObservableProperty] private bool _isExpanded = true;
    [ObservableProperty] private ObservableCollection<AccountItemViewModel> _accounts = new();
    [ObservableProperty] private decimal _totalAssets;
    [ObservableProperty] private decimal _totalLiabilities;

    public AccountsSummaryWidgetViewModel(IMediator mediator, INavigationService navigationService)
    {
        _mediator = mediator;
        _navigationService = navigationService;
    }

    public AccountsSummaryWidgetViewModel()
    {
        // The navigation service also stays null here, so LoadDataAsync returns at its null check
        // and the navigation commands do nothing because of their ?. calls.
        _mediator = null!; // For XAML design-time support
    }

    [RelayCommand]
    private void ToggleExpanded()
    {
        IsExpanded = !IsExpanded;
    }

    [RelayCommand]
    public async Task LoadDataAsync()
    {
        if (_mediator == null)
            return;

        IsLoading = true;
        ClearError();

        try
        {
            // Load all accounts
            var accounts = await _mediator.Send(new GetAllAccountsQuery());

            // Clearing first keeps repeated loads from duplicating items. If the summary query
            // throws after this, the list is already refreshed while the totals keep their
            // previous values.
            Accounts.Clear();
            // The match is exact and case-sensitive, so a status of "archived" would still be
            // listed.
            foreach (var account in accounts.Where(a => a.Status != "Archived"))
            {
                Accounts.Add(new AccountItemViewModel
                {
                    Id = account.Id,
                    Name = account.Name,
                    Balance = account.CurrentBalance,
                    Icon = GetIconForAccountType(account.AccountType),
                    AccountType = account.AccountType
                });
            }

            // Load balance summary
            var balanceSummary = await _mediator.Send(new GetAccountBalanceSummaryQuery());
            // The totals come from the summary query rather than from the filtered list above.
            TotalAssets = balanceSummary.TotalAssets;
            TotalLiabilities = balanceSummary.TotalLiabilities;
        }
        catch (Exception ex)
        {
            SetError(ex.Message);
        }
        finally
        {
            // Runs on success and failure alike, so the loading flag never stays set after an
            // error.
            IsLoading = false;
        }
    }

    private static Symbol GetIconForAccountType(string accountType)
    {
        // Matching is exact and case-sensitive. For example, "CreditCard" and "LineOfCredit" both
        // give Payment, while any unlisted string, such as "checking", falls back to Wallet.
        return accountType switch
        {
            "Checking" => Symbol.BuildingBank,
            "Savings" or "MoneyMarket" => Symbol.Savings,
            "CreditCard" => Symbol.Payment,
            "Cash" => Symbol.Money,
            "RothIRA" or "Plan529" or "Account401k" or "Account403b" or "Brokerage"
                or "TraditionalIRA" or "HSA" or "RSU" or "CryptoWallet" => Symbol.ChartPerson,
            "Mortgage" or "RealEstate" => Symbol.Home,
            "LineOfCredit" => Symbol.Payment,
            "AutoLoan" or "StudentLoan" or "PersonalLoan" or "HELOC" => Symbol.DocumentText,
            _ => Symbol.Wallet
        };
    }

    [RelayCommand]
    private void NavigateToAccount(AccountItemViewModel account)
    {
        // The selected account is not used, so every item leads to the same "Banking" route.
        _navigationService?.NavigateTo("Banking");
    }

    [RelayCommand]
    private void ViewAllAccounts()
    {
        _navigationService?.NavigateTo("Accounts");
    }
}

/// <summary>
/// ViewModel for a single account item in the summary
/// </summary>
public partial class AccountItemViewModel : ObservableObject
{
    [ObservableProperty] private Guid _id;
    [ObservableProperty] private string _name = string.Empty;
    [ObservableProperty] private decimal _balance;
    [ObservableProperty] private Symbol _icon;
    [ObservableProperty] private string _accountType = string.Empty;
}
