/*
 * Drives a two-sided reconciliation screen. Parsed statement lines and ledger register
 * transactions are paired by the matching engine, by a follow-up loan payment pass, or by the
 * user, and the cleared balance is recomputed from those pairs, checkbox choices and pending
 * charges. InitializeAsync must run before any command. Most mutating commands follow one order:
 * change Matches and the per-transaction match flags, rebuild ReconciliationRows, recompute
 * balances, raise count notifications, then refresh the filtered lists. The session object is
 * shared state: charge edits and include selections are written back to it, and CompleteAsync
 * fills its cleared IDs before handing it to OnComplete.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Reconciliation.Queries.GetUnreconciledTransactions;
using RenlaRa.Application.Reconciliation.Services;
using RenlaRa.Application.Reconciliation.Commands.CompleteReconciliation;
using RenlaRa.Application.Reconciliation.Commands.MarkTransactionCleared;
using RenlaRa.Application.Reconciliation.Models;
using RenlaRa.Application.Reconciliation.DTOs;
using RenlaRa.Application.Transactions.Commands.CreateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Application.Categories.Queries.GetAllCategories;
using RenlaRa.Domain.Categorization;
using RenlaRa.Application.Statements.Queries.GetStatementContent;
using Avalonia.Threading;
using RenlaRa.Application.Statements.Queries.GetStatementStoragePath;
using System.Diagnostics;
using System.IO;
using RenlaRa.Desktop.Services;
using RenlaRa.Desktop.Controls;

namespace RenlaRa.Desktop.ViewModels.Reconciliation;

/// <summary>
/// Advanced reconciliation wizard with source transactions on left, targets on right.
/// </summary>
public partial class AdvancedReconciliationViewModel : ViewModelBase
{
    /// <summary>
    /// Every query and command goes through this sender; LoadChargesCategoriesAsync also needs it
    /// to be an IMediator and does nothing otherwise.
    /// </summary>
    private readonly ISender _sender;
    private readonly ILogger<AdvancedReconciliationViewModel>? _logger;
    private readonly ICacheInvalidationService? _cacheInvalidationService;
    /// <summary>
    /// Optional; when null, the loan payment pass in InitializeAsync is skipped and loan accounts
    /// get only the generic engine's matches.
    /// </summary>
    private readonly ILoanReconciliationMatchingService? _loanReconciliationService;
    private readonly IReconciliationMatchingEngine _matchingEngine;
    /// <summary>
    /// Set by InitializeAsync; most commands return early while it is null, and charge edits are
    /// mirrored into it so they survive the window closing and reopening.
    /// </summary>
    private ReconciliationSessionData? _session;
    /// <summary>
    /// While true, the include-checkbox callback of each row is ignored, so a batch of checkbox
    /// changes causes one recompute instead of one per row; it is always reset in a finally block.
    /// </summary>
    private bool _suppressIncludeCallbacks;
    /// <summary>
    /// Holds the IDs of charge transactions created by the first CompleteAsync run, so a repeated
    /// completion reuses them instead of creating the service charge and interest transactions a
    /// second time.
    /// </summary>
    private List<Guid>? _createdChargeIds;

    /// <summary>
    /// Guid.Empty means there is no reconciliation record: CompleteAsync then only collects
    /// register IDs into the session and sends no clearing or completion commands for them.
    /// </summary>
    public Guid ReconciliationId { get; private set; }

    [ObservableProperty]
    private string _accountName = string.Empty;

    [ObservableProperty]
    private string _statementPeriod = string.Empty;

    /// <summary>
    /// Changing this needs no UpdateBalances call, because it only feeds Difference and the flags
    /// listed here, not ClearedBalance.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Difference), nameof(FormattedDifference), nameof(IsBalanced), nameof(CanComplete))]
    [NotifyCanExecuteChangedFor(nameof(CompleteCommand))]
    private decimal _statementBalance;

    /// <summary>
    /// Written only by UpdateBalances; these attributes let the difference, the balanced flag and
    /// the Complete button follow each recomputation.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Difference), nameof(FormattedDifference), nameof(IsBalanced), nameof(CanComplete))]
    [NotifyCanExecuteChangedFor(nameof(CompleteCommand))]
    private decimal _clearedBalance;

    /// <summary>
    /// Starting point of the cleared balance sum; code that changes it must call UpdateBalances
    /// itself, as FlipBeginningBalance does.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(CompleteCommand))]
    private decimal _beginningBalance;

    // Unified matching: all potential pairs with confidence scores
    public ObservableCollection<TransactionMatchPair> Matches { get; } = [];

    // Unified view: rows combining statement and register
    public ObservableCollection<ReconciliationRowViewModel> ReconciliationRows { get; } = [];

    // Filtered views for side panels
    public ObservableCollection<StatementTransactionViewModel> StatementTransactions { get; } = [];
    public ObservableCollection<StatementTransactionViewModel> FilteredStatementTransactions { get; } = [];
    public ObservableCollection<RegisterTransactionViewModel> RegisterTransactions { get; } = [];
    public ObservableCollection<RegisterTransactionViewModel> FilteredRegisterTransactions { get; } = [];
    public ObservableCollection<ReconciliationRowViewModel> FilteredReconciliationRows { get; } = [];
    /// <summary>
    /// The three strings are the exact keys that ApplyStatementFilter and ApplyRegisterFilter
    /// switch on; any other value shows every transaction.
    /// </summary>
    public ObservableCollection<string> FilterOptions { get; } = ["All", "Matched", "Unmatched"];
    public ObservableCollection<CategoryLookupItemWrapper> ChargesCategoryItems { get; } = [];

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string _loadingStatus = string.Empty;

    [ObservableProperty]
    private string _statementFilter = "All";

    [ObservableProperty]
    private string _registerFilter = "All";

    [ObservableProperty]
    private string _statementSearchText = string.Empty;

    [ObservableProperty]
    private string _registerSearchText = string.Empty;

    /// <summary>
    /// Each search box has its own token source, so typing in one box does not cancel the pending
    /// refresh of the other.
    /// </summary>
    private CancellationTokenSource? _statementSearchDebounceCts;
    private CancellationTokenSource? _registerSearchDebounceCts;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanMatchSelected))]
    private StatementTransactionViewModel? _selectedStatementTransaction;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanMatchSelected))]
    private RegisterTransactionViewModel? _selectedRegisterTransaction;

    [ObservableProperty]
    private string _statementDetails = string.Empty;

    [ObservableProperty]
    private string? _statementFileName;

    [ObservableProperty]
    private bool _hasStatement;

    /// <summary>
    /// The sign as entered does not matter: PendingChargesTotal and the created charge transaction
    /// both use the absolute value as an outflow, so 5 and -5 both lower the cleared balance by 5.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PendingChargesTotal), nameof(HasServiceCharge), nameof(Difference), nameof(FormattedDifference), nameof(IsBalanced), nameof(CanComplete))]
    private decimal _serviceChargeAmount;

    [ObservableProperty]
    private DateTime? _serviceChargeDate;

    [ObservableProperty]
    private Guid? _serviceChargeCategoryId;

    /// <summary>
    /// The sign as entered does not matter: the absolute value is always treated as an inflow, so 2
    /// and -2 both raise the cleared balance by 2.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PendingChargesTotal), nameof(HasInterestEarned), nameof(Difference), nameof(FormattedDifference), nameof(IsBalanced), nameof(CanComplete))]
    private decimal _interestEarnedAmount;

    [ObservableProperty]
    private DateTime? _interestEarnedDate;

    [ObservableProperty]
    private Guid? _interestEarnedCategoryId;

    // Computed properties
    public decimal Difference => StatementBalance - ClearedBalance;
    /// <summary>
    /// The sign is dropped for display, so differences of -12.50 and +12.50 both show as 12.50 in
    /// currency format; read Difference when the direction matters.
    /// </summary>
    public string FormattedDifference => Math.Abs(Difference).ToString("C2");
    /// <summary>
    /// One-cent tolerance: a difference of 0.009 counts as balanced, while 0.01 does not.
    /// </summary>
    public bool IsBalanced => Math.Abs(Difference) < 0.01m;

    /// <summary>
    /// Completion needs a balanced difference and no unresolved statement-only rows. It also needs
    /// one of the following: no statement lines at all, at least one match, an unmatched register
    /// transaction the user marked cleared, or a checked include row. Example: a statement with
    /// lines that balances but has zero matches and nothing checked stays blocked.
    /// </summary>
    public bool CanComplete => IsBalanced && !HasUnresolvedMissing &&
        (HasNoStatementTransactions || Matches.Count > 0 || RegisterTransactions.Any(r => r.IsUserCleared && !r.IsMatched) || HasSelectedForInclude);

    /// <summary>
    /// True when there are unresolved missing transactions (not yet checked for add/include).
    /// Blocks completion until the user resolves each discrepancy by checking register checkboxes.
    /// Loan accounts are exempt: their register rows are parent calendar/principal rows that the
    /// reconciliation engine never matches against statement payment lines.
    /// </summary>
    public bool HasUnresolvedMissing
    {
        get
        {
            if (HasNoStatementTransactions) return false;
            if (_session?.IsLoanAccount == true) return false;

            // Reads the rows built by BuildUnifiedRows, so the result reflects pairing only as of
            // the last rebuild.
            return ReconciliationRows.Any(r => r.IsRegisterMissing);
        }
    }

    /// <summary>
    /// Number of checked unmatched statement transactions eligible to Add to Register.
    /// </summary>
    public int SelectedForAddCount => ReconciliationRows.Count(r => r.IsRegisterMissing && r.IsCheckedForAdd);
    public bool HasSelectedForAdd => SelectedForAddCount > 0;

    /// <summary>
    /// Number of checked unmatched register transactions eligible to Include in Balance.
    /// </summary>
    public int SelectedForIncludeCount => ReconciliationRows.Count(r => r.IsStatementMissing && r.IsCheckedForInclude);
    public bool HasSelectedForInclude => SelectedForIncludeCount > 0;

    public int MatchedStatementCount => StatementTransactions.Count(t => t.IsMatched);
    public int UnmatchedStatementCount => StatementTransactions.Count(t => !t.IsMatched);
    public int MatchedRegisterCount => RegisterTransactions.Count(t => t.IsMatched);
    /// <summary>
    /// Outstanding transactions are left out here, from the Unmatched register filter and from
    /// BuildUnifiedRows, so they never appear as register-only rows.
    /// </summary>
    public int UnmatchedRegisterCount => RegisterTransactions.Count(t => !t.IsMatched && !t.IsOutstanding);
    public int OutstandingCount => RegisterTransactions.Count(t => t.IsOutstanding);

    /// <summary>
    /// False while IsLoading is true, so CanComplete and HasUnresolvedMissing do not treat the
    /// statement list as empty before it has been filled.
    /// </summary>
    public bool HasNoStatementTransactions => !IsLoading && StatementTransactions.Count == 0;

    /// <summary>
    /// Both sides must be selected and still unmatched; this is the CanExecute of the MatchSelected
    /// command.
    /// </summary>
    public bool CanMatchSelected =>
        SelectedStatementTransaction is { IsMatched: false } &&
        SelectedRegisterTransaction is { IsMatched: false };

    public bool HasServiceCharge => ServiceChargeAmount != 0;

    public bool HasInterestEarned => InterestEarnedAmount != 0;

    /// <summary>
    /// Net impact of pending charges (service charges = negative, interest = positive).
    /// Factored into reconciliation difference calculation.
    /// </summary>
    public decimal PendingChargesTotal => -Math.Abs(ServiceChargeAmount) + Math.Abs(InterestEarnedAmount);

    /// <summary>
    /// Completion, cancel and manual-mode callbacks are set by the host; each is invoked with a
    /// null check, so leaving one unset makes the matching command do nothing.
    /// </summary>
    public Action<ReconciliationSessionData>? OnComplete { get; set; }
    public Action? OnCancel { get; set; }
    public Action? OnSwitchToManual { get; set; }

    /// <summary>
    /// Callback to add a register transaction from a statement transaction.
    /// Returns the new transaction ID if successful.
    /// </summary>
    public Func<StatementTransactionViewModel, Task<Guid?>>? OnAddTransaction { get; set; }

    /// <summary>
    /// Callback to delete a transaction from the register.
    /// Returns true if successful.
    /// </summary>
    public Func<RegisterTransactionViewModel, Task<bool>>? OnDeleteTransaction { get; set; }

    /// <summary>
    /// Callback to add a statement transaction for later review (leaves as Pending).
    /// Returns the new transaction ID if successful.
    /// </summary>
    public Func<StatementTransactionViewModel, Task<Guid?>>? OnAddTransactionForReview { get; set; }

    /// <summary>
    /// Callback to clear a pending transaction by promoting it to Cleared.
    /// Also handles earning payee rules from the reconciliation.
    /// Returns true if successful.
    /// </summary>
    public Func<RegisterTransactionViewModel, Task<bool>>? OnClearPendingTransaction { get; set; }

    /// <summary>
    /// Callback fired when transactions are added for review, so the reconciliation window can close and let user review.
    /// </summary>
    public Action<int>? OnReviewTransactionsReady { get; set; }

    /// <summary>
    /// The sender and matching engine are required and rejected when null; logger, cache
    /// invalidation and loan matching are optional, and every use of them tolerates null.
    /// </summary>
    public AdvancedReconciliationViewModel(
        ISender sender,
        IReconciliationMatchingEngine matchingEngine,
        ILogger<AdvancedReconciliationViewModel>? logger = null,
        ICacheInvalidationService? cacheInvalidationService = null,
        ILoanReconciliationMatchingService? loanReconciliationService = null)
    {
        _sender = sender ?? throw new ArgumentNullException(nameof(sender));
        _matchingEngine = matchingEngine ?? throw new ArgumentNullException(nameof(matchingEngine));
        _logger = logger;
        _cacheInvalidationService = cacheInvalidationService;
        _loanReconciliationService = loanReconciliationService;
    }

    /// <summary>
    /// Copies session values into bindable properties, loads both lists, runs the generic engine
    /// and then the loan pass, applies preselected IDs, builds rows, restores saved include
    /// checkboxes, and finally refreshes filters, balances and counts. Category loading is started
    /// without awaiting, so it can finish after this method returns. IsLoading is reset in finally,
    /// but exceptions are not caught here.
    /// </summary>
    public async Task InitializeAsync(
        ReconciliationSessionData session,
        Guid reconciliationId,
        List<ParsedStatementTransaction> parsedTransactions,
        List<ReconciliationTransactionViewModel> registerTransactions,
        HashSet<Guid>? userSelectedIds = null)
    {
        _session = session ?? throw new ArgumentNullException(nameof(session));
        ReconciliationId = reconciliationId;

        AccountName = session.AccountName;
        // Only the month name and the four-digit year are shown; the day of the statement date is
        // dropped.
        StatementPeriod = session.StatementDate.ToString("MMMM yyyy");
        // StatementBalance is the actual value from the source document, always.
        // For liabilities, the UI interprets display based on account type.
        StatementBalance = session.StatementBalance;
        BeginningBalance = session.BeginningBalance;
        // These assignments fire the partial change handlers, which write the same values back to
        // the session and run UpdateBalances against collections not yet reloaded; the
        // UpdateBalances call near the end replaces that intermediate result.
        ServiceChargeAmount = session.ServiceChargeAmount;
        // A missing charge date falls back to the statement date, so the charges panel starts with
        // a date to show.
        ServiceChargeDate = session.ServiceChargeDate ?? session.StatementDate;
        ServiceChargeCategoryId = session.ServiceChargeCategoryId;
        InterestEarnedAmount = session.InterestEarnedAmount;
        InterestEarnedDate = session.InterestEarnedDate ?? session.StatementDate;
        InterestEarnedCategoryId = session.InterestEarnedCategoryId;

        // Load categories for the Charges panel combo box (not tied to transaction row)
        _ = LoadChargesCategoriesAsync();

        _logger?.LogInformation("[AdvancedRecon] Init: StatementBal={StatementBal:F2}, BeginBal={BeginBal:F2}, IsLiability={IsLiab}",
            StatementBalance,
            BeginningBalance,
            session.IsLiabilityAccount);

        StatementFileName = session.StatementFileName;
        HasStatement = session.HasStatement;

        // Example: with a period start, an opening of 1500 and 42 parsed lines, the parts are the
        // date range, "Opening: " with 1500 in currency format, and "42 transactions", joined by a
        // bullet separator. The count covers all parsed lines, including the zero-amount ones
        // dropped below.
        var details = new List<string>();
        if (session.StatementPeriodStart.HasValue)
        {
            var end = session.StatementPeriodEnd ?? session.StatementDate;
            details.Add($"{session.StatementPeriodStart.Value:MMM d, yyyy} – {end:MMM d, yyyy}");
        }
        details.Add($"Opening: {session.BeginningBalance:C2}");
        var txCount = parsedTransactions.Count;
        if (txCount > 0) details.Add($"{txCount} transactions");
        StatementDetails = string.Join("  •  ", details);

        IsLoading = true;
        LoadingStatus = "Loading transactions...";

        try
        {
            _logger?.LogInformation("Initializing Advanced Reconciliation: {ParsedCount} parsed transactions, {RegisterCount} register transactions",
                parsedTransactions.Count, registerTransactions.Count);

            StatementTransactions.Clear();
            // Zero-amount lines are dropped, so they never appear, match or count toward the
            // balance. Later lookups use each line's Index rather than its position, so gaps in
            // the indexes are harmless.
            foreach (var p in parsedTransactions.Where(p => p.Amount != 0))
            {
                StatementTransactions.Add(StatementTransactionViewModel.FromParsed(p));
            }

            // Used only for logging; these figures come from the unfiltered list, so zero-amount
            // lines are counted among the credits.
            var debits = parsedTransactions.Where(t => t.Amount < 0).ToList();
            var credits = parsedTransactions.Where(t => t.Amount >= 0).ToList();
            _logger?.LogInformation("[SignPipeline] Loaded {Count} statement transactions: {DebitCount} debits (sum={DebitSum:F2}), {CreditCount} credits (sum={CreditSum:F2})",
                StatementTransactions.Count, debits.Count, debits.Sum(t => t.Amount), credits.Count, credits.Sum(t => t.Amount));
            // Logs at most the first five lines; descriptions longer than 40 characters are cut to
            // 40 plus an ellipsis.
            for (var i = 0; i < Math.Min(5, parsedTransactions.Count); i++)
            {
                var p = parsedTransactions[i];
                _logger?.LogDebug("[SignPipeline] StmtTX #{Idx}: amount={Amount:F2}, type={Type}, desc='{Desc}'",
                    i + 1, p.Amount, p.Type ?? "null", p.Description?.Length > 40 ? p.Description[..40] + "..." : p.Description ?? "");
            }

            RegisterTransactions.Clear();
            foreach (var r in registerTransactions)
            {
                RegisterTransactions.Add(RegisterTransactionViewModel.FromReconciliationVm(r));
            }

            _logger?.LogInformation("Loaded {Count} register transactions into view", RegisterTransactions.Count);

            LoadingStatus = "Running auto-match...";

            // The engine runs on the calling (UI) thread, because CreateMatch adds to
            // ObservableCollections and sets properties that the UI reads.
            RunAutoMatchingViaEngine();

            _logger?.LogInformation("Auto-matching complete: {MatchCount} matches found", Matches.Count);

            // The loan pass runs only for loan accounts with parsed payment breakdowns and an
            // injected service, and it builds on the generic matches already applied.
            if (_session?.IsLoanAccount == true
                && _session.HasLoanBreakdowns
                && _loanReconciliationService is not null)
            {
                LoadingStatus = "Matching loan payments...";

                // The loan request receives every parsed line, including zero-amount ones; a pair
                // that points at a dropped index finds no view model below and is skipped.
                var loanRequest = new LoanPaymentMatchRequest
                {
                    Breakdowns = _session.StatementPaymentBreakdowns.Select(b => new LoanPaymentBreakdownDto
                    {
                        PaymentDate = b.PaymentDate,
                        TotalPayment = b.TotalPayment,
                        PrincipalPortion = b.PrincipalPortion,
                        InterestPortion = b.InterestPortion,
                        EscrowPortion = b.EscrowPortion
                    }).ToList(),
                    StatementTransactions = parsedTransactions.Select(p => new LoanStatementTransaction
                    {
                        Index = p.Index,
                        Date = p.Date,
                        Description = p.Description,
                        Amount = p.Amount
                    }).ToList(),
                    RegisterTransactions = RegisterTransactions.Select(r => new LoanRegisterTransaction
                    {
                        Id = r.Id,
                        Date = r.Date,
                        Amount = r.Amount,
                        Payee = r.Payee,
                        Memo = r.Memo
                    }).ToList()
                };

                var loanResult = _loanReconciliationService.MatchLoanPayments(loanRequest);

                var appliedLoanMatches = 0;
                foreach (var pair in loanResult.MatchPairs)
                {
                    var stmtVm = StatementTransactions.FirstOrDefault(s => s.Index == pair.StatementIndex);
                    var regVm = RegisterTransactions.FirstOrDefault(r => r.Id == pair.RegisterTransactionId);
                    // Generic matches take precedence: a loan pair is applied only if neither side
                    // was matched by the engine or by an earlier loan pair, so each transaction
                    // ends up in at most one match.
                    if (stmtVm is not null && regVm is not null && !stmtVm.IsMatched && !regVm.IsMatched)
                    {
                        CreateMatch(stmtVm, regVm, pair.Confidence, pair.Reasons, isManual: false, isLoanMatch: true);
                        appliedLoanMatches++;
                    }
                }

                _logger?.LogInformation("[LoanMatching] Applied {Applied}/{Total} loan matches after generic auto-match",
                    appliedLoanMatches, loanResult.MatchPairs.Count);
            }

            // Preselected IDs are honoured only for transactions still unmatched after both
            // passes, so a matched transaction is not counted a second time as user-cleared in
            // UpdateBalances.
            if (userSelectedIds is { Count: > 0 })
            {
                foreach (var r in RegisterTransactions)
                {
                    if (userSelectedIds.Contains(r.Id) && !r.IsMatched)
                    {
                        r.IsUserCleared = true;
                    }
                }
                var userCleared = RegisterTransactions.Count(r => r.IsUserCleared);
                _logger?.LogInformation("Marked {Count} transactions as user-selected", userCleared);
            }

            LoadingStatus = "Building view...";

            BuildUnifiedRows();

            // Restores include checkboxes saved by SaveSelectionStateToSession. This must come
            // after BuildUnifiedRows, which creates fresh rows. Callbacks are muted so that
            // checking each row does not recompute the balance; UpdateBalances runs once below
            // instead.
            if (session.UserIncludedRegisterIds.Count > 0)
            {
                _suppressIncludeCallbacks = true;
                try
                {
                    foreach (var row in ReconciliationRows.Where(r =>
                        r.IsStatementMissing && r.RegisterTransaction is not null &&
                        session.UserIncludedRegisterIds.Contains(r.RegisterTransaction.Id)))
                    {
                        row.IsCheckedForInclude = true;
                        row.RegisterTransaction!.IsUserCleared = true;
                    }
                }
                finally
                {
                    _suppressIncludeCallbacks = false;
                }
                var restored = ReconciliationRows.Count(r => r.IsStatementMissing && r.IsCheckedForInclude);
                _logger?.LogInformation("Restored {Count} user-included register selections from session", restored);
            }

            // Order matters: the filtered lists first, then balances computed from the finished
            // rows, then the count notifications.
            ApplyStatementFilter();
            ApplyRegisterFilter();
            UpdateBalances();
            UpdateMatchCounts();
            OnPropertyChanged(nameof(HasNoStatementTransactions));
        }
        finally
        {
            IsLoading = false;
            LoadingStatus = string.Empty;
        }
    }

    /// <summary>
    /// Rebuilds the automatic matches from scratch and keeps manual ones. Auto matches are removed,
    /// which clears both sides' flags. The transactions not held by a manual match are sent to the
    /// engine, and each returned pair is applied through CreateMatch. A pair that names an index or
    /// ID missing from the collections is skipped. Rows are not rebuilt here, so callers run
    /// BuildUnifiedRows afterwards.
    /// </summary>
    private void RunAutoMatchingViaEngine()
    {
        // Preserve user-created manual matches across re-initialization
        // so closing/reopening the window doesn't discard them.
        var existingManualMatches = Matches.Where(m => m.IsManualMatch).ToList();
        var manualStmtIndices = existingManualMatches.Select(m => m.StatementIndex).ToHashSet();
        var manualRegIds = existingManualMatches.Select(m => m.RegisterTransactionId).ToHashSet();

        // Remove only auto-matches (onto which new automatic matches will be layered)
        foreach (var auto in Matches.Where(m => !m.IsManualMatch).ToList())
        {
            // Matches was snapshotted with ToList, so RemoveMatch can remove from it inside this
            // loop without breaking the enumeration.
            RemoveMatch(auto);
        }

        // Statement lines get a check number extracted from their description so the engine can
        // pair checks by number. Outstanding register transactions are still offered to the
        // engine, together with their flag.
        var engineRequest = new ReconciliationMatchingRequest
        {
            // Exclude transactions that already have a manual match against them —
            // the engine shouldn't try to re-match what the user chose already.
            StatementTransactions = StatementTransactions
                .Where(s => !manualStmtIndices.Contains(s.Index))
                .Select(s => new MatchingStatementTransaction
                {
                    Index = s.Index,
                    Date = s.Date,
                    Description = s.Description,
                    Amount = s.Amount,
                    ReferenceNumber = ReconciliationMatchingEngine.ExtractCheckNumber(s.Description)
                }).ToList(),
            RegisterTransactions = RegisterTransactions
                .Where(r => !manualRegIds.Contains(r.Id))
                .Select(r => new MatchingRegisterTransaction
                {
                    Id = r.Id,
                    Date = r.Date,
                    Amount = r.Amount,
                    Payee = r.Payee,
                    CheckNumber = r.CheckNumber,
                    IsCheck = r.IsCheck,
                    IsOutstanding = r.IsOutstanding
                }).ToList(),
            IsLoanAccount = _session?.IsLoanAccount ?? false
        };

        var engineResult = _matchingEngine.RunMatching(engineRequest);

        foreach (var match in engineResult.Matches)
        {
            var stmtVm = StatementTransactions.FirstOrDefault(s => s.Index == match.StatementIndex);
            var regVm = RegisterTransactions.FirstOrDefault(r => r.Id == match.RegisterTransactionId);

            if (stmtVm is not null && regVm is not null)
            {
                CreateMatch(stmtVm, regVm, match.ConfidencePercent, match.MatchReasons, isManual: false);
            }
        }
    }

    /// <summary>
    /// Records the pair in Matches and writes cross-references onto both view models: the partner's
    /// ID or index, the confidence, the joined reasons and the partner's description or payee. It
    /// does not check whether either side is already matched, and it does not rebuild rows or
    /// balances.
    /// </summary>
    private void CreateMatch(StatementTransactionViewModel stmtTx, RegisterTransactionViewModel regTx, int confidence, List<string> reasons, bool isManual, bool isLoanMatch = false)
    {
        var match = new TransactionMatchPair
        {
            StatementIndex = stmtTx.Index,
            RegisterTransactionId = regTx.Id,
            ConfidencePercent = confidence,
            MatchReasons = reasons,
            IsManualMatch = isManual,
            IsLoanMatch = isLoanMatch
        };
        Matches.Add(match);

        stmtTx.IsMatched = true;
        stmtTx.MatchedTransactionId = regTx.Id;
        stmtTx.MatchConfidence = confidence;
        // Several reasons become one display string, so ["Amount", "Date"] is shown as "Amount,
        // Date".
        stmtTx.MatchReason = string.Join(", ", reasons);
        stmtTx.MatchedPayee = regTx.Payee;

        regTx.IsMatched = true;
        regTx.MatchedStatementIndex = stmtTx.Index;
        regTx.MatchedDescription = stmtTx.Description;
        regTx.MatchConfidence = confidence;
    }

    /// <summary>
    /// Recreates every row in this order: one per match, then one per unmatched statement line,
    /// then one per unmatched non-outstanding register transaction, then sorts them all by date.
    /// The rows are new objects and no checkbox state is copied from the old ones, so callers that
    /// need it restore it afterwards. Matched rows start checked for include, which makes their
    /// register amounts count in UpdateBalances.
    /// </summary>
    private void BuildUnifiedRows()
    {
        ReconciliationRows.Clear();
        var addedStatementIndices = new HashSet<int>();
        var addedRegisterIds = new HashSet<Guid>();

        foreach (var match in Matches)
        {
            var stmtTx = StatementTransactions.FirstOrDefault(s => s.Index == match.StatementIndex);
            var regTx = RegisterTransactions.FirstOrDefault(r => r.Id == match.RegisterTransactionId);

            // A match whose sides are both missing from the collections produces no row; if only
            // one side is present, the row is half-filled with the side that remains.
            if (stmtTx is not null || regTx is not null)
            {
                ReconciliationRows.Add(new ReconciliationRowViewModel
                {
                    StatementTransaction = stmtTx,
                    RegisterTransaction = regTx,
                    ConfidencePercent = match.ConfidencePercent,
                    MatchReasons = match.MatchReasons,
                    IsCheckedForInclude = true
                });
                if (stmtTx is not null) addedStatementIndices.Add(stmtTx.Index);
                if (regTx is not null) addedRegisterIds.Add(regTx.Id);
            }
        }

        // Statement lines flagged matched without an entry in Matches, as the add-for-review
        // commands leave them, land here as statement-only rows, because only Matches decides
        // pairing.
        foreach (var stmtTx in StatementTransactions.Where(s => !addedStatementIndices.Contains(s.Index)))
        {
            ReconciliationRows.Add(new ReconciliationRowViewModel
            {
                StatementTransaction = stmtTx,
                RegisterTransaction = null,
                ConfidencePercent = 0
            });
            addedStatementIndices.Add(stmtTx.Index);
        }

        // Outstanding register transactions are left out completely, so they neither show up nor
        // block completion.
        foreach (var regTx in RegisterTransactions.Where(r => !addedRegisterIds.Contains(r.Id) && !r.IsOutstanding))
        {
            ReconciliationRows.Add(new ReconciliationRowViewModel
            {
                StatementTransaction = null,
                RegisterTransaction = regTx,
                ConfidencePercent = 0
            });
            addedRegisterIds.Add(regTx.Id);
        }

        // Sorting after collecting interleaves paired, statement-only and register-only rows by
        // date instead of grouping them by kind.
        var sortedRows = ReconciliationRows.OrderBy(r => r.Date).ToList();
        ReconciliationRows.Clear();
        foreach (var row in sortedRows)
        {
            // Callbacks must be wired on every rebuild because the rows are new. The include
            // callback reads _suppressIncludeCallbacks at call time, which lets batch updates mute
            // it.
            row.OnCheckedChanged = OnRowCheckedForAddChanged;
            row.OnCheckedForIncludeChanged = () => { if (!_suppressIncludeCallbacks) OnRowCheckedForIncludeChanged(); };
            ReconciliationRows.Add(row);
        }

        _logger?.LogInformation("Built {Count} reconciliation rows: {Matched} matched, {UnmatchedStmt} statement-only, {UnmatchedReg} register-only",
            ReconciliationRows.Count,
            ReconciliationRows.Count(r => r.IsMatched),
            ReconciliationRows.Count(r => r.IsRegisterMissing),
            ReconciliationRows.Count(r => r.IsStatementMissing));

        // Whether completion is allowed depends on row state, so these notifications are raised
        // here; the filtered row list is refreshed last so that it shows the new rows.
        OnPropertyChanged(nameof(HasUnresolvedMissing));
        OnPropertyChanged(nameof(CanComplete));
        CompleteCommand.NotifyCanExecuteChanged();

        ApplyReconciliationRowFilter();
    }

    /// <summary>
    /// Reverses CreateMatch on both sides and then drops the pair. A side no longer present in the
    /// collections is skipped, so the other side is still cleaned up.
    /// </summary>
    private void RemoveMatch(TransactionMatchPair match)
    {
        var stmtTx = StatementTransactions.FirstOrDefault(s => s.Index == match.StatementIndex);
        var regTx = RegisterTransactions.FirstOrDefault(r => r.Id == match.RegisterTransactionId);

        if (stmtTx is not null)
        {
            stmtTx.IsMatched = false;
            stmtTx.MatchedTransactionId = null;
            stmtTx.MatchConfidence = 0;
            stmtTx.MatchReason = null;
            stmtTx.MatchedPayee = null;
        }

        if (regTx is not null)
        {
            regTx.IsMatched = false;
            regTx.MatchedStatementIndex = null;
            regTx.MatchedDescription = null;
            regTx.MatchConfidence = 0;
        }

        Matches.Remove(match);
    }

    /// <summary>
    /// Fills the charge category picker sorted by full path, then picks defaults by
    /// case-insensitive substring search over display names: the first fee-like name for service
    /// charges and the first interest-income-like name for interest. A default is applied only
    /// where the property is still null, so a category from the session wins. Any failure is logged
    /// and the picker keeps whatever it had loaded.
    /// </summary>
    private async Task LoadChargesCategoriesAsync()
    {
        try
        {
            if (_sender is not IMediator mediator) return;

            var categories = await mediator.Send(new GetAllCategoriesQuery(IncludeHidden: false));
            ChargesCategoryItems.Clear();
            foreach (var cat in categories.OrderBy(c => c.FullPath))
            {
                // A null full path falls back to the plain name, and a null type falls back to an
                // empty string.
                ChargesCategoryItems.Add(new CategoryLookupItemWrapper(cat.Id, cat.FullPath ?? cat.Name, cat.Type ?? ""));
            }

            // Default service charge category: Bank Fees/Service Charges
            var feeCategory = ChargesCategoryItems.FirstOrDefault(c =>
                c.DisplayName.Contains("Bank Fee", StringComparison.OrdinalIgnoreCase) ||
                c.DisplayName.Contains("Service Charge", StringComparison.OrdinalIgnoreCase) ||
                c.DisplayName.Contains("Finance Charge", StringComparison.OrdinalIgnoreCase) ||
                c.DisplayName.Contains("Banking:Fee", StringComparison.OrdinalIgnoreCase));
            if (feeCategory is not null && ServiceChargeCategoryId is null) ServiceChargeCategoryId = feeCategory.Id;

            // Default interest earned category: Interest Income
            var interestCategory = ChargesCategoryItems.FirstOrDefault(c =>
                c.DisplayName.Contains("Interest Income", StringComparison.OrdinalIgnoreCase) ||
                c.DisplayName.Contains("Interest Earned", StringComparison.OrdinalIgnoreCase) ||
                c.DisplayName.Contains("Income:Interest", StringComparison.OrdinalIgnoreCase));
            if (interestCategory is not null && InterestEarnedCategoryId is null) InterestEarnedCategoryId = interestCategory.Id;
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Failed to load categories for charges panel");
        }
    }

    /// <summary>
    /// Charge edits are copied into the session immediately so they survive the window closing;
    /// amount changes also recompute the cleared balance, because PendingChargesTotal feeds into
    /// it.
    /// </summary>
    partial void OnServiceChargeAmountChanged(decimal value)
    {
        if (_session is not null) _session.ServiceChargeAmount = value;
        UpdateBalances();
    }

    partial void OnServiceChargeDateChanged(DateTime? value)
    {
        if (_session is not null) _session.ServiceChargeDate = value;
    }

    partial void OnServiceChargeCategoryIdChanged(Guid? value)
    {
        if (_session is not null) _session.ServiceChargeCategoryId = value;
    }

    partial void OnInterestEarnedAmountChanged(decimal value)
    {
        if (_session is not null) _session.InterestEarnedAmount = value;
        UpdateBalances();
    }

    partial void OnInterestEarnedDateChanged(DateTime? value)
    {
        if (_session is not null) _session.InterestEarnedDate = value;
    }

    partial void OnInterestEarnedCategoryIdChanged(Guid? value)
    {
        if (_session is not null) _session.InterestEarnedCategoryId = value;
    }

    /// <summary>
    /// The cleared balance adds several parts to the beginning balance: matched rows still checked
    /// for include, unmatched user-cleared register amounts not already counted through an include
    /// row, statement amounts of rows checked for add, register amounts of checked include rows,
    /// and pending charges. Example: 1000 - 250 matched - 15 added + 100 included + (-5 service + 2
    /// interest) = 832. Against a statement balance of 832, the difference is 0 and the wizard is
    /// balanced.
    /// </summary>
    private void UpdateBalances()
    {
        // Balance formula uses the actual register transaction amount — from the user's perspective,
        // the amount is what it is. Only statement transactions with inverted amounts
        // (via InvertStatementAmountCommand) use a swapped sign in balance calculations.
        var matchedRegisterIds = Matches.Select(m => m.RegisterTransactionId).ToHashSet();

        // Unchecking a matched row removes its amount from this sum, and CompleteAsync then also
        // leaves that transaction uncleared.
        var checkedMatchedIds = ReconciliationRows
            .Where(r => r.IsMatched && r.IsCheckedForInclude && r.RegisterTransaction is not null &&
                matchedRegisterIds.Contains(r.RegisterTransaction.Id))
            .Select(r => r.RegisterTransaction!.Id)
            .ToHashSet();

        var matchedAmounts = RegisterTransactions
            .Where(r => checkedMatchedIds.Contains(r.Id))
            .Sum(r => r.Amount);

        var checkedForIncludeIds = ReconciliationRows
            .Where(r => r.IsStatementMissing && r.IsCheckedForInclude && r.RegisterTransaction is not null)
            .Select(r => r.RegisterTransaction!.Id)
            .ToHashSet();

        // Transactions already counted through an include row are excluded here, so a checked
        // include row whose transaction is also flagged IsUserCleared is added only once.
        var userSelectedAmounts = RegisterTransactions
            .Where(r => r.IsUserCleared && !matchedRegisterIds.Contains(r.Id) && !checkedForIncludeIds.Contains(r.Id))
            .Sum(r => r.Amount);

        // Rows checked for add contribute their statement amount before any register transaction
        // exists, so the balance previews the effect of adding them.
        var addAmounts = ReconciliationRows
            .Where(r => r.IsRegisterMissing && r.IsCheckedForAdd && r.StatementTransaction is not null)
            .Sum(r => r.StatementTransaction!.Amount);

        var includeAmounts = ReconciliationRows
            .Where(r => r.IsStatementMissing && r.IsCheckedForInclude && r.RegisterTransaction is not null)
            .Sum(r => r.RegisterTransaction!.Amount);

        ClearedBalance = BeginningBalance
                       + matchedAmounts
                       + userSelectedAmounts
                       + addAmounts
                       + includeAmounts
                       + PendingChargesTotal;

        _logger?.LogInformation("[SignPipeline] UpdateBalances: BeginBal={BeginBal:F2} + matched={Matched:F2} + userSelected={UserSel:F2} + addTx={Add:F2} + includeTx={Inc:F2} + pendingCharges={PendingCharges:F2} = ClearedBal={Cleared:F2}, StatementBal={StmtBal:F2}, Diff={Diff:F2}, Balanced={Balanced}",
            BeginningBalance, matchedAmounts, userSelectedAmounts, addAmounts, includeAmounts, PendingChargesTotal, ClearedBalance,
            StatementBalance, Difference, Math.Abs(Difference) < 0.01m);

        OnPropertyChanged(nameof(Difference));
        OnPropertyChanged(nameof(FormattedDifference));
        OnPropertyChanged(nameof(IsBalanced));
        OnPropertyChanged(nameof(CanComplete));
        CompleteCommand.NotifyCanExecuteChanged();
    }

    private void UpdateMatchCounts()
    {
        OnPropertyChanged(nameof(MatchedStatementCount));
        OnPropertyChanged(nameof(UnmatchedStatementCount));
        OnPropertyChanged(nameof(MatchedRegisterCount));
        OnPropertyChanged(nameof(UnmatchedRegisterCount));
        OnPropertyChanged(nameof(OutstandingCount));
        OnPropertyChanged(nameof(HasUnresolvedMissing));
        OnPropertyChanged(nameof(CanComplete));
        CompleteCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Add checkboxes affect only the add amount and the add counts, so no cleared flags change
    /// here.
    /// </summary>
    private void OnRowCheckedForAddChanged()
    {
        UpdateBalances();
        OnPropertyChanged(nameof(SelectedForAddCount));
        OnPropertyChanged(nameof(HasSelectedForAdd));
    }

    /// <summary>
    /// Copies each register-only row's checkbox into its transaction's IsUserCleared, for every
    /// such row and not only the one that changed, so a single call after a muted batch brings all
    /// the flags into line. SaveSelectionStateToSession and CompleteAsync both read these flags.
    /// </summary>
    private void OnRowCheckedForIncludeChanged()
    {
        foreach (var row in ReconciliationRows.Where(r => r.IsStatementMissing && r.RegisterTransaction is not null))
        {
            row.RegisterTransaction!.IsUserCleared = row.IsCheckedForInclude;
        }
        UpdateBalances();
        OnPropertyChanged(nameof(SelectedForIncludeCount));
        OnPropertyChanged(nameof(HasSelectedForInclude));
        OnPropertyChanged(nameof(CanComplete));
        CompleteCommand.NotifyCanExecuteChanged();
    }

    partial void OnStatementFilterChanged(string value) => ApplyStatementFilter();

    partial void OnRegisterFilterChanged(string value) => ApplyRegisterFilter();

    partial void OnStatementSearchTextChanged(string value) => DebouncedStatementSearch();

    partial void OnRegisterSearchTextChanged(string value) => DebouncedRegisterSearch();

    /// <summary>
    /// Each keystroke cancels the previous wait and starts a new 300 ms delay, so only the last
    /// keystroke of a burst reaches the filter calls; the cancelled waits end in the swallowed
    /// TaskCanceledException.
    /// </summary>
    private async void DebouncedStatementSearch()
    {
        _statementSearchDebounceCts?.Cancel();
        _statementSearchDebounceCts = new CancellationTokenSource();
        try
        {
            await Task.Delay(300, _statementSearchDebounceCts.Token);
            ApplyStatementFilter();
            ApplyReconciliationRowFilter();
        }
        catch (TaskCanceledException) { }
    }

    /// <summary>
    /// Same debounce for the register box; the row filter runs too because it combines both search
    /// texts.
    /// </summary>
    private async void DebouncedRegisterSearch()
    {
        _registerSearchDebounceCts?.Cancel();
        _registerSearchDebounceCts = new CancellationTokenSource();
        try
        {
            await Task.Delay(300, _registerSearchDebounceCts.Token);
            ApplyRegisterFilter();
            ApplyReconciliationRowFilter();
        }
        catch (TaskCanceledException) { }
    }

    [RelayCommand]
    private void ClearStatementSearch() => StatementSearchText = string.Empty;

    [RelayCommand]
    private void ClearRegisterSearch() => RegisterSearchText = string.Empty;

    [RelayCommand]
    private void SetStatementFilter(string filter) => StatementFilter = filter;

    [RelayCommand]
    private void SetRegisterFilter(string filter) => RegisterFilter = filter;

    /// <summary>
    /// Rebuilds the list on each call. The search matches the description or the unsigned amount
    /// with comma separators removed, case-insensitively. Example: where the culture groups digits
    /// with commas, -1,234.50 becomes "1234.50", so "1234" or "34.5" finds it but "-1234" does not.
    /// </summary>
    private void ApplyStatementFilter()
    {
        FilteredStatementTransactions.Clear();

        IEnumerable<StatementTransactionViewModel> filtered = StatementFilter switch
        {
            "Matched" => StatementTransactions.Where(t => t.IsMatched),
            "Unmatched" => StatementTransactions.Where(t => !t.IsMatched),
            _ => StatementTransactions
        };

        if (!string.IsNullOrWhiteSpace(StatementSearchText))
        {
            var search = StatementSearchText.Trim().ToLowerInvariant();
            filtered = filtered.Where(t =>
                t.Description.ToLowerInvariant().Contains(search) ||
                Math.Abs(t.Amount).ToString("N2").Replace(",", "").Contains(search));
        }

        foreach (var t in filtered.OrderBy(t => t.Date))
        {
            FilteredStatementTransactions.Add(t);
        }
    }

    /// <summary>
    /// Works like the statement filter but searches payee, amount and category; a null category
    /// never matches. "Unmatched" also hides outstanding transactions, which keeps it consistent
    /// with UnmatchedRegisterCount.
    /// </summary>
    private void ApplyRegisterFilter()
    {
        FilteredRegisterTransactions.Clear();

        IEnumerable<RegisterTransactionViewModel> filtered = RegisterFilter switch
        {
            "Matched" => RegisterTransactions.Where(t => t.IsMatched),
            "Unmatched" => RegisterTransactions.Where(t => !t.IsMatched && !t.IsOutstanding),
            _ => RegisterTransactions
        };

        if (!string.IsNullOrWhiteSpace(RegisterSearchText))
        {
            var search = RegisterSearchText.Trim().ToLowerInvariant();
            filtered = filtered.Where(t =>
                t.Payee.ToLowerInvariant().Contains(search) ||
                Math.Abs(t.Amount).ToString("N2").Replace(",", "").Contains(search) ||
                (t.Category?.ToLowerInvariant().Contains(search) ?? false));
        }

        foreach (var t in filtered.OrderBy(t => t.Date))
        {
            FilteredRegisterTransactions.Add(t);
        }
    }

    /// <summary>
    /// The row grid ignores the Matched and Unmatched filters and applies only the two search
    /// texts. A statement search hides rows without a statement side and a register search hides
    /// rows without a register side, so using both leaves only matched rows that satisfy each. The
    /// date order of ReconciliationRows is kept.
    /// </summary>
    private void ApplyReconciliationRowFilter()
    {
        FilteredReconciliationRows.Clear();

        IEnumerable<ReconciliationRowViewModel> filtered = ReconciliationRows;

        if (!string.IsNullOrWhiteSpace(StatementSearchText))
        {
            var search = StatementSearchText.Trim().ToLowerInvariant();
            filtered = filtered.Where(r =>
                r.StatementTransaction is not null &&
                (r.StatementTransaction.Description.ToLowerInvariant().Contains(search) ||
                 Math.Abs(r.StatementTransaction.Amount).ToString("N2").Replace(",", "").Contains(search)));
        }

        if (!string.IsNullOrWhiteSpace(RegisterSearchText))
        {
            var search = RegisterSearchText.Trim().ToLowerInvariant();
            filtered = filtered.Where(r =>
                r.RegisterTransaction is not null &&
                (r.RegisterTransaction.Payee.ToLowerInvariant().Contains(search) ||
                 Math.Abs(r.RegisterTransaction.Amount).ToString("N2").Replace(",", "").Contains(search) ||
                 (r.RegisterTransaction.Category?.ToLowerInvariant().Contains(search) ?? false)));
        }

        foreach (var row in filtered)
        {
            FilteredReconciliationRows.Add(row);
        }
    }

    /// <summary>
    /// Pairs the two selected transactions as a manual match with 100 percent confidence; later
    /// engine runs keep manual matches. Rows are rebuilt before UpdateBalances because the balance
    /// reads the rows. Clearing the selection afterwards turns CanMatchSelected false again.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanMatchSelected))]
    private void MatchSelected()
    {
        if (SelectedStatementTransaction is null || SelectedRegisterTransaction is null)
            return;

        if (SelectedStatementTransaction.IsMatched || SelectedRegisterTransaction.IsMatched)
            return;

        CreateMatch(SelectedStatementTransaction, SelectedRegisterTransaction, 100,
            ["Manual match"], isManual: true);

        BuildUnifiedRows();
        UpdateBalances();
        UpdateMatchCounts();
        ApplyStatementFilter();
        ApplyRegisterFilter();

        SelectedStatementTransaction = null;
        SelectedRegisterTransaction = null;

        _logger?.LogInformation("Manual match created");
    }

    /// <summary>
    /// Accepts a drag only from a register-only row onto a statement-only row, with neither side
    /// matched and amounts that are equal or of equal size within a cent. Example: statement -42.50
    /// against register 42.50 differs by 85, but the absolute values agree, so the drop is
    /// accepted; 42.50 against 42.60 is rejected. Returns whether a match was made.
    /// </summary>
    public bool TryManualMatchByDrop(ReconciliationRowViewModel sourceRow, ReconciliationRowViewModel targetRow)
    {
        if (!sourceRow.IsStatementMissing || !targetRow.IsRegisterMissing)
            return false;

        var regTx = sourceRow.RegisterTransaction;
        var stmtTx = targetRow.StatementTransaction;

        if (regTx is null || stmtTx is null)
            return false;

        if (Math.Abs(stmtTx.Amount - regTx.Amount) > 0.01m &&
            Math.Abs(Math.Abs(stmtTx.Amount) - Math.Abs(regTx.Amount)) > 0.01m)
        {
            _logger?.LogInformation("[Reconciliation] Drop rejected: amount mismatch. Statement={StmtAmount:C2}, Register={RegAmount:C2}",
                stmtTx.Amount, regTx.Amount);
            return false;
        }

        if (stmtTx.IsMatched || regTx.IsMatched)
            return false;

        // Resolves the same transactions from the collections by Index and Id, so the match is
        // made on the objects the rest of the view model tracks.
        var stmtVmTx = StatementTransactions.FirstOrDefault(s => s.Index == stmtTx.Index);
        var regVmTx = RegisterTransactions.FirstOrDefault(r => r.Id == regTx.Id);

        if (stmtVmTx is null || regVmTx is null)
            return false;

        CreateMatch(stmtVmTx, regVmTx, 100,
            ["Manual match (drag-and-drop)"], isManual: true);

        BuildUnifiedRows();
        UpdateBalances();
        UpdateMatchCounts();
        ApplyStatementFilter();
        ApplyRegisterFilter();

        OnPropertyChanged(nameof(CanComplete));
        OnPropertyChanged(nameof(HasUnresolvedMissing));
        OnPropertyChanged(nameof(Difference));
        OnPropertyChanged(nameof(IsBalanced));
        CompleteCommand.NotifyCanExecuteChanged();

        _logger?.LogInformation("[Reconciliation] Manual drop match: stmt '{Desc}' ({StmtDate}, {StmtAmt:C2}) -> reg '{Payee}' ({RegDate}, {RegAmt:C2})",
            stmtTx.Description, stmtTx.Date, stmtTx.Amount,
            regTx.Payee, regTx.Date, regTx.Amount);

        return true;
    }

    /// <summary>
    /// Runs the same checks as TryManualMatchByDrop without side effects, for drag feedback. The
    /// two must stay in step, or the UI would allow drops that are then refused.
    /// </summary>
    public bool CanDropMatch(ReconciliationRowViewModel sourceRow, ReconciliationRowViewModel targetRow)
    {
        if (!sourceRow.IsStatementMissing || !targetRow.IsRegisterMissing)
            return false;

        var regTx = sourceRow.RegisterTransaction;
        var stmtTx = targetRow.StatementTransaction;

        if (regTx is null || stmtTx is null || stmtTx.IsMatched || regTx.IsMatched)
            return false;

        return Math.Abs(stmtTx.Amount - regTx.Amount) <= 0.01m ||
               Math.Abs(Math.Abs(stmtTx.Amount) - Math.Abs(regTx.Amount)) <= 0.01m;
    }

    /// <summary>
    /// Finds the pair by statement index and undoes it, whether it is automatic or manual. The
    /// freed transactions stay unpaired until a later engine run, from AutoMatch or an amount
    /// inversion, pairs them again.
    /// </summary>
    [RelayCommand]
    private void Unmatch(StatementTransactionViewModel stmtTx)
    {
        if (stmtTx is null || !stmtTx.IsMatched)
            return;

        var match = Matches.FirstOrDefault(m => m.StatementIndex == stmtTx.Index);
        if (match is not null)
        {
            RemoveMatch(match);
            BuildUnifiedRows();
            UpdateBalances();
            UpdateMatchCounts();
            ApplyStatementFilter();
            ApplyRegisterFilter();

            _logger?.LogInformation("Match removed for statement index {Index}", stmtTx.Index);
        }
    }

    /// <summary>
    /// Only negates the figure; the generated notifications of StatementBalance update the
    /// difference, and the cleared balance does not depend on it.
    /// </summary>
    [RelayCommand]
    private void FlipStatementBalance()
    {
        StatementBalance = -StatementBalance;
        _logger?.LogInformation("[AdvancedRecon] Flipped statement balance to {Balance:F2}", StatementBalance);
    }

    /// <summary>
    /// The beginning balance feeds the cleared balance, so UpdateBalances has to follow the flip.
    /// </summary>
    [RelayCommand]
    private void FlipBeginningBalance()
    {
        BeginningBalance = -BeginningBalance;
        UpdateBalances();
        _logger?.LogInformation("[AdvancedRecon] Flipped beginning balance to {Balance:F2}", BeginningBalance);
    }

    /// <summary>
    /// Toggles a line's sign together with its IsAmountInverted flag, so a second call restores
    /// both. The line's own match is removed first. The engine then reruns over all transactions
    /// not held by a manual match, which also replaces every other automatic match.
    /// </summary>
    [RelayCommand]
    private void InvertStatementAmount(StatementTransactionViewModel stmtTx)
    {
        if (stmtTx is null) return;

        stmtTx.Amount = -stmtTx.Amount;
        stmtTx.IsAmountInverted = !stmtTx.IsAmountInverted;

        if (stmtTx.IsMatched)
        {
            var match = Matches.FirstOrDefault(m => m.StatementIndex == stmtTx.Index);
            if (match is not null) RemoveMatch(match);
        }

        RunAutoMatchingViaEngine();
        BuildUnifiedRows();
        UpdateBalances();
        UpdateMatchCounts();
        ApplyStatementFilter();
        ApplyRegisterFilter();

        _logger?.LogInformation("Inverted statement amount for index {Index}, new amount: {Amount:C2}",
            stmtTx.Index, stmtTx.Amount);
    }

    /// <summary>
    /// Marks one unmatched register transaction as cleared and ticks its register-only row if there
    /// is one; rows are not rebuilt because no pairing changed.
    /// </summary>
    [RelayCommand]
    private void IncludeRegisterTransaction(RegisterTransactionViewModel regTx)
    {
        if (regTx is null || regTx.IsMatched) return;
        regTx.IsUserCleared = true;

        var row = ReconciliationRows.FirstOrDefault(r => r.IsStatementMissing && r.RegisterTransaction?.Id == regTx.Id);
        if (row is not null) row.IsCheckedForInclude = true;

        UpdateBalances();
        UpdateMatchCounts();

        _logger?.LogInformation("Transaction {Id} included in balance (missing from statement)", regTx.Id);
    }

    /// <summary>
    /// Sets IsUserCleared for every checked register-only row. The cleared balance stays the same,
    /// because UpdateBalances already counts checked include rows and excludes them from the
    /// user-selected sum.
    /// </summary>
    [RelayCommand]
    private void IncludeSelectedForBalance()
    {
        var checkedRows = ReconciliationRows
            .Where(r => r.IsStatementMissing && r.IsCheckedForInclude && r.RegisterTransaction is not null)
            .ToList();

        foreach (var row in checkedRows)
        {
            row.RegisterTransaction!.IsUserCleared = true;
        }

        UpdateBalances();
        UpdateMatchCounts();
        OnPropertyChanged(nameof(SelectedForIncludeCount));
        OnPropertyChanged(nameof(HasSelectedForInclude));

        _logger?.LogInformation("Batch included {Count} register transactions in balance", checkedRows.Count);
    }

    /// <summary>
    /// Only unmatched transactions can be deleted. The host callback performs the deletion, and the
    /// local copy is dropped only when it succeeds. The statement list is not refreshed because no
    /// statement line changed.
    /// </summary>
    [RelayCommand]
    private async Task DeleteTransactionAsync(RegisterTransactionViewModel regTx)
    {
        if (regTx is null || regTx.IsMatched || OnDeleteTransaction is null) return;

        var success = await OnDeleteTransaction(regTx);
        if (success)
        {
            RegisterTransactions.Remove(regTx);
            BuildUnifiedRows();
            UpdateBalances();
            UpdateMatchCounts();
            ApplyRegisterFilter();

            _logger?.LogInformation("Transaction {Id} deleted from register", regTx.Id);
        }
    }

    /// <summary>
    /// The host callback promotes the transaction; on success the local status is set to "Cleared"
    /// so the view mirrors it. Rows and balances are refreshed, but the match counts and filtered
    /// lists are not.
    /// </summary>
    [RelayCommand]
    private async Task ClearPendingTransactionAsync(RegisterTransactionViewModel regTx)
    {
        if (regTx is null || !regTx.IsPending || OnClearPendingTransaction is null)
            return;

        var success = await OnClearPendingTransaction(regTx);
        if (success)
        {
            regTx.Status = "Cleared";
            BuildUnifiedRows();
            UpdateBalances();
        }
    }

    /// <summary>
    /// First tries to avoid a duplicate by promoting a matching pending register transaction to
    /// cleared. If there is none, or promotion fails, the host creates a transaction. The returned
    /// ID may name a register transaction already loaded: it is then unhooked from any earlier
    /// statement line and relinked. Otherwise a new local view model is added. Every successful
    /// path ends in a manual 100 percent match.
    /// </summary>
    [RelayCommand]
    private async Task AddToRegisterAsync(StatementTransactionViewModel stmtTx)
    {
        if (stmtTx is null || stmtTx.IsMatched || OnAddTransaction is null || _session is null)
            return;

        // The first unmatched, non-outstanding pending transaction within a cent qualifies: a line
        // of -19.99 pairs with a pending -19.99 but not with +19.99, since the sign must agree.
        var existingPending = RegisterTransactions.FirstOrDefault(r =>
            r.IsPending && !r.IsMatched && !r.IsOutstanding &&
            Math.Abs(r.Amount - stmtTx.Amount) < 0.01m);

        if (existingPending is not null && OnClearPendingTransaction is not null)
        {
            var cleared = await OnClearPendingTransaction(existingPending);
            if (cleared)
            {
                existingPending.Status = "Cleared";
                CreateMatch(stmtTx, existingPending, 100, ["Matched to existing pending transaction"], isManual: true);
                BuildUnifiedRows();
                UpdateBalances();
                UpdateMatchCounts();
                ApplyStatementFilter();
                ApplyRegisterFilter();
                _logger?.LogInformation("Promoted pending transaction {Id} instead of creating duplicate", existingPending.Id);
                return;
            }
        }

        var newTxId = await OnAddTransaction(stmtTx);
        if (newTxId is null)
            return;

        var existingRegTx = RegisterTransactions.FirstOrDefault(r => r.Id == newTxId.Value);

        if (existingRegTx is not null)
        {
            // The old pair is undone by hand: the old statement line's flags are reset and its
            // pair is removed, so it no longer points at this transaction when CreateMatch records
            // the new pair.
            if (existingRegTx.IsMatched)
            {
                var oldMatch = Matches.FirstOrDefault(m => m.RegisterTransactionId == existingRegTx.Id);
                if (oldMatch is not null)
                {
                    var oldStmtTx = StatementTransactions.FirstOrDefault(s => s.Index == oldMatch.StatementIndex);
                    if (oldStmtTx is not null)
                    {
                        oldStmtTx.IsMatched = false;
                        oldStmtTx.MatchedTransactionId = null;
                        oldStmtTx.MatchConfidence = 0;
                        oldStmtTx.MatchReason = null;
                    }
                    Matches.Remove(oldMatch);
                    _logger?.LogInformation("Unmatched existing register transaction {Id} from statement index {Index} before re-linking",
                        existingRegTx.Id, oldMatch.StatementIndex);
                }
                existingRegTx.IsMatched = false;
                // CreateMatch below sets this to the new statement line's index.
                existingRegTx.MatchedStatementIndex = -1;
            }

            CreateMatch(stmtTx, existingRegTx, 100, ["Linked to existing transaction (duplicate detection)"], isManual: true);
            _logger?.LogInformation("Linked statement line to existing register transaction {Id}", existingRegTx.Id);
        }
        else
        {
            // The local copy carries only the ID, date, cleaned payee and amount; its other fields
            // keep their defaults until RefreshRegisterAndAutoMatchAsync reloads the register.
            var regVm = new RegisterTransactionViewModel
            {
                Id = newTxId.Value,
                Date = stmtTx.Date,
                Payee = CleanDescription(stmtTx.Description),
                Amount = stmtTx.Amount
            };
            RegisterTransactions.Add(regVm);

            CreateMatch(stmtTx, regVm, 100, ["Added from statement"], isManual: true);
            _logger?.LogInformation("Transaction added from statement and matched");
        }

        BuildUnifiedRows();
        UpdateBalances();
        UpdateMatchCounts();
        ApplyStatementFilter();
        ApplyRegisterFilter();
    }

    /// <summary>
    /// Creates a pending transaction through the host, then marks only the statement line as
    /// matched with the new ID. No register view model or Matches entry is made, so the line is
    /// rebuilt as a statement-only row flagged matched. OnReviewTransactionsReady is then told that
    /// one transaction is ready.
    /// </summary>
    [RelayCommand]
    private async Task AddToRegisterForReviewAsync(StatementTransactionViewModel stmtTx)
    {
        if (stmtTx is null || stmtTx.IsMatched || OnAddTransactionForReview is null || _session is null)
            return;

        IsLoading = true;
        LoadingStatus = "Creating transaction...";

        try
        {
            var newTxId = await OnAddTransactionForReview(stmtTx);

            // Returning inside try still runs finally, so the loading state is cleared on this
            // path as well.
            if (newTxId is null)
                return;

            stmtTx.IsMatched = true;
            stmtTx.MatchedTransactionId = newTxId;
            stmtTx.MatchReason = "Added for review";

            BuildUnifiedRows();
            UpdateBalances();
            UpdateMatchCounts();
            ApplyStatementFilter();
            ApplyRegisterFilter();

            _logger?.LogInformation("Transaction added from statement for review (Pending)");

            OnReviewTransactionsReady?.Invoke(1);
        }
        finally
        {
            IsLoading = false;
            LoadingStatus = string.Empty;
        }
    }

    /// <summary>
    /// Batch form of AddToRegisterAsync over the rows checked for add. Each line goes through the
    /// same pending-promotion, duplicate-relink and create steps, but rows, balances and filters
    /// are refreshed only once, after the loop. A line matched earlier, including by a previous
    /// iteration, is skipped. The logged count is the number of selected rows, not the number
    /// actually added.
    /// </summary>
    [RelayCommand]
    private async Task AddSelectedToRegisterAsync()
    {
        if (OnAddTransaction is null || _session is null)
            return;

        var selectedRows = ReconciliationRows
            .Where(r => r.IsRegisterMissing && r.IsCheckedForAdd && r.StatementTransaction is not null)
            .ToList();

        if (selectedRows.Count == 0)
            return;

        foreach (var row in selectedRows)
        {
            var stmtTx = row.StatementTransaction!;
            if (stmtTx.IsMatched) continue;

            // A pending transaction paired in an earlier iteration is already IsMatched, so two
            // lines with equal amounts cannot claim the same pending entry.
            var existingPending = RegisterTransactions.FirstOrDefault(r =>
                r.IsPending && !r.IsMatched && !r.IsOutstanding &&
                Math.Abs(r.Amount - stmtTx.Amount) < 0.01m);

            if (existingPending is not null && OnClearPendingTransaction is not null)
            {
                var cleared = await OnClearPendingTransaction(existingPending);
                if (cleared)
                {
                    existingPending.Status = "Cleared";
                    CreateMatch(stmtTx, existingPending, 100, ["Matched to existing pending transaction"], isManual: true);
                    continue;
                }
            }

            var newTxId = await OnAddTransaction(stmtTx);
            if (newTxId is null) continue;

            var existingRegTx = RegisterTransactions.FirstOrDefault(r => r.Id == newTxId.Value);
            if (existingRegTx is not null)
            {
                if (existingRegTx.IsMatched)
                {
                    var oldMatch = Matches.FirstOrDefault(m => m.RegisterTransactionId == existingRegTx.Id);
                    if (oldMatch is not null)
                    {
                        var oldStmtTx = StatementTransactions.FirstOrDefault(s => s.Index == oldMatch.StatementIndex);
                        if (oldStmtTx is not null)
                        {
                            oldStmtTx.IsMatched = false;
                            oldStmtTx.MatchedTransactionId = null;
                            oldStmtTx.MatchConfidence = 0;
                            oldStmtTx.MatchReason = null;
                        }
                        Matches.Remove(oldMatch);
                    }
                    existingRegTx.IsMatched = false;
                    existingRegTx.MatchedStatementIndex = -1;
                }
                CreateMatch(stmtTx, existingRegTx, 100, ["Linked to existing transaction (duplicate detection)"], isManual: true);
            }
            else
            {
                var regVm = new RegisterTransactionViewModel
                {
                    Id = newTxId.Value,
                    Date = stmtTx.Date,
                    Payee = CleanDescription(stmtTx.Description),
                    Amount = stmtTx.Amount
                };
                RegisterTransactions.Add(regVm);
                CreateMatch(stmtTx, regVm, 100, ["Added from statement"], isManual: true);
            }
        }

        BuildUnifiedRows();
        UpdateBalances();
        UpdateMatchCounts();
        ApplyStatementFilter();
        ApplyRegisterFilter();

        OnPropertyChanged(nameof(SelectedForAddCount));
        OnPropertyChanged(nameof(HasSelectedForAdd));

        _logger?.LogInformation("Batch added {Count} transactions from statement", selectedRows.Count);
    }

    /// <summary>
    /// Sends each unmatched checked line to the host as a review transaction and shows progress as
    /// "n of total", where the total is counted before the loop. addedCount rises before each call,
    /// so it counts attempts, including any that returned null, and that figure is passed to
    /// OnReviewTransactionsReady.
    /// </summary>
    [RelayCommand]
    private async Task AddSelectedForReviewAsync()
    {
        if (OnAddTransactionForReview is null || _session is null)
            return;

        var selectedRows = ReconciliationRows
            .Where(r => r.IsRegisterMissing && r.IsCheckedForAdd && r.StatementTransaction is not null)
            .ToList();

        if (selectedRows.Count == 0)
            return;

        IsLoading = true;
        try
        {
            var addedCount = 0;
            var totalToAdd = selectedRows.Count(r => !r.StatementTransaction!.IsMatched);
            foreach (var row in selectedRows)
            {
                var stmtTx = row.StatementTransaction!;
                if (stmtTx.IsMatched)
                    continue;

                addedCount++;
                LoadingStatus = $"Creating transaction {addedCount} of {totalToAdd}...";
                var newTxId = await OnAddTransactionForReview(stmtTx);
                if (newTxId is not null)
                {
                    stmtTx.IsMatched = true;
                    stmtTx.MatchedTransactionId = newTxId;
                    stmtTx.MatchReason = "Added for review";
                }
            }

            BuildUnifiedRows();
            UpdateBalances();
            UpdateMatchCounts();
            ApplyStatementFilter();
            ApplyRegisterFilter();

            OnPropertyChanged(nameof(SelectedForAddCount));
            OnPropertyChanged(nameof(HasSelectedForAdd));

            _logger?.LogInformation("Batch added {Count} transactions for review", addedCount);

            if (addedCount > 0)
            {
                OnReviewTransactionsReady?.Invoke(addedCount);
            }
        }
        finally
        {
            IsLoading = false;
            LoadingStatus = string.Empty;
        }
    }

    /// <summary>
    /// Strips card and transfer prefixes at the start and trailing four-digit or asterisk-masked
    /// numbers at the end, case-insensitively, then trims. The patterns run in order, so "POS
    /// COFFEE SHOP 1234" loses "POS " and then " 1234", leaving "COFFEE SHOP". A prefix behind an
    /// earlier-listed one survives: "ACH POS STORE" becomes "POS STORE".
    /// </summary>
    private string CleanDescription(string description)
    {
        var cleaned = description;
        var prefixPatterns = new[]
        {
            @"^POS\s+", @"^ACH\s+", @"^DEBIT\s+", @"^CREDIT\s+", @"^PURCHASE\s+", @"^CHECKCARD\s+\d+\s+",
            @"\s+\d{4}$", @"\s+\*+\d+$"
        };
        foreach (var pattern in prefixPatterns)
        {
            cleaned = Regex.Replace(cleaned, pattern, "", RegexOptions.IgnoreCase);
        }
        return cleaned.Trim();
    }

    /// <summary>
    /// Ticks include on every row with a register side, matched rows too, with the per-row callback
    /// muted, then runs it once to sync the cleared flags and recompute. Matched rows are already
    /// checked when built, so this re-includes matched rows unticked earlier and ticks every
    /// register-only row.
    /// </summary>
    [RelayCommand]
    private void SelectAllRegister()
    {
        _suppressIncludeCallbacks = true;
        try
        {
            foreach (var row in ReconciliationRows.Where(r => r.RegisterTransaction is not null))
            {
                row.IsCheckedForInclude = true;
            }
        }
        finally
        {
            _suppressIncludeCallbacks = false;
        }
        OnRowCheckedForIncludeChanged();
    }

    /// <summary>
    /// Unticking matched rows as well removes their amounts from the cleared balance and keeps them
    /// out of the clearing done by CompleteAsync; register-only rows lose their IsUserCleared flag
    /// through the final sync.
    /// </summary>
    [RelayCommand]
    private void DeselectAllRegister()
    {
        _suppressIncludeCallbacks = true;
        try
        {
            foreach (var row in ReconciliationRows.Where(r => r.RegisterTransaction is not null))
            {
                row.IsCheckedForInclude = false;
            }
        }
        finally
        {
            _suppressIncludeCallbacks = false;
        }
        OnRowCheckedForIncludeChanged();
    }

    /// <summary>
    /// The add callback is not muted here. The final explicit call makes sure the totals and add
    /// counts are raised even when no row actually changed.
    /// </summary>
    [RelayCommand]
    private void SelectAllMissing()
    {
        foreach (var row in ReconciliationRows.Where(r => r.IsRegisterMissing && r.StatementTransaction is not null))
        {
            row.IsCheckedForAdd = true;
        }
        OnRowCheckedForAddChanged();
    }

    /// <summary>
    /// Replaces the session's include list with the union of checked register-only rows and
    /// unmatched user-cleared transactions, so that a later initialization or refresh can restore
    /// both kinds.
    /// </summary>
    public void SaveSelectionStateToSession()
    {
        if (_session is null) return;

        _session.UserIncludedRegisterIds.Clear();
        foreach (var row in ReconciliationRows.Where(r => r.IsStatementMissing && r.IsCheckedForInclude && r.RegisterTransaction is not null))
        {
            _session.UserIncludedRegisterIds.Add(row.RegisterTransaction!.Id);
        }
        foreach (var r in RegisterTransactions.Where(r => r.IsUserCleared && !r.IsMatched))
        {
            _session.UserIncludedRegisterIds.Add(r.Id);
        }

        _logger?.LogInformation("Saved {Count} user-included register IDs to session", _session.UserIncludedRegisterIds.Count);
    }

    /// <summary>
    /// Reloads the unreconciled register transactions for the account and statement date, then
    /// reruns matching from nothing. Selections are saved first because the register view models
    /// and rows are replaced. Saved includes are reapplied only to register-only rows. Errors are
    /// logged, not rethrown, and leave whatever state was reached.
    /// </summary>
    private async Task RefreshRegisterAndAutoMatchAsync()
    {
        if (_session is null) return;

        SaveSelectionStateToSession();

        IsLoading = true;
        LoadingStatus = "Refreshing transactions...";

        try
        {
            var unreconciledQuery = new GetUnreconciledTransactionsQuery(
                _session.AccountId,
                DateOnly.FromDateTime(_session.StatementDate));

            var unreconciledTransactions = await _sender.Send(unreconciledQuery);

            var newRegisterTransactions = unreconciledTransactions
                .Select(dto => RegisterTransactionViewModel.FromReconciliationVm(
                    ReconciliationTransactionViewModel.FromDto(dto)))
                .ToList();

            _logger?.LogInformation("Refreshed register: {Count} transactions from DB", newRegisterTransactions.Count);

            RegisterTransactions.Clear();
            foreach (var r in newRegisterTransactions)
            {
                RegisterTransactions.Add(r);
            }

            // Manual matches are dropped as well, because they refer to the register view models
            // just replaced; with Matches empty, RunAutoMatchingViaEngine has no manual pairs to
            // keep and matches every line again.
            Matches.Clear();
            foreach (var s in StatementTransactions)
            {
                s.IsMatched = false;
                s.MatchedTransactionId = null;
                s.MatchConfidence = 0;
                s.MatchReason = null;
                s.MatchedPayee = null;
            }

            LoadingStatus = "Running auto-match...";
            RunAutoMatchingViaEngine();

            BuildUnifiedRows();

            if (_session.UserIncludedRegisterIds.Count > 0)
            {
                _suppressIncludeCallbacks = true;
                try
                {
                    foreach (var row in ReconciliationRows.Where(r =>
                        r.IsStatementMissing && r.RegisterTransaction is not null &&
                        _session.UserIncludedRegisterIds.Contains(r.RegisterTransaction.Id)))
                    {
                        row.IsCheckedForInclude = true;
                        row.RegisterTransaction!.IsUserCleared = true;
                    }
                }
                finally
                {
                    _suppressIncludeCallbacks = false;
                }
            }

            UpdateBalances();
            UpdateMatchCounts();
            ApplyStatementFilter();
            ApplyRegisterFilter();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to refresh register transactions");
        }
        finally
        {
            IsLoading = false;
            LoadingStatus = string.Empty;
        }
    }

    [RelayCommand]
    private async Task AutoMatchAsync()
    {
        await RefreshRegisterAndAutoMatchAsync();
    }

    /// <summary>
    /// Creates one outflow for a nonzero service charge and one inflow for nonzero interest, with
    /// signs normalized: 5 or -5 becomes -5 for the charge, and 2 or -2 becomes 2 for interest.
    /// Dates fall back to the statement date. Auto-categorization is off, so the chosen category,
    /// possibly null, is kept. IDs are returned in creation order, and if the second send throws,
    /// the first transaction already exists.
    /// </summary>
    private async Task<List<Guid>> CreatePendingChargeTransactionsAsync()
    {
        var createdIds = new List<Guid>();
        if (_session is null) return createdIds;

        if (HasServiceCharge)
        {
            var chargeDate = ServiceChargeDate.HasValue
                ? DateOnly.FromDateTime(ServiceChargeDate.Value)
                : DateOnly.FromDateTime(_session.StatementDate);

            var request = new CreateTransactionRequest
            {
                AccountId = _session.AccountId,
                Date = chargeDate,
                Amount = -Math.Abs(ServiceChargeAmount), // Service charges are outflows
                Payee = "Service Charge",
                CategoryId = ServiceChargeCategoryId,
                Memo = $"Service charge - {StatementPeriod}",
                AutoCategorize = false
            };
            var id = await _sender.Send(new CreateTransactionCommand(request));
            createdIds.Add(id);
            _logger?.LogInformation("Created service charge transaction {Id} for {Amount:C2}", id, request.Amount);
        }

        if (HasInterestEarned)
        {
            var interestDate = InterestEarnedDate.HasValue
                ? DateOnly.FromDateTime(InterestEarnedDate.Value)
                : DateOnly.FromDateTime(_session.StatementDate);

            var request = new CreateTransactionRequest
            {
                AccountId = _session.AccountId,
                Date = interestDate,
                Amount = Math.Abs(InterestEarnedAmount), // Interest earned is an inflow
                Payee = "Interest Earned",
                CategoryId = InterestEarnedCategoryId,
                Memo = $"Interest earned - {StatementPeriod}",
                AutoCategorize = false
            };
            var id = await _sender.Send(new CreateTransactionCommand(request));
            createdIds.Add(id);
            _logger?.LogInformation("Created interest earned transaction {Id} for {Amount:C2}", id, request.Amount);
        }

        return createdIds;
    }

    /// <summary>
    /// Rechecks CanComplete and then rebuilds the session's cleared-ID list in this order: charges,
    /// matched rows still checked for include, unmatched user-cleared transactions, then checked
    /// register-only rows not yet listed. When a reconciliation record exists, each ID is marked
    /// cleared before the record is completed. An InvalidOperationException from a clearing command
    /// is treated as already cleared. Any other exception propagates before the session is flagged
    /// complete.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanComplete))]
    private async Task CompleteAsync()
    {
        if (_session is null || !CanComplete)
            return;

        _session.ClearedTransactionIds.Clear();

        // The ??= creates the charges only once per view model: if a later step throws and the
        // user retries, the cached IDs are reused instead of creating new charge transactions.
        var pendingCharges = _createdChargeIds ??= await CreatePendingChargeTransactionsAsync();
        // Charges are marked cleared even when ReconciliationId is Guid.Empty, unlike the register
        // transactions below.
        foreach (var chargeId in pendingCharges)
        {
            _session.ClearedTransactionIds.Add(chargeId);
            try
            {
                await _sender.Send(new MarkTransactionClearedCommand(chargeId, ReconciliationId));
            }
            catch (InvalidOperationException)
            {
                // Idempotent: already cleared, skip
            }
        }

        // Unlike in UpdateBalances, these IDs are not filtered against Matches here; the loops
        // below apply that filter.
        var checkedMatchedIds = ReconciliationRows
            .Where(r => r.IsMatched && r.IsCheckedForInclude && r.RegisterTransaction is not null)
            .Select(r => r.RegisterTransaction!.Id)
            .ToHashSet();

        foreach (var match in Matches.Where(m => checkedMatchedIds.Contains(m.RegisterTransactionId)))
        {
            _session.ClearedTransactionIds.Add(match.RegisterTransactionId);
        }

        if (ReconciliationId != Guid.Empty)
        {
            foreach (var match in Matches.Where(m => checkedMatchedIds.Contains(m.RegisterTransactionId)))
            {
                try
                {
                    await _sender.Send(new MarkTransactionClearedCommand(match.RegisterTransactionId, ReconciliationId));
                }
                catch (InvalidOperationException)
                {
                    // Idempotent: already cleared by autoMatch or previous complete, skip
                }
            }

            // Also mark user-selected register transactions (manually included via checkboxes)
            foreach (var regTx in RegisterTransactions.Where(r => r.IsUserCleared && !r.IsMatched))
            {
                _session.ClearedTransactionIds.Add(regTx.Id);
                try
                {
                    await _sender.Send(new MarkTransactionClearedCommand(regTx.Id, ReconciliationId));
                }
                catch (InvalidOperationException)
                {
                    // Idempotent: already cleared, skip
                }
            }

            // Also mark register transactions included via statement-missing rows (IsCheckedForInclude but not IsUserCleared)
            foreach (var row in ReconciliationRows.Where(r => r.IsStatementMissing && r.IsCheckedForInclude && r.RegisterTransaction is not null))
            {
                var reg = row.RegisterTransaction!;
                // Picks up checked register-only rows whose transaction was never flagged
                // IsUserCleared; the Contains check avoids a second clearing command for IDs the
                // previous loop already handled.
                if (!reg.IsMatched && !_session.ClearedTransactionIds.Contains(reg.Id))
                {
                    reg.IsUserCleared = true;
                    _session.ClearedTransactionIds.Add(reg.Id);
                    try
                    {
                        await _sender.Send(new MarkTransactionClearedCommand(reg.Id, ReconciliationId));
                    }
                    catch (InvalidOperationException)
                    {
                        // Idempotent: already cleared, skip
                    }
                }
            }

            await _sender.Send(new CompleteReconciliationCommand(ReconciliationId, null));
        }

        // Stamped in local time, and only after every clearing command has been sent without an
        // unhandled error.
        _session.CompletedAt = DateTime.Now;
        _session.IsCompleted = true;

        // Runs whether or not any commands were sent, just before the completed session is handed
        // to the host.
        _cacheInvalidationService?.InvalidateAll("ReconciliationComplete");

        OnComplete?.Invoke(_session);
    }

    /// <summary>
    /// Writes the statement to a temp file with a fixed prefix, overwriting any earlier copy, and
    /// opens it through the shell with the default program. In-memory content is used first.
    /// Otherwise the content is fetched by statement ID, and the file name is taken from the
    /// session, then from storage, then a generated PDF name. Fetch failures are logged and nothing
    /// opens. A write failure in the in-memory branch is not caught.
    /// </summary>
    [RelayCommand]
    private async Task OpenStatementAsync()
    {
        if (_session is null) return;

        string? filePath = null;

        if (_session.StatementFileContent is not null && _session.StatementFileName is not null)
        {
            filePath = Path.Combine(Path.GetTempPath(), "RenlaRa_" + _session.StatementFileName);
            await File.WriteAllBytesAsync(filePath, _session.StatementFileContent);
        }
        else if (_session.StatementId.HasValue)
        {
            try
            {
                var statementId = _session.StatementId.Value;
                var content = await _sender.Send(new GetStatementContentQuery(statementId));
                if (content is not null)
                {
                    // GetStatementContent may reassemble from chunks with a different UUID —
                    // look up the actual stored filename so the temp file is correctly named.
                    var storageInfo = await _sender.Send(new GetStatementStoragePathQuery(statementId));
                    var fileName = _session.StatementFileName ?? storageInfo?.FileName ?? $"statement_{statementId:N}.pdf";
                    filePath = Path.Combine(Path.GetTempPath(), "RenlaRa_" + fileName);
                    await File.WriteAllBytesAsync(filePath, content);
                }
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Failed to load statement content");
            }
        }

        if (filePath is null) return;

        Process.Start(new ProcessStartInfo
        {
            FileName = filePath,
            UseShellExecute = true
        });
    }

    [RelayCommand]
    private void SwitchToManual() => OnSwitchToManual?.Invoke();

    [RelayCommand]
    private void Cancel() => OnCancel?.Invoke();

    /// <summary>
    /// Keeps one highlighted line: the previous selection's IsSelected is cleared before the new
    /// one is set, and passing null just deselects.
    /// </summary>
    [RelayCommand]
    private void SelectStatementTransaction(StatementTransactionViewModel tx)
    {
        if (SelectedStatementTransaction is not null)
            SelectedStatementTransaction.IsSelected = false;

        SelectedStatementTransaction = tx;
        if (tx is not null)
            tx.IsSelected = true;
    }

    /// <summary>
    /// Same single-selection handling for the register side, which also feeds CanMatchSelected.
    /// </summary>
    [RelayCommand]
    private void SelectRegisterTransaction(RegisterTransactionViewModel tx)
    {
        if (SelectedRegisterTransaction is not null)
            SelectedRegisterTransaction.IsSelected = false;

        SelectedRegisterTransaction = tx;
        if (tx is not null)
            tx.IsSelected = true;
    }
}
