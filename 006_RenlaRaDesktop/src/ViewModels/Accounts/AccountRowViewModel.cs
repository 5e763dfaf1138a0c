/*
 * Wraps one account for a list row. Either constructor copies an account summary or a full account
 * DTO into observable properties, and LoadLoanDetails later fills blanks and loan fields from a
 * full DTO. Derived properties (bank link, difference, category, display strings) are recomputed
 * on each read, and the generated change notifications re-announce the dependent ones when a
 * source changes. Two type values coexist: Type, parsed from the DTO's type string, drives loan
 * checks and type text, while the init-only ledger AccountType and Category drive grouping. Row
 * actions are commands that pass this row to callbacks the owner assigns.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Desktop.Services;
using AppServices = RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Accounts;

public partial class AccountRowViewModel : ViewModelBase
{
    public Guid Id { get; init; }

    /// <summary>
    /// Alias of Id with the same storage, so an initializer may set either name and both read back
    /// the same value.
    /// </summary>
    public Guid AccountId { get => Id; init => Id = value; }

    /// <summary>
    /// A bank balance alone marks the row as bank-linked even when HasBankConnection is false.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasBankLink))]
    [NotifyPropertyChangedFor(nameof(HasDifference))]
    private decimal? _bankBalance;

    [ObservableProperty]
    private decimal? _reconciledBalance;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasDifference))]
    private decimal? _difference;

    /// <summary>
    /// Either source is enough: a row with HasBankConnection true but no BankBalance still counts
    /// as linked.
    /// </summary>
    public bool HasBankLink => BankBalance.HasValue || HasBankConnection;

    /// <summary>
    /// A difference of exactly zero is treated like no difference, so a balanced row shows nothing.
    /// </summary>
    public bool HasDifference => Difference.HasValue && Difference.Value != 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DaysSinceReconciledDisplay))]
    [NotifyPropertyChangedFor(nameof(HasBeenReconciled))]
    private int? _daysSinceReconciled;

    public bool HasBeenReconciled => DaysSinceReconciled.HasValue;

    /// <summary>
    /// Traced: null gives "Never", 0 gives "Today", 1 gives "1 day ago", and 5 falls to the last
    /// arm as "5 days ago".
    /// </summary>
    public string DaysSinceReconciledDisplay => DaysSinceReconciled switch
    {
        null => "Never",
        0 => "Today",
        1 => "1 day ago",
        var days => $"{days} days ago"
    };

    /// <summary>
    /// True when full account details (institution, account number, sync date) have been loaded.
    /// </summary>
    public bool FullDetailsLoaded { get; private set; }

    /// <summary>
    /// Parsed from the DTO's type string in the constructors; unlike the ledger AccountType below,
    /// this one decides IsLoanAccount and the default AccountTypeDisplay.
    /// </summary>
    [ObservableProperty]
    private AppServices.AccountType _type;

    /// <summary>
    /// Ledger type and category of the row, with the chip colour of its category.
    /// </summary>
    public RenlaRa.Domain.Enums.AccountType? AccountType { get; init; }

    /// <summary>
    /// Only set through an object initializer; neither constructor fills it, so DTO-built rows
    /// reach ComputedCategory with a null category.
    /// </summary>
    public string? Category { get; init; }

    public string? CategoryColor { get; init; }

    /// <summary>
    /// Canonical category the row groups under. A bank link turns Banking (or no category on an
    /// asset) into Checking and Saving into Savings; an EconomicOutlay type wins over its category;
    /// any other category stands as it is, and without one the ledger type decides.
    /// </summary>
    public string ComputedCategory => (HasBankLink, Category, AccountType) switch
    {
        (_, _, RenlaRa.Domain.Enums.AccountType.EconomicOutlay) => "EconomicOutlay",
        (true, "Banking", _) or (true, null, RenlaRa.Domain.Enums.AccountType.Asset) => "Checking",
        (true, "Saving", _) => "Savings",
        (_, { } category, _) => category,
        (_, null, RenlaRa.Domain.Enums.AccountType.Liability) => "Vendor",
        (_, null, RenlaRa.Domain.Enums.AccountType.Payroll) => "Payroll",
        (_, null, RenlaRa.Domain.Enums.AccountType.RetainedEarnings
            or RenlaRa.Domain.Enums.AccountType.Owners_Equity
            or RenlaRa.Domain.Enums.AccountType.OpeningBalances) => "Equity",
        (_, null, RenlaRa.Domain.Enums.AccountType.Asset) => "Asset",
        _ => "Uncategorized"
    };

    /// <summary>
    /// Computed on each read like ComputedCategory, so setting HasBankConnection or BankBalance
    /// afterwards changes the key without a change notice for it.
    /// </summary>
    public string GroupKey => ComputedCategory;

    /// <summary>
    /// Raised to true only at the end of a successful loan parse in LoadLoanDetails, after every
    /// loan field is written.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasLoanDetails))]
    private bool _loanDetailsLoaded;

    [ObservableProperty]
    private decimal? _loanInterestRate;

    [ObservableProperty]
    private decimal? _loanPaymentAmount;

    [ObservableProperty]
    private int? _loanTermMonths;

    [ObservableProperty]
    private decimal? _loanOriginalAmount;

    [ObservableProperty]
    private string? _loanLenderName;

    [ObservableProperty]
    private string? _loanNextPaymentDisplay;

    [ObservableProperty]
    private string? _loanMaturityDisplay;

    [ObservableProperty]
    private string? _loanInterestType;

    [ObservableProperty]
    private string? _loanPaymentFrequency;

    /// <summary>
    /// Exactly five loan types count here; LineOfCredit and CreditCard do not, so LoadLoanDetails
    /// skips their type data.
    /// </summary>
    public bool IsLoanAccount => Type is AppServices.AccountType.Mortgage
        or AppServices.AccountType.AutoLoan
        or AppServices.AccountType.StudentLoan
        or AppServices.AccountType.PersonalLoan
        or AppServices.AccountType.HELOC;

    /// <summary>
    /// Both conditions must hold; a loaded flag on a row whose Type is not a loan still reports
    /// false.
    /// </summary>
    public bool HasLoanDetails => IsLoanAccount && LoanDetailsLoaded;

    /// <summary>
    /// Set once, so the icon is fixed from the type string at construction and does not follow
    /// later Type changes.
    /// </summary>
    public Symbol Icon { get; init; }

    [ObservableProperty]
    private decimal _balance;

    [ObservableProperty]
    private string? _institution;

    [ObservableProperty]
    private string? _accountNumber;

    [ObservableProperty]
    private DateTime? _lastSynced;

    /// <summary>
    /// LastSynced carries no such attribute, so a change to it alone does not refresh
    /// LastSyncedDisplay; LoadLoanDetails raises that notice by hand.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LastSyncedDisplay))]
    private DateTime? _lastTransactionDate;

    [ObservableProperty]
    private bool _isBusiness;

    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private bool _isHidden;

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private bool _hasCredentials;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasBankLink))]
    private bool _hasBankConnection;

    [ObservableProperty]
    private int _transactionCount;

    /// <summary>
    /// A value given at init wins for good; otherwise the text is taken from Type each time it is
    /// read.
    /// </summary>
    public string AccountTypeDisplay { get => _accountTypeDisplay ?? Type.GetDisplayName(); init => _accountTypeDisplay = value; }
    private readonly string? _accountTypeDisplay;

    /// <summary>
    /// Display text for last activity date.
    /// For connected accounts: relative sync time or "Never synced"
    /// For non-tracked accounts: "Thru MMM d, yyyy" (as-of date from last transaction) or "No transactions"
    /// </summary>
    public string LastSyncedDisplay
    {
        // A value set here replaces all the logic below, and later changes to the sync or
        // transaction dates no longer alter the text.
        init => _lastSyncedDisplay = value;
        get
        {
            if (_lastSyncedDisplay != null) return _lastSyncedDisplay;
            if (HasBankConnection)
            {
                // A connected account that has never synced shows "Never synced" rather than a
                // transaction date.
                return LastSynced.HasValue ? FormatRelativeDate(LastSynced.Value) : "Never synced";
            }
            else
            {
                // Non-tracked: show "Thru" date without relative formatting
                return LastTransactionDate.HasValue
                    ? $"Thru {LastTransactionDate.Value:MMM d, yyyy}"
                    : "No transactions";
            }
        }
    }

    private readonly string? _lastSyncedDisplay;

    /// <summary>
    /// Uses local time and truncates each unit, so 90 seconds reads "1 minute ago", 59.9 minutes
    /// "59 minutes ago" and 36 hours "1 day ago". A date in the future gives a negative span, which
    /// is below one minute and reads "Just now". From seven days on it switches to an absolute
    /// month-day-year date.
    /// </summary>
    private static string FormatRelativeDate(DateTime date)
    {
        var now = DateTime.Now;
        var diff = now - date;

        if (diff.TotalMinutes < 1) return "Just now";
        if (diff.TotalMinutes < 60)
        {
            var mins = (int)diff.TotalMinutes;
            return $"{mins} minute{(mins == 1 ? "" : "s")} ago";
        }
        if (diff.TotalHours < 24)
        {
            var hours = (int)diff.TotalHours;
            return $"{hours} hour{(hours == 1 ? "" : "s")} ago";
        }
        if (diff.TotalDays < 7)
        {
            var days = (int)diff.TotalDays;
            return $"{days} day{(days == 1 ? "" : "s")} ago";
        }

        return date.ToString("MMM d, yyyy");
    }

    /// <summary>
    /// Prepends four asterisks to the already masked number, so "1234" becomes "****1234"; a null
    /// or empty number gives an empty string.
    /// </summary>
    public string AccountNumberDisplay => string.IsNullOrEmpty(AccountNumber) ? "" : $"****{AccountNumber}";

    /// <summary>
    /// Assigned by the owning view model; when a callback is null its command does nothing.
    /// </summary>
    public Action<AccountRowViewModel>? OnSelect { get; set; }
    public Action<AccountRowViewModel>? OnEditRequested { get; set; }
    public Action<AccountRowViewModel>? OnDeleteRequested { get; set; }
    public Action<AccountRowViewModel>? OnHideToggleRequested { get; set; }

    public AccountRowViewModel() { }

    /// <summary>
    /// Only this DTO supplies bank, reconciliation and connection data, so HasBankLink and
    /// HasDifference can be true only for rows built here or set later.
    /// </summary>
    public AccountRowViewModel(AccountSummaryDto dto)
    {
        Id = dto.Id;
        Name = dto.Name;
        Type = ParseAccountType(dto.AccountType);
        Balance = dto.CurrentBalance;
        BankBalance = dto.BankBalance;
        ReconciledBalance = dto.ReconciledBalance;
        Difference = dto.Difference;
        Institution = dto.InstitutionName;
        AccountNumber = dto.AccountNumberMasked;
        LastSynced = dto.LastSyncDate;
        // Any other usage value, null included, leaves the row personal.
        IsBusiness = dto.UsageType is "Business" or "Both";
        // A "Closed" account is a hidden one (Hide / Show closes and reopens it).
        IsHidden = dto.Status == "Closed";
        HasCredentials = dto.HasCredentials;
        HasBankConnection = dto.HasBankConnection;
        // Uses the raw string, not the parsed Type, so an unknown string still gets the fallback
        // icon.
        Icon = GetIconForAccountType(dto.AccountType);
    }

    /// <summary>
    /// The full DTO has no connection flag or bank balance, so these rows start unlinked and show
    /// the non-tracked "Thru" text.
    /// </summary>
    public AccountRowViewModel(AccountDto dto)
    {
        Id = dto.Id;
        Name = dto.Name;
        Type = ParseAccountType(dto.AccountType);
        Balance = dto.CurrentBalance;
        Institution = dto.InstitutionName;
        AccountNumber = dto.AccountNumberMasked;
        LastSynced = dto.LastSyncDate;
        IsBusiness = dto.UsageType is "Business" or "Both";
        IsHidden = dto.Status == "Closed";
        // Credentials count as present when either encrypted field is non-empty.
        HasCredentials = !string.IsNullOrEmpty(dto.UserNameEncrypted) || !string.IsNullOrEmpty(dto.PasswordEncrypted);
        Icon = GetIconForAccountType(dto.AccountType);
    }

    /// <summary>
    /// Exact, case-sensitive match; any other string, null included, becomes OtherAsset, so
    /// "checking" parses as OtherAsset.
    /// </summary>
    private static AppServices.AccountType ParseAccountType(string accountType) => accountType switch
    {
        "Checking" => AppServices.AccountType.Checking,
        "Savings" => AppServices.AccountType.Savings,
        "MoneyMarket" => AppServices.AccountType.MoneyMarket,
        "Cash" => AppServices.AccountType.Cash,
        "CreditCard" => AppServices.AccountType.CreditCard,
        "LineOfCredit" => AppServices.AccountType.LineOfCredit,
        "Brokerage" => AppServices.AccountType.Brokerage,
        "TraditionalIRA" => AppServices.AccountType.TraditionalIRA,
        "RothIRA" => AppServices.AccountType.RothIRA,
        "Account401k" => AppServices.AccountType.Account401k,
        "Account403b" => AppServices.AccountType.Account403b,
        "Plan529" => AppServices.AccountType.Plan529,
        "HSA" => AppServices.AccountType.HSA,
        "CryptoWallet" => AppServices.AccountType.CryptoWallet,
        "RSU" => AppServices.AccountType.RSU,
        "Mortgage" => AppServices.AccountType.Mortgage,
        "AutoLoan" => AppServices.AccountType.AutoLoan,
        "StudentLoan" => AppServices.AccountType.StudentLoan,
        "PersonalLoan" => AppServices.AccountType.PersonalLoan,
        "HELOC" => AppServices.AccountType.HELOC,
        "RealEstate" => AppServices.AccountType.RealEstate,
        "Vehicle" => AppServices.AccountType.Vehicle,
        "OtherAsset" => AppServices.AccountType.OtherAsset,
        "AccountsReceivable" => AppServices.AccountType.AccountsReceivable,
        "AccountsPayable" => AppServices.AccountType.AccountsPayable,
        "OtherLiability" => AppServices.AccountType.OtherLiability,
        _ => AppServices.AccountType.OtherAsset
    };

    /// <summary>
    /// The discard arm shares the Vehicle icon, so OtherAsset, AccountsReceivable and any unknown
    /// string all show a car.
    /// </summary>
    private static Symbol GetIconForAccountType(string accountType) => accountType switch
    {
        "Checking" => Symbol.Wallet,
        "Savings" or "MoneyMarket" => Symbol.Savings,
        "CreditCard" => Symbol.Payment,
        "Cash" => Symbol.Money,
        "RothIRA" or "Plan529" or "Account401k" or "Account403b" or "Brokerage" or "TraditionalIRA" or "HSA" or "RSU" or "CryptoWallet" => Symbol.ChartMultiple,
        "Mortgage" or "RealEstate" => Symbol.Home,
        "LineOfCredit" => Symbol.Payment,
        "AutoLoan" or "StudentLoan" or "PersonalLoan" or "HELOC" => Symbol.BuildingBank,
        "Vehicle" => Symbol.VehicleCar,
        _ => Symbol.VehicleCar
    };

    /// <summary>
    /// Groups by raw type string independently of ComputedCategory; RealEstate, Vehicle and
    /// unmatched strings land in Other.
    /// </summary>
    public static AccountGroupType GetGroupTypeFromString(string accountType) => accountType switch
    {
        "Checking" or "Savings" or "Cash" or "MoneyMarket" => AccountGroupType.CashAndBanking,
        "CreditCard" or "LineOfCredit" => AccountGroupType.CreditCards,
        "RothIRA" or "Plan529" or "Account401k" or "Account403b" or "CryptoWallet" or "Brokerage" or "TraditionalIRA" or "HSA" or "RSU" => AccountGroupType.Investments,
        "Mortgage" or "AutoLoan" or "StudentLoan" or "PersonalLoan" or "HELOC" => AccountGroupType.Loans,
        _ => AccountGroupType.Other
    };

    /// <summary>
    /// Loads full account details from a DTO.
    /// </summary>
    public void LoadLoanDetails(AccountDto dto)
    {
        // The null-coalescing assignments only fill gaps, so values already shown from the summary
        // DTO are kept.
        Institution ??= dto.InstitutionName;
        AccountNumber ??= dto.AccountNumberMasked;
        LastSynced ??= dto.LastSyncDate;

        // Only ever raises the flag; a personal usage here does not clear a business flag set
        // earlier.
        if (dto.UsageType is "Business" or "Both")
            IsBusiness = true;

        if (!string.IsNullOrEmpty(dto.UserNameEncrypted) || !string.IsNullOrEmpty(dto.PasswordEncrypted))
            HasCredentials = true;

        FullDetailsLoaded = true;
        // Neither source property notifies these computed texts itself, so they are raised here
        // after the fields are filled.
        OnPropertyChanged(nameof(AccountNumberDisplay));
        OnPropertyChanged(nameof(LastSyncedDisplay));

        // Populate loan-specific fields
        if (!IsLoanAccount || string.IsNullOrEmpty(dto.TypeSpecificDataJson))
        {
            // The early return leaves the old loan fields in place; only the flag hides them,
            // through HasLoanDetails.
            LoanDetailsLoaded = false;
            return;
        }

        try
        {
            // The camel-case policy makes keys such as interestRate match the Pascal-case
            // properties; the default match is case-sensitive, so other spellings stay unset.
            var options = new System.Text.Json.JsonSerializerOptions
            {
                PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase
            };
            var data = System.Text.Json.JsonSerializer.Deserialize<RenlaRa.Domain.Accounts.TypeData.LoanAccountData>(
                dto.TypeSpecificDataJson, options);

            // A JSON literal null deserializes to null, and the fields and flag keep their
            // previous state.
            if (data == null) return;

            LoanInterestRate = data.InterestRate;
            // Zero or negative payment, term and original amount become null so the view shows
            // nothing; the interest rate is copied even when zero.
            LoanPaymentAmount = data.PaymentAmount > 0 ? data.PaymentAmount : null;
            LoanTermMonths = data.TermMonths > 0 ? data.TermMonths : null;
            LoanOriginalAmount = data.OriginalAmount > 0 ? data.OriginalAmount : null;
            LoanLenderName = data.LenderName;
            LoanInterestType = data.InterestType;
            LoanPaymentFrequency = data.PaymentFrequency;
            LoanNextPaymentDisplay = data.NextPaymentDate?.ToString("MMM d, yyyy");
            LoanMaturityDisplay = data.MaturityDate?.ToString("MMM d, yyyy");
            // Set last so HasLoanDetails turns true only once every loan field above holds the new
            // values.
            LoanDetailsLoaded = true;
        }
        catch
        {
            // JSON parsing failed — loan details stay as they were
        }
    }

    [RelayCommand]
    private void Select() => OnSelect?.Invoke(this);

    [RelayCommand]
    private void Edit() => OnEditRequested?.Invoke(this);

    /// <summary>
    /// An initializer may supply another command; otherwise the first read builds one around Delete
    /// and later reads return that same instance.
    /// </summary>
    public IRelayCommand DeleteCommand { get => _deleteCommand ??= new RelayCommand(Delete); init => _deleteCommand = value; }
    private IRelayCommand? _deleteCommand;

    private void Delete() => OnDeleteRequested?.Invoke(this);

    /// <summary>
    /// Only forwards the request; IsHidden is not changed here, so the owner must update it.
    /// </summary>
    [RelayCommand]
    private void ToggleHide() => OnHideToggleRequested?.Invoke(this);

    [RelayCommand]
    private void ViewTransactions() { }

    [RelayCommand]
    private void Reconcile() { }
}
