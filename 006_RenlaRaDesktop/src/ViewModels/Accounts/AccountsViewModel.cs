/*
 * Holds view models for an accounts screen: an account-type choice with display text, an editable
 * loan-rate-period row, and a group of account rows with a running balance total. The group's add,
 * remove and clear methods change the collection and then raise change notices for HasAccounts and
 * AccountCount. Those two are computed from the collection and raise no notices by themselves.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Accounts;

public class AccountTypeOption
{
    public AccountType Type { get; }
    public string DisplayName { get; }
    public string Description { get; }

    public AccountTypeOption(AccountType type, string displayName, string description)
    {
        Type = type;
        DisplayName = displayName;
        Description = description;
    }

    /// <summary>
    /// Returning DisplayName lets controls that show items as plain text list the readable name.
    /// </summary>
    public override string ToString() => DisplayName;
}

/// <summary>
/// Mutable row model for the loan-rate-period editor.
/// </summary>
public partial class LoanRatePeriodRowViewModel : ObservableObject
{
    /// <summary>
    /// ObservableProperty generates the public properties from these fields, and they raise change
    /// notices when set.
    /// </summary>
    [ObservableProperty] private DateTime? _effectiveDate;
    [ObservableProperty] private decimal _interestRate;
    [ObservableProperty] private decimal _monthlyEscrow;
    [ObservableProperty] private int? _termMonths;
    [ObservableProperty] private decimal? _balance;
}

public partial class AccountGroupViewModel : ViewModelBase
{
    public AccountGroupType GroupType { get; }
    /// <summary>
    /// Falls back to the group type's display name when no name was given through init.
    /// </summary>
    public string DisplayName { get => _displayName ?? GroupType.GetGroupDisplayName(); init => _displayName = value; }
    private readonly string? _displayName;
    public ObservableCollection<AccountRowViewModel> Accounts { get; } = new();

    [ObservableProperty] private bool _isExpanded = true;
    [ObservableProperty] private decimal _totalBalance;

    public bool HasAccounts => Accounts.Count > 0;
    public int AccountCount => Accounts.Count;

    public AccountGroupViewModel() { }

    public AccountGroupViewModel(AccountGroupType groupType)
    {
        GroupType = groupType;
    }

    public void RecalculateTotalBalance()
    {
        // Re-sums every row, so an edited row balance shows in the total only after this runs
        // again.
        TotalBalance = Accounts.Sum(a => a.Balance);
    }

    public void AddAccount(AccountRowViewModel account)
    {
        Accounts.Add(account);
        OnPropertyChanged(nameof(HasAccounts));
        OnPropertyChanged(nameof(AccountCount));
        RecalculateTotalBalance();
    }

    public void RemoveAccount(AccountRowViewModel account)
    {
        // Removing a row that is not in the group leaves the collection as it was, but the notices
        // and the total still refresh.
        Accounts.Remove(account);
        OnPropertyChanged(nameof(HasAccounts));
        OnPropertyChanged(nameof(AccountCount));
        RecalculateTotalBalance();
    }

    public void Clear()
    {
        Accounts.Clear();
        // Setting zero directly gives the same result as summing an empty collection.
        TotalBalance = 0;
        OnPropertyChanged(nameof(HasAccounts));
        OnPropertyChanged(nameof(AccountCount));
    }
}
