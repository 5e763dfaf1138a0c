/*
 * Drives the reconciliation landing screen. It loads every non-archived account through MediatR
 * queries and adds to each its reconciled balance, its last or in-progress reconciliation and its
 * schedule state, then exposes filtered and grouped lists for the view. From a chosen account it
 * opens one child view model at a time (start dialog, manual workspace, advanced view, mortgage
 * wizard or history dialog) and sets the matching visibility flag. It wires callbacks that close
 * the child and usually reload the account list. The pair _currentSession and
 * _currentReconciliationId records the session behind the advanced view, so a cache invalidation
 * can rebuild that view from fresh register data instead of discarding it.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAllAccounts;
using RenlaRa.Application.Accounts.Queries.GetAccountBalanceBreakdown;
using RenlaRa.Application.Reconciliation.Commands.MarkTransactionCleared;
using RenlaRa.Application.Reconciliation.Coordinators;
using RenlaRa.Application.Reconciliation.Commands.UndoReconciliation;
using RenlaRa.Application.Reconciliation.DTOs;
using RenlaRa.Application.Reconciliation.Models;
using RenlaRa.Application.Reconciliation.Queries.GetReconciliationById;
using RenlaRa.Application.Reconciliation.Queries.GetReconciliationReport;
using RenlaRa.Application.Reconciliation.Queries.GetReconciliations;
using RenlaRa.Application.Reconciliation.Queries.GetReconciliationSchedule;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Banking.Queries;
using RenlaRa.Application.Transactions.Commands.CreateTransaction;
using RenlaRa.Application.Transactions.Commands.DeleteTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Reconciliation.Queries.GetUnreconciledTransactions;
using RenlaRa.Application.Reconciliation.Services;
using RenlaRa.Application.Statements.Queries.GetStatementWithLines;
using RenlaRa.Application.Statements.Services;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Accounts.Queries.GetAccountById;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Desktop.Dialogs;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.ViewModels.Accounts;
using RenlaRa.Desktop.ViewModels.Banking;
using RenlaRa.Desktop.ViewModels.Loans;
using RenlaRa.Shared.Utilities;

namespace RenlaRa.Desktop.ViewModels.Reconciliation;

/// <summary>
/// Landing page and reconciliation center for managing account reconciliations.
/// Shows list of accounts with their reconciliation status and allows starting/resuming reconciliations.
/// </summary>
public partial class ReconciliationCenterViewModel : ViewModelBase, INavigationAware, ICacheableViewModel
{
    private readonly IMediator _mediator;
    private readonly INavigationService _navigationService;
    private readonly IReconciliationSessionCoordinator _sessionCoordinator;
    private readonly IStatementParsingCoordinator _parsingCoordinator;
    private readonly IReconciliationAIService? _aiService;
    private readonly IStatementParserService? _parserService;
    private readonly IStatementAIParser? _statementAIParser;
    private readonly Microsoft.Extensions.Logging.ILogger<ReconciliationViewModel>? _logger;
    private readonly Microsoft.Extensions.Logging.ILogger<StartReconciliationViewModel>? _startReconciliationLogger;
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    private readonly ILoanReconciliationMatchingService? _loanReconciliationService;
    /// <summary>
    /// Non-nullable because every AdvancedReconciliationViewModel built in this class receives it.
    /// </summary>
    private readonly IReconciliationMatchingEngine _matchingEngine;
    private readonly ILoggerFactory? _loggerFactory;
    private readonly IUserPreferencesService? _userPreferencesService;
    private readonly IStatementFetchService? _statementFetchService;
    private readonly IAccountCredentialEncryptionService? _credentialEncryption;
    private readonly IStatementFileWatcherService? _statementFileWatcher;
    /// <summary>
    /// Set by OnCacheInvalidated when transaction data changes elsewhere. OnNavigatedTo and
    /// OnRestoredFromCache consume and reset it, and both also clear the transactions dirty mark on
    /// the invalidation service.
    /// </summary>
    private bool _needsReload;
    /// <summary>
    /// Session behind the advanced view that is shown or was last shown. The advanced-view builders
    /// set it. RefreshAdvancedViewAsync rebuilds from it, and QuickResumeAdvancedViewAsync copies
    /// its user adjustments when the ids match.
    /// </summary>
    private ReconciliationSessionData? _currentSession;
    /// <summary>
    /// Reconciliation id paired with _currentSession. QuickResumeAdvancedViewAsync reuses the
    /// stored session's adjustments only when this equals the id being resumed.
    /// </summary>
    private Guid? _currentReconciliationId;

    /// <summary>
    /// When true, FilteredAccounts keeps only accounts that are due, overdue or have an in-progress
    /// reconciliation.
    /// </summary>
    [ObservableProperty] private bool _showNeedsAttentionOnly;

    /// <summary>
    /// The filter runs first, then the groups. RebuildGroups reads FilteredAccounts, so the reverse
    /// order would group the stale list.
    /// </summary>
    partial void OnShowNeedsAttentionOnlyChanged(bool value)
    {
        RebuildFilteredAccounts();
        RebuildGroups();
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedAccount))]
    private ReconciliationAccountViewModel? _selectedAccount;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private ViewModelBase? _activeDialog;

    [ObservableProperty]
    private bool _isStartDialogVisible;

    [ObservableProperty]
    private bool _isReconciliationWorkspaceVisible;

    [ObservableProperty]
    private StartReconciliationViewModel? _startReconciliationViewModel;

    [ObservableProperty]
    private ReconciliationViewModel? _reconciliationViewModel;

    [ObservableProperty]
    private AdvancedReconciliationViewModel? _advancedReconciliationViewModel;

    [ObservableProperty]
    private bool _isAdvancedViewVisible;

    [ObservableProperty]
    private ReconciliationHistoryViewModel? _historyViewModel;

    [ObservableProperty]
    private bool _isHistoryDialogVisible;

    [ObservableProperty]
    private bool _isMortgageWizardOpen;

    [ObservableProperty]
    private MortgageWizardViewModel? _mortgageWizardViewModel;

    [ObservableProperty]
    private bool _isPreparingReconciliation;

    [ObservableProperty]
    private string _preparingStatusMessage = string.Empty;

    /// <summary>
    /// Defaults to grouping by account type. None leaves AccountGroups empty, so only the flat
    /// filtered list has content.
    /// </summary>
    [ObservableProperty]
    private ReconciliationGroupMode _groupMode = ReconciliationGroupMode.ByAccountType;

    /// <summary>
    /// IsGroupedMode is computed from GroupMode, so its change notice has to be raised here by hand
    /// after the groups are rebuilt.
    /// </summary>
    partial void OnGroupModeChanged(ReconciliationGroupMode value)
    {
        RebuildGroups();
        OnPropertyChanged(nameof(IsGroupedMode));
    }

    public ObservableCollection<ReconciliationAccountGroupViewModel> AccountGroups { get; } = new();

    public bool HasSelectedAccount => SelectedAccount != null;
    public bool IsGroupedMode => GroupMode != ReconciliationGroupMode.None;

    /// <summary>
    /// Refills the existing collection rather than replacing it, so bindings to FilteredAccounts
    /// stay attached. The due and overdue flags used by the filter are filled in by the schedule
    /// query near the end of LoadAccountsAsync.
    /// </summary>
    private void RebuildFilteredAccounts()
    {
        FilteredAccounts.Clear();
        var source = ShowNeedsAttentionOnly
            ? Accounts.Where(a => a.IsDueForReconciliation || a.IsOverdue || a.HasInProgressReconciliation)
            : (IEnumerable<ReconciliationAccountViewModel>)Accounts;
        foreach (var a in source)
            FilteredAccounts.Add(a);
    }

    /// <summary>
    /// All accounts available for reconciliation.
    /// </summary>
    public ObservableCollection<ReconciliationAccountViewModel> Accounts { get; } = new();

    /// <summary>
    /// Accounts filtered by the Needs Attention toggle. Used by both the flat DataGrid and groups.
    /// </summary>
    public ObservableCollection<ReconciliationAccountViewModel> FilteredAccounts { get; } = new();

    /// <summary>
    /// The mediator, the navigation service and both coordinators are required. The matching engine
    /// has a null default in the signature but is still rejected when null. The other services are
    /// optional: several are only passed on to child view models, and the direct uses in this class
    /// go through ?. or an explicit null check.
    /// </summary>
    public ReconciliationCenterViewModel(
        IMediator mediator,
        INavigationService navigationService,
        IReconciliationSessionCoordinator sessionCoordinator,
        IStatementParsingCoordinator parsingCoordinator,
        IReconciliationAIService? aiService = null,
        IStatementParserService? parserService = null,
        IStatementAIParser? statementAIParser = null,
        Microsoft.Extensions.Logging.ILogger<ReconciliationViewModel>? logger = null,
        ICacheInvalidationService? cacheInvalidationService = null,
        Microsoft.Extensions.Logging.ILogger<StartReconciliationViewModel>? startReconciliationLogger = null,
        ILoanReconciliationMatchingService? loanReconciliationService = null,
        ILoggerFactory? loggerFactory = null,
        IReconciliationMatchingEngine? matchingEngine = null,
        IUserPreferencesService? userPreferencesService = null,
        IStatementFetchService? statementFetchService = null,
        IAccountCredentialEncryptionService? credentialEncryption = null,
        IStatementFileWatcherService? statementFileWatcher = null)
    {
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
        _sessionCoordinator = sessionCoordinator ?? throw new ArgumentNullException(nameof(sessionCoordinator));
        _parsingCoordinator = parsingCoordinator ?? throw new ArgumentNullException(nameof(parsingCoordinator));
        _aiService = aiService;
        _parserService = parserService;
        _statementAIParser = statementAIParser;
        _logger = logger;
        _cacheInvalidationService = cacheInvalidationService;
        _startReconciliationLogger = startReconciliationLogger;
        _loanReconciliationService = loanReconciliationService;
        _matchingEngine = matchingEngine ?? throw new ArgumentNullException(nameof(matchingEngine));
        _loggerFactory = loggerFactory;
        _userPreferencesService = userPreferencesService;
        _statementFetchService = statementFetchService;
        _credentialEncryption = credentialEncryption;
        _statementFileWatcher = statementFileWatcher;

        // Subscribing lets invalidations raised from other views mark this one dirty, even while
        // it sits in a cache.
        if (_cacheInvalidationService != null)
        {
            _cacheInvalidationService.CacheInvalidated += OnCacheInvalidated;
        }
    }

    /// <summary>
    /// Only global and transaction invalidations matter; other cache types return at once. Setting
    /// a flag instead of reloading puts off the work until the view is shown or restored again.
    /// </summary>
    private void OnCacheInvalidated(object? sender, CacheInvalidatedEventArgs e)
    {
        if (e.CacheType != CacheType.All && e.CacheType != CacheType.Transactions) return;
        // Mark dirty; cache-hit OnRestoredFromCache will reload. Direct OnNavigatedTo handles the non-cached path.
        _needsReload = true;
    }

    /// <summary>
    /// The load below runs on every navigation, so any pending dirty state is simply cleared first.
    /// The load is fire-and-forget: this method returns before the accounts arrive, and exceptions
    /// from that task are not observed here.
    /// </summary>
    public void OnNavigatedTo(object? parameter)
    {
        if (_needsReload)
        {
            _needsReload = false;
            _cacheInvalidationService?.ClearDirty(CacheType.Transactions);
        }

        _ = LoadAccountsAndSelectAsync(parameter);
    }

    /// <summary>
    /// Accepts either a bare account Guid or a dictionary with an "AccountId" Guid and an optional
    /// "QuickResumeAdvanced" flag, which counts only when it is a boolean true. Accounts are loaded
    /// first because the target is looked up in Accounts; an id that is not in the loaded list does
    /// nothing.
    /// </summary>
    private async Task LoadAccountsAndSelectAsync(object? parameter)
    {
        await LoadAccountsAsync();

        Guid? accountId = null;
        var quickResumeAdvanced = false;

        if (parameter is Guid g) accountId = g;
        else if (parameter is System.Collections.Generic.Dictionary<string, object> dict)
        {
            if (dict.TryGetValue("AccountId", out var id) && id is Guid gg) accountId = gg;
            if (dict.TryGetValue("QuickResumeAdvanced", out var qra) && qra is bool b && b)
                quickResumeAdvanced = true;
        }

        // Routing order: a quick resume while the advanced view is already open refreshes it in
        // place. A quick resume for an open reconciliation rehydrates straight into the advanced
        // view. Any other open reconciliation goes through the resume dialog, and otherwise the
        // start dialog opens. For example, QuickResumeAdvanced=true for an account with no
        // in-progress reconciliation lands in StartReconciliation.
        if (accountId.HasValue)
        {
            var account = Accounts.FirstOrDefault(a => a.AccountId == accountId.Value);
            if (account != null)
            {
                // Returning early keeps the on-screen session and selections. A full quick resume
                // would rebuild the session from the stored reconciliation instead.
                if (quickResumeAdvanced && IsAdvancedViewVisible && AdvancedReconciliationViewModel != null)
                {
                    await RefreshAdvancedViewAsync();
                    return;
                }

                if (quickResumeAdvanced && account.HasInProgressReconciliation)
                {
                    await QuickResumeAdvancedViewAsync(account);
                }
                else if (account.HasInProgressReconciliation)
                {
                    await ResumeReconciliation(account);
                }
                else
                {
                    StartReconciliation(account);
                }
            }
        }
    }

    public void OnNavigatedFrom()
    {
        // No cleanup needed for landing center.
    }

    /// <summary>
    /// Reconciliation is excluded from NavigationService.CacheableViews by design,
    /// but we still need manual lifecycle hooks so other tabs can invalidate it.
    /// </summary>
    public bool ShouldCache => IsAdvancedViewVisible || IsReconciliationWorkspaceVisible;

    /// <summary>
    /// Does nothing unless an invalidation arrived while the view was cached. With an advanced
    /// session open, only the register is reloaded, so selections and adjustments survive. In every
    /// other case the account list is reloaded.
    /// </summary>
    public void OnRestoredFromCache()
    {
        if (_needsReload)
        {
            _needsReload = false;
            _cacheInvalidationService?.ClearDirty(CacheType.Transactions);

            // If Advanced View is visible, refresh the register data within it
            // rather than deactivating the whole view (losing session state)
            if (IsAdvancedViewVisible && AdvancedReconciliationViewModel != null
                && _currentSession != null && _currentReconciliationId.HasValue)
            {
                _logger?.LogInformation("[ReconciliationCenter] OnRestoredFromCache: Refreshing Advanced View register data");
                _ = RefreshAdvancedViewAsync();
            }
            else
            {
                _ = LoadAccountsAsync();
            }
        }
    }

    /// <summary>
    /// Refreshes the Advanced Reconciliation View with fresh register data from the database.
    /// Preserves the current session state (selections, balances). Does NOT call OnCreateTransactionsFromStatement
    /// — that is only called when the user explicitly clicks "Create Now" or "Review First".
    /// </summary>
    private async Task RefreshAdvancedViewAsync()
    {
        // The advanced-view builders set both values together; without them there is no session to
        // rebuild from.
        if (_currentSession == null || !_currentReconciliationId.HasValue)
            return;

        try
        {
            // Captured into locals so the callbacks created below keep this session and id even
            // after the fields are cleared or replaced.
            var session = _currentSession;
            var reconciliationId = _currentReconciliationId.Value;

            // Save current selection state
            if (AdvancedReconciliationViewModel != null && session != null)
            {
                AdvancedReconciliationViewModel.SaveSelectionStateToSession();
                session.ServiceChargeAmount = AdvancedReconciliationViewModel.ServiceChargeAmount;
                session.ServiceChargeDate = AdvancedReconciliationViewModel.ServiceChargeDate;
                session.ServiceChargeCategoryId = AdvancedReconciliationViewModel.ServiceChargeCategoryId;
                session.InterestEarnedAmount = AdvancedReconciliationViewModel.InterestEarnedAmount;
                session.InterestEarnedDate = AdvancedReconciliationViewModel.InterestEarnedDate;
                session.InterestEarnedCategoryId = AdvancedReconciliationViewModel.InterestEarnedCategoryId;
            }

            var statementDate = DateOnly.FromDateTime(session!.StatementDate);

            // Load fresh register data from DB
            var query = new GetUnreconciledTransactionsQuery(
                session.AccountId,
                statementDate);

            // Register rows are queried from the database again, so transactions added, deleted or
            // cleared on other tabs appear after the rebuild.
            var unreconciledTransactions = await _mediator.Send(query);
            var registerTransactions = unreconciledTransactions
                .Select(ReconciliationTransactionViewModel.FromDto)
                .ToList();

            _logger?.LogInformation(
                "[ReconciliationCenter] Refreshed register: {Count} transactions from DB",
                registerTransactions.Count);

            // Create new AdvancedVM with fresh data
            AdvancedReconciliationViewModel = new AdvancedReconciliationViewModel(
                _mediator as IMediator ?? throw new InvalidOperationException("Mediator must be ISender"),
                _matchingEngine,
                _logger as Microsoft.Extensions.Logging.ILogger<AdvancedReconciliationViewModel>,
                cacheInvalidationService: _cacheInvalidationService,
                loanReconciliationService: _loanReconciliationService);

            // These handlers also forget the tracked session, so a later cache restore falls back
            // to reloading accounts instead of rebuilding a closed advanced view.
            AdvancedReconciliationViewModel.OnComplete = (completedSession) =>
            {
                IsAdvancedViewVisible = false;
                AdvancedReconciliationViewModel = null;
                _currentSession = null;
                _currentReconciliationId = null;
                _ = LoadAccountsAsync();
            };

            AdvancedReconciliationViewModel.OnCancel = () =>
            {
                IsAdvancedViewVisible = false;
                AdvancedReconciliationViewModel = null;
                _currentSession = null;
                _currentReconciliationId = null;
                _ = LoadAccountsAsync();
            };

            // Switching to manual keeps the session and id and hands them to a fresh manual
            // workspace.
            AdvancedReconciliationViewModel.OnSwitchToManual = () =>
            {
                IsAdvancedViewVisible = false;
                AdvancedReconciliationViewModel = null;
                ShowReconciliationWorkspace(session, reconciliationId);
            };

            // The shared callbacks for add, review, delete and clear close over this session and
            // reconciliation id, so they must be wired again on each new view model instance.
            WireAdvancedViewCallbacks(AdvancedReconciliationViewModel, session, reconciliationId);

            // Parsed statement lines come from the session because the refresh does not read the
            // statement again; a null list becomes empty.
            var parsedTransactions = session.ParsedTransactions ?? new List<ParsedStatementTransaction>();

            await AdvancedReconciliationViewModel.InitializeAsync(
                session, reconciliationId, parsedTransactions, registerTransactions);
        }
        catch (Exception ex)
        {
            // Failures are only logged; callers such as OnRestoredFromCache get no signal that the
            // refresh failed.
            _logger?.LogError(ex, "[ReconciliationCenter] Failed to refresh Advanced View");
        }
    }

    /// <summary>
    /// Rebuilds Accounts from scratch. For each account it sends a balance breakdown query and a
    /// reconciliations query, so the number of queries grows with the number of accounts. An
    /// exception from the account list or reconciliation queries passes through the finally block,
    /// which resets IsLoading, and the rebuild and schedule steps below are skipped.
    /// </summary>
    private async Task LoadAccountsAsync()
    {
        IsLoading = true;
        Accounts.Clear();

        try
        {
            // Load all reconcilable accounts (checking, savings, credit cards), excluding archived
            var queryResult = await _mediator.Send(new GetAllAccountsQuery(false, false));
            var reconcilableAccounts = queryResult
                .Where(a => IsReconcilableAccountType(a.AccountType))
                .OrderBy(a => a.Name);

            foreach (var account in reconcilableAccounts)
            {
                // These defaults are what the row shows if the breakdown fails. CurrentBalance is
                // filled from ReconciledBalance, not from a running register balance.
                decimal reconciledBalance = 0;
                DateOnly? latestReconciledTxDate = null;
                try
                {
                    var breakdown = await _mediator.Send(new GetAccountBalanceBreakdownQuery(account.Id));
                    reconciledBalance = breakdown.ReconciledBalance;
                    latestReconciledTxDate = breakdown.LatestReconciledDate;
                }
                catch
                {
                    // Fallback to 0 if breakdown query fails
                }

                // The CurrentBalance set here is what ShowStartReconciliationDialog and
                // ResumeReconciliation later pass to the start dialog.
                var accountVm = new ReconciliationAccountViewModel
                {
                    AccountId = account.Id,
                    AccountName = account.Name,
                    AccountType = account.AccountType,
                    InstitutionName = account.InstitutionName ?? string.Empty,
                    CurrentBalance = reconciledBalance,
                    CurrencyCode = account.CurrencyCode,
                    LatestReconciledTransactionDate = latestReconciledTxDate
                };

                // Load last reconciliation info + check for in-progress
                await LoadLastReconciliationAsync(accountVm);

                // A row is added only after its reconciliation state is filled in, so the list is
                // built in the name order sorted above.
                Accounts.Add(accountVm);
            }
        }
        finally
        {
            IsLoading = false;
        }

        // Rebuild filtered list + groups from raw accounts
        RebuildFilteredAccounts();
        // This first rebuild shows the accounts before the schedule query returns. The
        // needs-attention filter can change once the due and overdue flags arrive, hence the
        // second rebuild below.
        RebuildGroups();

        // Enrich with schedule state (Due/Overdue) using one batched query
        try
        {
            // A single query returns schedule entries for all accounts. Entries whose account is
            // not in the loaded list are skipped by the lookup.
            var schedules = await _mediator.Send(new GetReconciliationScheduleQuery());
            foreach (var item in schedules)
            {
                var acctVm = Accounts.FirstOrDefault(a => a.AccountId == item.AccountId);
                if (acctVm != null)
                {
                    acctVm.IsDueForReconciliation = item.IsDue;
                    acctVm.IsOverdue = item.IsOverdue;
                    acctVm.NextDueDate = item.NextDueDate;
                }
            }
        }
        catch
        {
            // Non-critical; accounts still show without schedule flags
        }
        // Refresh filter and groups with updated schedule state
        RebuildFilteredAccounts();
        // Needed because IsDueForReconciliation and IsOverdue feed the needs-attention filter, and
        // the groups are built from the filtered list.
        RebuildGroups();
    }

    /// <summary>
    /// Each group gets its own snapshot collection of FilteredAccounts, so later changes to
    /// FilteredAccounts reach the groups only through another rebuild. Clearing first means the
    /// None mode leaves no groups behind.
    /// </summary>
    private void RebuildGroups()
    {
        AccountGroups.Clear();
        if (GroupMode == ReconciliationGroupMode.None) return;

        if (GroupMode == ReconciliationGroupMode.ByAccountType)
        {
            // Groups by the category that AccountRowViewModel derives from the type string and
            // orders by that key. Each group is labelled with the key's display name.
            var grouped = FilteredAccounts
                .GroupBy(a => AccountRowViewModel.GetGroupTypeFromString(a.AccountType))
                .OrderBy(g => g.Key);
            foreach (var g in grouped)
            {
                AccountGroups.Add(new ReconciliationAccountGroupViewModel
                {
                    DisplayName = g.Key.GetGroupDisplayName(),
                    Accounts = new ObservableCollection<ReconciliationAccountViewModel>(g)
                });
            }
        }
        else if (GroupMode == ReconciliationGroupMode.ByBank)
        {
            // Blank or whitespace institution names are grouped under "No Institution", which then
            // sorts among the real names. Institutions "", "Zeta" and "Alpha" give the groups
            // Alpha, No Institution and Zeta.
            var grouped = FilteredAccounts
                .GroupBy(a => string.IsNullOrWhiteSpace(a.InstitutionName) ? "No Institution" : a.InstitutionName)
                .OrderBy(g => g.Key);
            foreach (var g in grouped)
            {
                AccountGroups.Add(new ReconciliationAccountGroupViewModel
                {
                    DisplayName = g.Key,
                    Accounts = new ObservableCollection<ReconciliationAccountViewModel>(g)
                });
            }
        }
    }

    /// <summary>
    /// Takes the first Completed entry and the first InProgress entry in the order the query
    /// returns them, so which completed reconciliation counts as the last one depends on that
    /// ordering. Status matching is an exact string comparison.
    /// </summary>
    private async Task LoadLastReconciliationAsync(ReconciliationAccountViewModel accountVm)
    {
        // In-progress reconciliations are included so an open session is found below.
        var allQuery = new GetReconciliationsQuery(accountVm.AccountId, IncludeInProgress: true);
        var reconciliations = await _mediator.Send(allQuery);

        var lastCompleted = reconciliations
            .FirstOrDefault(r => r.Status == "Completed");

        var inProgress = reconciliations
            .FirstOrDefault(r => r.Status == "InProgress");

        // An in-progress session takes precedence: the row shows resume state and no
        // last-completed figures, even when completed reconciliations also exist.
        if (inProgress != null)
        {
            // InProgressReconciliationId is set together with this flag. ResumeReconciliation and
            // QuickResumeAdvancedViewAsync rely on that pairing when they dereference it with !.
            accountVm.HasInProgressReconciliation = true;
            accountVm.InProgressReconciliationId = inProgress.Id;
            // Don't overwrite last reconciliation info with in-progress data
            accountVm.LastReconciliationDate = null;
            accountVm.LastReconciliationBalance = null;
        }
        else if (lastCompleted != null)
        {
            accountVm.HasInProgressReconciliation = false;
            accountVm.LastReconciliationDate = lastCompleted.StatementDate;
            accountVm.LastReconciliationBalance = lastCompleted.StatementBalance;
        }
        else
        {
            // NeverReconciled is set whenever neither status string is found, which includes
            // accounts whose reconciliations carry some other status.
            accountVm.HasInProgressReconciliation = false;
            accountVm.NeverReconciled = true;
        }
    }

    /// <summary>
    /// Only the exact string "Archived" is rejected; every other type, including the loan types,
    /// passes.
    /// </summary>
    private static bool IsReconcilableAccountType(string accountType)
    {
        // Exclude archived accounts
        if (accountType == "Archived")
            return false;

        return true; // All non-archived accounts support reconciliation
    }

    /// <summary>
    /// Command to start a new reconciliation for an account.
    /// Shows the Start Reconciliation dialog.
    /// </summary>
    [RelayCommand]
    private void StartReconciliation(ReconciliationAccountViewModel account)
    {
        // A null parameter makes the command a no-op.
        if (account == null)
            return;

        SelectedAccount = account;
        ShowStartReconciliationDialog(account);
    }

    /// <summary>
    /// Shows the Start Reconciliation dialog for a specific account.
    /// </summary>
    private async void ShowStartReconciliationDialog(ReconciliationAccountViewModel account)
    {
        // A new dialog view model is built for each opening. Callbacks are attached, and
        // IsStartDialogVisible is set, only after the account load succeeds; if the load fails the
        // error is logged and no dialog appears.
        StartReconciliationViewModel = new StartReconciliationViewModel(
            _mediator as IMediator ?? throw new InvalidOperationException("Mediator must be ISender"),
            _statementAIParser,
            _statementFetchService,
            _startReconciliationLogger,
            _credentialEncryption,
            _statementFileWatcher);

        try
        {
            await StartReconciliationViewModel.LoadAccountWithBalanceAsync(
                account.AccountId,
                account.AccountName,
                account.CurrentBalance);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to load account for Start Reconciliation dialog");
            return;
        }

        // After a start the dialog is hidden but StartReconciliationViewModel is kept.
        // RouteAfterStart then chooses the manual workspace or the advanced view.
        StartReconciliationViewModel.OnStartReconciliation = (session, reconciliationId) =>
        {
            IsStartDialogVisible = false;
            RouteAfterStart(session, reconciliationId);
        };

        // Cancelling a fresh start only drops the dialog. The resume path's cancel also reloads
        // the account list.
        StartReconciliationViewModel.OnCancel = () =>
        {
            IsStartDialogVisible = false;
            StartReconciliationViewModel = null;
        };

        // The wizard callback is wired only on this fresh-start path. When the wizard completes,
        // it reopens this start dialog for the refreshed account.
        StartReconciliationViewModel.OnRunMortgageWizard = () =>
        {
            IsStartDialogVisible = false;
            ShowMortgageWizardForReconciliation(account);
        };

        IsStartDialogVisible = true;
    }

    /// <summary>
    /// Checks if a loan account needs the mortgage wizard (no TypeSpecificDataJson).
    /// </summary>
    private async Task<bool> ShouldShowMortgageWizardAsync(ReconciliationAccountViewModel account)
    {
        var dto = await _mediator.Send(new GetAccountByIdQuery(account.AccountId));
        if (dto == null) return false;

        // Only offer wizard for loan-type accounts without structured TypeSpecificDataJson
        if (!IsLoanAccountType(dto.AccountType))
            return false;

        if (!string.IsNullOrWhiteSpace(dto.TypeSpecificDataJson))
        {
            // Already has structured mortgage data — no wizard needed
            return false;
        }

        _logger?.LogInformation("[ReconciliationCenter] Loan account {Name} has no TypeSpecificDataJson — showing mortgage wizard", dto.Name);
        return true;
    }

    /// <summary>
    /// Shows the mortgage wizard to configure CED before reconciliation.
    /// </summary>
    private void ShowMortgageWizardForReconciliation(ReconciliationAccountViewModel account)
    {
        // The wizard's logger comes from the optional factory; without a factory the wizard gets a
        // null logger.
        var loggerFactory = _loggerFactory;
        MortgageWizardViewModel = new MortgageWizardViewModel(
            _mediator as IMediator ?? throw new InvalidOperationException("Mediator must be ISender"),
            _statementAIParser,
            account.AccountId,
            loggerFactory?.CreateLogger<MortgageWizardViewModel>());

        // On completion, the accounts and transactions caches are invalidated for other views, and
        // the list is reloaded so the account's new data is used. The start dialog then reopens.
        // If the account is not found after the reload, the row captured before the wizard is used
        // instead.
        MortgageWizardViewModel.OnComplete = async (accountId) =>
        {
            IsMortgageWizardOpen = false;
            MortgageWizardViewModel = null;

            _cacheInvalidationService?.InvalidateAccounts("MortgageWizardCompleted");
            _cacheInvalidationService?.InvalidateTransactions("MortgageWizardCompleted");

            // Reload accounts and restart reconciliation
            await LoadAccountsAsync();
            var refreshedAccount = Accounts.FirstOrDefault(a => a.AccountId == accountId) ?? account;
            ShowStartReconciliationDialog(refreshedAccount);
        };

        // The start dialog was already hidden when the wizard opened, so cancelling leaves only
        // the landing list.
        MortgageWizardViewModel.OnCancel = () =>
        {
            IsMortgageWizardOpen = false;
            MortgageWizardViewModel = null;
        };

        IsMortgageWizardOpen = true;
    }

    private static bool IsLoanAccountType(string accountType)
    {
        return accountType is "Mortgage" or "AutoLoan" or "StudentLoan" or "PersonalLoan" or "HELOC";
    }

    /// <summary>
    /// Resumes an in-progress reconciliation by showing the Start Reconciliation dialog with existing data.
    /// </summary>
    [RelayCommand]
    private async Task ResumeReconciliation(ReconciliationAccountViewModel account)
    {
        // The in-progress check guards the ! dereference of InProgressReconciliationId below.
        if (account == null || !account.HasInProgressReconciliation)
            return;

        SelectedAccount = account;

        // Built the same way as the fresh start dialog, but loaded in resume mode for the existing
        // reconciliation. Unlike ShowStartReconciliationDialog, a failure in LoadForResumeAsync is
        // not caught here and reaches the caller. No mortgage wizard callback is wired on this
        // path.
        StartReconciliationViewModel = new StartReconciliationViewModel(
            _mediator as IMediator ?? throw new InvalidOperationException("Mediator must be ISender"),
            _statementAIParser,
            _statementFetchService,
            _startReconciliationLogger,
            _credentialEncryption,
            _statementFileWatcher);

        await StartReconciliationViewModel.LoadForResumeAsync(
            account.InProgressReconciliationId!.Value,
            account.AccountId,
            account.AccountName,
            account.CurrentBalance);

        StartReconciliationViewModel.OnStartReconciliation = (session, reconciliationId) =>
        {
            IsStartDialogVisible = false;
            RouteAfterStart(session, reconciliationId);
        };

        // Cancelling a resume hides the dialog and also reloads the account list.
        StartReconciliationViewModel.OnCancel = () =>
        {
            IsStartDialogVisible = false;
            StartReconciliationViewModel = null;
            _ = LoadAccountsAsync();
        };

        IsStartDialogVisible = true;
    }

    /// <summary>
    /// Quick-resume AVV: re-hydrates the session and goes straight into Advanced View.
    /// No start dialog, no wizard, no loading screen. If the reconciliation cannot be loaded,
    /// falls back to the full Start Dialog flow.
    /// </summary>
    private async Task QuickResumeAdvancedViewAsync(ReconciliationAccountViewModel account)
    {
        // IsLoading covers the whole rehydration. The finally block resets it, including after a
        // fall back to the resume dialog.
        SelectedAccount = account;
        IsLoading = true;

        try
        {
            // The only caller checks HasInProgressReconciliation first, and the id is set
            // alongside that flag.
            var reconciliationId = account.InProgressReconciliationId!.Value;

            var reconciliation = await _mediator.Send(
                new GetReconciliationByIdQuery(reconciliationId));

            // A missing record falls back to the resume dialog, which loads the same id again.
            if (reconciliation == null)
            {
                _logger?.LogWarning("Quick resume: reconciliation {Id} not found, falling back to Start Dialog", reconciliationId);
                await ResumeReconciliation(account);
                return;
            }

            // A missing account DTO yields a session with no negation that is not a liability,
            // rather than an error.
            var accountDto = await _mediator.Send(new GetAccountByIdQuery(account.AccountId));
            var negateAmounts = accountDto?.NegateStatementAmounts ?? false;
            var isLiability = accountDto?.FinancialClass == "Liability";

            // Adjustments from the tracked session are reused only when it belongs to this same
            // reconciliation; resuming a different one starts without them.
            var existingSession = _currentReconciliationId == reconciliationId ? _currentSession : null;

            // Builds the session from the stored reconciliation instead of the start dialog. The
            // statement date becomes midnight of that day.
            var session = new ReconciliationSessionData
            {
                AccountId = account.AccountId,
                AccountName = account.AccountName,
                StatementDate = reconciliation.StatementDate.ToDateTime(TimeOnly.MinValue),
                StatementBalance = reconciliation.StatementBalance,
                BeginningBalance = reconciliation.OpeningBalance,
                IsLiabilityAccount = isLiability,
                NegateStatementAmounts = negateAmounts,
                StatementId = reconciliation.StatementId,
            };

            // Preserve user adjustments and included register ids from the previous session
            // so the discrepancy banner computes correctly.
            if (existingSession != null)
            {
                session.ServiceChargeAmount = existingSession.ServiceChargeAmount;
                session.ServiceChargeDate = existingSession.ServiceChargeDate;
                session.ServiceChargeCategoryId = existingSession.ServiceChargeCategoryId;
                session.InterestEarnedAmount = existingSession.InterestEarnedAmount;
                session.InterestEarnedDate = existingSession.InterestEarnedDate;
                session.InterestEarnedCategoryId = existingSession.InterestEarnedCategoryId;
                // The included-id set is copied, so edits in the new session do not change the
                // previous session's set.
                session.UserIncludedRegisterIds = new HashSet<Guid>(existingSession.UserIncludedRegisterIds);
            }

            // Without a linked statement, no parsed lines are attached and the advanced view
            // starts with only register rows.
            if (reconciliation.StatementId != null)
            {
                var statement = await _mediator.Send(
                    new GetStatementWithLinesQuery(reconciliation.StatementId.Value));

                // Period, file name and lines are copied only when the statement comes back with a
                // line collection.
                if (statement?.Lines != null)
                {
                    session.StatementPeriodStart = statement.PeriodStart.ToDateTime(TimeOnly.MinValue);
                    session.StatementPeriodEnd = statement.PeriodEnd.ToDateTime(TimeOnly.MinValue);
                    session.StatementFileName = statement.FileName;
                    // Amounts are negated for accounts flagged to invert statement signs, so a
                    // line of 45.00 becomes -45.00. Line numbers become the parsed indexes.
                    session.ParsedTransactions = statement.Lines.Select(l => new ParsedStatementTransaction
                    {
                        Index = l.LineNumber,
                        Date = l.Date,
                        Description = l.Description,
                        Amount = negateAmounts ? -l.Amount : l.Amount,
                        Type = l.TransactionType,
                        RawLine = l.RawLine,
                        IsInstallment = l.IsInstallment
                    }).ToList();
                }
            }

            // The direct builder has no catch of its own, so errors from the register query, loan
            // adjustment or initialisation land in the catch below and trigger the resume-dialog
            // fallback.
            await ShowAdvancedReconciliationViewDirect(session, reconciliationId);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Quick resume failed, falling back to Start Dialog");
            await ResumeReconciliation(account);
        }
        finally
        {
            IsLoading = false;
        }
    }

    private void ShowReconciliationWorkspace(ReconciliationSessionData session, Guid reconciliationId)
    {
        // Create the reconciliation view model
        ReconciliationViewModel = new ReconciliationViewModel(
            _mediator as IMediator ?? throw new InvalidOperationException("Mediator must be ISender"),
            _sessionCoordinator,
            _parsingCoordinator,
            _aiService,
            _parserService,
            _logger,
            _cacheInvalidationService,
            _loanReconciliationService);

        // Complete, cancel and finish-later close the workspace and reload accounts so the row's
        // status updates. Save-progress reloads the list but keeps the workspace open.
        ReconciliationViewModel.OnComplete = (completedSession) =>
        {
            IsReconciliationWorkspaceVisible = false;
            ReconciliationViewModel = null;
            _ = LoadAccountsAsync();
        };

        ReconciliationViewModel.OnCancel = () =>
        {
            IsReconciliationWorkspaceVisible = false;
            ReconciliationViewModel = null;
            _ = LoadAccountsAsync();
        };

        ReconciliationViewModel.OnSaveProgress = (savedSession) =>
        {
            _ = LoadAccountsAsync();
        };

        ReconciliationViewModel.OnFinishLater = (savedSession) =>
        {
            IsReconciliationWorkspaceVisible = false;
            ReconciliationViewModel = null;
            _ = LoadAccountsAsync();
        };

        // Hands off to the advanced view with the session and id this workspace was created with.
        ReconciliationViewModel.OnShowAdvancedView = () =>
        {
            ShowAdvancedReconciliationView(session, reconciliationId);
        };

        // Editing reuses the start dialog in resume mode against this reconciliation.
        ReconciliationViewModel.OnEdit = () => ShowEditDialogAsync(session, reconciliationId);

        // Initialisation is not awaited, so the workspace becomes visible at once and fills in as
        // it loads. Clearing the preparing flags ends the busy state that RouteAfterStart set.
        _ = ReconciliationViewModel.InitializeAsync(session, reconciliationId);

        IsReconciliationWorkspaceVisible = true;
        IsPreparingReconciliation = false;
        PreparingStatusMessage = string.Empty;
    }

    private async Task ShowEditDialogAsync(ReconciliationSessionData session, Guid reconciliationId)
    {
        // Requires a selected account, which StartReconciliation, ResumeReconciliation and
        // QuickResumeAdvancedViewAsync all set. Unlike the other start dialogs, this one is built
        // without the statement file watcher, and it passes a balance of 0 because the figures
        // come from the stored reconciliation.
        if (SelectedAccount == null) return;

        // Load the start dialog in edit mode
        StartReconciliationViewModel = new StartReconciliationViewModel(
            _mediator as IMediator ?? throw new InvalidOperationException("Mediator must be ISender"),
            _statementAIParser,
            _statementFetchService,
            _startReconciliationLogger,
            _credentialEncryption,
            null);

        // Load existing values for editing
        await StartReconciliationViewModel.LoadForResumeAsync(
            reconciliationId,
            session.AccountId,
            session.AccountName,
            0m); // Balance will be recalculated from reconciliation

        // Launch edit mode
        StartReconciliationViewModel.OnStartReconciliation = (updatedSession, updatedReconciliationId) =>
        {
            // The edited session is pushed into the same ReconciliationViewModel through a fresh
            // InitializeAsync call. If the workspace was closed in the meantime, the edit result
            // is dropped.
            IsStartDialogVisible = false;
            StartReconciliationViewModel = null;

            // Re-initialize the workspace with updated session
            if (ReconciliationViewModel != null)
            {
                _ = ReconciliationViewModel.InitializeAsync(updatedSession, updatedReconciliationId);
            }
        };

        StartReconciliationViewModel.OnCancel = () =>
        {
            IsStartDialogVisible = false;
            StartReconciliationViewModel = null;
        };

        IsStartDialogVisible = true;
    }

    /// <summary>
    /// Routes to the right view after start reconciliation: Advanced View directly when
    /// parsed transactions are present (statement was imported on the start screen),
    /// otherwise the manual workspace.
    /// </summary>
    private void RouteAfterStart(ReconciliationSessionData session, Guid reconciliationId)
    {
        // The preparing flag and message mark a busy state until the chosen view clears them.
        // ShowReconciliationWorkspace clears them after wiring; the direct advanced path clears
        // them in its finally block.
        IsPreparingReconciliation = true;
        PreparingStatusMessage = "Loading and processing transactions...";

        // Statement lines parsed on the start screen skip the manual workspace. The direct task is
        // discarded, so its exceptions are not observed here, although its finally block still
        // resets the preparing state.
        if (session.HasParsedTransactions)
        {
            _ = ShowAdvancedReconciliationViewDirect(session, reconciliationId);
        }
        else
        {
            ShowReconciliationWorkspace(session, reconciliationId);
        }
    }

    /// <summary>
    /// Opens Advanced View directly, bypassing the manual workspace, with register
    /// transactions loaded from the database.
    /// </summary>
    private async Task ShowAdvancedReconciliationViewDirect(
        ReconciliationSessionData session,
        Guid reconciliationId)
    {
        try
        {
            // Register transactions that are not yet reconciled, bounded by the statement date,
            // form the register side of the match; the same query object is reused if the loan
            // adjustment changes data.
            var statementDate = DateOnly.FromDateTime(session.StatementDate);
            var query = new GetUnreconciledTransactionsQuery(
                session.AccountId,
                statementDate);

            var unreconciledTransactions = await _mediator.Send(query);
            var registerTransactions = unreconciledTransactions
                .Select(ReconciliationTransactionViewModel.FromDto)
                .ToList();

            AdvancedReconciliationViewModel = new AdvancedReconciliationViewModel(
                _mediator as IMediator ?? throw new InvalidOperationException("Mediator must be ISender"),
                _matchingEngine,
                _logger as Microsoft.Extensions.Logging.ILogger<AdvancedReconciliationViewModel>,
                cacheInvalidationService: _cacheInvalidationService,
                loanReconciliationService: _loanReconciliationService);

            // These handlers hide the view and reload accounts but keep _currentSession and
            // _currentReconciliationId. A later cache restore skips the refresh because
            // IsAdvancedViewVisible is false, and a later quick resume of the same reconciliation
            // reuses the kept adjustments.
            AdvancedReconciliationViewModel.OnComplete = (completedSession) =>
            {
                IsAdvancedViewVisible = false;
                AdvancedReconciliationViewModel = null;
                _ = LoadAccountsAsync();
            };

            AdvancedReconciliationViewModel.OnCancel = () =>
            {
                IsAdvancedViewVisible = false;
                AdvancedReconciliationViewModel = null;
                _ = LoadAccountsAsync();
            };

            AdvancedReconciliationViewModel.OnSwitchToManual = () =>
            {
                IsAdvancedViewVisible = false;
                AdvancedReconciliationViewModel = null;
                ShowReconciliationWorkspace(session, reconciliationId);
            };

            WireAdvancedViewCallbacks(AdvancedReconciliationViewModel, session, reconciliationId);

            // Recorded before initialisation so that, once the view is visible, a cache restore
            // can rebuild it through RefreshAdvancedViewAsync.
            _currentSession = session;
            _currentReconciliationId = reconciliationId;

            // Loan-aware adjustment runs in this direct flow too (no Manual instance to borrow from).
            if (session.IsLoanAccount
                && session.HasLoanBreakdowns
                && _loanReconciliationService != null)
            {
                // Runs only for loan accounts whose session carries payment breakdowns, and only
                // when the loan service exists. The service receives the statement's principal,
                // interest and escrow splits plus the current register rows. If it reports any
                // change, the unreconciled query is sent again so the view starts from the
                // adjusted register.
                var request = new LoanInterestAdjustmentRequest
                {
                    Breakdowns = session.StatementPaymentBreakdowns.Select(b => new LoanPaymentBreakdownDto
                    {
                        PaymentDate = b.PaymentDate,
                        TotalPayment = b.TotalPayment,
                        PrincipalPortion = b.PrincipalPortion,
                        InterestPortion = b.InterestPortion,
                        EscrowPortion = b.EscrowPortion
                    }).ToList(),
                    RegisterTransactions = registerTransactions.Select(t => new LoanRegisterTransaction
                    {
                        Id = t.Id,
                        Date = t.Date,
                        Amount = t.Amount,
                        Payee = t.Payee,
                        Memo = t.Memo
                    }).ToList()
                };

                var adjustment = await _loanReconciliationService.AdjustInterestAsync(request);
                if (adjustment.AnyAdjusted)
                {
                    _logger?.LogInformation(
                        "[LoanAdjustment] Interest adjusted in direct flow, reloading register");

                    var reloaded = await _mediator.Send(query);
                    registerTransactions = reloaded
                        .Select(ReconciliationTransactionViewModel.FromDto)
                        .ToList();
                }
            }

            // Null parsed lines become an empty list, leaving only register rows to review.
            var parsedTransactions = session.ParsedTransactions ?? new List<ParsedStatementTransaction>();

            _logger?.LogInformation(
                "Initializing Advanced View (direct) with {StatementCount} statement transactions, {RegisterCount} register transactions",
                parsedTransactions.Count,
                registerTransactions.Count);

            // IsAdvancedViewVisible is set only after initialisation completes. If anything above
            // throws, the view stays hidden and the finally block still clears the preparing
            // state.
            await AdvancedReconciliationViewModel.InitializeAsync(
                session, reconciliationId, parsedTransactions, registerTransactions);

            IsAdvancedViewVisible = true;
        }
        finally
        {
            IsPreparingReconciliation = false;
            PreparingStatusMessage = string.Empty;
        }
    }

    /// <summary>
    /// Switches from manual reconciliation view to the advanced/AI review view.
    /// </summary>
    private async void ShowAdvancedReconciliationView(
        ReconciliationSessionData session,
        Guid reconciliationId)
    {
        // Async void: failures are caught and logged below so they do not escape to the caller.
        // The switch needs an open manual workspace, whose data seeds the advanced view.
        try
        {
            if (ReconciliationViewModel == null)
                return;

            // Wait for parsing to complete if not already done (ensures ParsedStatementTransactions is set)
            if (ReconciliationViewModel.HasStatement && !ReconciliationViewModel.IsStatementParsed)
            {
                _logger?.LogInformation("Waiting for statement parsing to complete before showing Advanced View");
                await ReconciliationViewModel.EnsureStatementParsedAsync();
            }

            // Create the advanced view model
            AdvancedReconciliationViewModel = new AdvancedReconciliationViewModel(
                _mediator as IMediator ?? throw new InvalidOperationException("Mediator must be ISender"),
                _matchingEngine,
                _logger as Microsoft.Extensions.Logging.ILogger<AdvancedReconciliationViewModel>,
                cacheInvalidationService: _cacheInvalidationService,
                loanReconciliationService: _loanReconciliationService);

            // Completing from here closes both the advanced view and the manual workspace it came
            // from, then reloads accounts.
            AdvancedReconciliationViewModel.OnComplete = (completedSession) =>
            {
                IsAdvancedViewVisible = false;
                IsReconciliationWorkspaceVisible = false;
                AdvancedReconciliationViewModel = null;
                ReconciliationViewModel = null;
                _ = LoadAccountsAsync();
            };

            // Cancel returns to the manual workspace, which still exists, instead of to the
            // landing list. No OnSwitchToManual handler is wired on this path.
            AdvancedReconciliationViewModel.OnCancel = () =>
            {
                IsAdvancedViewVisible = false;
                IsReconciliationWorkspaceVisible = true;
                AdvancedReconciliationViewModel = null;
                // Reload manual ledger so it restores its pre-advanced state
                _ = ReconciliationViewModel?.LoadTransactionsAsync();
            };

            WireAdvancedViewCallbacks(AdvancedReconciliationViewModel, session, reconciliationId);

            // Recorded so a cache restore can refresh this view, as in the direct path.
            _currentSession = session;
            _currentReconciliationId = reconciliationId;

            // Initialize with data from the manual view
            var parsedTransactions = ReconciliationViewModel.ParsedStatementTransactions;
            // Register rows are copied from the manual workspace's current list instead of queried
            // again, so the advanced view starts from what the manual view showed.
            var registerTransactions = ReconciliationViewModel.Transactions.ToList();

            // Exclude auto-matched transaction IDs so the set only contains
            // truly user-selected (newly added) items.
            var autoMatchedIds = ReconciliationViewModel.StatementMatches
                .Select(m => m.RegisterTransactionId)
                .ToHashSet();

            // Example: cleared ids {A, B, C} with statement matches pointing at B give
            // user-selected {A, C}.
            var userSelectedIds = session.ClearedTransactionIds
                .Where(id => !autoMatchedIds.Contains(id))
                .ToHashSet();

            _logger?.LogInformation(
                "Initializing Advanced View with {StatementCount} statement transactions, {RegisterCount} register transactions, {UserSelectedCount} user-selected",
                parsedTransactions.Count,
                registerTransactions.Count,
                userSelectedIds.Count);
            await AdvancedReconciliationViewModel.InitializeAsync(
                session, reconciliationId, parsedTransactions, registerTransactions, userSelectedIds);

            // The manual workspace is hidden only after initialisation succeeds; on failure it
            // stays visible.
            IsReconciliationWorkspaceVisible = false;
            IsAdvancedViewVisible = true;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to show Advanced View from manual workspace");
        }
    }

    /// <summary>
    /// Wires up Advanced View callbacks that require access to app-layer services (MediatR, CacheInvalidation).
    /// </summary>
    private void WireAdvancedViewCallbacks(
        AdvancedReconciliationViewModel advancedVm,
        ReconciliationSessionData session,
        Guid reconciliationId)
    {
        // Add to Register returns the register id the statement line now maps to, or null to leave
        // the line unmatched. The duplicate check leads to one of three outcomes: cancel, link to
        // an existing transaction, or create and clear a new one. An ExcludeAsDuplicate decision
        // without a selected candidate falls through to creation.
        advancedVm.OnAddTransaction = async stmtTx =>
        {
            try
            {
                // Duplicate check before silent create. On Cancel we skip the create
                // and return null so the row stays unmatched for re-review.
                var duplicateDecision = await CheckForReconciliationDuplicateAsync(
                    session.AccountId, session.AccountName, stmtTx);
                if (duplicateDecision.Decision == DuplicateDecision.Cancel)
                {
                    _logger?.LogInformation("User cancelled Add to Register due to duplicate detection");
                    return null;
                }

                if (duplicateDecision.Decision == DuplicateDecision.ExcludeAsDuplicate
                    && duplicateDecision.SelectedCandidateId.HasValue)
                {
                    // Link the statement line to the existing transaction: mark it cleared in
                    // this reconciliation but do not create a duplicate.
                    var existingId = duplicateDecision.SelectedCandidateId.Value;
                    // Marking the chosen existing transaction cleared under this reconciliation
                    // ties it to the statement line without adding a second copy.
                    var linkCmd = new MarkTransactionClearedCommand(existingId, reconciliationId);
                    await _mediator.Send(linkCmd);
                    _cacheInvalidationService?.InvalidateAll("ReconciliationDuplicateLink");
                    _logger?.LogInformation(
                        "Linked statement line to existing transaction {Id} instead of creating duplicate",
                        existingId);
                    return existingId;
                }

                // The description fills both payee and memo. Installment lines receive a fixed
                // tag; other lines get none.
                var createCmd = new CreateTransactionCommand(new CreateTransactionRequest
                {
                    AccountId = session.AccountId,
                    Date = stmtTx.Date,
                    Payee = stmtTx.Description,
                    Amount = stmtTx.Amount,
                    Memo = stmtTx.Description,
                    AutoCategorize = true,
                    TagNames = stmtTx.IsInstallment ? new[] { "Apple Card Installment" } : null
                });

                var newTxId = await _mediator.Send(createCmd);

                // The new row is marked cleared in this reconciliation straight away, so no
                // separate clearing step is needed for an added line.
                var clearCmd = new MarkTransactionClearedCommand(newTxId, reconciliationId);
                await _mediator.Send(clearCmd);

                // The global invalidation lets other views that cache transactions reload them.
                _cacheInvalidationService?.InvalidateAll("ReconciliationAutoAdd");
                _logger?.LogInformation("Created transaction {Id} from statement line", newTxId);
                return newTxId;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Failed to create transaction from statement line");
                return null;
            }
        };

        // The review path creates the transaction but does not mark it cleared. It gives the
        // transaction a unique import id, "RECON-" plus a 32-character hex Guid, and the import
        // source "Reconciliation".
        advancedVm.OnAddTransactionForReview = async stmtTx =>
        {
            try
            {
                var createCmd = new CreateTransactionCommand(new CreateTransactionRequest
                {
                    AccountId = session.AccountId,
                    Date = stmtTx.Date,
                    Payee = stmtTx.Description,
                    Amount = stmtTx.Amount,
                    Memo = stmtTx.Description,
                    AutoCategorize = true,
                    ImportId = $"RECON-{Guid.NewGuid():N}",
                    ImportSource = "Reconciliation"
                });

                var newTxId = await _mediator.Send(createCmd);
                _cacheInvalidationService?.InvalidateAll("ReconciliationAddForReview");
                _logger?.LogInformation("Created transaction {Id} from statement for review (Pending)", newTxId);
                return newTxId;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Failed to create transaction for review from statement line");
                return null;
            }
        };

        // Saves selections into the session before leaving and clears the cached banking view so
        // it is rebuilt. It then navigates there, filtered to this account, with a return account
        // id and ShowAll set.
        advancedVm.OnReviewTransactionsReady = count =>
        {
            advancedVm.SaveSelectionStateToSession();
            _cacheInvalidationService?.InvalidateAll("ReconciliationAddForReview");

            // Invalidate BankingCenter so it reloads fresh data when we land on it
            _navigationService.ClearCache<BankingCenterViewModel>();

            var parameters = new System.Collections.Generic.Dictionary<string, object>
            {
                { "AccountId", session.AccountId },
                { "ReturnToReconciliationAccountId", session.AccountId },
                { "ShowAll", true }
            };
            _navigationService.NavigateTo(typeof(BankingCenterViewModel), parameters);
        };

        // Returns true only when the delete command succeeds. Reconciled rows need the unlock
        // preference plus a second confirmation, and then pass AllowReconciledModification to the
        // command; other rows need one confirmation.
        advancedVm.OnDeleteTransaction = async regTx =>
        {
            bool allowReconciledModification = false;

            if (regTx.Status == "Reconciled")
            {
                // A missing preferences service counts as locked.
                var isUnlocked = _userPreferencesService?.UnlockReconciledTransactions == true;
                if (!isUnlocked)
                {
                    await ShowConfirmationAsync(
                        "Cannot Delete Reconciled",
                        "This transaction is reconciled and cannot be deleted.\n\nTo allow this, enable 'Unlock Reconciled Transactions' in Settings > General.",
                        "OK");
                    return false;
                }

                var unlockConfirmed = await ShowConfirmationAsync(
                    "Delete Reconciled Transaction",
                    $"This transaction is reconciled. Deleting it will remove it from its reconciliation session.\n\n{regTx.Payee}  {regTx.Amount:C2}\n\nAre you sure?",
                    "Delete Anyway");
                if (!unlockConfirmed) return false;

                allowReconciledModification = true;
            }
            else
            {
                var confirmed = await ShowConfirmationAsync(
                    "Delete Transaction",
                    $"Are you sure you want to delete this transaction?\n\n{regTx.Payee}  {regTx.Amount:C2}\n\nThis action cannot be undone.",
                    "Delete");
                if (!confirmed) return false;
            }

            try
            {
                var deleteCmd = new DeleteTransactionCommand(regTx.Id, AllowReconciledModification: allowReconciledModification);
                await _mediator.Send(deleteCmd);

                _cacheInvalidationService?.InvalidateAll("ReconciliationDeleteTransaction");
                _logger?.LogInformation("Deleted transaction {Id} from register", regTx.Id);
                return true;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Failed to delete transaction {Id}", regTx.Id);
                return false;
            }
        };

        // Promotes a pending register row to cleared within this reconciliation. It returns true
        // on success and false when the command throws.
        advancedVm.OnClearPendingTransaction = async regTx =>
        {
            try
            {
                var clearCmd = new MarkTransactionClearedCommand(regTx.Id, reconciliationId);
                await _mediator.Send(clearCmd);

                _cacheInvalidationService?.InvalidateAll("ReconciliationClearPending");
                _logger?.LogInformation("Promoted pending transaction {Id} to Cleared", regTx.Id);
                return true;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Failed to clear pending transaction {Id}", regTx.Id);
                return false;
            }
        };
    }

    /// <summary>
    /// Runs duplicate detection for a statement transaction in the Advanced reconciliation
    /// "Add to Register" path. Returns a <see cref="DuplicateDetectionResult"/> reflecting the user's
    /// decision, or Accepted if no candidates exist.
    /// </summary>
    private async Task<DuplicateDetectionResult> CheckForReconciliationDuplicateAsync(
        Guid accountId,
        string accountName,
        StatementTransactionViewModel stmtTx)
    {
        // Any failure in detection returns Cancelled, so OnAddTransaction creates nothing and the
        // line stays unmatched.
        try
        {
            // Candidates are looked up by the account and by the statement line's amount and date.
            var query = new FindDuplicateCandidatesQuery(
                SourceTransactionId: Guid.Empty,
                AccountId: accountId,
                Amount: stmtTx.Amount,
                Date: stmtTx.Date);

            var candidates = await _mediator.Send(query);

            // No candidates — silent pass-through, preserving existing behavior for clean reconciliation imports.
            if (candidates.Count == 0)
            {
                return DuplicateDetectionResult.Accepted;
            }

            // Without a desktop main window the dialog has no owner, so detection is skipped and
            // creation proceeds as if no candidates existed.
            var owner = (Avalonia.Application.Current?.ApplicationLifetime
                as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)
                ?.MainWindow;
            if (owner == null)
            {
                return DuplicateDetectionResult.Accepted;
            }

            // The dialog's result carries the user's choice and, for a link, the id of the chosen
            // candidate.
            return await Desktop.Dialogs.DuplicateDetectionDialog.ShowAsync(
                owner, accountName, stmtTx.Date, stmtTx.Description, stmtTx.Amount, candidates);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex,
                "Failed to check for potential duplicates during reconciliation Add to Register — cancelling action to be safe");
            return DuplicateDetectionResult.Cancelled;
        }
    }

    /// <summary>
    /// Shows the reconciliation history for an account.
    /// </summary>
    [RelayCommand]
    private void ViewHistory(ReconciliationAccountViewModel account)
    {
        // Builds a fresh history view model each time and wires its view, export, undo and print
        // actions back to this class. The history load is started without awaiting, and the dialog
        // shows at once.
        if (account == null) return;

        SelectedAccount = account;
        HistoryViewModel = new ReconciliationHistoryViewModel(_mediator as IMediator ?? throw new InvalidOperationException("Mediator must be ISender"), _cacheInvalidationService);
        HistoryViewModel.OnClose = () =>
        {
            IsHistoryDialogVisible = false;
            HistoryViewModel = null;
        };
        HistoryViewModel.OnViewTransactions = async record => await ShowReconciliationDetailsAsync(record);
        HistoryViewModel.OnExport = async record => await ExportReconciliationReportAsync(record);
        HistoryViewModel.OnUndoReconciliation = async record => await UndoReconciliationAsync(record);
        HistoryViewModel.OnPrint = async record => await PrintReconciliationReportAsync(record);

        HistoryViewModel.InitializeAsync(account.AccountId);
        IsHistoryDialogVisible = true;
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        // Invalidating every cache first makes other views reload too; this list is then rebuilt.
        _cacheInvalidationService?.InvalidateAll("ManualRefresh");
        await LoadAccountsAsync();
    }

    private async Task ShowReconciliationDetailsAsync(ReconciliationHistoryRecord record)
    {
        try
        {
            var query = new GetReconciliationReportQuery(record.Id);
            var report = await _mediator.Send(query);

            if (report != null)
            {
                _logger?.LogInformation("Reconciliation {Id} has {Count} cleared transactions",
                    record.Id, report.ClearedTransactions.Count);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to load reconciliation details");
        }
    }

    /// <summary>
    /// Writes the plain-text report into the user's Documents folder, with spaces in the account
    /// name replaced by hyphens. "Main Checking" gives
    /// Reconciliation-Main-Checking-&lt;yyyy-MM-dd&gt;.txt. A file of the same name is overwritten.
    /// A null report writes nothing, and exceptions are only logged.
    /// </summary>
    private async Task ExportReconciliationReportAsync(ReconciliationHistoryRecord record)
    {
        try
        {
            var query = new GetReconciliationReportQuery(record.Id);
            var report = await _mediator.Send(query);

            if (report != null)
            {
                var textReport = report.GenerateTextReport();
                var fileName = $"Reconciliation-{record.AccountName.Replace(" ", "-")}-{report.StatementDate:yyyy-MM-dd}.txt";
                var exportPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                var filePath = System.IO.Path.Combine(exportPath, fileName);

                await System.IO.File.WriteAllTextAsync(filePath, textReport);
                _logger?.LogInformation("Reconciliation report exported to {FilePath}", filePath);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to export reconciliation report");
        }
    }

    /// <summary>
    /// Writes an HTML version of the report to a temp path built by FileNameHelper and opens it
    /// with the system's default handler. The page's script calls window.print() when it loads.
    /// </summary>
    private async Task PrintReconciliationReportAsync(ReconciliationHistoryRecord record)
    {
        try
        {
            var query = new GetReconciliationReportQuery(record.Id);
            var report = await _mediator.Send(query);

            if (report != null)
            {
                var htmlReport = GeneratePrintableHtmlReport(record, report);
                var fileName = FileNameHelper.BuildSafeFileName(
                    new[] { "Reconciliation-Print", record.AccountName, report.StatementDate.ToString("yyyy-MM-dd") },
                    "-",
                    ".html");
                var filePath = FileNameHelper.GetSafeTempFilePath(fileName);

                await File.WriteAllTextAsync(filePath, htmlReport);

                var startInfo = new ProcessStartInfo
                {
                    FileName = filePath,
                    UseShellExecute = true
                };
                Process.Start(startInfo);

                _logger?.LogInformation("Reconciliation report opened for printing: {FilePath}", filePath);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to print reconciliation report");
        }
    }

    /// <summary>
    /// Builds one HTML document: a summary block, a table of cleared transactions sorted by date
    /// with split rows indented beneath them, and a footer. CSS braces are doubled because the
    /// template is an interpolated string. Withdrawals print as a minus sign followed by Math.Abs
    /// of the total, so either -250 or 250 shows as -$250.00 under a US culture.
    /// </summary>
    private string GeneratePrintableHtmlReport(ReconciliationHistoryRecord record, ReconciliationReport report)
    {
        var html = $@"<!DOCTYPE html>
<html>
<head>
    <title>Reconciliation Report - {record.AccountName}</title>
    <style>
        body {{ font-family: Arial, sans-serif; margin: 40px; color: #333; }}
        h1 {{ color: #2563eb; margin-bottom: 5px; }}
        h2 {{ color: #666; font-weight: normal; margin-top: 0; }}
        .summary {{ background: #f8f9fa; padding: 20px; border-radius: 8px; margin: 20px 0; }}
        .summary-row {{ display: flex; justify-content: space-between; padding: 8px 0; border-bottom: 1px solid #e5e7eb; }}
        .summary-row:last-child {{ border-bottom: none; }}
        .summary-label {{ font-weight: bold; }}
        .amount {{ font-family: monospace; }}
        .positive {{ color: #16a34a; }}
        .negative {{ color: #dc2626; }}
        table {{ width: 100%; border-collapse: collapse; margin: 20px 0; }}
        th {{ background: #f1f5f9; text-align: left; padding: 12px; border-bottom: 2px solid #e2e8f0; }}
        td {{ padding: 10px 12px; border-bottom: 1px solid #e2e8f0; }}
        .split-row td {{ padding: 4px 12px 4px 40px; font-size: 0.9em; color: #555; border-bottom: 1px dotted #e2e8f0; }}
        .footer {{ margin-top: 40px; font-size: 12px; color: #666; text-align: center; }}
        @media print {{
            body {{ margin: 20px; }}
            .no-print {{ display: none; }}
        }}
    </style>
</head>
<body>
    <h1>Reconciliation Report</h1>
    <h2>{record.AccountName} - {report.StatementDate:MMMM yyyy}</h2>

    <div class=""summary"">
        <div class=""summary-row"">
            <span class=""summary-label"">Statement Date:</span>
            <span>{report.StatementDate:MMMM d, yyyy}</span>
        </div>
        <div class=""summary-row"">
            <span class=""summary-label"">Statement Balance:</span>
            <span class=""amount"">{report.StatementBalance:C2}</span>
        </div>
        <div class=""summary-row"">
            <span class=""summary-label"">Beginning Balance:</span>
            <span class=""amount"">{report.BeginningBalance:C2}</span>
        </div>
        <div class=""summary-row"">
            <span class=""summary-label"">Cleared Deposits:</span>
            <span class=""amount positive"">+{report.TotalDeposits:C2}</span>
        </div>
        <div class=""summary-row"">
            <span class=""summary-label"">Cleared Withdrawals:</span>
            <span class=""amount negative"">-{Math.Abs(report.TotalWithdrawals):C2}</span>
        </div>
        <div class=""summary-row"">
            <span class=""summary-label"">Cleared Balance:</span>
            <span class=""amount"">{report.ClearedBalance:C2}</span>
        </div>
        <div class=""summary-row"">
            <span class=""summary-label"">Transactions Cleared:</span>
            <span>{report.ClearedTransactions?.Count ?? record.TransactionCount}</span>
        </div>
        <div class=""summary-row"">
            <span class=""summary-label"">Completed:</span>
            <span>{record.CompletedDate:MMMM d, yyyy 'at' h:mm tt}</span>
        </div>
    </div>";

        // The table is emitted only when there are cleared transactions. The summary count above
        // falls back to the history record's count when the report has no list.
        if (report.ClearedTransactions?.Any() == true)
        {
            html += @"
    <h3>Cleared Transactions</h3>
    <table>
        <thead>
            <tr>
                <th>Date</th>
                <th>Payee</th>
                <th>Category</th>
                <th style=""text-align: right"">Amount</th>
            </tr>
        </thead>
        <tbody>";

            foreach (var tx in report.ClearedTransactions.OrderBy(t => t.Date))
            {
                // Zero and positive amounts get the positive style; only negative amounts get the
                // negative style.
                var amountClass = tx.Amount >= 0 ? "positive" : "negative";
                html += $@"
            <tr>
                <td>{tx.Date:MM/dd/yyyy}</td>
                <td>{System.Net.WebUtility.HtmlEncode(tx.Payee ?? "")}</td>
                <td>{System.Net.WebUtility.HtmlEncode(tx.Category ?? "")}</td>
                <td style=""text-align: right"" class=""amount {amountClass}"">{tx.Amount:C2}</td>
            </tr>";

                // Each split adds a row beneath its transaction, labelled with its category
                // ("Uncategorized" when missing) plus " — memo" when a memo is present. Payee,
                // category and memo text are HTML-encoded.
                if (tx.Splits.Count > 0)
                {
                    foreach (var split in tx.Splits)
                    {
                        var splitAmountClass = split.Amount >= 0 ? "positive" : "negative";
                        var splitLabel = System.Net.WebUtility.HtmlEncode(split.Category ?? "Uncategorized");
                        if (!string.IsNullOrWhiteSpace(split.Memo))
                            splitLabel += " — " + System.Net.WebUtility.HtmlEncode(split.Memo);
                        html += $@"
            <tr class=""split-row"">
                <td></td>
                <td colspan=""2"">{splitLabel}</td>
                <td style=""text-align: right"" class=""amount {splitAmountClass}"">{split.Amount:C2}</td>
            </tr>";
                    }
                }
            }

            html += @"
        </tbody>
    </table>";
        }

        // The footer's timestamp comes from the local clock when the report is generated.
        html += $@"
    <div class=""footer"">
        <p>Generated by RenlaRa on {DateTime.Now:MMMM d, yyyy 'at' h:mm tt}</p>
    </div>
    <script>window.print();</script>
</body>
</html>";

        return html;
    }

    /// <summary>
    /// Clears any error shown in the history dialog, undoes the reconciliation, invalidates all
    /// caches, removes the row from the history and reloads the account list. An
    /// InvalidOperationException is logged as a warning and shown with its own message; any other
    /// exception is shown with a prefix. Either way, no step after the failing one runs.
    /// </summary>
    private async Task UndoReconciliationAsync(ReconciliationHistoryRecord record)
    {
        try
        {
            HistoryViewModel?.DismissErrorCommand.Execute(null);
            var command = new UndoReconciliationCommand(record.Id);
            await _mediator.Send(command);

            _logger?.LogInformation(
                "Reconciliation {Id} has been undone",
                record.Id);

            _cacheInvalidationService?.InvalidateAll("ReconciliationUndo");

            HistoryViewModel?.RemoveRecord(record);

            await LoadAccountsAsync();
        }
        catch (InvalidOperationException ex)
        {
            _logger?.LogWarning(ex, "Cannot undo reconciliation: {Message}", ex.Message);
            HistoryViewModel?.ShowError(ex.Message);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to undo reconciliation");
            HistoryViewModel?.ShowError("Failed to undo reconciliation: " + ex.Message);
        }
    }
}
