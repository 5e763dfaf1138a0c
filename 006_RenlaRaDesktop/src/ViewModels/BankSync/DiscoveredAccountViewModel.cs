/*
 * Wraps one discovered bank account for the linking UI. The constructor copies its fields into
 * read-only properties and builds an editable default Name. Choosing an existing account sets
 * LinkOption to either linking or creating new. Toggling EnableSync raises EnableSyncChanged so
 * listeners can react.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Banking.Services;

namespace RenlaRa.Desktop.ViewModels.BankSync;

/// <summary>
/// ViewModel for a discovered bank account
/// </summary>
public partial class DiscoveredAccountViewModel : ObservableObject
{
    public string ExternalId { get; }
    public string OriginalName { get; }
    public string InstitutionName { get; }
    public string AccountType { get; }
    public string MaskedNumber { get; }
    public decimal Balance { get; }
    public string Currency { get; }

    /// <summary>
    /// Substring match ignoring case, so both "Credit Card" and "credit" count.
    /// </summary>
    public bool IsCreditCard => AccountType.Contains("Credit", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Matched on the lowercased type; any type not listed, such as "brokerage", gets "Wallet".
    /// </summary>
    public string AccountIcon => AccountType.ToLowerInvariant() switch
    {
        "checking" => "Building",
        "savings" => "Savings",
        "credit card" => "CreditCardPerson",
        "depository" => "Building",
        "credit" => "CreditCardPerson",
        "investment" => "ChartLine",
        "loan" => "Money",
        _ => "Wallet"
    };

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private AccountLinkOption _linkOption;

    [ObservableProperty]
    private ExistingAccountOption? _selectedExistingAccount;

    [ObservableProperty]
    private bool _enableSync = true;

    public event EventHandler? EnableSyncChanged;

    public DiscoveredAccountViewModel(DiscoveredBankAccount account)
    {
        ExternalId = account.ExternalId;
        OriginalName = account.Name;
        InstitutionName = account.InstitutionName;
        AccountType = account.AccountType;
        MaskedNumber = account.MaskedNumber;
        Balance = account.Balance;
        Currency = account.Currency;
        // For example institution "First Bank" and account "Checking" give "First Bank -
        // Checking".
        Name = $"{account.InstitutionName} - {account.Name}";
    }

    partial void OnSelectedExistingAccountChanged(ExistingAccountOption? value)
    {
        // An option with a non-null Id means linking to that account. A null selection, or an
        // option whose Id is null, means creating a new account.
        LinkOption = value is { Id: not null }
            ? AccountLinkOption.LinkToExisting
            : AccountLinkOption.CreateNew;
    }

    partial void OnEnableSyncChanged(bool value)
    {
        // The generated setter calls this only when the value actually changes, so setting the
        // same value raises no event.
        EnableSyncChanged?.Invoke(this, EventArgs.Empty);
    }
}
