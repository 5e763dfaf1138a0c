/*
 * Backs an add/edit account dialog: it holds every field the form shows, works out from the
 * selected account type which groups of fields are visible, and converts between the form and a
 * stored account. LoadAccount fills the form from an AccountDto, decrypting stored credentials and
 * reading the type-specific JSON through LoadTypeSpecificData. Save hands this instance to the
 * OnSave callback, which can then read GetTypeSpecificDataJson and the encrypted-credential
 * getters. For loan types, change handlers fill in the monthly payment and the opening balance
 * until the user enters their own values. Private flags tell user edits apart from writes made by
 * the code itself. Reset puts the same instance back into a blank new-account state so the dialog
 * can be reused.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Attachments;
using RenlaRa.Desktop.ViewModels.RealEstate;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Accounts.Services;
using RenlaRa.Domain.Accounts.TypeData;
using RenlaRa.Domain.Attachments;
using AccountType = RenlaRa.Desktop.Services.AccountType;
namespace RenlaRa.Desktop.ViewModels.Accounts;
public partial class AccountEditorViewModel : ViewModelBase
{
    /// <summary>
    /// Stays null until InitializeAttachmentPanel runs, so the attachments tab and
    /// LoadAttachmentsAsync stay inactive until then.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowAttachmentsTab))]
    private AttachmentPanelViewModel? _attachmentPanel;

    #region Basic Info

    /// <summary>
    /// Drives both validation and the Save command; OnNameChanged also re-queries SaveCommand,
    /// because the command does not watch CanSave by itself.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    [NotifyPropertyChangedFor(nameof(NameError))]
    private string _name = string.Empty;

    /// <summary>
    /// Every Show* flag and the type-derived properties read this option, so each one is listed
    /// here to refresh its bindings. OnSelectedAccountTypeOptionChanged also recomputes
    /// TaxAdvantaged on every change.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowBankingFields))]
    [NotifyPropertyChangedFor(nameof(ShowCreditFields))]
    [NotifyPropertyChangedFor(nameof(ShowLoanFields))]
    [NotifyPropertyChangedFor(nameof(ShowInvestmentFields))]
    [NotifyPropertyChangedFor(nameof(ShowRealEstateFields))]
    [NotifyPropertyChangedFor(nameof(ShowVehicleFields))]
    [NotifyPropertyChangedFor(nameof(ShowPropertyAddress))]
    [NotifyPropertyChangedFor(nameof(ShowMortgageFields))]
    [NotifyPropertyChangedFor(nameof(ShowHelocFields))]
    [NotifyPropertyChangedFor(nameof(IsRetirementAccount))]
    [NotifyPropertyChangedFor(nameof(IsLiabilityAccount))]
    [NotifyPropertyChangedFor(nameof(ShowNonLoanLiabilityHelperText))]
    [NotifyPropertyChangedFor(nameof(SelectedAccountType))]
    [NotifyPropertyChangedFor(nameof(ShowMortgageWizardButton))]
    private AccountTypeOption? _selectedAccountTypeOption;

    [ObservableProperty]
    private string? _institution;

    [ObservableProperty]
    private string? _accountNumber;

    [ObservableProperty]
    private decimal _openingBalance;

    /// <summary>
    /// Defaults to the day the view model is built, and Reset sets it back to today.
    /// </summary>
    [ObservableProperty]
    private DateTime? _openingDate = DateTime.Today;

    [ObservableProperty]
    private bool _includeInNetWorth = true;

    [ObservableProperty]
    private bool _isBusiness;

    [ObservableProperty]
    private string? _notes;

    [ObservableProperty]
    private bool _negateStatementAmounts;

    [ObservableProperty]
    private string? _accountUrl;

    [ObservableProperty]
    private string? _loginUserName;

    [ObservableProperty]
    private string? _loginPassword;

    /// <summary>
    /// Only controls whether the user name is shown in clear text; LoadAccount and Reset set it
    /// back to hidden.
    /// </summary>
    [ObservableProperty]
    private bool _isUserNameRevealed;

    [ObservableProperty]
    private bool _isPasswordRevealed;

    /// <summary>
    /// Ciphertexts as loaded from the account. GetEncryptedUserName and GetEncryptedPassword return
    /// them unchanged when the matching clear-text field is empty. Reset nulls them so a new
    /// account never inherits another account's credentials.
    /// </summary>
    private string? _userNameEncrypted;
    private string? _passwordEncrypted;

    #endregion

    #region Banking Fields

    [ObservableProperty]
    private decimal? _interestRate;

    [ObservableProperty]
    private bool _isFdicInsured = true;

    #endregion

    #region Credit Fields

    [ObservableProperty]
    private decimal? _creditLimit;

    [ObservableProperty]
    private decimal? _apr;

    [ObservableProperty]
    private decimal? _annualFee;

    [ObservableProperty]
    private string? _cardNetwork;

    [ObservableProperty]
    private string? _rewardsProgram;

    #endregion

    #region Loan Fields

    [ObservableProperty]
    private string? _loanNumber;

    [ObservableProperty]
    private decimal? _originalLoanAmount;

    [ObservableProperty]
    private decimal? _downPayment;

    [ObservableProperty]
    private decimal? _loanInterestRate;

    /// <summary>
    /// The default matches the first entry of InterestTypeOptions, and ResetTypeSpecificFields
    /// restores the same string.
    /// </summary>
    [ObservableProperty]
    private string _loanInterestType = "Fixed";

    [ObservableProperty]
    private int? _termMonths;

    [ObservableProperty]
    private decimal? _paymentAmount;

    /// <summary>
    /// Stored verbatim in the loan JSON; the default matches the first entry of
    /// PaymentFrequencyOptions.
    /// </summary>
    [ObservableProperty]
    private string _paymentFrequency = "Monthly";

    [ObservableProperty]
    private string? _lenderName;

    [ObservableProperty]
    private DateTime? _maturityDate;

    [ObservableProperty]
    private string? _propertyAddress;

    [ObservableProperty]
    private DateTime? _nextPaymentDate;

    [ObservableProperty]
    private DateTime? _loanStartDate;

    [ObservableProperty]
    private decimal? _escrowAmount;

    [ObservableProperty]
    private bool _hasPmi;

    [ObservableProperty]
    private decimal? _pmiAmount;

    [ObservableProperty]
    private decimal? _loanCreditLimit;

    [ObservableProperty]
    private DateTime? _drawPeriodEndDate;

    [ObservableProperty]
    private decimal? _extraPaymentAmount;

    /// <summary>Rate periods for ARM loans.</summary>
    public ObservableCollection<LoanRatePeriodRowViewModel> RatePeriods { get; } = new();

    /// <summary>
    /// Set only while TryAutoCalculatePayment writes PaymentAmount. Without it,
    /// OnPaymentAmountChanged would treat the computed value as a manual entry and auto-calculation
    /// would stop after its first run.
    /// </summary>
    private bool _isAutoCalculatingPayment;
    /// <summary>
    /// True once the user has entered a positive payment; while it is set, TryAutoCalculatePayment
    /// leaves PaymentAmount alone.
    /// </summary>
    private bool _paymentAmountManuallySet;
    /// <summary>
    /// Raised for the whole time LoadTypeSpecificData copies loan fields, so the per-field change
    /// handlers neither recompute the payment nor sync the opening balance from half-loaded values.
    /// </summary>
    private bool _isLoadingLoanData;
    /// <summary>
    /// True when the user has put a non-zero opening balance in; it blocks
    /// TrySyncOpeningBalanceFromLoan from overwriting that value.
    /// </summary>
    private bool _openingBalanceManuallySet;
    /// <summary>
    /// Set while TrySyncOpeningBalanceFromLoan writes OpeningBalance, so OnOpeningBalanceChanged
    /// does not mistake the synced value for a manual entry.
    /// </summary>
    private bool _isSyncingOpeningBalance;

    #endregion

    #region Investment Fields

    [ObservableProperty]
    private bool _taxAdvantaged;

    [ObservableProperty]
    private string? _planProvider;

    [ObservableProperty]
    private decimal? _contributionLimit;

    [ObservableProperty]
    private decimal? _employerMatchPercent;

    [ObservableProperty]
    private string? _beneficiary;

    /// <summary>
    /// Default cost basis method; ResetTypeSpecificFields restores the same string.
    /// </summary>
    [ObservableProperty]
    private string _costBasisMethod = "AverageCost";

    #endregion

    #region Real Estate Fields

    [ObservableProperty]
    private string _realEstatePropertyType = "SingleFamily";

    [ObservableProperty]
    private string? _realEstateAddress;

    [ObservableProperty]
    private string? _realEstateCity;

    [ObservableProperty]
    private string? _realEstateState;

    [ObservableProperty]
    private string? _realEstateZip;

    [ObservableProperty]
    private decimal? _purchasePrice;

    [ObservableProperty]
    private decimal? _estimatedValue;

    [ObservableProperty]
    private int? _squareFeet;

    [ObservableProperty]
    private int? _bedrooms;

    [ObservableProperty]
    private decimal? _bathrooms;

    [ObservableProperty]
    private int? _yearBuilt;

    [ObservableProperty]
    private decimal? _propertyTax;

    #endregion

    #region Vehicle Fields

    [ObservableProperty]
    private string? _vehicleMake;

    [ObservableProperty]
    private string? _vehicleModel;

    [ObservableProperty]
    private int? _vehicleYear;

    [ObservableProperty]
    private string? _vehicleVin;

    [ObservableProperty]
    private string? _licensePlate;

    [ObservableProperty]
    private int? _currentMileage;

    [ObservableProperty]
    private decimal? _vehicleEstimatedValue;

    [ObservableProperty]
    private decimal? _vehiclePurchasePrice;

    #endregion

    #region Property Value Update

    /// <summary>
    /// Not created in this class; ShowPropertyValueSection decides whether it is shown.
    /// </summary>
    [ObservableProperty]
    private PropertyValueSectionViewModel? _propertyValueSection;

    #endregion

    /// <summary>
    /// Filled once by InitializeAccountTypes; the insertion order is the order shown to the user.
    /// LoadAccount falls back to the first entry, Checking, when no option matches.
    /// </summary>
    public ObservableCollection<AccountTypeOption> AccountTypes { get; } = new();

    /// <summary>
    /// Values in these option lists are stored as plain strings in the type-specific JSON, so
    /// renaming one changes what gets persisted.
    /// </summary>
    public ObservableCollection<string> CardNetworkOptions { get; } = new()
    {
        "Visa", "Mastercard", "American Express", "Discover", "Other"
    };

    public ObservableCollection<string> InterestTypeOptions { get; } = new()
    {
        "Fixed", "Variable", "Adjustable"
    };

    public ObservableCollection<string> PaymentFrequencyOptions { get; } = new()
    {
        "Monthly", "BiWeekly", "Weekly"
    };

    public ObservableCollection<string> PropertyTypeOptions { get; } = new()
    {
        "SingleFamily", "Condo", "Townhouse", "MultiFamily", "Land", "Commercial", "Other"
    };

    /// <summary>
    /// Building the list must come first, because the default selection is looked up in it. The
    /// assignment runs OnSelectedAccountTypeOptionChanged, which sets TaxAdvantaged to false for
    /// Checking.
    /// </summary>
    public AccountEditorViewModel()
    {
        InitializeAccountTypes();
        SelectedAccountTypeOption = AccountTypes.FirstOrDefault(t => t.Type == AccountType.Checking);
    }

    private void InitializeAccountTypes()
    {
        // Banking
        AccountTypes.Add(new AccountTypeOption(AccountType.Checking, "Checking", "Standard bank checking account"));
        AccountTypes.Add(new AccountTypeOption(AccountType.Savings, "Savings", "Bank savings account"));
        AccountTypes.Add(new AccountTypeOption(AccountType.MoneyMarket, "Money Market", "Money market account"));
        AccountTypes.Add(new AccountTypeOption(AccountType.Cash, "Cash", "Physical cash on hand"));

        // Credit
        AccountTypes.Add(new AccountTypeOption(AccountType.CreditCard, "Credit Card", "Credit card account"));
        AccountTypes.Add(new AccountTypeOption(AccountType.LineOfCredit, "Line of Credit", "Revolving line of credit"));

        // Loans
        AccountTypes.Add(new AccountTypeOption(AccountType.Mortgage, "Mortgage", "Home mortgage loan"));
        AccountTypes.Add(new AccountTypeOption(AccountType.AutoLoan, "Auto Loan", "Vehicle financing loan"));
        AccountTypes.Add(new AccountTypeOption(AccountType.StudentLoan, "Student Loan", "Education loan"));
        AccountTypes.Add(new AccountTypeOption(AccountType.PersonalLoan, "Personal Loan", "Unsecured personal loan"));
        AccountTypes.Add(new AccountTypeOption(AccountType.HELOC, "HELOC", "Home equity line of credit"));

        // Investments
        AccountTypes.Add(new AccountTypeOption(AccountType.Brokerage, "Brokerage", "Standard taxable brokerage account"));
        AccountTypes.Add(new AccountTypeOption(AccountType.TraditionalIRA, "Traditional IRA", "Tax-deferred retirement account"));
        AccountTypes.Add(new AccountTypeOption(AccountType.RothIRA, "Roth IRA", "Tax-free growth retirement account"));
        AccountTypes.Add(new AccountTypeOption(AccountType.Account401k, "401(k)", "Employer-sponsored retirement account"));
        AccountTypes.Add(new AccountTypeOption(AccountType.Account403b, "403(b)", "Non-profit employer retirement account"));
        AccountTypes.Add(new AccountTypeOption(AccountType.Plan529, "529 Plan", "Education savings plan"));
        AccountTypes.Add(new AccountTypeOption(AccountType.HSA, "HSA", "Health Savings Account"));
        AccountTypes.Add(new AccountTypeOption(AccountType.CryptoWallet, "Cryptocurrency", "Cryptocurrency holdings"));
        AccountTypes.Add(new AccountTypeOption(AccountType.RSU, "RSU", "Restricted stock units"));

        // Other Assets
        AccountTypes.Add(new AccountTypeOption(AccountType.RealEstate, "Real Estate", "Real estate property"));
        AccountTypes.Add(new AccountTypeOption(AccountType.Vehicle, "Vehicle", "Vehicle asset"));
        AccountTypes.Add(new AccountTypeOption(AccountType.OtherAsset, "Other Asset", "Other tracked asset"));

        // Business Liabilities
        AccountTypes.Add(new AccountTypeOption(AccountType.AccountsReceivable, "Accounts Receivable", "Business receivables (A/R)"));
        AccountTypes.Add(new AccountTypeOption(AccountType.AccountsPayable, "Accounts Payable", "Business payables (A/P)"));
        AccountTypes.Add(new AccountTypeOption(AccountType.OtherLiability, "Other Liability", "Other tracked liability"));
    }

    /// <summary>
    /// The setter raises no change notification, so LoadAccount and Reset announce IsEditing,
    /// DialogTitle and SaveButtonText themselves after changing it.
    /// </summary>
    public Guid? AccountId { get; private set; }
    public bool IsEditing => AccountId.HasValue;

    public string DialogTitle => IsEditing ? "Edit Account" : "Add New Account";
    public string SaveButtonText => IsEditing ? "Save Changes" : "Add Account";

    /// <summary>
    /// Falls back to Checking when no option is selected, for example during the brief null that
    /// LoadAccount sets before choosing the loaded type.
    /// </summary>
    public AccountType SelectedAccountType => SelectedAccountTypeOption?.Type ?? AccountType.Checking;

    #region Visibility Properties

    public bool ShowBankingFields => SelectedAccountType is AccountType.Checking or AccountType.Savings or AccountType.MoneyMarket or AccountType.Cash;

    public bool ShowCreditFields => SelectedAccountType is AccountType.CreditCard or AccountType.LineOfCredit;

    public bool ShowLoanFields => SelectedAccountType is AccountType.Mortgage or AccountType.AutoLoan or AccountType.StudentLoan or AccountType.PersonalLoan or AccountType.HELOC;

    /// <summary>
    /// Uses the default financial class of the matching domain account type instead of a fixed
    /// list, so which types count as liabilities is decided by the domain mapping.
    /// </summary>
    public bool IsLiabilityAccount => SelectedAccountType.ToDomainAccountType().GetDefaultFinancialClass() == FinancialClass.Liability;

    /// <summary>
    /// True only for a liability type outside the five loan types, which have their own loan
    /// fields.
    /// </summary>
    public bool ShowNonLoanLiabilityHelperText => IsLiabilityAccount && !ShowLoanFields;

    public bool ShowInvestmentFields => SelectedAccountType is
        AccountType.Brokerage or AccountType.TraditionalIRA or AccountType.RothIRA or
        AccountType.Account401k or AccountType.Account403b or AccountType.Plan529 or
        AccountType.HSA or AccountType.CryptoWallet or AccountType.RSU;

    public bool ShowRealEstateFields => SelectedAccountType == AccountType.RealEstate;

    /// <summary>
    /// The property value section is shown only for an existing real estate account; a new one has
    /// no AccountId yet.
    /// </summary>
    public bool ShowPropertyValueSection => ShowRealEstateFields && IsEditing;

    public bool ShowVehicleFields => SelectedAccountType == AccountType.Vehicle;

    public bool ShowPropertyAddress => SelectedAccountType == AccountType.Mortgage;

    public bool ShowMortgageFields => SelectedAccountType == AccountType.Mortgage;

    public bool ShowHelocFields => SelectedAccountType == AccountType.HELOC;

    /// <summary>
    /// A narrower set than the types marked tax-advantaged in OnSelectedAccountTypeOptionChanged:
    /// Plan529 is tax-advantaged but is not counted here.
    /// </summary>
    public bool IsRetirementAccount => SelectedAccountType is
        AccountType.TraditionalIRA or AccountType.RothIRA or AccountType.Account401k or
        AccountType.Account403b or AccountType.HSA;

    #endregion

    /// <summary>
    /// Whitespace counts as empty: a name of "   " yields the error, and CanSave is false.
    /// </summary>
    public string? NameError => string.IsNullOrWhiteSpace(Name) ? "Account name is required" : null;
    public bool HasNameError => !string.IsNullOrWhiteSpace(NameError);

    /// <summary>
    /// Always null, so HasAccountNumberError is always false.
    /// </summary>
    public string? AccountNumberError => null;
    public bool HasAccountNumberError => !string.IsNullOrWhiteSpace(AccountNumberError);

    public bool CanSave => !string.IsNullOrWhiteSpace(Name);

    /// <summary>
    /// Receives this instance so the caller can read the form values and call the serialization and
    /// encryption getters.
    /// </summary>
    public Action<AccountEditorViewModel>? OnSave { get; set; }
    public Action? OnCancel { get; set; }
    public Action? OnLaunchMortgageWizard { get; set; }

    /// <summary>
    /// Offered only when a new mortgage is being created; it is hidden while an existing account is
    /// edited.
    /// </summary>
    public bool ShowMortgageWizardButton => ShowMortgageFields && !IsEditing;

    [RelayCommand]
    private void LaunchMortgageWizard()
    {
        OnLaunchMortgageWizard?.Invoke();
    }

    /// <summary>
    /// True after Save, false after Cancel, and null again after Reset.
    /// </summary>
    public bool? DialogResult { get; private set; }

    [RelayCommand]
    private void AddRatePeriod()
    {
        // A new row starts on today's date with the loan's current rate and escrow, and 0 where
        // either is empty, so the user edits from the present loan terms.
        RatePeriods.Add(new LoanRatePeriodRowViewModel
        {
            EffectiveDate = DateTime.Today,
            InterestRate = LoanInterestRate ?? 0m,
            MonthlyEscrow = EscrowAmount ?? 0m,
        });
    }

    [RelayCommand]
    private void RemoveRatePeriod(LoanRatePeriodRowViewModel? period)
    {
        // A null argument, as a command parameter might be, is ignored.
        if (period is not null)
        {
            RatePeriods.Remove(period);
        }
    }

    [RelayCommand(CanExecute = nameof(CanSave))]
    private void Save()
    {
        // Checked again because Execute can be called directly, bypassing the command's CanExecute
        // gate.
        if (!CanSave) return;
        DialogResult = true;
        OnSave?.Invoke(this);
    }

    [RelayCommand]
    private void Cancel()
    {
        DialogResult = false;
        OnCancel?.Invoke();
    }

    [RelayCommand]
    private void ToggleUserNameVisibility()
    {
        IsUserNameRevealed = !IsUserNameRevealed;
    }

    [RelayCommand]
    private void TogglePasswordVisibility()
    {
        IsPasswordRevealed = !IsPasswordRevealed;
    }

    /// <summary>
    /// Gets the encrypted user name for persistence. Call after Save.
    /// </summary>
    /// <param name="encryption">The encryption service to use.</param>
    /// <returns>The encrypted user name, or null if no login info.</returns>
    public string? GetEncryptedUserName(IAccountCredentialEncryptionService encryption)
    {
        if (!string.IsNullOrEmpty(LoginUserName))
        {
            return encryption.Encrypt(LoginUserName);
        }
        // Reached when the clear-text field is null or empty. It returns the ciphertext loaded by
        // LoadAccount, so an untouched field keeps its stored value; for a new account this is
        // null.
        return _userNameEncrypted; // Return existing if unchanged
    }

    /// <summary>
    /// Gets the encrypted password for persistence. Call after Save.
    /// </summary>
    /// <param name="encryption">The encryption service to use.</param>
    /// <returns>The encrypted password, or null if no login info.</returns>
    public string? GetEncryptedPassword(IAccountCredentialEncryptionService encryption)
    {
        if (!string.IsNullOrEmpty(LoginPassword))
        {
            // A fresh ciphertext is produced from the current clear text whenever a password is
            // present, even if it equals the loaded one.
            return encryption.Encrypt(LoginPassword);
        }
        return _passwordEncrypted; // Return existing if unchanged
    }

    /// <summary>
    /// Needs both an existing account and a created panel; a new account never shows the tab.
    /// </summary>
    public bool ShowAttachmentsTab => IsEditing && AttachmentPanel != null;

    public void InitializeAttachmentPanel(IMediator mediator, IAttachmentStorageService? storageService)
    {
        // Creates a new panel on each call, replacing any earlier one; attachments added through
        // it default to the Supporting link type.
        AttachmentPanel = new AttachmentPanelViewModel(mediator, storageService)
        {
            DefaultLinkType = AttachmentLinkType.Supporting
        };
    }

    public async Task LoadAttachmentsAsync()
    {
        // Does nothing before InitializeAttachmentPanel has run or while the account is new.
        // LoadAccount must run first so that AccountId is set.
        if (AttachmentPanel == null || !AccountId.HasValue) return;
        
        AttachmentPanel.SetEntity(AttachmentEntityType.Account, AccountId.Value);
        await AttachmentPanel.LoadAttachmentsAsync();
    }

    partial void OnNameChanged(string value)
    {
        SaveCommand.NotifyCanExecuteChanged();
    }

    partial void OnSelectedAccountTypeOptionChanged(AccountTypeOption? value)
    {
        // The null check covers the step in LoadAccount that clears the selection before setting
        // the loaded type.
        if (value != null)
        {
            // Only the type decides this value. LoadTypeSpecificData runs after the type is set
            // and can overwrite it with the stored investment value.
            TaxAdvantaged = value.Type is
                AccountType.TraditionalIRA or AccountType.RothIRA or AccountType.Account401k or
                AccountType.Account403b or AccountType.Plan529 or AccountType.HSA;
        }
    }

    partial void OnOpeningBalanceChanged(decimal value)
    {
        // Writes made while loading loan data or while syncing from the loan amount do not count
        // as user input.
        if (!_isLoadingLoanData && !_isSyncingOpeningBalance)
        {
            // Zero counts as "not set". Typing 5000 stops loan syncing; setting it back to 0 lets
            // the next change to the loan amount fill the balance again.
            _openingBalanceManuallySet = value != 0m;
        }
    }

    /// <summary>
    /// The payment is recalculated first, then the opening balance follows the loan amount; each
    /// step has its own guards and may do nothing.
    /// </summary>
    partial void OnOriginalLoanAmountChanged(decimal? value)
    {
        TryAutoCalculatePayment();
        TrySyncOpeningBalanceFromLoan(value);
    }

    partial void OnLoanInterestRateChanged(decimal? value)
    {
        TryAutoCalculatePayment();
    }

    partial void OnTermMonthsChanged(int? value)
    {
        TryAutoCalculatePayment();
    }

    partial void OnPaymentAmountChanged(decimal? value)
    {
        // Changes made by auto-calculation or by loading are ignored, so only user edits move the
        // manual flag.
        if (!_isAutoCalculatingPayment && !_isLoadingLoanData)
        {
            // A positive value pins the payment. Clearing it, or setting 0 or less, releases the
            // pin and recalculates right away, so emptying the field fills it back in from amount,
            // rate and term.
            _paymentAmountManuallySet = value is > 0m;
            if (!_paymentAmountManuallySet)
            {
                TryAutoCalculatePayment();
            }
        }
    }

    /// <summary>
    /// Copies the loan amount into OpeningBalance for a new loan account whose balance the user has
    /// not set. For example, entering an original amount of 25000 on a new auto loan makes the
    /// opening balance 25000, and a null amount makes it 0.
    /// </summary>
    private void TrySyncOpeningBalanceFromLoan(decimal? loanAmount)
    {
        if (_isLoadingLoanData) return;
        // Existing accounts keep their stored opening balance whatever the loan amount becomes.
        if (IsEditing) return; // Never modify existing accounts
        if (_openingBalanceManuallySet) return;
        if (!ShowLoanFields) return;

        // The flag is cleared in finally so that an exception raised by a change handler cannot
        // leave later user edits ignored.
        _isSyncingOpeningBalance = true;
        try
        {
            OpeningBalance = loanAmount ?? 0m;
        }
        finally
        {
            _isSyncingOpeningBalance = false;
        }
    }

    /// <summary>
    /// Runs on changes to amount, rate, term and a cleared payment, and after loan data loads.
    /// Every guard must pass, so a loan with an amount of 200000 but no term leaves the payment
    /// untouched.
    /// </summary>
    private void TryAutoCalculatePayment()
    {
        // Stops re-entry when the PaymentAmount write below calls back through
        // OnPaymentAmountChanged.
        if (_isAutoCalculatingPayment) return;
        if (_isLoadingLoanData) return;
        if (!ShowLoanFields) return;
        if (OriginalLoanAmount is null or <= 0m) return;
        if (TermMonths is null or <= 0) return;

        // Checked after the input guards; a payment the user entered always takes precedence over
        // the computed one.
        if (_paymentAmountManuallySet) return;

        _isAutoCalculatingPayment = true;
        try
        {
            // A missing interest rate is passed as 0; the amortization result comes from
            // LoanAmortizationCalculator.
            PaymentAmount = LoanAmortizationCalculator.CalculateMonthlyPayment(
                OriginalLoanAmount.Value,
                LoanInterestRate ?? 0m,
                TermMonths.Value);
        }
        finally
        {
            _isAutoCalculatingPayment = false;
        }
    }

    /// <summary>
    /// Builds the JSON for the selected type only; fields of other types are not included. The
    /// null-defaulted fields fall back to 0, and types with no case, such as OtherAsset or
    /// AccountsPayable, yield null instead of JSON.
    /// </summary>
    public string? GetTypeSpecificDataJson()
    {
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, WriteIndented = false };

        // PurchasePrice is a single property used by both the loan and the real estate shapes, so
        // whatever the form holds is written for whichever of those types is selected.
        object? data = SelectedAccountType switch
        {
            AccountType.Checking or AccountType.Savings or AccountType.MoneyMarket or AccountType.Cash => new BankingAccountData { InterestRate = InterestRate, IsFdicInsured = IsFdicInsured },
            AccountType.CreditCard or AccountType.LineOfCredit => new CreditAccountData { CreditLimit = CreditLimit ?? 0, Apr = Apr ?? 0, AnnualFee = AnnualFee, CardNetwork = CardNetwork, RewardsProgram = RewardsProgram },
            AccountType.Mortgage or AccountType.AutoLoan or AccountType.StudentLoan or AccountType.PersonalLoan or AccountType.HELOC => new LoanAccountData
            {
                LoanNumber = LoanNumber,
                OriginalAmount = OriginalLoanAmount ?? Math.Abs(OpeningBalance),
                PurchasePrice = PurchasePrice,
                DownPayment = DownPayment,
                InterestRate = LoanInterestRate ?? 0,
                InterestType = LoanInterestType,
                TermMonths = TermMonths ?? 0,
                PaymentAmount = PaymentAmount ?? 0,
                PaymentFrequency = PaymentFrequency,
                LenderName = LenderName,
                MaturityDate = MaturityDate.HasValue ? DateOnly.FromDateTime(MaturityDate.Value) : null,
                PropertyAddress = PropertyAddress,
                NextPaymentDate = NextPaymentDate.HasValue ? DateOnly.FromDateTime(NextPaymentDate.Value) : null,
                LoanStartDate = LoanStartDate.HasValue ? DateOnly.FromDateTime(LoanStartDate.Value) : null,
                EscrowAmount = EscrowAmount,
                HasPmi = HasPmi,
                PmiAmount = PmiAmount,
                CreditLimit = LoanCreditLimit,
                DrawPeriodEndDate = DrawPeriodEndDate.HasValue ? DateOnly.FromDateTime(DrawPeriodEndDate.Value) : null,
                ExtraPaymentAmount = ExtraPaymentAmount ?? 0,
                RatePeriods = RatePeriods.Count > 0
                    ? RatePeriods.Select(rp => new LoanRatePeriod
                    {
                        EffectiveDate = DateOnly.FromDateTime(rp.EffectiveDate ?? DateTime.Today),
                        InterestRate = rp.InterestRate,
                        MonthlyEscrow = rp.MonthlyEscrow,
                        TermMonths = rp.TermMonths is > 0 ? rp.TermMonths : null,
                        Balance = rp.Balance is > 0 ? rp.Balance : null,
                    }).OrderBy(p => p.EffectiveDate).ToList()
                    : null,
            },
            AccountType.Brokerage or AccountType.TraditionalIRA or AccountType.RothIRA or
            AccountType.Account401k or AccountType.Account403b or AccountType.Plan529 or
            AccountType.HSA or AccountType.CryptoWallet or AccountType.RSU => new InvestmentAccountData
            {
                TaxAdvantaged = TaxAdvantaged,
                PlanProvider = PlanProvider,
                ContributionLimit = ContributionLimit,
                EmployerMatchPercent = EmployerMatchPercent,
                Beneficiary = Beneficiary,
                CostBasisMethod = CostBasisMethod,
            },
            AccountType.RealEstate => new RealEstateData
            {
                PropertyType = RealEstatePropertyType,
                Address = RealEstateAddress,
                City = RealEstateCity,
                State = RealEstateState,
                Zip = RealEstateZip,
                PurchasePrice = PurchasePrice,
                EstimatedValue = EstimatedValue ?? OpeningBalance,
                SquareFeet = SquareFeet,
                Bedrooms = Bedrooms,
                Bathrooms = Bathrooms,
                YearBuilt = YearBuilt,
                PropertyTax = PropertyTax,
            },
            AccountType.Vehicle => new VehicleData
            {
                Make = VehicleMake,
                Model = VehicleModel,
                Year = VehicleYear ?? DateTime.Now.Year,
                Vin = VehicleVin,
                LicensePlate = LicensePlate,
                CurrentMileage = CurrentMileage,
                EstimatedValue = VehicleEstimatedValue ?? OpeningBalance,
                PurchasePrice = VehiclePurchasePrice,
            },
            _ => null,
        };

        // Only null data produces a null result; every matched type is serialized, even when all
        // its fields are empty.
        return data != null ? JsonSerializer.Serialize(data, options) : null;
    }

    /// <summary>
    /// Fills the fields for the currently selected type, so SelectedAccountTypeOption must be set
    /// before this call, as LoadAccount does. A null or empty string leaves every field as it is.
    /// </summary>
    public void LoadTypeSpecificData(string? json)
    {
        if (string.IsNullOrEmpty(json)) return;

        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        try
        {
            // The selected type decides which data class the JSON is read into; JSON written for
            // another type is read with that class's shape.
            switch (SelectedAccountType)
            {
                case AccountType.Checking:
                case AccountType.Savings:
                case AccountType.MoneyMarket:
                case AccountType.Cash:
                    var bankingData = JsonSerializer.Deserialize<BankingAccountData>(json, options);
                    if (bankingData != null)
                    {
                        InterestRate = bankingData.InterestRate;
                        IsFdicInsured = bankingData.IsFdicInsured;
                    }
                    break;

                case AccountType.CreditCard:
                case AccountType.LineOfCredit:
                    var creditData = JsonSerializer.Deserialize<CreditAccountData>(json, options);
                    if (creditData != null)
                    {
                        CreditLimit = creditData.CreditLimit;
                        Apr = creditData.Apr;
                        AnnualFee = creditData.AnnualFee;
                        CardNetwork = creditData.CardNetwork;
                        RewardsProgram = creditData.RewardsProgram;
                    }
                    break;

                case AccountType.Mortgage:
                case AccountType.AutoLoan:
                case AccountType.StudentLoan:
                case AccountType.PersonalLoan:
                case AccountType.HELOC:
                    var loanData = JsonSerializer.Deserialize<LoanAccountData>(json, options);
                    if (loanData != null)
                    {
                        // Every assignment below fires a change handler; this flag keeps those
                        // handlers from recomputing the payment or syncing the balance halfway
                        // through the load.
                        _isLoadingLoanData = true;
                        try
                        {
                            LoanNumber = loanData.LoanNumber;
                            // A stored OriginalAmount of 0 is loaded as 0 and not as null, so the
                            // auto-payment guard later skips it.
                            OriginalLoanAmount = loanData.OriginalAmount;
                            PurchasePrice = loanData.PurchasePrice;
                            DownPayment = loanData.DownPayment;
                            LoanInterestRate = loanData.InterestRate;
                            LoanInterestType = loanData.InterestType;
                            TermMonths = loanData.TermMonths;
                            PaymentAmount = loanData.PaymentAmount;
                            PaymentFrequency = loanData.PaymentFrequency;
                            LenderName = loanData.LenderName;
                            MaturityDate = loanData.MaturityDate?.ToDateTime(TimeOnly.MinValue);
                            PropertyAddress = loanData.PropertyAddress;
                            NextPaymentDate = loanData.NextPaymentDate?.ToDateTime(TimeOnly.MinValue);
                            LoanStartDate = loanData.LoanStartDate?.ToDateTime(TimeOnly.MinValue);
                            EscrowAmount = loanData.EscrowAmount;
                            HasPmi = loanData.HasPmi;
                            PmiAmount = loanData.PmiAmount;
                            LoanCreditLimit = loanData.CreditLimit;
                            DrawPeriodEndDate = loanData.DrawPeriodEndDate?.ToDateTime(TimeOnly.MinValue);
                            ExtraPaymentAmount = loanData.ExtraPaymentAmount;

                            // Load per-period rate history (ARM loans)
                            RatePeriods.Clear();
                            // Rows are rebuilt in effective-date order, matching the order
                            // GetTypeSpecificDataJson writes them in.
                            if (loanData.RatePeriods is { Count: > 0 })
                            {
                                foreach (var rp in loanData.RatePeriods.OrderBy(p => p.EffectiveDate))
                                {
                                    RatePeriods.Add(new LoanRatePeriodRowViewModel
                                    {
                                        EffectiveDate = rp.EffectiveDate.ToDateTime(TimeOnly.MinValue),
                                        InterestRate = rp.InterestRate,
                                        MonthlyEscrow = rp.MonthlyEscrow,
                                        TermMonths = rp.TermMonths,
                                        Balance = rp.Balance,
                                    });
                                }
                            }
                        }
                        finally
                        {
                            _isLoadingLoanData = false;
                        }

                        // Runs after the loading flag is cleared. A stored payment above 0 stays
                        // pinned; a stored payment of 0 with, say, an amount of 200000 and a term
                        // of 360 is recomputed from those values.
                        _paymentAmountManuallySet = PaymentAmount is > 0;
                        if (!_paymentAmountManuallySet)
                        {
                            TryAutoCalculatePayment();
                        }
                    }
                    break;

                case AccountType.Brokerage:
                case AccountType.TraditionalIRA:
                case AccountType.RothIRA:
                case AccountType.Account401k:
                case AccountType.Account403b:
                case AccountType.Plan529:
                case AccountType.HSA:
                case AccountType.CryptoWallet:
                case AccountType.RSU:
                    var investmentData = JsonSerializer.Deserialize<InvestmentAccountData>(json, options);
                    if (investmentData != null)
                    {
                        TaxAdvantaged = investmentData.TaxAdvantaged;
                        PlanProvider = investmentData.PlanProvider;
                        ContributionLimit = investmentData.ContributionLimit;
                        EmployerMatchPercent = investmentData.EmployerMatchPercent;
                        Beneficiary = investmentData.Beneficiary;
                        CostBasisMethod = investmentData.CostBasisMethod;
                    }
                    break;

                case AccountType.RealEstate:
                    var realEstateData = JsonSerializer.Deserialize<RealEstateData>(json, options);
                    if (realEstateData != null)
                    {
                        RealEstatePropertyType = realEstateData.PropertyType;
                        RealEstateAddress = realEstateData.Address;
                        RealEstateCity = realEstateData.City;
                        RealEstateState = realEstateData.State;
                        RealEstateZip = realEstateData.Zip;
                        PurchasePrice = realEstateData.PurchasePrice;
                        EstimatedValue = realEstateData.EstimatedValue;
                        SquareFeet = realEstateData.SquareFeet;
                        Bedrooms = realEstateData.Bedrooms;
                        Bathrooms = realEstateData.Bathrooms;
                        YearBuilt = realEstateData.YearBuilt;
                        PropertyTax = realEstateData.PropertyTax;
                    }
                    break;

                case AccountType.Vehicle:
                    var vehicleData = JsonSerializer.Deserialize<VehicleData>(json, options);
                    if (vehicleData != null)
                    {
                        VehicleMake = vehicleData.Make;
                        VehicleModel = vehicleData.Model;
                        VehicleYear = vehicleData.Year;
                        VehicleVin = vehicleData.Vin;
                        LicensePlate = vehicleData.LicensePlate;
                        CurrentMileage = vehicleData.CurrentMileage;
                        VehicleEstimatedValue = vehicleData.EstimatedValue;
                        VehiclePurchasePrice = vehicleData.PurchasePrice;
                    }
                    break;
            }
        }
        catch { /* Ignore deserialization errors */ }
    }

    /// <summary>
    /// Restores every type-specific field to its field-initializer default. Each write goes through
    /// its change handler; for example, setting PaymentAmount to null clears the manual-payment
    /// flag.
    /// </summary>
    private void ResetTypeSpecificFields()
    {
        InterestRate = null;
        IsFdicInsured = true;
        CreditLimit = null;
        Apr = null;
        AnnualFee = null;
        CardNetwork = null;
        RewardsProgram = null;
        LoanNumber = null;
        OriginalLoanAmount = null;
        // PurchasePrice is shared by the loan and real estate groups, which is why it is set both
        // here and further down.
        PurchasePrice = null;
        DownPayment = null;
        LoanInterestRate = null;
        LoanInterestType = "Fixed";
        TermMonths = null;
        PaymentAmount = null;
        PaymentFrequency = "Monthly";
        LenderName = null;
        MaturityDate = null;
        PropertyAddress = null;
        NextPaymentDate = null;
        LoanStartDate = null;
        EscrowAmount = null;
        HasPmi = false;
        PmiAmount = null;
        LoanCreditLimit = null;
        DrawPeriodEndDate = null;
        ExtraPaymentAmount = null;
        RatePeriods.Clear();
        TaxAdvantaged = false;
        PlanProvider = null;
        ContributionLimit = null;
        EmployerMatchPercent = null;
        Beneficiary = null;
        CostBasisMethod = "AverageCost";
        RealEstatePropertyType = "SingleFamily";
        RealEstateAddress = null;
        RealEstateCity = null;
        RealEstateState = null;
        RealEstateZip = null;
        PurchasePrice = null;
        EstimatedValue = null;
        SquareFeet = null;
        Bedrooms = null;
        Bathrooms = null;
        YearBuilt = null;
        PropertyTax = null;
        VehicleMake = null;
        VehicleModel = null;
        VehicleYear = null;
        VehicleVin = null;
        LicensePlate = null;
        CurrentMileage = null;
        VehicleEstimatedValue = null;
        VehiclePurchasePrice = null;
    }

    /// <summary>
    /// The order of steps matters. AccountId is set first so IsEditing is true, which makes
    /// TrySyncOpeningBalanceFromLoan skip. The type is selected before the JSON is read, because
    /// LoadTypeSpecificData chooses its data class from it.
    /// </summary>
    public void LoadAccount(RenlaRa.Application.Accounts.DTOs.AccountDto account, IAccountCredentialEncryptionService? credentialEncryption = null)
    {
        AccountId = account.Id;
        // Setting Name also runs OnNameChanged, which refreshes the Save command's enabled state.
        Name = account.Name;

        var accountType = ParseAccountType(account.AccountType);
        // Clearing the selection first makes the next assignment a real change even when the
        // loaded type equals the current one, so the type handler and every dependent notification
        // run.
        SelectedAccountTypeOption = null;
        SelectedAccountTypeOption = AccountTypes.FirstOrDefault(t => t.Type == accountType)
                                    ?? AccountTypes.FirstOrDefault();

        Institution = account.InstitutionName;
        // Keeps only the last four characters when there are at least four: "****1234" becomes
        // "1234". Shorter values and null are kept as they are.
        AccountNumber = account.AccountNumberMasked?.Length >= 4
            ? account.AccountNumberMasked[^4..]
            : account.AccountNumberMasked;
        // Liabilities are edited as positive amounts: a stored -250000 appears as 250000. Other
        // classes keep their sign.
        OpeningBalance = account.FinancialClass == "Liability"
            ? Math.Abs(account.OpeningBalance)
            : account.OpeningBalance;
        OpeningDate = account.OpeningDate.ToDateTime(TimeOnly.MinValue);
        IncludeInNetWorth = account.IncludeInNetWorth;
        NegateStatementAmounts = account.NegateStatementAmounts;
        // Both "Business" and "Both" set the business flag; any other usage value clears it.
        IsBusiness = account.UsageType == "Business" || account.UsageType == "Both";
        Notes = account.Notes;

        // Login/credential fields
        AccountUrl = account.AccountUrl;
        // The ciphertexts are kept so the encrypted-credential getters can return them when the
        // clear-text fields are left empty.
        _userNameEncrypted = account.UserNameEncrypted;
        _passwordEncrypted = account.PasswordEncrypted;

        // Decrypt credentials for display
        if (credentialEncryption != null)
        {
            // Runs only when an encryption service is passed; without one, LoginUserName and
            // LoginPassword keep whatever values they already had.
            LoginUserName = !string.IsNullOrEmpty(account.UserNameEncrypted)
                ? credentialEncryption.Decrypt(account.UserNameEncrypted)
                : null;
            LoginPassword = !string.IsNullOrEmpty(account.PasswordEncrypted)
                ? credentialEncryption.Decrypt(account.PasswordEncrypted)
                : null;
        }

        // Credentials start masked every time an account is loaded.
        IsUserNameRevealed = false;
        IsPasswordRevealed = false;

        // Load type-specific data
        LoadTypeSpecificData(account.TypeSpecificDataJson);

        // Trigger dependent property updates
        OnPropertyChanged(nameof(IsEditing));
        // These derived values depend on AccountId, whose setter raises no notification, so
        // bindings are refreshed explicitly once the load is complete.
        OnPropertyChanged(nameof(DialogTitle));
        OnPropertyChanged(nameof(SaveButtonText));
        OnPropertyChanged(nameof(SelectedAccountType));
    }

    /// <summary>
    /// Maps the stored type name to the desktop enum by exact, case-sensitive match; any unknown
    /// string becomes OtherAsset instead of throwing.
    /// </summary>
    private static AccountType ParseAccountType(string accountType) => accountType switch
    {
        "Checking" => AccountType.Checking,
        "Savings" => AccountType.Savings,
        "MoneyMarket" => AccountType.MoneyMarket,
        "Cash" => AccountType.Cash,
        "CreditCard" => AccountType.CreditCard,
        "LineOfCredit" => AccountType.LineOfCredit,
        "Brokerage" => AccountType.Brokerage,
        "TraditionalIRA" => AccountType.TraditionalIRA,
        "RothIRA" => AccountType.RothIRA,
        "Account401k" => AccountType.Account401k,
        "Account403b" => AccountType.Account403b,
        "Plan529" => AccountType.Plan529,
        "HSA" => AccountType.HSA,
        "CryptoWallet" => AccountType.CryptoWallet,
        "RSU" => AccountType.RSU,
        "Mortgage" => AccountType.Mortgage,
        "AutoLoan" => AccountType.AutoLoan,
        "StudentLoan" => AccountType.StudentLoan,
        "PersonalLoan" => AccountType.PersonalLoan,
        "HELOC" => AccountType.HELOC,
        "RealEstate" => AccountType.RealEstate,
        "Vehicle" => AccountType.Vehicle,
        "OtherAsset" => AccountType.OtherAsset,
        "AccountsReceivable" => AccountType.AccountsReceivable,
        "AccountsPayable" => AccountType.AccountsPayable,
        "OtherLiability" => AccountType.OtherLiability,
        _ => AccountType.OtherAsset,
    };

    /// <summary>
    /// Returns the instance to a new-account state for reuse. AccountId is cleared first so
    /// IsEditing is false during the field writes below. Selecting Checking before the
    /// type-specific reset keeps the loan handlers from recomputing anything, because
    /// ShowLoanFields is false.
    /// </summary>
    public void Reset()
    {
        AccountId = null;
        Name = string.Empty;
        SelectedAccountTypeOption = AccountTypes.FirstOrDefault(t => t.Type == AccountType.Checking);
        Institution = null;
        AccountNumber = null;
        OpeningBalance = 0;
        OpeningDate = DateTime.Today;
        IncludeInNetWorth = true;
        NegateStatementAmounts = false;
        IsBusiness = false;
        Notes = null;
        AccountUrl = null;
        LoginUserName = null;
        LoginPassword = null;
        _userNameEncrypted = null;
        _passwordEncrypted = null;
        IsUserNameRevealed = false;
        IsPasswordRevealed = false;
        DialogResult = null;
        // Runs after OpeningBalance is set to 0, which has already cleared the manual-balance
        // flag, so the next new loan can sync its balance again.
        ResetTypeSpecificFields();

        // Clear attachments
        AttachmentPanel?.ClearEntity();

        // As in LoadAccount, these properties depend on AccountId and must be announced by hand
        // after it is cleared.
        OnPropertyChanged(nameof(IsEditing));
        OnPropertyChanged(nameof(DialogTitle));
        OnPropertyChanged(nameof(SaveButtonText));
        OnPropertyChanged(nameof(SelectedAccountType));
    }
}
