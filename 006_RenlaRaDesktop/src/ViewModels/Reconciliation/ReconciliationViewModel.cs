/*
 * Drives the screen where a user checks off register transactions against a bank statement until
 * the cleared balance matches the statement balance, and then completes the reconciliation. A host
 * calls InitializeAsync or Initialize with session data; rows are loaded through the mediator and
 * pre-checked either by statement period or by matching against parsed statement lines. Checkbox
 * changes on loaded rows flow through OnTransactionClearedChanged into Session, the session
 * coordinator and UpdateClearedBalance. Statement files are parsed as CSV, through the parsing
 * coordinator, or by the optional AI service; the matches set row confidence, auto-check strong
 * matches and fill Suggestions. CompleteAsync creates the pending charge transactions once, marks
 * the cleared rows and asks the coordinator to complete, while host-supplied delegates handle
 * dialogs, files and navigation.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Accounts.Queries;
using RenlaRa.Application.Categories.Queries.GetAllCategories;
using RenlaRa.Application.Transactions.Queries;
using RenlaRa.Application.Reconciliation.Coordinators;
using RenlaRa.Application.Reconciliation.Services;
using RenlaRa.Application.Reconciliation.Models;
using RenlaRa.Application.Reconciliation.DTOs;
using MediatR;
using RenlaRa.Application.Transactions.Commands.CreateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Reconciliation.Queries.GetUnreconciledTransactions;
using System.Collections.ObjectModel;
using RenlaRa.Desktop.Services;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Desktop.ViewModels.Reconciliation;

public partial class ReconciliationViewModel : ViewModelBase, ICacheableViewModel
{
    /// <summary>
    /// Sends mediator queries and commands. LoadChargesCategoriesAsync and CreateAdjustment
    /// additionally need this object to be an IMediator.
    /// </summary>
    private readonly ISender _sender;
    /// <summary>
    /// Persists cleared marks for ReconciliationId, computes the balance figures and completes the
    /// reconciliation. It is required, so the constructor rejects null.
    /// </summary>
    private readonly IReconciliationSessionCoordinator _sessionCoordinator;
    private readonly IStatementParsingCoordinator _parsingCoordinator;
    private readonly IReconciliationAIService? _aiService;
    private readonly IStatementParserService? _parserService;
    private readonly ILogger<ReconciliationViewModel>? _logger;
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    private readonly ILoanReconciliationMatchingService? _loanReconciliationService;

    /// <summary>
    /// Shared state for the whole screen: many members read it, and the charge and interest hooks
    /// write back into it. Replacing it runs OnSessionChanged, but changing its members raises
    /// nothing, so methods that do that raise the dependent notifications by hand.
    /// </summary>
    [ObservableProperty]
    private ReconciliationSessionData? _session;

    /// <summary>
    /// These flags drive busy indicators. IsStatementParsed is set to true by either parse path and
    /// is never reset here.
    /// </summary>
    [ObservableProperty]
    private bool _isLoadingTransactions;

    [ObservableProperty]
    private bool _isAnalyzing;

    [ObservableProperty]
    private bool _isStatementParsed;

    [ObservableProperty]
    private bool _isParsingStatement;

    [ObservableProperty]
    private string? _saveSuccessMessage;

    [ObservableProperty]
    private bool _isAdjustmentDialogVisible;

    [ObservableProperty]
    private AdjustmentDialogViewModel? _adjustmentDialogViewModel;
    
    /// <summary>
    /// A new source is created at the start of each parse run and completed in that run's finally
    /// block with IsStatementParsed. This lets EnsureStatementParsedAsync wait on a parse that is
    /// already running instead of starting a second one.
    /// </summary>
    private TaskCompletionSource<bool>? _parsingCompletionSource;

    /// <summary>
    /// Asks the host for a file through OnAttachStatement; a null result means nothing was chosen.
    /// Only the file-name part of the path is kept in the session, together with the bytes and
    /// content type.
    /// </summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private async Task AttachStatementAsync()
    {
        // Without a host hook or a session there is nowhere to ask for the file or to store it.
        if (OnAttachStatement == null || Session == null) return;

        var result = await OnAttachStatement();
        if (result == null) return;

        var (filePath, fileContent, contentType) = result.Value;
        if (filePath == null || fileContent == null || contentType == null) return;

        Session.StatementFileName = Path.GetFileName(filePath);
        Session.StatementFileContent = fileContent;
        Session.StatementContentType = contentType;

        // Session is changed in place rather than replaced, so OnSessionChanged doesn't fire and
        // these two dependents are raised here.
        OnPropertyChanged(nameof(HasStatement));
        OnPropertyChanged(nameof(StatementFileName));

        _logger?.LogInformation("Statement attached: {FileName}", Session.StatementFileName);

        // Analysis starts automatically only when both the AI and parser services exist, even
        // though RunAIAnalysisAsync itself needs only the parser. Otherwise AnalyzeStatementAsync
        // can start it later.
        if (_aiService != null && _parserService != null)
        {
            await RunAIAnalysisAsync();
        }
    }

    /// <summary>
    /// Attached to each row's ClearedChanged event in LoadTransactionsAsync. It keeps
    /// Session.ClearedTransactionIds in step with the checkbox and, once a ReconciliationId exists,
    /// persists the mark through the coordinator before recomputing the balances.
    /// </summary>
    private async void OnTransactionClearedChanged(ReconciliationTransactionViewModel transaction)
    {
        if (transaction.IsCleared)
        {
            Session?.ClearedTransactionIds.Add(transaction.Id);
            // Guid.Empty means there is no stored reconciliation (Initialize never sets the id),
            // so only the in-memory session changes.
            if (ReconciliationId != Guid.Empty)
            {
                await _sessionCoordinator.MarkTransactionClearedAsync(transaction.Id, ReconciliationId);
            }
        }
        else
        {
            Session?.ClearedTransactionIds.Remove(transaction.Id);
            if (ReconciliationId != Guid.Empty)
            {
                await _sessionCoordinator.UnmarkTransactionClearedAsync(transaction.Id, ReconciliationId);
            }
        }

        UpdateClearedBalance();
    }

    /// <summary>
    /// Carries no dependent-notify attributes, so code that changes it, such as the flip commands,
    /// raises Difference, FormattedDifference and IsBalanced itself.
    /// </summary>
    [ObservableProperty]
    private decimal _statementBalance;

    /// <summary>
    /// Stored result of UpdateClearedBalance, already including PendingChargesTotal; the attributes
    /// refresh every value derived from it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Difference))]
    [NotifyPropertyChangedFor(nameof(FormattedDifference))]
    [NotifyPropertyChangedFor(nameof(IsBalanced))]
    [NotifyPropertyChangedFor(nameof(CanComplete))]
    private decimal _clearedBalance;

    /// <summary>
    /// These counts and sums are copied from the coordinator's result in UpdateClearedBalance and
    /// feed the report's deposit and withdrawal figures.
    /// </summary>
    [ObservableProperty]
    private int _clearedItemCount;

    /// <summary>
    /// Passed to CalculateBalanceAsync and used for the auto-balance target, so changes made by the
    /// flip commands are followed by a recompute.
    /// </summary>
    [ObservableProperty]
    private decimal _beginningBalance;

    [ObservableProperty]
    private decimal _sumOfCharges;

    [ObservableProperty]
    private int _chargeCount;

    [ObservableProperty]
    private decimal _sumOfPayments;

    [ObservableProperty]
    private int _paymentCount;

    [ObservableProperty]
    private bool _isStatementPanelExpanded;

    /// <summary>
    /// Toggled only by FlipBalanceSigns; flipping twice restores both balances and the flag.
    /// </summary>
    [ObservableProperty]
    private bool _areSignsFlipped;

    /// <summary>
    /// Negates only the statement side and raises the derived values by hand, without rerunning
    /// UpdateClearedBalance. Example: 1,250.00 becomes -1,250.00, and against a cleared balance of
    /// -1,250.00 the difference becomes 0.
    /// </summary>
    [RelayCommand]
    private void FlipStatementBalance()
    {
        StatementBalance = -StatementBalance;
        _logger?.LogInformation("Statement balance sign flipped. StatementBalance={StatementBalance}", StatementBalance);
        OnPropertyChanged(nameof(Difference));
        OnPropertyChanged(nameof(FormattedDifference));
        OnPropertyChanged(nameof(IsBalanced));
    }

    /// <summary>
    /// The beginning balance is an input to CalculateBalanceAsync, so the whole cleared calculation
    /// is rerun instead of only raising notifications.
    /// </summary>
    [RelayCommand]
    private void FlipBeginningBalance()
    {
        BeginningBalance = -BeginningBalance;
        _logger?.LogInformation("Beginning balance sign flipped. BeginningBalance={BeginningBalance}", BeginningBalance);
        UpdateClearedBalance();
    }

    /// <summary>
    /// Negates both balances in one step and records the flip in AreSignsFlipped. Running it twice
    /// returns to the starting values.
    /// </summary>
    [RelayCommand]
    private void FlipBalanceSigns()
    {
        StatementBalance = -StatementBalance;
        BeginningBalance = -BeginningBalance;
        AreSignsFlipped = !AreSignsFlipped;
        _logger?.LogInformation("Balance signs flipped. StatementBalance={StatementBalance}, BeginningBalance={BeginningBalance}", StatementBalance, BeginningBalance);
        UpdateClearedBalance();
    }

    /// <summary>
    /// Recomputes every balance figure from the rows' checkboxes through the session coordinator.
    /// Each row is sent with its id, its amount and a cleared flag looked up by id among the
    /// checked rows. The method is async void, so callers can't await it, and the properties change
    /// once CalculateBalanceAsync returns.
    /// </summary>
    private async void UpdateClearedBalance()
    {
        var clearedList = Transactions.Where(t => t.IsCleared).ToList();
        var transactionData = Transactions
            .Select(t => new ReconciliationTransactionData(t.Id, t.Amount, clearedList.Any(c => c.Id == t.Id)))
            .ToList();

        // The liability flag defaults to false when there is no session.
        var result = await _sessionCoordinator.CalculateBalanceAsync(
            transactionData,
            BeginningBalance,
            StatementBalance,
            Session?.IsLiabilityAccount ?? false);

        // Pending service charges and interest are not transactions yet, so their net amount is
        // added here so that they count as cleared. Example: a coordinator result of 1,200.00 with
        // a 10.00 service charge and 3.00 interest gives 1,200.00 - 10.00 + 3.00 = 1,193.00.
        ClearedBalance = result.ClearedBalance + PendingChargesTotal;
        ClearedItemCount = result.ClearedItemCount;
        SumOfCharges = result.SumOfCharges;
        ChargeCount = result.ChargeCount;
        SumOfPayments = result.SumOfPayments;
        PaymentCount = result.PaymentCount;

        _logger?.LogInformation("[SignPipeline] SimpleRecon UpdateBalance: BeginBal={BeginBal:F2}, PendingCharges={PendingCharges:F2}, ClearedBal={Cleared:F2}, StmtBal={Stmt:F2}, Diff={Diff:F2}, Charges={Charges:F2}({ChargeCount}), Payments={Payments:F2}({PayCount}), IsLiability={IsLiab}, Balanced={Balanced}",
            BeginningBalance, PendingChargesTotal, ClearedBalance, StatementBalance, Difference, SumOfCharges, ChargeCount, SumOfPayments, PaymentCount, Session?.IsLiabilityAccount ?? false, IsBalanced);

        // Difference and the related values also depend on StatementBalance and Transactions,
        // which carry no notify attributes. They are all raised again here, and the Complete
        // command re-queries CanComplete.
        OnPropertyChanged(nameof(Difference));
        OnPropertyChanged(nameof(FormattedDifference));
        OnPropertyChanged(nameof(IsBalanced));
        OnPropertyChanged(nameof(HasTransactionsToReconcile));
        OnPropertyChanged(nameof(HasClearedTransactions));
        OnPropertyChanged(nameof(CanComplete));
        CompleteCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Either sign may be entered; PendingChargesTotal and the created transaction both treat its
    /// absolute value as a charge.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PendingChargesTotal))]
    [NotifyPropertyChangedFor(nameof(HasServiceCharge))]
    [NotifyPropertyChangedFor(nameof(Difference))]
    [NotifyPropertyChangedFor(nameof(FormattedDifference))]
    [NotifyPropertyChangedFor(nameof(IsBalanced))]
    [NotifyPropertyChangedFor(nameof(CanComplete))]
    private decimal _serviceChargeAmount;

    [ObservableProperty]
    private DateTime? _serviceChargeDate;

    [ObservableProperty]
    private Guid? _serviceChargeCategoryId;

    /// <summary>
    /// Either sign may be entered; its absolute value is counted as a credit.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PendingChargesTotal))]
    [NotifyPropertyChangedFor(nameof(HasInterestEarned))]
    [NotifyPropertyChangedFor(nameof(Difference))]
    [NotifyPropertyChangedFor(nameof(FormattedDifference))]
    [NotifyPropertyChangedFor(nameof(IsBalanced))]
    [NotifyPropertyChangedFor(nameof(CanComplete))]
    private decimal _interestEarnedAmount;

    [ObservableProperty]
    private DateTime? _interestEarnedDate;

    [ObservableProperty]
    private Guid? _interestEarnedCategoryId;

    [ObservableProperty]
    private bool _isEditing;

    /// <summary>
    /// Guid.Empty until InitializeAsync sets it. While it is empty, row toggles skip the
    /// coordinator, and CompleteAsync skips both the per-row marks for register rows and the
    /// completion call.
    /// </summary>
    public Guid ReconciliationId { get; set; }

    public string AccountName => Session?.AccountName ?? string.Empty;
    /// <summary>
    /// Shows a start–end range (abbreviated month, day and year) when both period dates exist, and
    /// otherwise the statement's month and year; it is empty without a session. It also appears in
    /// memos and in the adjustment dialog.
    /// </summary>
    public string StatementPeriod => Session?.StatementPeriodStart != null && Session?.StatementPeriodEnd != null
        ? $"{Session.StatementPeriodStart:MMM d, yyyy} - {Session.StatementPeriodEnd:MMM d, yyyy}"
        : Session?.StatementDate.ToString("MMMM yyyy") ?? string.Empty;
    
    public bool HasStatement => Session?.HasStatement ?? false;
    public string? StatementFileName => Session?.StatementFileName;
    
    public bool HasServiceCharge => ServiceChargeAmount != 0;
    public bool HasInterestEarned => InterestEarnedAmount != 0;
    /// <summary>
    /// The signs of the inputs are ignored, so the charge always subtracts and the interest always
    /// adds. Example: a service charge of 5 or -5 with interest of 2 gives -3.
    /// </summary>
    public decimal PendingChargesTotal => -Math.Abs(ServiceChargeAmount) + Math.Abs(InterestEarnedAmount);
    /// <summary>
    /// Positive when the statement is above the cleared balance, negative when it is below.
    /// </summary>
    public decimal Difference => StatementBalance - ClearedBalance;
    /// <summary>
    /// The sign is dropped and the value is formatted as current-culture currency with two
    /// decimals.
    /// </summary>
    public string FormattedDifference => Math.Abs(Difference).ToString("C2");
    /// <summary>
    /// Differences under one cent count as balanced: 0.009 passes, 0.01 does not.
    /// </summary>
    public bool IsBalanced => Math.Abs(Difference) < 0.01m;
    public bool HasTransactionsToReconcile => Transactions.Count > 0;
    public bool HasClearedTransactions => ClearedItemCount > 0;
    /// <summary>
    /// Requires a balance plus at least one cleared row, unless there are no rows at all; an empty
    /// register that balances can still be completed.
    /// </summary>
    public bool CanComplete => IsBalanced && (HasClearedTransactions || !HasTransactionsToReconcile);

    /// <summary>
    /// Header counts. VisibleTransactionCount is raised by ApplyFilter, and TotalTransactionCount
    /// after each load.
    /// </summary>
    public int VisibleTransactionCount => FilteredTransactions.Count;
    public int TotalTransactionCount => Transactions.Count;

    public int StatementTransactionCount => ParsedStatementTransactions.Count;

    /// <summary>
    /// Host-supplied hooks for navigation, dialogs and file access. Most make their action a no-op
    /// when unset; OnSaveReport instead falls back to writing a file in Documents.
    /// </summary>
    public Action<ReconciliationSessionData>? OnComplete { get; set; }
    public Action? OnCancel { get; set; }
    public Action? OnAddTransaction { get; set; }
    public Action<decimal>? OnCreateAdjustment { get; set; }
    public Action<ReconciliationSessionData>? OnSaveProgress { get; set; }
    public Action<ReconciliationSessionData>? OnFinishLater { get; set; }
    public Func<Task>? OnEdit { get; set; }
    public Func<string, string, Task<bool>>? OnSaveReport { get; set; }
    /// <summary>
    /// Returns null when nothing was chosen; otherwise it returns the path, the bytes and the MIME
    /// type.
    /// </summary>
    public Func<Task<(string? FilePath, byte[]? FileContent, string? ContentType)?>>? OnAttachStatement { get; set; }
    public Action? OnShowAdvancedView { get; set; }

    [ObservableProperty]
    private string _loadingStatus = string.Empty;

    [ObservableProperty]
    private string _analysisStatus = string.Empty;

    [ObservableProperty]
    private string _autoBalanceStatus = string.Empty;

    /// <summary>
    /// Filled by LoadChargesCategoriesAsync for the service charge and interest category pickers.
    /// </summary>
    public ObservableCollection<RenlaRa.Desktop.Controls.CategoryLookupItemWrapper> ChargesCategoryItems { get; } = new();

    /// <summary>
    /// All unreconciled rows loaded for the session. FilteredTransactions is the visible, filtered
    /// and sorted subset rebuilt by ApplyFilter, and it is the list that row clicks, select-all and
    /// next-uncleared work on.
    /// </summary>
    public ObservableCollection<ReconciliationTransactionViewModel> Transactions { get; } = new();
    public ObservableCollection<ReconciliationTransactionViewModel> FilteredTransactions { get; } = new();
    /// <summary>
    /// Rebuilt by GenerateBasicSuggestions, extended by matching and by missing-transaction
    /// analysis, and reduced one item at a time by the suggestion commands.
    /// </summary>
    public ObservableCollection<ReconciliationSuggestion> Suggestions { get; } = new();

    [ObservableProperty]
    private bool _isAIPanelExpanded = true;

    [ObservableProperty]
    private string _searchText = string.Empty;

    /// <summary>
    /// These strings are passed to ReconciliationTransactionFilter as SelectedFilter and
    /// SelectedSort, and SetFilter accepts the same values. Changing either one reapplies the
    /// filter through its change hook.
    /// </summary>
    public ObservableCollection<string> FilterOptions { get; } = new() { "All", "Charges", "Payments" };

    [ObservableProperty]
    private string _selectedFilter = "All";

    public ObservableCollection<string> SortOptions { get; } = new() { "Date", "Amount", "Payee", "Status" };

    [ObservableProperty]
    private string _selectedSort = "Date";

    [ObservableProperty]
    private DateTime? _filterStartDate;

    [ObservableProperty]
    private DateTime? _filterEndDate;

    /// <summary>
    /// Statement lines from the last parse, or the session's pre-parsed list. StatementMatches
    /// holds the last matching run's matches at every confidence.
    /// </summary>
    public List<ParsedStatementTransaction> ParsedStatementTransactions { get; private set; } = new();
    public List<TransactionMatch> StatementMatches { get; private set; } = new();
    /// <summary>
    /// _loanAdjustmentCompleted makes the loan interest adjustment run at most once per view model;
    /// the other two fields back the read-only properties below.
    /// </summary>
    private bool _hasLoanAdjustment;
    private bool _loanAdjustmentCompleted;
    private string _loanAdjustmentSummary = string.Empty;

    /// <summary>
    /// The setter is private; SetProperty raises a change only when the value differs.
    /// </summary>
    public bool HasLoanAdjustment
    {
        get => _hasLoanAdjustment;
        private set => SetProperty(ref _hasLoanAdjustment, value);
    }

    public string LoanAdjustmentSummary
    {
        get => _loanAdjustmentSummary;
        private set => SetProperty(ref _loanAdjustmentSummary, value);
    }
    /// <summary>
    /// Anchor for shift-click ranges, stored as an index into FilteredTransactions; -1 means no
    /// anchor yet.
    /// </summary>
    private int _lastClickedIndex = -1;
    /// <summary>
    /// Null until CompleteAsync first creates the charge and interest transactions. The ids are
    /// kept so that a retried completion reuses them instead of creating duplicates.
    /// </summary>
    private List<Guid>? _createdChargeIds;

    /// <summary>
    /// The sender and both coordinators are required and rejected when null. The other services are
    /// optional, and each feature that uses one checks it first and then falls back or skips.
    /// </summary>
    public ReconciliationViewModel(
        ISender sender,
        IReconciliationSessionCoordinator sessionCoordinator,
        IStatementParsingCoordinator parsingCoordinator,
        IReconciliationAIService? aiService = null,
        IStatementParserService? parserService = null,
        ILogger<ReconciliationViewModel>? logger = null,
        ICacheInvalidationService? cacheInvalidationService = null,
        ILoanReconciliationMatchingService? loanReconciliationService = null)
    {
        _sender = sender ?? throw new ArgumentNullException(nameof(sender));
        _sessionCoordinator = sessionCoordinator ?? throw new ArgumentNullException(nameof(sessionCoordinator));
        _parsingCoordinator = parsingCoordinator ?? throw new ArgumentNullException(nameof(parsingCoordinator));
        _aiService = aiService;
        _parserService = parserService;
        _logger = logger;
        _cacheInvalidationService = cacheInvalidationService;
        _loanReconciliationService = loanReconciliationService;
    }

    /// <summary>
    /// Invalidates all caches with the reason "ManualRefresh" and then reloads the rows from the
    /// unreconciled-transactions query.
    /// </summary>
    [RelayCommand]
    private async Task RefreshAsync()
    {
        _cacheInvalidationService?.InvalidateAll("ManualRefresh");
        await LoadTransactionsAsync();
    }

    [RelayCommand]
    private void ShowAdvancedView()
    {
        OnShowAdvancedView?.Invoke();
    }


    /// <summary>
    /// Keeps an unfinished session in the view cache. With no session, or once CompleteAsync has
    /// marked the session completed, the view model is not cached.
    /// </summary>
    public bool ShouldCache => Session != null && !Session.IsCompleted;

    /// <summary>
    /// A view re-bound to a cached instance reads values again only on change notifications, so the
    /// key session, balance and charge properties are raised here without recomputing anything.
    /// </summary>
    public void OnRestoredFromCache()
    {
        OnPropertyChanged(nameof(Session));
        OnPropertyChanged(nameof(AccountName));
        OnPropertyChanged(nameof(StatementPeriod));
        OnPropertyChanged(nameof(ClearedBalance));
        OnPropertyChanged(nameof(Difference));
        OnPropertyChanged(nameof(IsBalanced));
        OnPropertyChanged(nameof(CanComplete));
        OnPropertyChanged(nameof(IsAdjustmentDialogVisible));
        OnPropertyChanged(nameof(PendingChargesTotal));
        OnPropertyChanged(nameof(HasServiceCharge));
        OnPropertyChanged(nameof(HasInterestEarned));
    }

    /// <summary>
    /// Full start-up with a stored reconciliation. It copies the balances and charge settings from
    /// the session, defaulting the charge and interest dates to the statement date, and then awaits
    /// the row load before building suggestions, balances and the filter. Setting the charge
    /// amounts runs their change hooks, which write back into the same session and start a balance
    /// recompute.
    /// </summary>
    public async Task InitializeAsync(ReconciliationSessionData session, Guid reconciliationId)
    {
        Session = session ?? throw new ArgumentNullException(nameof(session));
        ReconciliationId = reconciliationId;
        StatementBalance = session.StatementBalance;
        BeginningBalance = session.BeginningBalance;
        ServiceChargeAmount = session.ServiceChargeAmount;
        ServiceChargeDate = session.ServiceChargeDate ?? session.StatementDate;
        ServiceChargeCategoryId = session.ServiceChargeCategoryId;
        InterestEarnedAmount = session.InterestEarnedAmount;
        InterestEarnedDate = session.InterestEarnedDate ?? session.StatementDate;
        InterestEarnedCategoryId = session.InterestEarnedCategoryId;

        // Categories load in the background. If a fee or interest category is found, it replaces
        // the category id copied from the session above.
        _ = LoadChargesCategoriesAsync();

        _logger?.LogInformation("[SignPipeline] ReconciliationVM Init: StatementBal={StatementBal:F2}, BeginBal={BeginBal:F2}, IsLiability={IsLiab}, NegateStatementAmounts={Negate}, ParsedTxCount={TxCount}, HasStatement={HasStmt}",
            StatementBalance, BeginningBalance, session.IsLiabilityAccount, session.NegateStatementAmounts, session.ParsedTransactions?.Count ?? 0, session.HasStatement);

        // Rows must be loaded before GenerateAISuggestions, which looks for unchecked checks and
        // matches statement lines against Transactions.
        await LoadTransactionsAsync();
        GenerateAISuggestions();
        UpdateClearedBalance();
        ApplyFilter();
    }

    /// <summary>
    /// Same set-up without a ReconciliationId, so cleared marks stay in memory only. The row load
    /// is started but not awaited; LoadTransactionsAsync ends with its own filter and balance
    /// refresh once the rows arrive.
    /// </summary>
    public void Initialize(ReconciliationSessionData session)
    {
        Session = session ?? throw new ArgumentNullException(nameof(session));
        StatementBalance = session.StatementBalance;
        BeginningBalance = session.BeginningBalance;
        ServiceChargeAmount = session.ServiceChargeAmount;
        ServiceChargeDate = session.ServiceChargeDate ?? session.StatementDate;
        ServiceChargeCategoryId = session.ServiceChargeCategoryId;
        InterestEarnedAmount = session.InterestEarnedAmount;
        InterestEarnedDate = session.InterestEarnedDate ?? session.StatementDate;
        InterestEarnedCategoryId = session.InterestEarnedCategoryId;

        _ = LoadChargesCategoriesAsync();
        _ = LoadTransactionsAsync();
        GenerateAISuggestions();
        UpdateClearedBalance();
        ApplyFilter();
    }

    /// <summary>
    /// Runs only when the sender is also an IMediator. It fills the picker sorted by full path,
    /// falling back to the plain name, and then picks the first category whose name contains a
    /// fee-like or interest-like phrase. Any failure is logged as a warning and leaves the picker
    /// as far as it got.
    /// </summary>
    private async Task LoadChargesCategoriesAsync()
    {
        try
        {
            // Use MediatR directly to get all categories
            if (_sender is not MediatR.IMediator mediator)
                return;

            var query = new GetAllCategoriesQuery();
            var categories = await mediator.Send(query);

            // Populate ChargesCategoryItems with all categories for lookup picker
            ChargesCategoryItems.Clear();
            foreach (var category in categories.OrderBy(c => c.FullPath))
            {
                ChargesCategoryItems.Add(new RenlaRa.Desktop.Controls.CategoryLookupItemWrapper(
                    category.Id,
                    category.FullPath ?? category.Name,
                    category.Type ?? ""));
            }

            // Auto-select "Bank Fees" category for service charges
            var bankFeesCategory = ChargesCategoryItems.FirstOrDefault(c =>
                c.DisplayName.Contains("Bank Fee", StringComparison.OrdinalIgnoreCase) ||
                c.DisplayName.Contains("Service Charge", StringComparison.OrdinalIgnoreCase) ||
                c.DisplayName.Contains("Finance Charge", StringComparison.OrdinalIgnoreCase) ||
                c.DisplayName.Contains("Banking:Fee", StringComparison.OrdinalIgnoreCase));

            // When nothing matches, the id copied from the session stays selected.
            if (bankFeesCategory != null)
            {
                ServiceChargeCategoryId = bankFeesCategory.Id;
            }

            // Auto-select "Interest Income" category for interest earned
            var interestIncomeCategory = ChargesCategoryItems.FirstOrDefault(c =>
                c.DisplayName.Contains("Interest Income", StringComparison.OrdinalIgnoreCase) ||
                c.DisplayName.Contains("Interest Earned", StringComparison.OrdinalIgnoreCase) ||
                c.DisplayName.Contains("Income:Interest", StringComparison.OrdinalIgnoreCase));

            if (interestIncomeCategory != null)
            {
                InterestEarnedCategoryId = interestIncomeCategory.Id;
            }
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Failed to load categories for charges panel");
        }
    }

    /// <summary>
    /// For loan accounts with statement payment breakdowns, sends the breakdowns and the register
    /// rows to the loan matching service. When the service reports adjustments, it records a
    /// summary and reloads the rows.
    /// </summary>
    private async Task TryAutoAdjustLoanInterestAsync()
    {
        if (_loanAdjustmentCompleted) return;

        var session = Session;
        if (session == null || !session.IsLoanAccount || !session.HasLoanBreakdowns) return;
        if (_loanReconciliationService == null) return;

        _logger?.LogInformation("[LoanReconciliation] Starting loan interest auto-adjustment via service");
        // Set before the service call because the reload below runs LoadTransactionsAsync, which
        // calls this method again; the flag makes that second call return at once. A failed call
        // is not retried either.
        _loanAdjustmentCompleted = true;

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
            RegisterTransactions = Transactions.Select(t => new LoanRegisterTransaction
            {
                Id = t.Id,
                Date = t.Date,
                Amount = t.Amount,
                Payee = t.Payee,
                Memo = t.Memo
            }).ToList()
        };

        var result = await _loanReconciliationService.AdjustInterestAsync(request);

        // Rows are reloaded only when the service reports at least one adjustment; summaries are
        // joined with "; ".
        if (result.AnyAdjusted)
        {
            HasLoanAdjustment = true;
            LoanAdjustmentSummary = string.Join("; ", result.Adjustments.Select(a => a.Summary));
            await LoadTransactionsAsync();
        }
    }

    /// <summary>
    /// Builds a text report of the current figures, with cleared and outstanding rows each sorted
    /// by date. CompletedAt falls back to now for an unfinished session, payments map to deposits
    /// and charges map to withdrawals.
    /// </summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private async Task GenerateReportAsync()
    {
        if (Session == null) return;

        var report = new ReconciliationReport
        {
            AccountName = Session.AccountName,
            StatementDate = DateOnly.FromDateTime(Session.StatementDate),
            CompletedAt = Session.CompletedAt ?? DateTime.Now,
            StatementBalance = StatementBalance,
            BeginningBalance = BeginningBalance,
            ClearedBalance = ClearedBalance,
            TotalDeposits = SumOfPayments,
            DepositCount = PaymentCount,
            TotalWithdrawals = SumOfCharges,
            WithdrawalCount = ChargeCount
        };

        foreach (var transaction in Transactions.Where(t => t.IsCleared).OrderBy(t => t.Date))
        {
            report.ClearedTransactions.Add(new ReportTransaction
            {
                Id = transaction.Id,
                Date = transaction.Date,
                Payee = transaction.Payee,
                Amount = transaction.Amount,
                CheckNumber = transaction.CheckNumber,
                Category = transaction.Category,
                IsCleared = true
            });
        }

        foreach (var transaction in Transactions.Where(t => !t.IsCleared).OrderBy(t => t.Date))
        {
            report.OutstandingTransactions.Add(new ReportTransaction
            {
                Id = transaction.Id,
                Date = transaction.Date,
                Payee = transaction.Payee,
                Amount = transaction.Amount,
                CheckNumber = transaction.CheckNumber,
                Category = transaction.Category,
                IsCleared = false
            });
        }

        var textReport = report.GenerateTextReport();
        var sanitizedName = RenlaRa.Shared.Utilities.FileNameHelper.SanitizeFileName(Session.AccountName);
        // The name has the form Reconciliation-<sanitized account name>-<statement date as
        // yyyy-MM-dd>.txt.
        var fileName = $"Reconciliation-{sanitizedName}-{report.StatementDate:yyyy-MM-dd}.txt";

        // The host can choose where to save. Without a hook, the file goes to Documents and
        // replaces any file with the same name.
        if (OnSaveReport != null)
        {
            await OnSaveReport(textReport, fileName);
        }
        else
        {
            var documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var filePath = Path.Combine(documentsPath, fileName);

            await File.WriteAllTextAsync(filePath, textReport);
            _logger?.LogInformation("Reconciliation report saved to {FilePath}", filePath);
        }
    }

    /// <summary>
    /// Builds the same report as GenerateReportAsync without saving it, and returns null when there
    /// is no session. Changes to the report's content need to be made in both methods.
    /// </summary>
    public ReconciliationReport? GetReportPreview()
    {
        if (Session == null) return null;

        var report = new ReconciliationReport
        {
            AccountName = Session.AccountName,
            StatementDate = DateOnly.FromDateTime(Session.StatementDate),
            CompletedAt = Session.CompletedAt ?? DateTime.Now,
            StatementBalance = StatementBalance,
            BeginningBalance = BeginningBalance,
            ClearedBalance = ClearedBalance,
            TotalDeposits = SumOfPayments,
            DepositCount = PaymentCount,
            TotalWithdrawals = SumOfCharges,
            WithdrawalCount = ChargeCount
        };

        foreach (var transaction in Transactions.Where(t => t.IsCleared).OrderBy(t => t.Date))
        {
            report.ClearedTransactions.Add(new ReportTransaction
            {
                Id = transaction.Id,
                Date = transaction.Date,
                Payee = transaction.Payee,
                Amount = transaction.Amount,
                CheckNumber = transaction.CheckNumber,
                Category = transaction.Category,
                IsCleared = true
            });
        }

        foreach (var transaction in Transactions.Where(t => !t.IsCleared).OrderBy(t => t.Date))
        {
            report.OutstandingTransactions.Add(new ReportTransaction
            {
                Id = transaction.Id,
                Date = transaction.Date,
                Payee = transaction.Payee,
                Amount = transaction.Amount,
                CheckNumber = transaction.CheckNumber,
                Category = transaction.Category,
                IsCleared = false
            });
        }

        return report;
    }

    /// <summary>
    /// Reloads rows from the unreconciled-transactions query as of the statement date and decides
    /// each row's initial cleared state. It then sets the date filter window, refreshes the filter
    /// and balances, and finally tries the loan adjustment. The loading flag and status are reset
    /// in finally even when a step throws.
    /// </summary>
    internal async Task LoadTransactionsAsync()
    {
        if (Session == null) return;

        try
        {
            IsLoadingTransactions = true;
            LoadingStatus = "Loading transactions...";
            // Both lists are emptied first, so every reload starts from fresh row view models.
            Transactions.Clear();
            FilteredTransactions.Clear();

            var asOfDate = DateOnly.FromDateTime(Session.StatementDate);
            var query = new GetUnreconciledTransactionsQuery(Session.AccountId, asOfDate);
            var dtos = await _sender.Send(query);

            LoadingStatus = $"Processing {dtos.Count} transactions...";

            // The period end falls back to the statement date, and the start falls back to 35 days
            // before the end when the session has no start date.
            var statementEnd = DateOnly.FromDateTime(Session.StatementPeriodEnd ?? Session.StatementDate);
            var statementStart = Session.StatementPeriodStart != null
                ? DateOnly.FromDateTime(Session.StatementPeriodStart.Value)
                : statementEnd.AddDays(-35);

            // If storage already holds any cleared row, every row is left as FromDto built it,
            // which preserves earlier progress. Otherwise rows start unchecked when parsed
            // statement lines exist, because matching will check them, or start checked when dated
            // inside the period.
            var alreadyCleared = dtos.Any(dto => dto.IsCleared);
            var viewModels = new List<ReconciliationTransactionViewModel>();

            foreach (var dto in dtos)
            {
                var vm = ReconciliationTransactionViewModel.FromDto(dto);

                if (!alreadyCleared)
                {
                    if (Session.HasParsedTransactions)
                    {
                        vm.IsCleared = false;
                    }
                    else
                    {
                        vm.IsCleared = vm.Date >= statementStart && vm.Date <= statementEnd;
                    }
                }

                viewModels.Add(vm);
            }

            foreach (var vm in viewModels)
            {
                Transactions.Add(vm);
            }

            _logger?.LogInformation("[ReconciliationVM] Loaded {Count} unreconciled transactions for account {AccountId}", viewModels.Count, Session.AccountId);

            OnPropertyChanged(nameof(TotalTransactionCount));
            OnPropertyChanged(nameof(HasTransactionsToReconcile));

            // Auto-balance runs only after the date-based pre-check.
            if (!alreadyCleared && !Session.HasParsedTransactions)
            {
                LoadingStatus = "Finding optimal balance...";
                RunAutoBalance(statementStart, statementEnd);
            }

            // Handlers are attached only after the initial flags and auto-balance are set, so
            // those settings don't reach OnTransactionClearedChanged and are not persisted one row
            // at a time.
            foreach (var vm in viewModels)
            {
                vm.ClearedChanged += OnTransactionClearedChanged;
            }

            // The session's cleared ids are seeded from the final initial state.
            foreach (var vm in viewModels.Where(v => v.IsCleared))
            {
                Session.ClearedTransactionIds.Add(vm.Id);
            }

            var minDate = viewModels.Count > 0 ? viewModels.Min(v => v.Date) : statementStart;
            var maxDate = viewModels.Count > 0 ? viewModels.Max(v => v.Date) : statementEnd;

            // The window covers at least 30 days before the period start through the period end,
            // widened to the earliest and latest row. Example: rows from 50 days before the start
            // to 5 days after the end give exactly that range; rows only inside the period give 30
            // days before the start through the end.
            var defaultStartDate = minDate < statementStart.AddDays(-30)
                ? minDate
                : statementStart.AddDays(-30);

            var defaultEndDate = maxDate > statementEnd
                ? maxDate
                : statementEnd;

            // Setting these runs the date hooks, each of which calls ApplyFilter; the explicit
            // call below reports the final state.
            FilterStartDate = defaultStartDate.ToDateTime(TimeOnly.MinValue);
            FilterEndDate = defaultEndDate.ToDateTime(TimeOnly.MinValue);

            LoadingStatus = "Applying filters...";
            ApplyFilter();

            UpdateClearedBalance();

            // Awaited last so that the loan service sees the fully built row list.
            await TryAutoAdjustLoanInterestAsync();
        }
        finally
        {
            IsLoadingTransactions = false;
            LoadingStatus = string.Empty;
        }
    }

    /// <summary>
    /// Looks for cleared rows to uncheck so that the cleared amounts fit the statement's change
    /// from the beginning balance. Only rows already checked by the date pre-check are offered, and
    /// the search itself happens in ReconciliationAutoBalanceService. Only flags and a status
    /// message change here; the caller recomputes the balances later.
    /// </summary>
    private void RunAutoBalance(DateOnly? periodStart = null, DateOnly? periodEnd = null)
    {
        // The target is the net change the cleared rows must add up to. Example: a beginning
        // balance of 1,000.00 and a statement balance of 1,450.00 give 450.00.
        var difference = StatementBalance - BeginningBalance;

        var inScopeClearedTransactions = Transactions
            .Where(t => t.IsCleared)
            .ToList();

        var allInScopeData = inScopeClearedTransactions
            .Select(t => (t.Id, t.Amount, t.Date))
            .ToList();

        var result = Desktop.Services.Reconciliation.ReconciliationAutoBalanceService.FindOptimalSelection(allInScopeData, difference);

        if (result.TransactionIdsToDeselect.Count > 0)
        {
            foreach (var vm in Transactions)
            {
                if (result.TransactionIdsToDeselect.Contains(vm.Id))
                {
                    vm.IsCleared = false;
                }
            }

            // The message uses the singular form for exactly one row; for example, three removed
            // rows read "Deselected 3 transactions to balance".
            AutoBalanceStatus = result.TransactionIdsToDeselect.Count == 1
                ? "Deselected 1 transaction to balance"
                : $"Deselected {result.TransactionIdsToDeselect.Count} transactions to balance";
        }
        else if (result.Strategy == "AlreadyBalanced")
        {
            var totalClearedAfterAutoBalance = inScopeClearedTransactions.Count;
            AutoBalanceStatus = $"All {totalClearedAfterAutoBalance} in-scope transactions selected";
        }
        else
        {
            AutoBalanceStatus = string.Empty;
        }

        _logger?.LogInformation("Auto-balance: strategy={Strategy}, deselected={Count}, inScope={InScope}",
            result.Strategy, result.TransactionIdsToDeselect.Count, inScopeClearedTransactions.Count);
    }

    /// <summary>
    /// Basic suggestions are rebuilt first. After that, statement lines from the start dialog are
    /// preferred over parsing an attached file, and both runs are started without being awaited.
    /// </summary>
    private void GenerateAISuggestions()
    {
        GenerateBasicSuggestions();

        if (Session?.HasParsedTransactions == true)
        {
            _ = UsePreParsedTransactionsAsync();
        }
        else if (Session?.HasStatement == true && _parserService != null)
        {
            _ = RunAIAnalysisAsync();
        }
    }

    /// <summary>
    /// Uses the session's parsed list as it is, without the negation and without the
    /// missing-transaction analysis that RunAIAnalysisAsync performs. The list object is shared
    /// with the session rather than copied.
    /// </summary>
    private async Task UsePreParsedTransactionsAsync()
    {
        if (Session?.ParsedTransactions == null || Session.ParsedTransactions.Count == 0)
            return;

        // A new completion source replaces any earlier one, so waiters attach to this run.
        _parsingCompletionSource = new TaskCompletionSource<bool>();

        try
        {
            IsAnalyzing = true;
            IsParsingStatement = true;
            AnalysisStatus = "Using pre-parsed statement transactions...";

            ParsedStatementTransactions = Session.ParsedTransactions;
            IsStatementParsed = true;

            OnPropertyChanged(nameof(StatementTransactionCount));

            _logger?.LogInformation("Using {Count} pre-parsed transactions from start dialog",
                ParsedStatementTransactions.Count);

            await MatchAndGenerateSuggestionsAsync(ParsedStatementTransactions);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Analysis failed");
            AnalysisStatus = "Analysis error: " + ex.Message;
        }
        finally
        {
            IsAnalyzing = false;
            IsParsingStatement = false;
            // TrySetResult doesn't throw if the source was already completed.
            _parsingCompletionSource?.TrySetResult(IsStatementParsed);
        }
    }

    /// <summary>
    /// Clears all suggestions, including earlier match suggestions, and then adds up to three
    /// unchecked checks in register order, plus a tip when the figures are not balanced.
    /// </summary>
    private void GenerateBasicSuggestions()
    {
        Suggestions.Clear();

        var unclearedChecks = Transactions.Where(t => t.IsCheck && !t.IsCleared).ToList();
        if (unclearedChecks.Any())
        {
            foreach (var check in unclearedChecks.Take(3))
            {
                Suggestions.Add(new ReconciliationSuggestion
                {
                    Type = ReconciliationSuggestionType.OutstandingCheck,
                    Title = $"Check #{check.CheckNumber} for {check.FormattedAmount} on {check.FormattedDate} hasn't cleared",
                    Description = "This check may still be outstanding.",
                    Amount = check.Amount,
                    TransactionId = check.Id,
                    PrimaryAction = "Mark as Cleared",
                    SecondaryAction = "Leave as Outstanding"
                });
            }
        }

        UpdateClearedBalance();
        if (!IsBalanced)
        {
            Suggestions.Add(new ReconciliationSuggestion
            {
                Type = ReconciliationSuggestionType.Tip,
                Title = $"Difference of {FormattedDifference} detected",
                Description = "Check for missing transactions, outstanding checks, or data entry errors.",
                Amount = Difference
            });
        }
    }

    /// <summary>
    /// Turns the attached statement into ParsedStatementTransactions and matches it. PDF content
    /// goes through the parsing coordinator for its text, and anything else is read as UTF-8.
    /// Non-PDF text is first tried as simple CSV, and the AI service parses whatever that leaves
    /// empty. Amounts are negated when the session asks for it, and then matching follows, plus
    /// missing-transaction analysis after AI matching.
    /// </summary>
    private async Task RunAIAnalysisAsync()
    {
        if (Session?.StatementFileContent == null || _parserService == null)
            return;

        _parsingCompletionSource = new TaskCompletionSource<bool>();

        try
        {
            IsAnalyzing = true;
            IsParsingStatement = true;
            AnalysisStatus = "Parsing statement...";

            // A missing content type is treated as CSV; PDF is detected by the substring "pdf" in
            // any casing.
            var contentType = Session.StatementContentType ?? "text/csv";
            string? statementText = null;

            if (contentType.Contains("pdf", StringComparison.OrdinalIgnoreCase))
            {
                AnalysisStatus = "Extracting text from PDF...";
                var parseResult = await _parsingCoordinator.ParseStatementBytesAsync(Session.StatementFileContent);
                if (parseResult.Success)
                {
                    statementText = parseResult.ExtractedText;
                }
            }
            else
            {
                statementText = System.Text.Encoding.UTF8.GetString(Session.StatementFileContent);
            }

            // Empty or whitespace text ends the run here; the finally block still resets the flags
            // and completes the waiting task with the current IsStatementParsed.
            if (string.IsNullOrWhiteSpace(statementText))
            {
                AnalysisStatus = "Could not extract text from statement.";
                IsAnalyzing = false;
                return;
            }

            List<ParsedStatementTransaction>? parsedTransactions = null;

            if (!contentType.Contains("pdf", StringComparison.OrdinalIgnoreCase))
            {
                // The CSV fast path is skipped for PDF text.
                parsedTransactions = await _parserService.TryParseSimpleCsvAsync(statementText);
            }

            if (parsedTransactions == null || parsedTransactions.Count == 0)
            {
                if (_aiService != null)
                {
                    AnalysisStatus = "Using AI to parse statement...";
                    // The AI receives a window running from one month before the statement date up
                    // to the statement date.
                    var statementStartDate = DateOnly.FromDateTime(Session.StatementDate.AddMonths(-1));
                    var statementEndDate = DateOnly.FromDateTime(Session.StatementDate);
                    parsedTransactions = await _aiService.ParseStatementAsync(
                        statementText,
                        contentType,
                        Session.AccountName,
                        statementStartDate,
                        statementEndDate);
                }
            }

            if (parsedTransactions == null || parsedTransactions.Count == 0)
            {
                AnalysisStatus = "Could not parse statement. Please verify the file format.";
                IsAnalyzing = false;
                IsParsingStatement = false;
                return;
            }

            // Negation replaces the parsed items in the list and runs once per parse, so parsing the
            // same list again would flip signs back.
            if (Session.NegateStatementAmounts)
            {
                _logger?.LogInformation("[SignPipeline] Dynamic parse: Negating {Count} statement amounts for account {AccountName} (NegateStatementAmounts is enabled, IsLoan={IsLoan})",
                    parsedTransactions.Count, Session.AccountName, Session.IsLoanAccount);

                for (var i = 0; i < parsedTransactions.Count; i++)
                {
                    var tx = parsedTransactions[i];
                    var before = tx.Amount;
                    // ParsedStatementTransaction is a record, so with makes a copy carrying the
                    // negated amount, and that copy replaces the item in the list.
                    tx = tx with { Amount = -tx.Amount };
                    parsedTransactions[i] = tx;
                    // Only the first five items and the last one are logged. Example: with 10
                    // items, items 1–5 and 10 are logged, and the summary line below reports 4
                    // more.
                    if (i < 5 || i == parsedTransactions.Count - 1)
                    {
                        _logger?.LogInformation("[SignPipeline] Dynamic TX #{Idx}: amount {Before:F2} -> {After:F2}, desc='{Desc}'",
                            i + 1, before, tx.Amount, tx.Description?.Length > 40 ? tx.Description[..40] + "..." : tx.Description ?? "");
                    }
                }
                if (parsedTransactions.Count > 6)
                {
                    _logger?.LogInformation("[SignPipeline] ... ({Count} more transactions)", parsedTransactions.Count - 6);
                }
            }
            else
            {
                _logger?.LogInformation("[SignPipeline] Dynamic parse: Skipping transaction negation for {AccountName} — NegateStatementAmounts is OFF. Keeping {Count} transaction amounts as-is",
                    Session.AccountName, parsedTransactions.Count);
            }

            // IsParsingStatement drops here, before matching, while IsAnalyzing stays set until
            // the finally block.
            ParsedStatementTransactions = parsedTransactions;
            IsStatementParsed = true;
            IsParsingStatement = false;

            OnPropertyChanged(nameof(StatementTransactionCount));

            // Missing-transaction analysis needs the matches and whether the AI produced them.
            var (matches, usedAI) = await MatchAndGenerateSuggestionsAsync(parsedTransactions);

            await AnalyzeMissingTransactionsAsync(parsedTransactions, matches, usedAI);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Analysis failed");
            AnalysisStatus = "Analysis error: " + ex.Message;
        }
        finally
        {
            IsAnalyzing = false;
            IsParsingStatement = false;
            _parsingCompletionSource?.TrySetResult(IsStatementParsed);
        }
    }

    /// <summary>
    /// Projects the rows into TransactionDto, with the currency fixed to USD and the status taken
    /// from the checkbox, and matches them to statement lines. The AI service is used when present,
    /// with SimpleTransactionMatcher as the fallback if the AI call throws. Results set each row's
    /// confidence, check strong matches, copy check details and images, and add SmartMatch
    /// suggestions. Callers check Session before calling, which the null-forgiving access relies
    /// on.
    /// </summary>
    private async Task<(List<TransactionMatch> Matches, bool UsedAI)> MatchAndGenerateSuggestionsAsync(
        List<ParsedStatementTransaction> parsedTransactions)
    {
        AnalysisStatus = $"Found {parsedTransactions.Count} transactions. Matching...";

        var registerDtos = Transactions.Select(t => new TransactionDto
        {
            Id = t.Id,
            AccountId = Session!.AccountId,
            AccountName = Session.AccountName,
            Date = t.Date,
            Amount = t.Amount,
            PayeeDisplayName = t.Payee,
            PayeeOriginalName = t.PayeeOriginalName,
            Memo = t.Memo,
            CurrencyCode = "USD",
            Status = t.IsCleared ? "Cleared" : "Uncleared",
            BusinessType = "Personal",
            TransferPairId = t.TransferPairId
        }).ToList();

        bool usedAI = false;
        List<TransactionMatch> matches;

        if (_aiService != null)
        {
            try
            {
                AnalysisStatus = "Using AI to match transactions...";
                matches = await _aiService.MatchTransactionsAsync(parsedTransactions, registerDtos);
                usedAI = true;
            }
            catch (Exception aiEx)
            {
                _logger?.LogWarning(aiEx, "AI matching failed, falling back to simple matching");
                AnalysisStatus = "AI unavailable. Using simple matching...";
                matches = PerformSimpleMatching(parsedTransactions, registerDtos);
            }
        }
        else
        {
            AnalysisStatus = "Matching transactions by amount and date...";
            matches = PerformSimpleMatching(parsedTransactions, registerDtos);
        }

        foreach (var match in matches)
        {
            // Confidence is written on every matched row, including weak matches below the
            // suggestion threshold.
            var vm = Transactions.FirstOrDefault(t => t.Id == match.RegisterTransactionId);
            if (vm != null)
            {
                vm.MatchConfidence = match.ConfidencePercent;
            }
        }

        // A match of 70% or more checks the row, and a match above 50% produces a suggestion.
        // Example: a 60% match is suggested but left unchecked, while a 75% match is checked and
        // also suggested.
        var highConfidenceMatches = matches.Where(m => m.ConfidencePercent >= 70).ToList();
        foreach (var match in highConfidenceMatches)
        {
            var vm = Transactions.FirstOrDefault(t => t.Id == match.RegisterTransactionId);
            if (vm != null && !vm.IsCleared)
            {
                vm.IsCleared = true;
                Session?.ClearedTransactionIds.Add(vm.Id);
            }
        }

        // Only high-confidence matches get check numbers, payees and images written to storage.
        await CopyCheckInfoFromStatementMatchesAsync(highConfidenceMatches, parsedTransactions);
        await AttachCheckImagesToMatchedTransactionsAsync(highConfidenceMatches, parsedTransactions);

        const int suggestionThreshold = 50;
        var suggestionMatches = matches
            .Where(m => m.ConfidencePercent > suggestionThreshold);

        foreach (var match in suggestionMatches)
        {
            // The statement line is looked up by its Index first and then by its list position.
            var parsedTx = parsedTransactions.FirstOrDefault(p => p.Index == match.StatementIndex)
                        ?? (match.StatementIndex < parsedTransactions.Count ? parsedTransactions[match.StatementIndex] : null);
            var ourTx = Transactions.FirstOrDefault(t => t.Id == match.RegisterTransactionId);

            if (parsedTx != null && ourTx != null)
            {
                var smartMatch = new SmartMatchData
                {
                    OurDate = ourTx.FormattedDate,
                    OurPayee = ourTx.Payee,
                    OurAmount = ourTx.FormattedAmount,
                    StatementDate = parsedTx.Date.ToString("MM/dd"),
                    StatementPayee = parsedTx.Description,
                    StatementAmount = parsedTx.Amount.ToString("C2"),
                    ConfidencePercent = match.ConfidencePercent,
                    MatchReasons = match.MatchReasons.ToArray()
                };

                Suggestions.Add(new ReconciliationSuggestion
                {
                    Type = ReconciliationSuggestionType.SmartMatch,
                    Title = usedAI ? "AI Match Found" : "Match Found",
                    Description = $"Matched with {match.ConfidencePercent}% confidence",
                    Amount = ourTx.Amount,
                    TransactionId = ourTx.Id,
                    SmartMatch = smartMatch,
                    PrimaryAction = "Confirm & Clear",
                    SecondaryAction = "Not a Match",
                    ConfidencePercent = match.ConfidencePercent,
                    MatchReason = string.Join(", ", match.MatchReasons)
                });
            }
        }

        var matchType = usedAI ? "AI" : "Simple";
        // Unmatched is the number of statement lines minus the suggestion-level matches. Example:
        // 20 lines with 15 matches above 50% report 5 unmatched.
        var matchCount = matches.Count(m => m.ConfidencePercent > suggestionThreshold);
        var unmatchedCount = parsedTransactions.Count - matchCount;
        AnalysisStatus = $"Analysis complete! Found {matchCount} matches, {unmatchedCount} unmatched.";
        _logger?.LogInformation("{MatchType} analysis completed: {Matches} matches", matchType, matches.Count);

        UpdateClearedBalance();

        // Replaces the previous run's matches.
        StatementMatches = matches;

        return (matches, usedAI);
    }

    /// <summary>
    /// Runs only after AI matching. A statement line counts as unmatched when no match of any
    /// confidence names its Index. Those lines go to the AI service with the same one-month window,
    /// and findings with a confidence of at least 0.5 become MissingTransaction suggestions.
    /// Failures are logged and leave the existing suggestions in place.
    /// </summary>
    private async Task AnalyzeMissingTransactionsAsync(
        List<ParsedStatementTransaction> parsedTransactions,
        List<TransactionMatch> matches,
        bool usedAI)
    {
        if (Session == null || _aiService == null || !usedAI)
            return;

        var matchedIndices = matches.Select(m => m.StatementIndex).ToHashSet();
        var unmatchedTransactions = parsedTransactions
            .Where(p => !matchedIndices.Contains(p.Index))
            .ToList();

        if (unmatchedTransactions.Count == 0)
            return;

        try
        {
            AnalysisStatus = "Analyzing missing transactions...";

            var statementStartDate = DateOnly.FromDateTime(Session.StatementDate.AddMonths(-1));
            var statementEndDate = DateOnly.FromDateTime(Session.StatementDate);

            var missingAnalysis = await _aiService.AnalyzeMissingTransactionsAsync(
                unmatchedTransactions,
                "Checking",
                statementStartDate,
                statementEndDate);

            foreach (var missing in missingAnalysis.Where(m => m.Confidence >= 0.5m))
            {
                Suggestions.Add(new ReconciliationSuggestion
                {
                    Type = ReconciliationSuggestionType.MissingTransaction,
                    Title = "Missing Transaction Detected",
                    Description = $"{missing.SuggestedDescription} - {missing.EstimatedAmount:C2}",
                    DetailedExplanation = missing.Reasoning,
                    Amount = missing.EstimatedAmount,
                    PrimaryAction = "Add Transaction",
                    SecondaryAction = "Ignore",
                    ConfidencePercent = missing.Confidence >= 0.5m ? 80 : 50
                });
            }
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "AI analysis of missing transactions failed");
        }
    }

    /// <summary>
    /// Thin wrapper used when the AI service is absent or its matching call throws.
    /// </summary>
    private List<TransactionMatch> PerformSimpleMatching(
        List<ParsedStatementTransaction> statementTransactions,
        List<TransactionDto> registerTransactions)
    {
        return Desktop.Services.Reconciliation.SimpleTransactionMatcher.Match(statementTransactions, registerTransactions);
    }

    /// <summary>
    /// Lets callers wait until the statement is parsed. It returns at once when the statement is
    /// already parsed or there is none, waits for a run in progress, and otherwise starts one when
    /// a parser exists. Without a parser it returns with nothing parsed.
    /// </summary>
    public async Task EnsureStatementParsedAsync()
    {
        if (IsStatementParsed)
            return;

        if (Session?.HasStatement != true)
            return;

        // It waits only when a run is actually in progress; a completed source left over from an
        // earlier run is not used here.
        if (IsParsingStatement && _parsingCompletionSource != null)
        {
            await _parsingCompletionSource.Task;
            return;
        }

        if (_parserService != null)
        {
            await RunAIAnalysisAsync();
        }
    }
    
    /// <summary>
    /// User-triggered parse that reports in AnalysisStatus why it cannot run instead of returning
    /// silently.
    /// </summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private async Task AnalyzeStatementAsync()
    {
        if (Session?.StatementFileContent == null)
        {
            AnalysisStatus = "No statement attached. Please attach a statement first.";
            return;
        }

        if (_parserService == null)
        {
            AnalysisStatus = "Statement parser service not available.";
            return;
        }

        await RunAIAnalysisAsync();
    }

    /// <summary>
    /// For each strong match, takes a check number from the statement description and an OCR payee,
    /// and sends both to the matched register transaction when either one exists. A failed update
    /// is logged and the loop continues.
    /// </summary>
    private async Task CopyCheckInfoFromStatementMatchesAsync(
        List<TransactionMatch> highConfidenceMatches,
        List<ParsedStatementTransaction> parsedTransactions)
    {
        foreach (var match in highConfidenceMatches)
        {
            var parsed = parsedTransactions.FirstOrDefault(p => p.Index == match.StatementIndex);
            if (parsed != null)
            {
                var checkNum = RenlaRa.Application.Reconciliation.Services.ReconciliationMatchingEngine.ExtractCheckNumber(parsed.Description);
                var ocrPayee = parsed.OcrPayee;

                if (!string.IsNullOrEmpty(checkNum) || !string.IsNullOrEmpty(ocrPayee))
                {
                    try
                    {
                        await _sender.Send(new RenlaRa.Application.Transactions.Commands.UpdateTransactionCheckInfo.UpdateTransactionCheckInfoCommand(
                            match.RegisterTransactionId,
                            checkNum,
                            ocrPayee));
                    }
                    catch (Exception ex)
                    {
                        _logger?.LogWarning(ex, "Failed to update check info for {TxId}", match.RegisterTransactionId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uploads statement check images as supporting PNG attachments on the matched transaction.
    /// Lines without an image are skipped, and an invalid base64 string or a failed upload is
    /// logged before the loop continues.
    /// </summary>
    private async Task AttachCheckImagesToMatchedTransactionsAsync(
        List<TransactionMatch> highConfidenceMatches,
        List<ParsedStatementTransaction> parsedTransactions)
    {
        foreach (var match in highConfidenceMatches)
        {
            var parsed = parsedTransactions.FirstOrDefault(p => p.Index == match.StatementIndex);
            if (string.IsNullOrEmpty(parsed?.CheckImageBase64))
                continue;

            try
            {
                var imageBytes = Convert.FromBase64String(parsed.CheckImageBase64);
                var checkNum = RenlaRa.Application.Reconciliation.Services.ReconciliationMatchingEngine.ExtractCheckNumber(parsed.Description) ?? "unknown";
                // Example name: check_1042_<date as yyyy-MM-dd>.png, or check_unknown_<date>.png
                // when no number is found.
                var fileName = $"check_{checkNum}_{parsed.Date:yyyy-MM-dd}.png";

                var uploadCommand = new RenlaRa.Application.Attachments.Commands.UploadAttachment.UploadAttachmentCommand(new RenlaRa.Application.Attachments.DTOs.UploadAttachmentRequest
                {
                    FileName = fileName,
                    MimeType = "image/png",
                    Content = imageBytes,
                    EntityType = RenlaRa.Domain.Attachments.AttachmentEntityType.Transaction,
                    EntityId = match.RegisterTransactionId,
                    LinkType = RenlaRa.Domain.Attachments.AttachmentLinkType.Supporting,
                    Description = "Check #" + checkNum + " image from bank statement"
                });

                await _sender.Send(uploadCommand);
                _logger?.LogInformation("Attached check image for check #{CheckNum} to transaction {TxId}", checkNum, match.RegisterTransactionId);
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Failed to attach check image for match index {Index}", match.StatementIndex);
            }
        }
    }

    /// <summary>
    /// Computes the visible subset with ReconciliationTransactionFilter and rebuilds
    /// FilteredTransactions only when the resulting sequence differs, so the bound list isn't reset
    /// when nothing changed. A null filter date leaves that side of the range open.
    /// </summary>
    private void ApplyFilter()
    {
        DateOnly? fromDate = FilterStartDate.HasValue
            ? DateOnly.FromDateTime(FilterStartDate.Value)
            : null;

        DateOnly? toDate = FilterEndDate.HasValue
            ? DateOnly.FromDateTime(FilterEndDate.Value)
            : null;

        var filtered = Desktop.Services.Reconciliation.ReconciliationTransactionFilter
            .FilterAndSort(
                Transactions,
                SearchText,
                SelectedFilter,
                SelectedSort,
                t => t.Payee,
                t => t.Amount,
                t => t.CheckNumber,
                t => t.Category,
                t => t.IsCleared,
                t => t.IsCheck,
                t => t.Status,
                t => t.Date,
                fromDate,
                toDate)
            .ToList();

        if (!Desktop.Services.Reconciliation.ReconciliationTransactionFilter.AreSequencesEqual(filtered, FilteredTransactions.ToList()))
        {
            FilteredTransactions.Clear();
            foreach (var t in filtered)
            {
                FilteredTransactions.Add(t);
            }
        }

        OnPropertyChanged(nameof(VisibleTransactionCount));
    }

    [RelayCommand]
    private void ClearDateFilter()
    {
        // Clearing both dates runs their change hooks, so the filter is reapplied with no date
        // limits.
        FilterStartDate = null;
        FilterEndDate = null;
    }

    /// <summary>
    /// Without an end date, both step commands start from today instead of moving by a day.
    /// </summary>
    [RelayCommand]
    private void IncrementFilterEndDate()
    {
        FilterEndDate = FilterEndDate?.AddDays(1) ?? DateTime.Today;
    }

    [RelayCommand]
    private void DecrementFilterEndDate()
    {
        FilterEndDate = FilterEndDate?.AddDays(-1) ?? DateTime.Today;
    }

    [RelayCommand]
    private void SetFilter(string filter)
    {
        SelectedFilter = filter;
    }

    /// <summary>
    /// Runs when Session is replaced, refreshing the values read straight from it.
    /// </summary>
    partial void OnSessionChanged(ReconciliationSessionData? value)
    {
        OnPropertyChanged(nameof(AccountName));
        OnPropertyChanged(nameof(StatementPeriod));
        OnPropertyChanged(nameof(HasStatement));
        OnPropertyChanged(nameof(StatementFileName));
    }

    /// <summary>
    /// Written back so that the session carries the value when progress is saved or finished later.
    /// The recompute is needed because ClearedBalance, a stored value, is what carries
    /// PendingChargesTotal into Difference.
    /// </summary>
    partial void OnServiceChargeAmountChanged(decimal value)
    {
        if (Session != null)
        {
            Session.ServiceChargeAmount = value;
        }
        UpdateClearedBalance();
    }

    /// <summary>
    /// Dates and categories are only written back to the session; they don't affect the balance.
    /// </summary>
    partial void OnServiceChargeDateChanged(DateTime? value)
    {
        if (Session != null)
        {
            Session.ServiceChargeDate = value;
        }
    }

    partial void OnServiceChargeCategoryIdChanged(Guid? value)
    {
        if (Session != null)
        {
            Session.ServiceChargeCategoryId = value;
        }
    }

    partial void OnInterestEarnedAmountChanged(decimal value)
    {
        if (Session != null)
        {
            Session.InterestEarnedAmount = value;
        }
        UpdateClearedBalance();
    }

    partial void OnInterestEarnedDateChanged(DateTime? value)
    {
        if (Session != null)
        {
            Session.InterestEarnedDate = value;
        }
    }

    partial void OnInterestEarnedCategoryIdChanged(Guid? value)
    {
        if (Session != null)
        {
            Session.InterestEarnedCategoryId = value;
        }
    }

    /// <summary>
    /// Every filter input reapplies the filter immediately.
    /// </summary>
    partial void OnSearchTextChanged(string value) => ApplyFilter();
    partial void OnSelectedFilterChanged(string value) => ApplyFilter();
    partial void OnFilterStartDateChanged(DateTime? value) => ApplyFilter();
    partial void OnFilterEndDateChanged(DateTime? value) => ApplyFilter();
    partial void OnSelectedSortChanged(string value) => ApplyFilter();

    /// <summary>
    /// A plain click toggles the row. A shift-click copies the anchor row's cleared state onto
    /// every row between the anchor and the click, both ends included. Example: with row 2 checked
    /// as the anchor, shift-clicking row 5 checks rows 2–5. Indexes refer to FilteredTransactions,
    /// and the clicked row becomes the new anchor either way.
    /// </summary>
    public void HandleRowClick(ReconciliationTransactionViewModel transaction, bool isShift, bool isCtrl)
    {
        var index = FilteredTransactions.IndexOf(transaction);
        if (index < 0) return;

        if (isShift && _lastClickedIndex >= 0 && _lastClickedIndex < FilteredTransactions.Count)
        {
            var start = Math.Min(_lastClickedIndex, index);
            var end = Math.Max(_lastClickedIndex, index);
            var newState = FilteredTransactions[_lastClickedIndex].IsCleared;

            for (var i = start; i <= end; i++)
            {
                FilteredTransactions[i].IsCleared = newState;
            }
        }
        else
        {
            transaction.IsCleared = !transaction.IsCleared;
        }

        _lastClickedIndex = index;
    }

    /// <summary>
    /// Acts only on the visible rows; hidden rows keep their state.
    /// </summary>
    [RelayCommand]
    private void SelectAll()
    {
        foreach (var transaction in FilteredTransactions)
        {
            transaction.IsCleared = true;
        }
    }

    [RelayCommand]
    private void DeselectAll()
    {
        foreach (var transaction in FilteredTransactions)
        {
            transaction.IsCleared = false;
        }
    }

    [RelayCommand]
    private void AddTransaction()
    {
        OnAddTransaction?.Invoke();
    }

    /// <summary>
    /// IsEditing stays set while the host's edit flow runs and is reset in finally even if that
    /// flow throws.
    /// </summary>
    [RelayCommand]
    private async Task EditParametersAsync()
    {
        if (OnEdit != null)
        {
            IsEditing = true;
            try
            {
                await OnEdit();
            }
            finally
            {
                IsEditing = false;
            }
        }
    }

    /// <summary>
    /// Opens the adjustment dialog seeded with the current Difference and period. It throws unless
    /// the sender is an IMediator. On create, the category comes from the dialog's
    /// SelectedCategoryId, and both create and cancel hide the dialog and drop its view model.
    /// </summary>
    [RelayCommand]
    private void CreateAdjustment()
    {
        AdjustmentDialogViewModel = new AdjustmentDialogViewModel(_sender as IMediator ?? throw new InvalidOperationException("Sender must be IMediator"))
        {
            OnCreate = async (amount, category, memo) =>
            {
                // AdjustmentDialogViewModel is read here, before it is set to null below.
                await CreateAdjustmentTransactionAsync(amount, AdjustmentDialogViewModel.SelectedCategoryId, memo);
                IsAdjustmentDialogVisible = false;
                AdjustmentDialogViewModel = null;
            },
            OnCancel = () =>
            {
                IsAdjustmentDialogVisible = false;
                AdjustmentDialogViewModel = null;
            }
        };
        AdjustmentDialogViewModel.Initialize(Difference, StatementPeriod);
        IsAdjustmentDialogVisible = true;
    }

    /// <summary>
    /// Hands the session to the host and shows the success message for three seconds.
    /// </summary>
    [RelayCommand]
    private async Task SaveProgressAsync()
    {
        if (Session != null)
        {
            OnSaveProgress?.Invoke(Session);
            SaveSuccessMessage = "Progress saved successfully!";
            
            await Task.Delay(3000);
            SaveSuccessMessage = null;
        }
    }

    [RelayCommand]
    private void FinishLater()
    {
        if (Session != null)
        {
            OnFinishLater?.Invoke(Session);
        }
    }

    /// <summary>
    /// The guard is repeated because the method can be called without the command's CanExecute
    /// check. The order is: create the pending charges, mark them and every cleared row through the
    /// coordinator, then complete. If completion fails, the method returns before flagging the
    /// session, so it stays cached and can be retried.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanComplete))]
    private async Task CompleteAsync()
    {
        if (Session == null || !CanComplete)
        {
            _logger?.LogWarning("CompleteAsync: Cannot complete - Session is null or CanComplete is false");
            return;
        }

        _logger?.LogInformation("CompleteAsync: Starting completion. ReconciliationId={ReconciliationId}", ReconciliationId);
        _logger?.LogInformation("CompleteAsync: Total transactions={Total}, Cleared={Cleared}",
            Transactions.Count,
            Transactions.Count(t => t.IsCleared));

        // ??= creates the charges only on the first attempt; a retry after a failed completion
        // reuses the stored ids.
        var pendingChargeIds = _createdChargeIds ??= await CreatePendingChargeTransactionsAsync();
        foreach (var chargeId in pendingChargeIds)
        {
            await _sessionCoordinator.MarkTransactionClearedAsync(chargeId, ReconciliationId);
        }

        // With no stored reconciliation, register rows are not marked and completion is not
        // requested, but the session is still finished below.
        if (ReconciliationId != Guid.Empty)
        {
            var cleared = Transactions.Where(t => t.IsCleared).ToList();
            _logger?.LogInformation("CompleteAsync: Marking {Count} cleared transactions", cleared.Count);

            foreach (var transaction in cleared)
            {
                await _sessionCoordinator.MarkTransactionClearedAsync(transaction.Id, ReconciliationId);
            }

            var completionResult = await _sessionCoordinator.CompleteReconciliationAsync(ReconciliationId);
            
            if (!completionResult.Success)
            {
                _logger?.LogError("CompleteAsync: Completion failed: {Error}", completionResult.ErrorMessage);
                return;
            }
        }
        else
        {
            _logger?.LogWarning("CompleteAsync: ReconciliationId is empty - skipping database commands");
        }

        // These flags are set only after storage succeeded or was skipped. Then every cache is
        // invalidated and the host is notified.
        Session.CompletedAt = DateTime.Now;
        Session.IsCompleted = true;

        _cacheInvalidationService?.InvalidateAll("ReconciliationComplete");
        OnComplete?.Invoke(Session);
    }

    /// <summary>
    /// Asks for confirmation, undoes this session's marks in storage and unchecks every row on
    /// screen before calling the host.
    /// </summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private async Task CancelAsync()
    {
        var confirmed = await ShowConfirmationAsync(
            "Cancel Reconciliation",
            "Are you sure you want to cancel? All changes made during this session will be undone.",
            "Yes, Cancel");

        if (!confirmed)
        {
            return;
        }

        // Only ids recorded in the session are unmarked in storage; items cleared before this
        // session (stored as Cleared when loaded) keep their stored state, although all are
        // unchecked on screen below.
        if (ReconciliationId != Guid.Empty && Session != null)
        {
            // An id whose row is missing yields a null status, which differs from "Cleared", so
            // such ids are unmarked too.
            var clearedIds = Session.ClearedTransactionIds
                .Where(id => Transactions.FirstOrDefault(t => t.Id == id)?.TransactionStatus != "Cleared")
                .ToList();
            foreach (var txId in clearedIds)
            {
                await _sessionCoordinator.UnmarkTransactionClearedAsync(txId, ReconciliationId);
            }
            Session.ClearedTransactionIds.Clear();
        }

        // The handler is detached first, so unchecking here changes only the screen and does not
        // unmark in storage again.
        foreach (var transaction in Transactions)
        {
            transaction.ClearedChanged -= OnTransactionClearedChanged;
            if (transaction.IsCleared)
            {
                transaction.IsCleared = false;
            }
        }
        // The host callback runs only after every row has been unchecked.
        OnCancel?.Invoke();
    }

    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private void ToggleAIPanel()
    {
        IsAIPanelExpanded = !IsAIPanelExpanded;
    }

    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private void ToggleStatementPanel()
    {
        IsStatementPanelExpanded = !IsStatementPanelExpanded;
    }

    /// <summary>
    /// Writes the statement bytes to the temp folder as "RenlaRa_" plus the file name, replacing
    /// any earlier copy, and opens the file in the system's default app through the shell.
    /// </summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private async Task OpenStatementAsync()
    {
        if (Session?.StatementFileContent == null || Session.StatementFileName == null)
            return;

        var tempPath = Path.Combine(Path.GetTempPath(), "RenlaRa_" + Session.StatementFileName);
        await File.WriteAllBytesAsync(tempPath, Session.StatementFileContent);
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = tempPath,
            UseShellExecute = true
        });
    }

    /// <summary>
    /// Primary action: checks the linked row when the suggestion names one, then removes the
    /// suggestion. Suggestions without a row id, such as tips and missing-transaction hints, are
    /// simply removed.
    /// </summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private void HandleSuggestion(ReconciliationSuggestion suggestion)
    {
        if (suggestion.TransactionId.HasValue)
        {
            var transaction = Transactions.FirstOrDefault(t => t.Id == suggestion.TransactionId.Value);
            if (transaction != null)
            {
                transaction.IsCleared = true;
            }
        }
        Suggestions.Remove(suggestion);
    }

    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private void DismissSuggestion(ReconciliationSuggestion suggestion)
    {
        Suggestions.Remove(suggestion);
    }

    /// <summary>
    /// Moves the single selection to the first unchecked visible row in the current sort order; if
    /// there is none, the selection stays as it is.
    /// </summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private void GoToNextUncleared()
    {
        var nextUncleared = FilteredTransactions.FirstOrDefault(t => !t.IsCleared);
        if (nextUncleared != null)
        {
            foreach (var t in FilteredTransactions)
            {
                t.IsSelected = false;
            }
            nextUncleared.IsSelected = true;
        }
    }

    /// <summary>
    /// Creates the transaction, reloads all rows so it appears, and then checks it if the reload
    /// returned it. The reload rebuilds every row and works out the initial cleared states again.
    /// </summary>
    public async Task AddMissingTransactionAsync(CreateTransactionRequest request)
    {
        var command = new CreateTransactionCommand(request);
        var transactionId = await _sender.Send(command);

        await LoadTransactionsAsync();

        var addedTransaction = Transactions.FirstOrDefault(t => t.Id == transactionId);
        if (addedTransaction != null)
        {
            addedTransaction.IsCleared = true;
        }
    }

    /// <summary>
    /// Dated on the statement date, with the payee "Reconciliation Adjustment" and
    /// auto-categorizing turned off; a null memo becomes a default that includes StatementPeriod.
    /// AddMissingTransactionAsync then checks the new row.
    /// </summary>
    public async Task CreateAdjustmentTransactionAsync(decimal amount, Guid? categoryId, string memo)
    {
        if (Session == null) return;

        var request = new CreateTransactionRequest
        {
            AccountId = Session.AccountId,
            Date = DateOnly.FromDateTime(Session.StatementDate),
            Payee = "Reconciliation Adjustment",
            Amount = amount,
            CategoryId = categoryId,
            Memo = memo ?? "Reconciliation adjustment - " + StatementPeriod,
            AutoCategorize = false
        };

        await AddMissingTransactionAsync(request);
    }

    /// <summary>
    /// Turns the pending service charge and interest into real transactions, forcing the charge
    /// negative and the interest positive. Example: a service charge of 7.50 or -7.50 is created as
    /// -7.50, and interest of -1.20 as 1.20. Returns the new ids, or an empty list when there is no
    /// session or both amounts are zero.
    /// </summary>
    private async Task<List<Guid>> CreatePendingChargeTransactionsAsync()
    {
        var createdIds = new List<Guid>();
        
        if (Session == null)
            return createdIds;

        if (HasServiceCharge)
        {
            // The charge and interest dates fall back to the statement date when they are unset.
            var chargeDate = ServiceChargeDate.HasValue
                ? DateOnly.FromDateTime(ServiceChargeDate.Value)
                : DateOnly.FromDateTime(Session.StatementDate);

            var request = new CreateTransactionRequest
            {
                AccountId = Session.AccountId,
                Date = chargeDate,
                Amount = -Math.Abs(ServiceChargeAmount),
                Payee = "Service Charge",
                CategoryId = ServiceChargeCategoryId,
                Memo = "Service charge - " + StatementPeriod,
                AutoCategorize = false
            };

            var chargeId = await _sender.Send(new CreateTransactionCommand(request));
            createdIds.Add(chargeId);

            _logger?.LogInformation("Created service charge transaction {Id} for {Amount:C2}", chargeId, request.Amount);
        }

        if (HasInterestEarned)
        {
            var interestDate = InterestEarnedDate.HasValue
                ? DateOnly.FromDateTime(InterestEarnedDate.Value)
                : DateOnly.FromDateTime(Session.StatementDate);

            var request = new CreateTransactionRequest
            {
                AccountId = Session.AccountId,
                Date = interestDate,
                Amount = Math.Abs(InterestEarnedAmount),
                Payee = "Interest Earned",
                CategoryId = InterestEarnedCategoryId,
                Memo = "Interest earned - " + StatementPeriod,
                AutoCategorize = false
            };

            var interestId = await _sender.Send(new CreateTransactionCommand(request));
            createdIds.Add(interestId);

            _logger?.LogInformation("Created interest earned transaction {Id} for {Amount:C2}", interestId, request.Amount);
        }

        return createdIds;
    }
}
