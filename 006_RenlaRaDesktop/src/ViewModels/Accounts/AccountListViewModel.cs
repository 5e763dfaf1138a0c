using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.Commands.CreateAccount;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Commands.DeleteAccount;
using RenlaRa.Application.Accounts.Commands.UpdateAccount;
using RenlaRa.Application.Accounts.Queries.GetAccountTransactionCount;
using RenlaRa.Application.Accounts.Queries.GetAccountById;
using RenlaRa.Application.Accounts.Queries.GetAccountLastTransactionDate;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Accounts.Queries.GetAccountBalanceSummary;
using RenlaRa.Application.Marketplace.Queries.GetMarketplaceAccounts;
using RenlaRa.Application.RealEstate.Services;
using RenlaRa.Application.Reconciliation.Queries.GetReconciliations;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Services.Performance;
using RenlaRa.Desktop.ViewModels.Loans;
using RenlaRa.Desktop.ViewModels.RealEstate;
using AppServices = RenlaRa.Desktop.Services;
using RenlaRa.Domain.Accounts;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.AI.Interfaces;
using System.Diagnostics.CodeAnalysis;

namespace RenlaRa.Desktop.ViewModels.Accounts;

/// <summary>
/// ViewModel for the account management list view
/// </summary>
public partial class AccountListViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    private readonly IMediator _mediator;
    private readonly INavigationService _navigationService;
    private readonly IAccountCredentialEncryptionService _credentialEncryption;
    private readonly IPerformanceMetrics _perfMetrics;
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    private readonly IStatementAIParser? _statementParser;
    private readonly ILoggerFactory? _loggerFactory;
    private readonly IAttachmentStorageService? _attachmentStorageService;
    private bool _needsReload;
    private List<AccountSummaryDto> _allAccounts = new();
    private Dictionary<Guid, int> _transactionCounts = new();
    private Dictionary<Guid, DateTime?> _lastTransactionDates = new();
    private Dictionary<Guid, int?> _daysSinceReconciled = new();

    /// <summary>
    /// All account groups shown in the list
    /// </summary>
    public ObservableCollection<AccountGroupViewModel> AccountGroups { get; } = new();

    /// <summary>
    /// Available group filter options
    /// </summary>
    public ObservableCollection<string> GroupFilterOptions { get; } = new()
    {
        "All Groups",
        "Cash & Banking",
        "Credit Cards",
        "Investments",
        "Loans",
        "Other"
    };

    /// <summary>
    /// Selected group filter
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAccounts))]
    [NotifyPropertyChangedFor(nameof(ShowEmptyState))]
    private string _selectedGroupFilter = "All Groups";

    /// <summary>
    /// Whether to hide accounts with zero balance
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAccounts))]
    [NotifyPropertyChangedFor(nameof(ShowEmptyState))]
    private bool _hideZeroBalanceAccounts;

    /// <summary>
    /// Whether to hide hidden accounts (default: true)
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAccounts))]
    [NotifyPropertyChangedFor(nameof(ShowEmptyState))]
    private bool _hideHiddenAccounts = true;

    /// <summary>
    /// Whether to hide accounts with no transactions (default: false)
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAccounts))]
    [NotifyPropertyChangedFor(nameof(ShowEmptyState))]
    private bool _hideAccountsWithNoTransactions;

    /// <summary>
    /// Currently selected account
    /// </summary>
    [ObservableProperty]
    private AccountRowViewModel? _selectedAccount;

    /// <summary>
    /// Whether the detail panel is visible
    /// </summary>
    [ObservableProperty]
    private bool _isDetailPanelVisible;

    /// <summary>
    /// Whether the account editor dialog is open
    /// </summary>
    [ObservableProperty]
    private bool _isEditorDialogOpen;

    /// <summary>
    /// Whether the delete confirmation dialog is open
    /// </summary>
    [ObservableProperty]
    private bool _isDeleteDialogOpen;

    /// <summary>
    /// Account being modified (for edit or delete)
    /// </summary>
    [ObservableProperty]
    private AccountRowViewModel? _accountBeingModified;

    /// <summary>
    /// Whether the account being deleted has transactions
    /// </summary>
    [ObservableProperty]
    private bool _deleteAccountHasTransactions;

    /// <summary>
    /// Confirmation text for deletion (must match account name for accounts with transactions)
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanConfirmDelete))]
    private string _deleteConfirmationName = string.Empty;

    /// <summary>
    /// Whether the delete confirmation is valid
    /// </summary>
    public bool CanConfirmDelete => !DeleteAccountHasTransactions ||
        (AccountBeingModified != null &&
         DeleteConfirmationName.Trim().Equals(AccountBeingModified.Name.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The account editor view model
    /// </summary>
    [ObservableProperty]
    private AccountEditorViewModel? _editorViewModel;

    /// <summary>
    /// Whether the amortization schedule dialog is open
    /// </summary>
    [ObservableProperty]
    private bool _isAmortizationDialogOpen;

    /// <summary>
    /// The amortization view model
    /// </summary>
    [ObservableProperty]
    private LoanAmortizationViewModel? _amortizationViewModel;

    /// <summary>
    /// Whether the mortgage wizard dialog is open
    /// </summary>
    [ObservableProperty]
    private bool _isMortgageWizardOpen;

    /// <summary>
    /// The mortgage wizard view model
    /// </summary>
    [ObservableProperty]
    private MortgageWizardViewModel? _mortgageWizardViewModel;

    /// <summary>
    /// Whether the selected account is a loan (can show amortization)
    /// </summary>
    public bool IsSelectedAccountLoan =>
        SelectedAccount?.Type is AppServices.AccountType.Mortgage or AppServices.AccountType.AutoLoan or AppServices.AccountType.StudentLoan or AppServices.AccountType.PersonalLoan or AppServices.AccountType.HELOC;

    /// <summary>
    /// Whether there are any accounts to display
    /// </summary>
    public bool HasAccounts => AccountGroups.Any(g => g.HasAccounts);

    /// <summary>
    /// Whether to show the empty state
    /// </summary>
    public bool ShowEmptyState => !HasAccounts && !IsLoading;

    /// <summary>
    /// Total of all asset accounts (positive balances)
    /// </summary>
    [ObservableProperty]
    private decimal _totalAssets;

    /// <summary>
    /// Total of all liability accounts (negative balances, shown as positive)
    /// </summary>
    [ObservableProperty]
    private decimal _totalLiabilities;

    /// <summary>
    /// Net worth (assets - liabilities)
    /// </summary>
    [ObservableProperty]
    private decimal _netWorth;

    public AccountListViewModel(
        IMediator mediator,
        INotificationService notificationService,
        INavigationService navigationService,
        IAccountCredentialEncryptionService credentialEncryption,
        ILogger<AccountListViewModel> logger,
        IPerformanceMetrics perfMetrics,
        ICacheInvalidationService? cacheInvalidationService = null,
        IStatementAIParser? statementParser = null,
        ILoggerFactory? loggerFactory = null,
        IAttachmentStorageService? attachmentStorageService = null)
    {
        _mediator = mediator;
        _navigationService = navigationService;
        _credentialEncryption = credentialEncryption;
        _perfMetrics = perfMetrics;
        _cacheInvalidationService = cacheInvalidationService;
        _statementParser = statementParser;
        _loggerFactory = loggerFactory;
        _attachmentStorageService = attachmentStorageService;
        NotificationService = notificationService;
        Logger = logger;

        InitializeGroups();

        // Subscribe to cache invalidation events
        if (_cacheInvalidationService != null)
        {
            _cacheInvalidationService.CacheInvalidated += OnCacheInvalidated;
        }
    }

    private void OnCacheInvalidated(object? sender, CacheInvalidatedEventArgs e)
    {
        // Only account-related or full invalidations mark the list stale. Other cache types are
        // ignored.
        if (e.CacheType == CacheType.All || e.CacheType == CacheType.Accounts)
        {
            _needsReload = true;
        }
    }

    private void InitializeGroups()
    {
        // The order added here is the display order of the groups. FilterAccounts expects exactly
        // one group per type.
        AccountGroups.Add(new AccountGroupViewModel(AccountGroupType.CashAndBanking));
        AccountGroups.Add(new AccountGroupViewModel(AccountGroupType.CreditCards));
        AccountGroups.Add(new AccountGroupViewModel(AccountGroupType.Investments));
        AccountGroups.Add(new AccountGroupViewModel(AccountGroupType.Loans));
        AccountGroups.Add(new AccountGroupViewModel(AccountGroupType.Other));
    }

    #region INavigationAware

    /// <summary>
    /// Called when navigated to this page
    /// </summary>
    public void OnNavigatedTo(object? parameter)
    {
        // The stale flag and the dirty mark are cleared here because a full reload follows
        // unconditionally.
        if (_needsReload)
        {
            _needsReload = false;
            _cacheInvalidationService?.ClearDirty(CacheType.Accounts);
        }
        // Always reload to ensure fresh data after editing accounts
        LoadAccountsAsync();
    }

    /// <summary>
    /// Called when navigating away from this page
    /// </summary>
    public void OnNavigatedFrom()
    {
    }

    #endregion

    #region ICacheableViewModel

    /// <summary>
    /// Indicates this ViewModel should be cached while the account editor dialog is open
    /// </summary>
    public bool ShouldCache => IsEditorDialogOpen || IsDeleteDialogOpen;

    /// <summary>
    /// Called when this ViewModel is restored from cache.
    /// </summary>
    public void OnRestoredFromCache()
    {
        // When restored from cache, the list reloads only if an accounts invalidation arrived
        // while it was cached, so an open editor or delete dialog keeps its state.
        if (_needsReload)
        {
            _needsReload = false;
            LoadAccountsAsync();
        }

        // Restore dialog-related bindings
        OnPropertyChanged(nameof(EditorViewModel));
        OnPropertyChanged(nameof(IsEditorDialogOpen));
        OnPropertyChanged(nameof(IsDeleteDialogOpen));
    }

    #endregion

    /// <summary>
    /// Load all accounts from the database
    /// </summary>
    [RelayCommand]
    private async Task LoadAccountsAsync()
    {
        // Setting IsLoading true first keeps the empty-state message hidden while the groups are
        // briefly empty during a reload.
        IsLoading = true;
        ClearError();

        try
        {
            using (_perfMetrics?.TimeOperation("LoadAccounts"))
            {
                // Fetch all accounts, then leave out marketplace clearing accounts
                var allFromDb = await _mediator.Send(new GetAllAccountsQuery(IncludeClosed: true));
                var clearingAccountIds = new HashSet<Guid>();
                // Failures here are swallowed on purpose so that a marketplace lookup error cannot
                // stop the account list from loading. The only cost is that clearing accounts stay
                // visible.
                try
                {
                    var marketplaceAccounts = await _mediator.Send(new GetMarketplaceAccountsQuery());
                    foreach (var m in marketplaceAccounts)
                        clearingAccountIds.Add(m.ClearingAccountId);
                }
                catch { /* Best-effort — missing clearing account set is non-fatal */ }

                // When the marketplace query fails or returns nothing, the set is empty and every
                // account from the database is kept, clearing accounts included. Otherwise any
                // account whose Id matches a marketplace ClearingAccountId is dropped from the
                // list.
                _allAccounts = clearingAccountIds.Count > 0
                    ? allFromDb.Where(a => !clearingAccountIds.Contains(a.Id)).ToList()
                    : allFromDb.ToList();
            }

            _transactionCounts.Clear();
            _lastTransactionDates.Clear();
            foreach (var account in _allAccounts)
            {
                var txCount = await _mediator.Send(new GetAccountTransactionCountQuery(account.Id));
                // Counts are fetched one account at a time. N accounts cost N count queries, up to
                // N more for last-transaction dates and N reconciliation queries, all awaited in
                // sequence.
                _transactionCounts[account.Id] = txCount;

                // Query last transaction date for accounts without bank connection
                if (!account.HasBankConnection)
                {
                    // Only accounts without a bank connection get a last-transaction date.
                    // Connected accounts have no dictionary entry, so their rows receive null.
                    var lastTxDate = await _mediator.Send(new GetAccountLastTransactionDateQuery(account.Id));
                    _lastTransactionDates[account.Id] = lastTxDate;
                }
            }

            // Load last reconciliation dates for all accounts
            _daysSinceReconciled.Clear();
            foreach (var account in _allAccounts)
            {
                try
                {
                    var reconciliations = await _mediator.Send(
                        new GetReconciliationsQuery(account.Id, IncludeInProgress: false));
                    // Only the first entry the query returns is used; in-progress reconciliations
                    // are excluded by the query flag.
                    var lastCompleted = reconciliations.FirstOrDefault();
                    if (lastCompleted?.CompletedAt != null)
                    {
                        // Whole days since the last completed reconciliation, cut toward zero by
                        // the int cast. For example, a reconciliation completed 2 days and 18
                        // hours ago gives 2. Accounts whose first returned entry has no
                        // CompletedAt get no entry, so their row shows null.
                        _daysSinceReconciled[account.Id] =
                            (int)(DateTime.Now - lastCompleted.CompletedAt.Value).TotalDays;
                    }
                }
                catch
                {
                    // Best-effort — not all accounts have reconciliation history
                }
            }

            LogInfo("Loaded {Count} accounts", _allAccounts.Count);
            FilterAccounts();
            // Totals come from a separate summary query, not from the filtered rows. Group
            // filters, hide flags and the clearing-account exclusion therefore never change Total
            // Assets, Total Liabilities or Net Worth.
            await UpdateTotalsAsync();
            // HasAccounts and ShowEmptyState are computed, so they must be raised by hand once the
            // groups are refilled. ShowEmptyState also depends on IsLoading, which is still true
            // at this point and is cleared in finally.
            OnPropertyChanged(nameof(HasAccounts));
            OnPropertyChanged(nameof(ShowEmptyState));
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "load accounts");
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Filter accounts based on current filter settings
    /// </summary>
    private void FilterAccounts()
    {
        // Clear all groups
        foreach (var group in AccountGroups)
        {
            // Every group is emptied and rebuilt from _allAccounts on each filter change; no
            // database query runs here.
            group.Clear();
        }

        // Determine group filter
        AccountGroupType? targetGroup = SelectedGroupFilter switch
        {
            "Cash & Banking" => AccountGroupType.CashAndBanking,
            "Credit Cards" => AccountGroupType.CreditCards,
            "Investments" => AccountGroupType.Investments,
            "Loans" => AccountGroupType.Loans,
            "Other" => AccountGroupType.Other,
            _ => null // All Groups
        };

        // Filter and group accounts
        foreach (var account in _allAccounts)
        {
            // Apply filters
            // Skip archived accounts (soft-deleted)
            if (account.Status == "Archived")
                continue;

            // "Hidden" means a status of Closed. ToggleHideAccount produces it with
            // CloseAccountCommand and undoes it with ReopenAccountCommand. Archived accounts are
            // skipped above whatever the filters say.
            if (HideHiddenAccounts && account.Status == "Closed")
                continue;

            // Only an exact zero balance is hidden. For example, -0.01 or 0.01 still shows.
            if (HideZeroBalanceAccounts && account.CurrentBalance == 0)
                continue;

            // An account missing from the counts dictionary counts as zero transactions, so it is
            // hidden when HideAccountsWithNoTransactions is on.
            var hasTransactions = _transactionCounts.GetValueOrDefault(account.Id, 0) > 0;
            if (HideAccountsWithNoTransactions && !hasTransactions)
                continue;

            // Rows are grouped by the account type string. The group filter is applied after the
            // other filters, so it can only narrow the result.
            var groupType = AccountRowViewModel.GetGroupTypeFromString(account.AccountType);

            // Apply group filter
            if (targetGroup.HasValue && groupType != targetGroup.Value)
                continue;

            var accountRow = CreateAccountRowViewModel(account);

            // One group exists for each AccountGroupType from InitializeGroups. A type with no
            // matching group would leave the row silently dropped.
            var accountGroup = AccountGroups.FirstOrDefault(g => g.GroupType == groupType);
            accountGroup?.AddAccount(accountRow);
        }

        OnPropertyChanged(nameof(HasAccounts));
        OnPropertyChanged(nameof(ShowEmptyState));
    }

    /// <summary>
    /// Create an AccountRowViewModel from an AccountSummaryDto
    /// </summary>
    private AccountRowViewModel CreateAccountRowViewModel(AccountSummaryDto accountDto)
    {
        return new AccountRowViewModel(accountDto)
        {
            OnSelect = SelectAccount,
            OnEditRequested = EditAccount,
            OnDeleteRequested = ConfirmDeleteAccount,
            OnHideToggleRequested = ToggleHideAccount,
            TransactionCount = _transactionCounts.GetValueOrDefault(accountDto.Id, 0),
            DaysSinceReconciled = _daysSinceReconciled.GetValueOrDefault(accountDto.Id),
            LastTransactionDate = _lastTransactionDates.GetValueOrDefault(accountDto.Id)
        };
    }

    /// <summary>
    /// Calculate total assets, liabilities, and net worth from all accounts
    /// </summary>
    private async Task UpdateTotalsAsync()
    {
        // Fetch the authoritative net worth from DB to exactly match the Dashboard
        var summary = await _mediator.Send(new GetAccountBalanceSummaryQuery());
        TotalAssets = summary.TotalAssets;
        TotalLiabilities = summary.TotalLiabilities;
        NetWorth = summary.NetWorth;
    }

    /// <summary>
    /// Select an account to show details
    /// </summary>
    private void SelectAccount(AccountRowViewModel account)
    {
        // Deselect previous
        if (SelectedAccount != null)
        {
            SelectedAccount.IsSelected = false;
        }

        // Select new account
        account.IsSelected = true;
        SelectedAccount = account;
        IsDetailPanelVisible = true;
        // These computed properties depend on SelectedAccount and are not tied to it by
        // attributes, so they are raised by hand after the selection changes.
        OnPropertyChanged(nameof(IsSelectedAccountLoan));
        OnPropertyChanged(nameof(HasGroupReport));
        OnPropertyChanged(nameof(SelectedAccountReportName));

        // Load loan/payment details if not already loaded
        if (!account.FullDetailsLoaded)
        {
            // Not awaited, so selection is immediate. FullDetailsLoaded stops repeat fetches on
            // later selections of the same row.
            _ = LoadAccountDetailsAsync(account);
        }
    }

    /// <summary>
    /// Load full account details (including LoanDetails/PaymentDetails) for the selected account
    /// </summary>
    private async Task LoadAccountDetailsAsync(AccountRowViewModel account)
    {
        try
        {
            var accountDto = await _mediator.Send(new GetAccountByIdQuery(account.Id));
            if (accountDto != null)
            {
                account.LoadLoanDetails(accountDto);
            }
        }
        catch (Exception ex)
        {
            // Silently fail - loan details are optional
            LogWarning("Could not load account details for {AccountId}: {Message}", account.Id, ex.Message);
        }
    }

    /// <summary>
    /// Close the detail panel
    /// </summary>
    [RelayCommand]
    private void CloseDetailPanel()
    {
        if (SelectedAccount != null)
        {
            SelectedAccount.IsSelected = false;
        }

        SelectedAccount = null;
        IsDetailPanelVisible = false;
    }

    /// <summary>
    /// Open dialog to add a new account
    /// </summary>
    [RelayCommand]
    private void AddAccount()
    {
        EditorViewModel = new AccountEditorViewModel
        {
            OnSave = SaveAccountAsync,
            OnCancel = CloseEditorDialog,
            OnLaunchMortgageWizard = LaunchMortgageWizardFromEditor
        };
        IsEditorDialogOpen = true;
    }

    /// <summary>
    /// Edit an existing account
    /// </summary>
    private async void EditAccount(AccountRowViewModel account)
    {
        // The full account is fetched before anything opens. If it is not found, no dialog appears
        // and AccountBeingModified is left unchanged.
        AccountDto? accountDto;
        try
        {
            accountDto = await _mediator.Send(new GetAccountByIdQuery(account.Id));
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "load account");
            return;
        }
        if (accountDto == null)
        {
            return;
        }

        AccountBeingModified = account;
        var editorVm = new AccountEditorViewModel
        {
            OnSave = SaveAccountAsync,
            OnCancel = CloseEditorDialog
        };

        if (_attachmentStorageService is not null)
        {
            // The attachment panel is set up only when a storage service was injected, and before
            // LoadAccount runs.
            editorVm.InitializeAttachmentPanel(_mediator, _attachmentStorageService);
        }

        editorVm.LoadAccount(accountDto, _credentialEncryption);
        EditorViewModel = editorVm;
        IsEditorDialogOpen = true;
        // Attachments load after the dialog is shown and are not awaited.
        editorVm.LoadAttachmentsAsync();

        // Initialize PropertyValueSection for RealEstate accounts
        if (accountDto.AccountType == "RealEstate")
        {
            // The valuation section is attached only for RealEstate accounts and loads in the
            // background after the dialog opens.
            _ = InitializePropertyValueSectionAsync(editorVm, accountDto);
        }
    }

    /// <summary>
    /// Initialize the property valuation section for a RealEstate account in edit mode
    /// </summary>
    private async Task InitializePropertyValueSectionAsync(
        AccountEditorViewModel editor,
        AccountDto accountDto)
    {
        try
        {
            // Resolved from the app container on demand, so a missing registration surfaces as the
            // non-fatal warning below.
            var valuationService = App.GetRequiredService<IPropertyValuationService>();

            // Create the section VM — started in inline/empty mode, LoadAsync may upgrade to full mode
            var purchasePrice = editor.PurchasePrice;
            // The section starts with a property only when the editor has a non-blank street
            // address.
            var hasProperty = !string.IsNullOrWhiteSpace(editor.RealEstateAddress);
            var section = new PropertyValueSectionViewModel(
                _mediator,
                valuationService,
                accountDto.Id,
                purchasePrice,
                hasProperty);

            // Set property details from the editor so web lookup can auto-run
            section.SetPropertyDetails(
                editor.Name,
                editor.RealEstateAddress ?? string.Empty,
                editor.RealEstateCity ?? string.Empty,
                editor.RealEstateState ?? string.Empty,
                editor.RealEstateZip ?? string.Empty,
                editor.RealEstatePropertyType,
                editor.Bedrooms,
                editor.Bathrooms,
                editor.SquareFeet,
                editor.YearBuilt,
                lotSizeAcres: null,
                purchaseDate: null);

            // The section is assigned before LoadAsync, so the editor shows it while its data
            // loads.
            editor.PropertyValueSection = section;
            await section.LoadAsync();
        }
        catch (Exception ex)
        {
            // Non-fatal: property valuation section is optional
            Logger?.LogWarning(ex, "Could not initialize property valuation section for account {AccountId}", accountDto.Id);
        }
    }

    /// <summary>
    /// Edit the selected account (from detail panel)
    /// </summary>
    [RelayCommand]
    private void EditSelectedAccount()
    {
        if (SelectedAccount != null)
        {
            EditAccount(SelectedAccount);
        }
    }

    /// <summary>
    /// Save the current account (add or edit)
    /// </summary>
    private async void SaveAccountAsync(AccountEditorViewModel editor)
    {
        try
        {
            if (editor.IsEditing && editor.AccountId.HasValue)
            {
                var domainAccountType = editor.SelectedAccountType.ToDomainAccountType();

                var updateRequest = new UpdateAccountRequest
                {
                    Name = editor.Name,
                    AccountType = domainAccountType,
                    InstitutionName = editor.Institution,
                    AccountNumber = editor.AccountNumber,
                    IncludeInNetWorth = editor.IncludeInNetWorth,
                    NegateStatementAmounts = editor.NegateStatementAmounts,
                    Notes = editor.Notes,
                    OpeningBalance = domainAccountType.GetDefaultFinancialClass() == FinancialClass.Liability
                        ? -Math.Abs(editor.OpeningBalance)
                        : editor.OpeningBalance,
                    OpeningDate = editor.OpeningDate.HasValue ? DateOnly.FromDateTime(editor.OpeningDate.Value) : null,
                    UsageType = editor.IsBusiness ? UsageType.Business : UsageType.Personal,
                    TypeSpecificDataJson = editor.GetTypeSpecificDataJson(),
                    // Login URL → Account.AccountUrl; username/password are encrypted
                    // OS-native before reaching the command (no plaintext over MediatR).
                    AccountUrl = editor.AccountUrl,
                    UserNameEncrypted = editor.GetEncryptedUserName(_credentialEncryption),
                    PasswordEncrypted = editor.GetEncryptedPassword(_credentialEncryption)
                };

                await _mediator.Send(new UpdateAccountCommand(editor.AccountId.Value, updateRequest));
            }
            else
            {
                var domainAccountType = editor.SelectedAccountType.ToDomainAccountType();

                // A new account defaults to today when no opening date is given and is always
                // created in USD. An update instead sends null when the date is empty.
                var createRequest = new CreateAccountRequest
                {
                    Name = editor.Name,
                    Type = domainAccountType,
                    FinancialClass = domainAccountType.GetDefaultFinancialClass(),
                    InstitutionName = editor.Institution,
                    AccountNumber = editor.AccountNumber,
                    OpeningBalance = domainAccountType.GetDefaultFinancialClass() == FinancialClass.Liability
                        ? -Math.Abs(editor.OpeningBalance)
                        : editor.OpeningBalance,
                    CurrencyCode = "USD",
                    OpeningDate = editor.OpeningDate.HasValue ? DateOnly.FromDateTime(editor.OpeningDate.Value) : DateOnly.FromDateTime(DateTime.Today),
                    UsageType = editor.IsBusiness ? UsageType.Business : UsageType.Personal,
                    TypeSpecificDataJson = editor.GetTypeSpecificDataJson(),
                    // Login URL → Account.AccountUrl; username/password are encrypted
                    // OS-native before reaching the command (no plaintext over MediatR).
                    AccountUrl = editor.AccountUrl,
                    UserNameEncrypted = editor.GetEncryptedUserName(_credentialEncryption),
                    PasswordEncrypted = editor.GetEncryptedPassword(_credentialEncryption)
                };

                await _mediator.Send(new CreateAccountCommand(createRequest));
            }

            // The reason tag follows editor.IsEditing, so a new account is reported as created and
            // an edit as updated.
            _cacheInvalidationService?.InvalidateAccounts(editor.IsEditing ? "AccountUpdated" : "AccountCreated");

            // The dialog is closed before the reload, so it does not stay up while accounts load.
            // Closing also clears AccountBeingModified.
            CloseEditorDialog();
            await LoadAccountsAsync();

            ShowSuccess("Account saved successfully");
            LogInfo("Account saved: {AccountName}", editor.Name);
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "save account");
        }
    }

    /// <summary>
    /// Close the account editor dialog
    /// </summary>
    private void CloseEditorDialog()
    {
        IsEditorDialogOpen = false;
        EditorViewModel = null;
        AccountBeingModified = null;
    }

    /// <summary>
    /// Launch the mortgage wizard from account editor (existing account import path)
    /// </summary>
    private void LaunchMortgageWizardFromEditor()
    {
        // The editor closes first, so only one overlay is open at a time. The wizard is started
        // with no existing account Id.
        CloseEditorDialog();
        OpenMortgageWizard(null);
    }

    /// <summary>
    /// Open the mortgage wizard overlay for the given (optional) target account.
    /// </summary>
    private void OpenMortgageWizard(Guid? existingAccountId)
    {
        MortgageWizardViewModel = new MortgageWizardViewModel(
            _mediator,
            _statementParser,
            existingAccountId,
            _loggerFactory?.CreateLogger<MortgageWizardViewModel>())
        {
            OnComplete = OnMortgageWizardComplete,
            OnCancel = OnMortgageWizardCancel
        };
        IsMortgageWizardOpen = true;
    }

    /// <summary>
    /// Handle mortgage wizard completion
    /// </summary>
    private async void OnMortgageWizardComplete(Guid accountId)
    {
        try
        {
            IsMortgageWizardOpen = false;
            // The wizard's view model is released before the reload so it is not kept alive.
            MortgageWizardViewModel = null;

            _cacheInvalidationService?.InvalidateAccounts("MortgageWizardCompleted");
            // The wizard can create transactions as well as an account, so both caches are
            // invalidated.
            _cacheInvalidationService?.InvalidateTransactions("MortgageWizardCompleted");

            await LoadAccountsAsync();
            ShowSuccess("Mortgage account created successfully");
        }
        catch (Exception ex)
        {
            Logger?.LogError(ex, "Failed to handle mortgage wizard completion");
        }
    }

    /// <summary>
    /// Handle mortgage wizard cancel
    /// </summary>
    private void OnMortgageWizardCancel()
    {
        IsMortgageWizardOpen = false;
        MortgageWizardViewModel = null;
    }

    /// <summary>
    /// Show delete confirmation dialog for an account
    /// </summary>
    private async void ConfirmDeleteAccount(AccountRowViewModel account)
    {
        AccountBeingModified = account;
        // The typed name is reset so text left from an earlier dialog cannot pre-confirm this
        // account.
        DeleteConfirmationName = string.Empty;

        // Check if account has transactions
        try
        {
            var query = new GetAccountTransactionCountQuery(account.Id);
            var transactionCount = await _mediator.Send(query);
            // A count above zero means the user must type the account name before CanConfirmDelete
            // allows deletion, and the delete becomes an archive instead of a hard delete.
            DeleteAccountHasTransactions = transactionCount > 0;
        }
        catch (Exception ex)
        {
            // If we can't check, assume it has transactions to be safe
            LogWarning("Could not check transaction count for account {AccountId}: {Message}",
                account.Id, ex.Message);
            // When the count cannot be read, the account is treated as having transactions. This
            // forces the typed-name check and avoids a hard delete.
            DeleteAccountHasTransactions = true;
        }

        OnPropertyChanged(nameof(CanConfirmDelete));
        IsDeleteDialogOpen = true;
    }

    /// <summary>
    /// Delete the selected account (from detail panel)
    /// </summary>
    [RelayCommand]
    private void DeleteSelectedAccount()
    {
        if (SelectedAccount != null)
        {
            ConfirmDeleteAccount(SelectedAccount);
        }
    }

    /// <summary>
    /// Confirm and execute account deletion
    /// </summary>
    [RelayCommand]
    private async Task ConfirmDeleteAsync()
    {
        if (AccountBeingModified != null)
        {
            try
            {
                // Use hard delete if no transactions, soft delete if has transactions
                var forceHardDelete = !DeleteAccountHasTransactions;
                var command = new DeleteAccountCommand(
                    AccountBeingModified.Id,
                    forceHardDelete);

                var result = await _mediator.Send(command);

                if (!result.Success)
                {
                    SetError(result.Message ?? "Could not delete account");
                    // Returning here skips CancelDelete, so on a failed result the dialog stays
                    // open alongside the error.
                    return;
                }

                _cacheInvalidationService?.InvalidateAccounts("AccountDeleted");

                // Close detail panel if deleting the selected account
                if (SelectedAccount?.Id == AccountBeingModified.Id)
                {
                    CloseDetailPanel();
                }

                await LoadAccountsAsync();

                // Show appropriate success message
                if (result.WasHardDeleted)
                {
                    ShowSuccess("Account permanently deleted");
                }
                else if (result.WasArchived)
                {
                    ShowSuccess(result.TransactionCount > 0
                        ? $"Account archived ({result.TransactionCount} transactions preserved)"
                        : "Account archived");
                }
                // AccountBeingModified is read here before CancelDelete clears it.
                LogInfo("Account deleted: {AccountId}, HardDeleted: {HardDeleted}, Archived: {Archived}",
                    AccountBeingModified.Id, result.WasHardDeleted, result.WasArchived);
            }
            catch (Exception ex)
            {
                HandleOperationError(ex, "delete account");
            }
        }

        // Reached after success, after a caught exception, or with no account set. In each case
        // the dialog closes and its fields are reset.
        CancelDelete();
    }

    /// <summary>
    /// Cancel account deletion
    /// </summary>
    [RelayCommand]
    private void CancelDelete()
    {
        IsDeleteDialogOpen = false;
        AccountBeingModified = null;
        DeleteConfirmationName = string.Empty;
        DeleteAccountHasTransactions = false;
    }

    /// <summary>
    /// Toggle hide status for an account (close or reopen)
    /// </summary>
    private async void ToggleHideAccount(AccountRowViewModel account)
    {
        try
        {
            if (account.IsHidden)
            {
                // Reopen the account
                await _mediator.Send(new Application.Accounts.Commands.ReopenAccount.ReopenAccountCommand(account.Id));
            }
            else
            {
                // Close (hide) the account
                await _mediator.Send(new Application.Accounts.Commands.CloseAccount.CloseAccountCommand(account.Id));
            }

            // Refresh the list
            _cacheInvalidationService?.InvalidateAccounts("AccountToggleHidden");
            await LoadAccountsAsync();
        }
        catch (Exception ex)
        {
            HandleOperationError(ex, "update account visibility");
        }
    }

    /// <summary>
    /// View transactions for the selected account
    /// </summary>
    [RelayCommand]
    private void ViewTransactions()
    {
        if (SelectedAccount != null)
        {
            _navigationService.NavigateTo("Transactions", SelectedAccount.Id);
        }
    }

    /// <summary>
    /// Start reconciliation for the selected account
    /// </summary>
    [RelayCommand]
    private void Reconcile()
    {
        if (SelectedAccount != null)
        {
            _navigationService.NavigateTo("Reconciliation", SelectedAccount.Id);
        }
    }

    /// <summary>
    /// View amortization schedule for the selected loan
    /// </summary>
    [RelayCommand]
    private async Task ViewAmortizationScheduleAsync()
    {
        // Guards against running on a non-loan account, since the command can still be invoked
        // directly.
        if (SelectedAccount == null || !IsSelectedAccountLoan)
        {
            return;
        }

        AmortizationViewModel = new LoanAmortizationViewModel(_mediator)
        {
            OnClose = CloseAmortizationDialog
        };
        // The dialog opens before the schedule loads, so its loading state is visible.
        IsAmortizationDialogOpen = true;
        await AmortizationViewModel.LoadScheduleAsync(SelectedAccount.Id);
    }

    /// <summary>
    /// Close the amortization dialog
    /// </summary>
    private void CloseAmortizationDialog()
    {
        IsAmortizationDialogOpen = false;
        AmortizationViewModel = null;
    }


    #region Group Summary Report Navigation

    /// <summary>
    /// Gets the display name of the summary report for the selected account's group
    /// </summary>
    public string? SelectedAccountReportName
    {
        get
        {
            if (SelectedAccount is null)
                return null;

            // This switch must stay in step with the page keys in ViewGroupReport. A group named
            // here without a key there would show a report button that does nothing.
            var group = SelectedAccount.Type.GetGroupType();
            return group switch
            {
                AppServices.AccountGroupType.Loans => "Loan Summary",
                AppServices.AccountGroupType.CreditCards => "Credit Card Summary",
                AppServices.AccountGroupType.Other => "Asset Summary",
                _ => null
            };
        }
    }

    /// <summary>
    /// Whether the selected account has a group-specific summary report
    /// </summary>
    public bool HasGroupReport => SelectedAccountReportName is not null;

    /// <summary>
    /// Navigate to the group-specific summary report for the selected account
    /// </summary>
    [RelayCommand]
    private void ViewGroupReport()
    {
        if (SelectedAccount is null)
            return;

        var group = SelectedAccount.Type.GetGroupType();
        // CashAndBanking and Investments have no summary page, so for them nothing navigates.
        string? pageKey = group switch
        {
            AppServices.AccountGroupType.Loans => "LoanSummaryReport",
            AppServices.AccountGroupType.CreditCards => "CreditCardSummaryReport",
            AppServices.AccountGroupType.Other => "AssetSummaryReport",
            _ => null
        };

        if (pageKey != null)
        {
            _navigationService.NavigateTo(pageKey);
        }
    }

    #endregion

    #region Filter Change Handlers

    /// <summary>
    /// Each filter change rebuilds the groups from the already loaded accounts without querying
    /// again.
    /// </summary>
    partial void OnSelectedGroupFilterChanged(string value) => FilterAccounts();
    partial void OnHideZeroBalanceAccountsChanged(bool value) => FilterAccounts();
    partial void OnHideHiddenAccountsChanged(bool value) => FilterAccounts();
    partial void OnHideAccountsWithNoTransactionsChanged(bool value) => FilterAccounts();
    partial void OnDeleteConfirmationNameChanged(string value) => OnPropertyChanged(nameof(CanConfirmDelete));

    #endregion
}
