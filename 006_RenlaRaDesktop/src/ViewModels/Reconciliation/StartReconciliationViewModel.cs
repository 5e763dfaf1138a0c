/*
 * Collects the statement date, ending balance and beginning balance that a reconciliation needs,
 * either for a new reconciliation or to resume one already in progress, and can attach a statement
 * PDF along the way. One of the three loaders must run first: it sets AccountId and the account
 * flags, and the balance-history lookup then pre-fills the date and the beginning balance. A PDF
 * attached by hand or taken from an auto-attach watcher candidate goes through SetStatementFile.
 * That call starts AI parsing, period and balance validation, and a save of the statement with its
 * parsed lines. The start command then creates or updates the reconciliation, links the saved
 * statement and hands a ReconciliationSessionData to OnStartReconciliation. All reads and writes
 * go through the MediatR sender, and the parser, fetch, encryption and watcher services are all
 * optional.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Accounts.Commands.SetAccountNegateStatementAmounts;
using RenlaRa.Application.Accounts.Commands.SetAccountStatementFetchLocation;
using RenlaRa.Application.Accounts.DTOs;
using RenlaRa.Application.Accounts.Queries.GetAccountById;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Statements.Commands.SaveStatementParsedLines;
using RenlaRa.Application.Statements.Services;
using RenlaRa.Application.Reconciliation.Commands.UpdateReconciliation;
using RenlaRa.Application.Reconciliation.DTOs;
using RenlaRa.Application.Reconciliation.Queries.GetReconciliationById;
using RenlaRa.Application.Reconciliation.Queries.GetReconciliations;
using RenlaRa.Application.Reconciliation.Queries.ValidateStatementPeriod;
using RenlaRa.Application.Statements.Commands.UploadStatement;
using RenlaRa.Application.Statements.Queries.GetStatementContent;
using RenlaRa.Application.Statements.Queries.GetStatementWithLines;
using Avalonia.Threading;

namespace RenlaRa.Desktop.ViewModels.Reconciliation;

/// <summary>
/// ViewModel for the Start Reconciliation dialog.
/// </summary>
public partial class StartReconciliationViewModel : ViewModelBase
{
    /// <summary>
    /// Every query and command goes through this sender, and it is the only required dependency:
    /// the constructor throws ArgumentNullException without it.
    /// </summary>
    private readonly ISender _sender;
    /// <summary>
    /// When this is null, SetStatementFile skips parsing entirely and only clears the
    /// extracted-info card. No dates, balances or lines are then filled from the PDF.
    /// </summary>
    private readonly IStatementAIParser? _aiParser;
    private readonly RenlaRa.Application.Statements.Services.IStatementFetchService? _statementFetchService;
    /// <summary>
    /// Decrypts the stored login just before it is handed to the fetch service. Without it, the
    /// fetch service is called with a null user name and a null password.
    /// </summary>
    private readonly IAccountCredentialEncryptionService? _credentialEncryption;
    /// <summary>
    /// Every use of the watcher is null-guarded, so without it the auto-attach candidates never
    /// appear and the candidate list stays empty.
    /// </summary>
    private readonly RenlaRa.Application.Statements.Services.IStatementFileWatcherService? _fileWatcher;
    /// <summary>
    /// The login is held here only in the encrypted form read from the account. It is decrypted on
    /// demand inside FetchStatementAsync, and Reset clears it.
    /// </summary>
    private string? _userNameEncrypted;
    private string? _passwordEncrypted;

    // Auto-attach memory — persisted on the account when the user attaches a statement.
    private string? _rememberedDownloadFolder;
    /// <summary>
    /// StartAutoAttachWatcherIfEligible needs both remembered values to be non-blank. The loaders
    /// fill them from the account, and PersistStatementLocationAsync refreshes them only after its
    /// save command succeeds.
    /// </summary>
    private string? _rememberedLastFileName;

    [ObservableProperty]
    private string _accountName = string.Empty;

    /// <summary>
    /// Defaults to today so the dialog can start straight away, and a null date disables starting.
    /// Each change runs OnStatementDateChanged, which re-validates the period for a loaded account
    /// that is not in resume mode.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStart))]
    private DateTime? _statementDate = DateTime.Today;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStart))]
    private decimal _statementBalance;

    /// <summary>
    /// This value becomes the reconciliation's opening balance. The loaders fill it from the last
    /// reconciliation, from reconciled transactions or from the account's opening balance, and a
    /// parsed PDF can replace it on a first reconciliation.
    /// </summary>
    [ObservableProperty]
    private decimal _beginningBalance;

    [ObservableProperty]
    private LastReconciliationInfo? _lastReconciliation;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasStatementFile))]
    private string? _statementFileName;

    [ObservableProperty]
    private bool _isParsingStatement;

    [ObservableProperty]
    private string? _parsingStatus;

    [ObservableProperty]
    private bool _hasExtractedMetadata;

    [ObservableProperty]
    private string? _extractedStatementInfo;

    /// <summary>
    /// Filled from the period validation query. While it is true CanStart is false, so a statement
    /// that was already reconciled cannot be started again.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStart))]
    private bool _isDuplicateStatement;

    [ObservableProperty]
    private string? _duplicateWarningMessage;

    /// <summary>
    /// The skipped-period and out-of-order flags only carry warnings. Unlike the duplicate and
    /// wrong-statement flags, they do not feed CanStart.
    /// </summary>
    [ObservableProperty]
    private bool _isSkippedPeriod;

    [ObservableProperty]
    private string? _skippedPeriodWarning;

    [ObservableProperty]
    private bool _isOutOfOrder;

    [ObservableProperty]
    private string? _outOfOrderWarning;

    /// <summary>
    /// ValidateExtractedBalances sets this when the parsed ending balance equals the previous
    /// balance. Like a duplicate, it blocks starting.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStart))]
    private bool _isWrongStatement;

    [ObservableProperty]
    private string? _wrongStatementWarning;

    /// <summary>
    /// Only a warning: the user can still start, and may edit the beginning balance by hand.
    /// </summary>
    [ObservableProperty]
    private bool _isBalanceMismatch;

    [ObservableProperty]
    private string? _balanceMismatchWarning;

    /// <summary>
    /// The account being reconciled.
    /// </summary>
    public Guid AccountId { get; private set; }

    /// <summary>
    /// Statement file selected for OCR/parsing. May be null — dialog is usable without it.
    /// </summary>
    public byte[]? StatementFileContent { get; private set; }
    public string? StatementContentType { get; private set; }

    /// <summary>
    /// Whether a statement file is available (selected or fetched for OCR).
    /// </summary>
    public bool HasStatementFile => !string.IsNullOrEmpty(StatementFileName);

    /// <summary>
    /// Holds the lines parsed from the PDF or restored from the database, with amounts already
    /// sign-adjusted. The same list is saved as the statement's parsed lines and passed to the
    /// wizard in the session data.
    /// </summary>
    private List<RenlaRa.Application.Reconciliation.Models.ParsedStatementTransaction>? _parsedTransactions;
    /// <summary>
    /// Filled only when the parser reports loan payment breakdowns. It is passed to the wizard and
    /// also drives the synthetic interest and escrow lines.
    /// </summary>
    private List<LoanPaymentBreakdown>? _loanPaymentBreakdowns;
    /// <summary>
    /// Holds the PDF's beginning balance after the negate flag is applied.
    /// ValidateExtractedBalances compares it with the expected balance, and it is saved together
    /// with the parsed lines.
    /// </summary>
    private decimal? _extractedBeginningBalance;
    private decimal? _accountOpeningBalance;
    private DateTime? _extractedPeriodStart;
    private DateTime? _extractedPeriodEnd;
    /// <summary>
    /// Id of the statement row that SaveStatementToDatabaseAsync created or that resume restored.
    /// When set, starting attaches this statement to the reconciliation.
    /// </summary>
    private Guid? _savedStatementId;

    /// <summary>
    /// Candidate statement files detected by the auto-attach watcher after the user clicked
    /// "Login to Account". Ordered by score descending (best match first), then DetectedAtUtc ascending.
    /// Empty when the watcher was not eligible (no prior folder/filename) or no candidate qualified.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<StatementFileCandidate> StatementCandidates { get; }

    /// <summary>
    /// These derived views have no backing field, so the collection's change handler in the
    /// constructor raises them by hand.
    /// </summary>
    public bool HasStatementCandidates => StatementCandidates.Count > 0;
    public bool HasSingleCandidate => StatementCandidates.Count == 1;
    public bool HasMultipleCandidates => StatementCandidates.Count >= 2;
    /// <summary>
    /// The first entry is the best-ranked candidate, because OnCandidateDetected inserts each
    /// candidate in sorted position.
    /// </summary>
    public StatementFileCandidate? SingleCandidate => StatementCandidates.Count > 0 ? StatementCandidates[0] : null;

    /// <summary>
    /// Set while the start command runs. After a successful start it stays true, and only the
    /// failure path clears it again.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStart))]
    private bool _isStarting;

    public StartReconciliationViewModel(
        ISender sender,
        IStatementAIParser? aiParser = null,
        IStatementFetchService? statementFetchService = null,
        ILogger<StartReconciliationViewModel>? logger = null,
        IAccountCredentialEncryptionService? credentialEncryption = null,
        IStatementFileWatcherService? fileWatcher = null)
    {
        _sender = sender ?? throw new ArgumentNullException(nameof(sender));
        _aiParser = aiParser;
        _statementFetchService = statementFetchService;
        _credentialEncryption = credentialEncryption;
        _fileWatcher = fileWatcher;
        Logger = logger;
        StatementCandidates = new System.Collections.ObjectModel.ObservableCollection<StatementFileCandidate>();
        // Every insert, remove or clear re-raises the derived properties and re-evaluates the
        // start command. This matters because a non-empty candidate list blocks starting until
        // each candidate is attached or dismissed.
        StatementCandidates.CollectionChanged += (_, _) =>
        {
            OnPropertyChanged(nameof(HasStatementCandidates));
            OnPropertyChanged(nameof(HasSingleCandidate));
            OnPropertyChanged(nameof(HasMultipleCandidates));
            OnPropertyChanged(nameof(SingleCandidate));
            // CanStart needs a statement date and is false while parsing, while starting, for a
            // duplicate or wrong statement, and while any candidate is waiting. A zero statement
            // balance does not block it.
            OnPropertyChanged(nameof(CanStart));
            StartReconciliationCommand.NotifyCanExecuteChanged();
        };
    }

    /// <summary>
    /// Adds or removes the candidate handler. StartAutoAttachWatcherIfEligible calls it with false
    /// and then true, so repeated starts never leave the handler attached twice.
    /// </summary>
    private void HookWatcher(bool subscribe)
    {
        if (_fileWatcher == null) return;
        if (subscribe)
            _fileWatcher.CandidateDetected += OnCandidateDetected;
        else
            _fileWatcher.CandidateDetected -= OnCandidateDetected;
    }

    /// <summary>
    /// Whether to show the reconcile button (statement date is required, balance optional).
    /// </summary>
    public bool CanStart => StatementDate.HasValue && !IsParsingStatement && !IsStarting && !IsDuplicateStatement && !IsWrongStatement && !HasStatementCandidates;

    /// <summary>
    /// If set, we're resuming an existing in-progress reconciliation.
    /// </summary>
    public Guid? ResumeReconciliationId { get; private set; }

    /// <summary>
    /// Resume mode changes the title and button text and shows Start Over. It also turns off date
    /// prediction in LoadLastReconciliationInfoAsync and validation in OnStatementDateChanged.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DialogTitle))]
    [NotifyPropertyChangedFor(nameof(StartButtonText))]
    [NotifyPropertyChangedFor(nameof(ShowStartOverOption))]
    private bool _isResumeMode;

    /// <summary>
    /// Title shown at the top of the dialog — different for resume vs. new.
    /// </summary>
    public string DialogTitle => IsResumeMode ? "Resume Reconciliation" : "Start Reconciliation";

    /// <summary>
    /// Label on the primary button — "Continue" when resuming, "Start" otherwise.
    /// </summary>
    public string StartButtonText => IsResumeMode ? "Continue" : "Start";

    /// <summary>
    /// Whether to show the "Start Over" link in resume mode.
    /// </summary>
    public bool ShowStartOverOption => IsResumeMode;

    /// <summary>
    /// Whether the selected account is a credit card or loan (liability) account.
    /// </summary>
    public bool IsLiabilityAccount { get; private set; }

    /// <summary>
    /// The loaders set this to the account's stored flag, or to true for any liability account. It
    /// flips the sign of parsed balances and amounts, and each change is saved back to the account.
    /// </summary>
    [ObservableProperty]
    private bool _negateStatementAmounts;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAccountUrl))]
    private string? _accountUrl;

    [ObservableProperty]
    private bool _isFetchingStatement;

    [ObservableProperty]
    private string? _fetchStatusMessage;

    public bool HasAccountUrl => !string.IsNullOrWhiteSpace(AccountUrl);

    /// <summary>
    /// Whether the selected account is a loan-type account.
    /// </summary>
    public bool IsLoanAccount { get; private set; }

    /// <summary>
    /// Only LoadAccountWithBalanceAsync turns this on, and only for a Mortgage account that has no
    /// previous reconciliation.
    /// </summary>
    [ObservableProperty]
    private bool _showMortgageWizardButton;

    /// <summary>
    /// Action called when the user completes the dialog.
    /// </summary>
    public Action<ReconciliationSessionData, Guid>? OnStartReconciliation { get; set; }

    /// <summary>
    /// Action called when the user cancels the dialog.
    /// </summary>
    public Action? OnCancel { get; set; }

    /// <summary>Action that opens the Mortgage Reconciliation Wizard.</summary>
    public Action? OnRunMortgageWizard { get; set; }

    /// <summary>
    /// Result of the dialog (true = OK, false/null = cancelled).
    /// </summary>
    public bool? DialogResult { get; private set; }

    partial void OnStatementDateChanged(DateTime? value)
    {
        OnPropertyChanged(nameof(CanStart));
        // No validation runs before an account is loaded (AccountId is empty after Reset) or in
        // resume mode. The call is fire-and-forget, and ValidateStatementAsync catches its own
        // errors.
        if (value.HasValue && AccountId != Guid.Empty && !IsResumeMode)
        {
            _ = ValidateStatementAsync(DateOnly.FromDateTime(value.Value));
        }
    }

    partial void OnStatementBalanceChanged(decimal value)
    {
        OnPropertyChanged(nameof(CanStart));
    }

    partial void OnNegateStatementAmountsChanged(bool value)
    {
        // Nothing is saved while no account is set. The loaders assign AccountId first, so an
        // effective value that differs from the stored one is written back at load time, for
        // example true for a liability account stored as false.
        if (AccountId != Guid.Empty)
        {
            _ = SaveNegateStatementAmountsAsync(value);
        }
    }

    /// <summary>
    /// Loads account information and hydrates the dialog.
    /// </summary>
    public async Task LoadAccountAsync(Guid accountId)
    {
        // AccountId has to be set first, because the history queries and the change hooks below
        // all read it.
        AccountId = accountId;

        var account = await _sender.Send(new GetAccountByIdQuery(accountId));
        // If the account is not found, the name and flags keep their current values, but history
        // and the beginning balance are still loaded.
        if (account != null)
        {
            AccountName = account.Name;
            AccountUrl = account.AccountUrl;
            _userNameEncrypted = account.UserNameEncrypted;
            _passwordEncrypted = account.PasswordEncrypted;
            _rememberedDownloadFolder = account.StatementDownloadFolder;
            _rememberedLastFileName = account.LastStatementFileName;
            IsLiabilityAccount = string.Equals(account.FinancialClass, "Liability", StringComparison.OrdinalIgnoreCase);
            // IsLoanAccountType is an exact, case-sensitive match against five type names:
            // Mortgage, AutoLoan, StudentLoan, PersonalLoan and HELOC.
            IsLoanAccount = IsLoanAccountType(account.AccountType);
            _accountOpeningBalance = account.OpeningBalance;
            // Liability accounts always negate, so a credit card whose stored flag is off still
            // gets true here.
            NegateStatementAmounts = account.NegateStatementAmounts || IsLiabilityAccount;
            LogInfo("[SignPipeline] LoadAccount: name='{0}', financialClass='{1}', IsLiabilityAccount={2}, account.NegateStatementAmounts={3}, effective NegateStatementAmounts={4}, openingBalance={5:F2}",
                account.Name, account.FinancialClass ?? "null", IsLiabilityAccount, account.NegateStatementAmounts, NegateStatementAmounts, account.OpeningBalance);
        }

        // This has to run after the account fields are set, because its logging and the date
        // prediction read IsLiabilityAccount and the current mode.
        await LoadLastReconciliationInfoAsync();

        // Example of the fallback: a last completed reconciliation ending at 1,500.00 gives
        // 1,500.00. With no reconciliation, the reconciled-transaction balance is used if any
        // transactions are reconciled, then the account's opening balance, then 0.
        BeginningBalance = LastReconciliation?.Balance ?? _accountOpeningBalance ?? 0;
        LogInfo("[SignPipeline] LoadAccount complete: BeginningBalance={0:F2} (from last reconciliation)", BeginningBalance);
    }

    /// <summary>
    /// Loads account and balance from a pre-calculated source (e.g., ManualTransaction ReconcileResult).
    /// </summary>
    public async Task LoadAccountWithBalanceAsync(Guid accountId, string accountName, decimal calculatedBalance)
    {
        // Unlike LoadAccountAsync, this leaves resume mode explicitly and uses the caller's
        // account name. calculatedBalance is only logged and is never applied to a balance field.
        AccountId = accountId;
        AccountName = accountName;
        IsResumeMode = false;
        ResumeReconciliationId = null;

        var account = await _sender.Send(new GetAccountByIdQuery(accountId));
        if (account != null)
        {
            AccountUrl = account.AccountUrl;
            _userNameEncrypted = account.UserNameEncrypted;
            _passwordEncrypted = account.PasswordEncrypted;
            _rememberedDownloadFolder = account.StatementDownloadFolder;
            _rememberedLastFileName = account.LastStatementFileName;
            IsLiabilityAccount = string.Equals(account.FinancialClass, "Liability", StringComparison.OrdinalIgnoreCase);
            IsLoanAccount = IsLoanAccountType(account.AccountType);
            _accountOpeningBalance = account.OpeningBalance;
            NegateStatementAmounts = account.NegateStatementAmounts || IsLiabilityAccount;
            LogInfo("[SignPipeline] LoadAccountWithBalance: name='{0}', financialClass='{1}', IsLiabilityAccount={2}, account.NegateStatementAmounts={3}, effective NegateStatementAmounts={4}, calculatedBalance={5:F2}, openingBalance={6:F2}",
                accountName, account.FinancialClass ?? "null", IsLiabilityAccount, account.NegateStatementAmounts, NegateStatementAmounts, calculatedBalance, account.OpeningBalance);
        }

        await LoadLastReconciliationInfoAsync();

        BeginningBalance = LastReconciliation?.Balance ?? _accountOpeningBalance ?? 0;
        LogInfo("[SignPipeline] LoadAccountWithBalance complete: BeginningBalance={0:F2}", BeginningBalance);

        // The result is false when the account was not found. A Mortgage account that already has
        // a completed reconciliation also gets no wizard button.
        ShowMortgageWizardButton = string.Equals(account?.AccountType, "Mortgage", StringComparison.OrdinalIgnoreCase)
                                   && !(LastReconciliation?.HasPreviousReconciliation ?? false);
    }

    /// <summary>
    /// Loads the dialog for resuming an in-progress reconciliation.
    /// </summary>
    public async Task LoadForResumeAsync(Guid reconciliationId, Guid accountId, string accountName, decimal accountBalance)
    {
        AccountId = accountId;
        AccountName = accountName;
        ResumeReconciliationId = reconciliationId;
        // Resume mode is set before the date is assigned below. That way OnStatementDateChanged
        // skips validation and LoadLastReconciliationInfoAsync leaves the date alone.
        IsResumeMode = true;

        // Load account details
        var account = await _sender.Send(new GetAccountByIdQuery(accountId));
        if (account != null)
        {
            AccountUrl = account.AccountUrl;
            _userNameEncrypted = account.UserNameEncrypted;
            _passwordEncrypted = account.PasswordEncrypted;
            _rememberedDownloadFolder = account.StatementDownloadFolder;
            _rememberedLastFileName = account.LastStatementFileName;
            IsLiabilityAccount = string.Equals(account.FinancialClass, "Liability", StringComparison.OrdinalIgnoreCase);
            IsLoanAccount = IsLoanAccountType(account.AccountType);
            _accountOpeningBalance = account.OpeningBalance;
            NegateStatementAmounts = account.NegateStatementAmounts || IsLiabilityAccount;
        }

        // Load existing reconciliation from database
        var reconciliation = await _sender.Send(new GetReconciliationByIdQuery(reconciliationId));
        // The saved date and both balances are used unchanged. The statement is restored only when
        // one was linked to this reconciliation.
        if (reconciliation != null)
        {
            // Pre-fill statement date
            StatementDate = reconciliation.StatementDate.ToDateTime(TimeOnly.MinValue);

            // Pre-fill statement balance from db (NOT divided by -1)
            StatementBalance = reconciliation.StatementBalance;
            // Pre-fill beginning balance from db (NOT divided by -1)
            BeginningBalance = reconciliation.OpeningBalance;

            LogInfo("[SignPipeline] Resume: DB values loaded as-is: StatementBalance={0:F2}, BeginningBalance={1:F2}, IsLiabilityAccount={2}",
                StatementBalance, BeginningBalance, IsLiabilityAccount);
            
            // Load statement from database if we have one
            if (reconciliation.StatementId.HasValue)
            {
                await LoadStatementFromDatabaseAsync(reconciliation.StatementId.Value);
            }
        }
        else
        {
            // If the reconciliation id no longer resolves, the fields fall back to
            // new-reconciliation defaults, but the dialog stays in resume mode.
            StatementDate = DateTime.Today;
            StatementBalance = 0;
            
            // Load last reconciliation info
            await LoadLastReconciliationInfoAsync();

            BeginningBalance = LastReconciliation?.Balance ?? _accountOpeningBalance ?? 0;
        }
    }

    /// <summary>
    /// Loads an existing statement from the database.
    /// </summary>
    private async Task LoadStatementFromDatabaseAsync(Guid statementId)
    {
        // Restores a saved statement's file name, type, bytes, beginning balance and parsed lines,
        // so starting reuses the same statement row without parsing again. A failure is logged and
        // leaves any fields already set as they are.
        try
        {
            var statement = await _sender.Send(new GetStatementWithLinesQuery(statementId));
            if (statement == null)
                return;

            // The id is kept before the content load, so the statement can still be attached at
            // start even if reading the bytes fails.
            _savedStatementId = statementId;

            // Restore statement info
            StatementFileName = statement.FileName;
            StatementContentType = statement.ContentType;

            // Load the actual file content from disk for viewing
            try
            {
                // The bytes come from a separate query. If it fails, only viewing the file is
                // lost; the parsed lines still load.
                var content = await _sender.Send(new GetStatementContentQuery(statementId));
                StatementFileContent = content;
            }
            catch (Exception ex)
            {
                LogWarning("Failed to load statement file content: {0}", ex.Message);
            }

            // Store beginning balance for validation
            if (statement.BeginningBalance.HasValue)
            {
                _extractedBeginningBalance = statement.BeginningBalance.Value;
            }

            // Convert parsed lines back to transaction models
            _parsedTransactions = statement.Lines.Select(l => new RenlaRa.Application.Reconciliation.Models.ParsedStatementTransaction
            {
                Index = l.LineNumber,
                Date = l.Date,
                Description = l.Description,
                Amount = l.Amount,
                Type = l.TransactionType,
                RawLine = l.RawLine,
                IsInstallment = l.IsInstallment
            }).ToList();

            // Show extracted info
            if (statement.Lines.Count > 0)
            {
                // Both branches show the card and differ only in the count text, for example "… •
                // 42 transactions" versus "… • No transactions".
                HasExtractedMetadata = true;
                ExtractedStatementInfo = $"{statement.PeriodStart:MMM d, yyyy} - {statement.PeriodEnd:MMM d, yyyy} • {statement.Lines.Count} transactions";
            }
            else
            {
                HasExtractedMetadata = true;
                ExtractedStatementInfo = $"{statement.PeriodStart:MMM d, yyyy} - {statement.PeriodEnd:MMM d, yyyy} • No transactions";
            }

            LogInfo("Loaded statement from database: {0} with {1} lines", statementId, statement.Lines.Count);
        }
        catch (Exception ex)
        {
            LogWarning("Failed to load statement from database: {0}", ex.Message);
        }
    }

    /// <summary>
    /// Builds LastReconciliation from the account's balance breakdown and from the list of
    /// completed reconciliations. Unreconciled count is cleared plus pending; for example, 3
    /// cleared and 2 pending give 5. A breakdown failure is swallowed and leaves the count at 0
    /// with no balance, while a failing reconciliations query propagates to the caller.
    /// </summary>
    private async Task LoadLastReconciliationInfoAsync()
    {
        int unreconciledCount = 0;
        decimal? computedBalance = null;
        DateOnly? latestReconciledDate = null;
        try
        {
            var breakdown = await _sender.Send(new RenlaRa.Application.Accounts.Queries.GetAccountBalanceBreakdown.GetAccountBalanceBreakdownQuery(AccountId));
            unreconciledCount = breakdown.ClearedCount + breakdown.PendingCount;
            latestReconciledDate = breakdown.LatestReconciledDate;
            // The reconciled balance is used only when at least one transaction is reconciled.
            // Otherwise Balance stays null and the loaders fall through to the opening balance.
            if (breakdown.ReconciledCount > 0)
                computedBalance = breakdown.ReconciledBalance;
        }
        catch { }

        // Get the completed reconciliations for the account
        var query = new GetReconciliationsQuery(AccountId, IncludeInProgress: false);
        var reconciliations = await _sender.Send(query);
        // The first entry returned is treated as the last completed reconciliation, and its ending
        // balance becomes the next beginning balance.
        var lastReconciliation = reconciliations.FirstOrDefault();

        if (lastReconciliation != null)
        {
            var lastBalance = lastReconciliation.StatementBalance;
            LogInfo("[SignPipeline] LastReconInfo: DB StatementBalance={0:F2} (loaded as-is), IsLiabilityAccount={1}",
                lastBalance, IsLiabilityAccount);
            string? statementFileName = null;
            if (lastReconciliation.StatementId.HasValue)
            {
                // The file name is only shown for information, so a failed statement lookup leaves
                // it null and does not stop the rest of the load.
                try
                {
                    var stmt = await _sender.Send(new GetStatementWithLinesQuery(lastReconciliation.StatementId.Value));
                    statementFileName = stmt?.FileName;
                }
                catch { /* best effort */ }
            }
            LastReconciliation = new LastReconciliationInfo
            {
                Date = lastReconciliation.StatementDate,
                Balance = lastBalance,
                UnreconciledCount = unreconciledCount,
                TransactionCount = lastReconciliation.TransactionCount,
                StatementFileName = statementFileName,
                LatestReconciledTransactionDate = latestReconciledDate
            };

            // Pre-fill the statement date with an estimated next period end date
            if (!IsResumeMode)
            {
                // Outside resume mode the date is replaced by a prediction. For example, completed
                // statements ending on the 15th give the 15th of the month after the last one.
                StatementDate = PredictNextStatementDate(reconciliations, lastReconciliation.StatementDate);
            }
        }
        else
        {
            // No prior reconciliation - pre-fill statement date with latest reconciled transaction date
            if (!IsResumeMode && latestReconciledDate.HasValue)
            {
                // With no prior reconciliation, the latest reconciled transaction date becomes the
                // default. If there is none, the current date stays.
                StatementDate = latestReconciledDate.Value.ToDateTime(TimeOnly.MinValue);
            }

            LogInfo("[SignPipeline] LastReconInfo (no prior recon): computedBalance={0} (as-is), IsLiabilityAccount={1}",
                computedBalance?.ToString("F2") ?? "null", IsLiabilityAccount);
            LastReconciliation = new LastReconciliationInfo
            {
                Date = null,
                Balance = computedBalance,
                UnreconciledCount = unreconciledCount,
                LatestReconciledTransactionDate = latestReconciledDate
            };
        }
    }

    /// <summary>
    /// Resets the dialog to initial state.
    /// </summary>
    public void Reset()
    {
        // AccountId is cleared first so the change hooks fired by the assignments below neither
        // validate nor save against the previous account.
        AccountId = Guid.Empty;
        AccountName = string.Empty;
        StatementDate = DateTime.Today;
        StatementBalance = 0;
        BeginningBalance = 0;
        IsLiabilityAccount = false;
        IsLoanAccount = false;
        LastReconciliation = null;
        DialogResult = null;
        StatementFileName = null;
        StatementFileContent = null;
        StatementContentType = null;
        _parsedTransactions = null;
        _loanPaymentBreakdowns = null;
        _extractedBeginningBalance = null;
        _accountOpeningBalance = null;
        _extractedPeriodStart = null;
        _extractedPeriodEnd = null;
        _savedStatementId = null;
        IsDuplicateStatement = false;
        DuplicateWarningMessage = null;
        IsSkippedPeriod = false;
        SkippedPeriodWarning = null;
        IsOutOfOrder = false;
        OutOfOrderWarning = null;
        IsWrongStatement = false;
        WrongStatementWarning = null;
        IsBalanceMismatch = false;
        BalanceMismatchWarning = null;
        IsFetchingStatement = false;
        FetchStatusMessage = null;
        _userNameEncrypted = null;
        _passwordEncrypted = null;
    }

    /// <summary>
    /// Command for starting the reconciliation.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanStart))]
    private async Task StartReconciliationAsync()
    {
        // The command's CanExecute already requires a date, but the check is repeated because
        // StatementDate.Value is read further down.
        if (!StatementDate.HasValue)
            return;

        // User clicked a balance button — stop watching for a candidate; the manual flow
        // takes over and any PDF they've already attached will be used.
        StopAutoAttachWatcher();

        // IsStarting makes CanStart false. The explicit notify refreshes the button at once, since
        // CanStart changes do not reach the command by themselves.
        IsStarting = true;
        StartReconciliationCommand.NotifyCanExecuteChanged();

        try
        {
            // Values are stored as-is — NegateStatementAmounts drives the only sign flip
            // at parse time and at calculation time. No UI flipping needed.
            var beginningBalance = BeginningBalance;
            var statementBalance = StatementBalance;

            LogInfo("[SignPipeline] StartRecon: Storing as-is (NegateStatementAmounts is the ONLY flip): StatementBalance={0:F2}, BeginningBalance={1:F2}, IsLiabilityAccount={2}",
                statementBalance, beginningBalance, IsLiabilityAccount);

            // If resuming, update the existing reconciliation
            Guid reconciliationId;
            // The existing reconciliation is updated only when resume mode has an id. Otherwise a
            // new reconciliation is created and its id is returned.
            if (IsResumeMode && ResumeReconciliationId.HasValue)
            {
                reconciliationId = ResumeReconciliationId.Value;
                
                // Update the existing reconciliation with new data
                await _sender.Send(new UpdateReconciliationCommand(
                    ReconciliationId: reconciliationId,
                    StatementDate: DateOnly.FromDateTime(StatementDate.Value),
                    StatementBalance: statementBalance,
                    OpeningBalance: beginningBalance));
            }
            else
            {
                // Create a new reconciliation
                var command = new RenlaRa.Application.Reconciliation.Commands.StartReconciliation.StartReconciliationCommand(
                    AccountId: AccountId,
                    StatementDate: DateOnly.FromDateTime(StatementDate.Value),
                    StatementBalance: statementBalance,
                    OpeningBalance: beginningBalance);

                reconciliationId = await _sender.Send(command);
            }

            // Attach the statement to the reconciliation if we have one
            if (_savedStatementId.HasValue)
            {
                // A failed attach is only logged, and the start continues without linking the
                // statement.
                try
                {
                    await _sender.Send(new RenlaRa.Application.Statements.Commands.AttachStatement.AttachStatementCommand(
                        reconciliationId, _savedStatementId.Value));
                }
                catch (Exception ex)
                {
                    LogWarning("Failed to attach statement to reconciliation: {0}", ex.Message);
                }
            }

            // Prepare session data for the wizard; with nothing else to go by, the period starts on
            // the first of the statement's month.
            var periodStart = _extractedPeriodStart ?? LastReconciliation?.Date?.ToDateTime(TimeOnly.MinValue) ?? new DateTime(StatementDate.Value.Year, StatementDate.Value.Month, 1);
            // Period start is the PDF's start date if there is one, then the last reconciliation's
            // statement date, then the first of the statement's month. For example, with no PDF
            // dates, a last reconciliation on the 31st and a statement date of the 30th of the
            // next month, the period runs from that 31st to the 30th. The period end falls back to
            // the statement date.
            var sessionData = new ReconciliationSessionData
            {
                AccountId = AccountId,
                AccountName = AccountName,
                StatementDate = StatementDate.Value,
                StatementBalance = statementBalance,
                BeginningBalance = beginningBalance,
                IsLiabilityAccount = IsLiabilityAccount,
                IsLoanAccount = IsLoanAccount,
                StatementPaymentBreakdowns = _loanPaymentBreakdowns,
                StartedAt = DateTime.Now,
                StatementId = _savedStatementId, // Use the saved statement ID
                StatementFileName = StatementFileName,
                StatementFileContent = StatementFileContent,
                StatementContentType = StatementContentType,
                NegateStatementAmounts = NegateStatementAmounts,
                ParsedTransactions = _parsedTransactions,
                StatementPeriodStart = periodStart,
                StatementPeriodEnd = _extractedPeriodEnd ?? StatementDate.Value
            };

            LogInfo("[SignPipeline] Session created -> ReconciliationVM: StatementBalance={0:F2}, BeginningBalance={1:F2}, IsLiabilityAccount={2}, NegateStatementAmounts={3}, ParsedTxCount={4}",
                sessionData.StatementBalance, sessionData.BeginningBalance, sessionData.IsLiabilityAccount,
                sessionData.NegateStatementAmounts, _parsedTransactions?.Count ?? 0);

            // DialogResult is set before the callback runs, so a handler that closes the dialog
            // already sees success. IsStarting is left true.
            DialogResult = true;
            OnStartReconciliation?.Invoke(sessionData, reconciliationId);
        }
        catch (Exception ex)
        {
            // On failure the error goes into the parsing status line, and start is enabled again
            // so the user can retry.
            ParsingStatus = $"Error starting reconciliation: {ex.Message}";
            IsStarting = false;
            StartReconciliationCommand.NotifyCanExecuteChanged();
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // The watcher is stopped before closing, so no further candidates are added after the
        // dialog is cancelled.
        StopAutoAttachWatcher();
        DialogResult = false;
        OnCancel?.Invoke();
    }

    [RelayCommand]
    private void RunMortgageWizard() => OnRunMortgageWizard?.Invoke();

    [RelayCommand]
    private async Task FetchStatementAsync()
    {
        if (string.IsNullOrWhiteSpace(AccountUrl))
            return;

        // The Shift state is read at the moment of the click. Off Windows it is always false.
        var shiftHeld = IsShiftKeyHeld();

        // Shift not held, or no automation service wired: just open the URL and leave
        // unpredictable bank behavior (iframes, email popups) to a human.
        if (_statementFetchService == null || !shiftHeld)
        {
            try
            {
                var url = AccountUrl.Trim();
                if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                    !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    url = "https://" + url;
                }

                // Shell execute hands the URL to the default browser.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });

                // The watcher starts only after the browser launched. A launch exception skips it
                // and is logged.
                StartAutoAttachWatcherIfEligible();
            }
            catch (Exception ex)
            {
                LogWarning("Failed to open account URL: {0}", ex.Message);
            }
            return;
        }

        // Shift held: open the bank site, autofill the login and leave the browser to the user
        if (shiftHeld)
        {
            IsFetchingStatement = true;
            FetchStatusMessage = "Opening bank website...";

            try
            {
                // Progress<T> captures the synchronization context it is created on, so status
                // reports from the service update FetchStatusMessage back on the UI thread.
                var progress = new Progress<string>(msg => FetchStatusMessage = msg);
                string? userName = null;
                string? password = null;
                if (_credentialEncryption != null)
                {
                    // Each value is decrypted only when a non-empty encrypted value is stored.
                    // Without the encryption service, both stay null.
                    userName = !string.IsNullOrEmpty(_userNameEncrypted) ? _credentialEncryption.Decrypt(_userNameEncrypted) : null;
                    password = !string.IsNullOrEmpty(_passwordEncrypted) ? _credentialEncryption.Decrypt(_passwordEncrypted) : null;
                }

                var result = await _statementFetchService.LaunchAndLoginAsync(
                    AccountUrl, userName, password, progress);

                // A success shows a hint, and a user cancel clears the message. Any other failure
                // shows the service's error, or "Launch failed." when the service gives none.
                FetchStatusMessage = result.Success
                    ? "Browser open — browse freely!"
                    : result.UserCancelled ? null : result.ErrorMessage ?? "Launch failed.";
            }
            catch (Exception ex)
            {
                FetchStatusMessage = $"Error: {ex.Message}";
                LogWarning("Launch-and-login error: {0}", ex.Message);
            }
            finally
            {
                // The busy flag is cleared whatever happened above.
                IsFetchingStatement = false;
            }
            return;
        }

        IsFetchingStatement = true;
        FetchStatusMessage = "Launching browser...";

        try
        {
            var progress = new Progress<string>(msg => FetchStatusMessage = msg);

            // Decrypt credentials for the login
            string? userName = null;
            string? password = null;
            if (_credentialEncryption != null)
            {
                userName= !string.IsNullOrEmpty(_userNameEncrypted) ? _credentialEncryption.Decrypt(_userNameEncrypted) : null;
                password = !string.IsNullOrEmpty(_passwordEncrypted) ? _credentialEncryption.Decrypt(_passwordEncrypted) : null;
            }

            // Date hint: the statement date when set, else the month after the last reconciliation,
            // else the current month.
            DateOnly? dateHint = null;
            if (StatementDate.HasValue)
            {
                dateHint = DateOnly.FromDateTime(StatementDate.Value);
            }
            else if (LastReconciliation?.Date is { } lastDate)
            {
                // Last reconciled Jan 31 → target Feb 1
                dateHint = new DateOnly(lastDate.Year, lastDate.Month, 1).AddMonths(1);
            }
            else
            {
                // No statement date, no reconciliation → current month
                dateHint = new DateOnly(DateTime.Today.Year, DateTime.Today.Month, 1);
            }

            var result = await _statementFetchService.FetchStatementAsync(
                AccountUrl, userName, password, dateHint, progress);

            if (result.Success && result.FileContent != null)
            {
                SetStatementFile(result.FileName ?? "statement.pdf", result.FileContent, result.ContentType ?? "application/pdf");
                FetchStatusMessage = "Statement downloaded!";
            }
            else if (!result.UserCancelled)
            {
                FetchStatusMessage = result.ErrorMessage ?? "Download failed.";
            }
            else
            {
                FetchStatusMessage = null;
            }
        }
        catch (Exception ex)
        {
            FetchStatusMessage = $"Error: {ex.Message}";
            LogWarning("Statement fetch error: {0}", ex.Message);
        }
        finally
        {
            IsFetchingStatement = false;
        }
    }

    [RelayCommand]
    private async Task StartOverAsync()
    {
        // Start Over only works in resume mode when there is a reconciliation id to delete.
        if (!IsResumeMode || !ResumeReconciliationId.HasValue)
            return;

        try
        {
            // Delete the in-progress reconciliation
            await _sender.Send(new RenlaRa.Application.Reconciliation.Commands.DeleteReconciliation.DeleteReconciliationCommand(ResumeReconciliationId.Value));

            // Reset to new reconciliation mode
            IsResumeMode = false;
            // Resume mode is left before the reload, so LoadLastReconciliationInfoAsync predicts
            // the next date again. Setting today's date now also triggers period validation.
            ResumeReconciliationId = null;
            StatementDate = DateTime.Today;
            StatementBalance = 0;
            
            // Clear statement file
            StatementFileName = null;
            StatementFileContent = null;
            StatementContentType = null;
            HasExtractedMetadata = false;
            ExtractedStatementInfo = null;
            ParsingStatus = null;
            IsDuplicateStatement = false;
            DuplicateWarningMessage = null;
            IsSkippedPeriod = false;
            SkippedPeriodWarning = null;
            IsOutOfOrder = false;
            OutOfOrderWarning = null;
            IsWrongStatement = false;
            WrongStatementWarning = null;
            IsBalanceMismatch = false;
            BalanceMismatchWarning = null;
            _parsedTransactions = null;
            _loanPaymentBreakdowns = null;
            _extractedBeginningBalance = null;
            _extractedPeriodStart = null;
            _extractedPeriodEnd = null;
            _savedStatementId = null;

            // Load fresh info for the account
            await LoadLastReconciliationInfoAsync();
        }
        catch (Exception ex)
        {
            // If the delete throws, none of the resets above run, so the dialog stays in resume
            // mode with its values unchanged.
            ParsingStatus = $"Error: {ex.Message}";
        }
    }

    /// <summary>
    /// Sets the statement file and extracts metadata using AI.
    /// <paramref name="sourcePath"/> (when set) enables auto-attach for subsequent logins —
    /// the account's last statement folder and filename are persisted so the next
    /// "Login to Account" click can watch the download folder.
    /// </summary>
    public void SetStatementFile(string fileName, byte[] content, string contentType, string? sourcePath = null)
    {
        // Every attach route goes through here: picked files and auto-attach candidates both land
        // on this method.
        StatementFileName = fileName;
        StatementFileContent = content;
        StatementContentType = contentType;

        // Stopping the watcher also clears the candidate list, which removes that block on
        // CanStart.
        StopAutoAttachWatcher();

        // The location is remembered only for PDFs with a known path. For example, a file in a
        // bank folder saves that folder and the file's name for the next watcher start.
        if (contentType == "application/pdf" && !string.IsNullOrEmpty(sourcePath))
        {
            _ = PersistStatementLocationAsync(sourcePath!, fileName);
        }

        // Try to parse the statement if it's a PDF and we have the AI service
        if (contentType == "application/pdf" && _aiParser != null)
        {
            // Parsing runs fire-and-forget. While it runs, IsParsingStatement keeps start
            // disabled.
            _ = ParsePdfStatementAsync(content, fileName);
        }
        else
        {
            // No AI service, just clear any previous info
            HasExtractedMetadata = false;
            ExtractedStatementInfo = null;
        }
    }

    /// <summary>
    /// The folder comes from Path.GetDirectoryName, and when that yields null or empty nothing is
    /// saved. The in-memory values are updated only after the command succeeds, and failures are
    /// only logged.
    /// </summary>
    private async Task PersistStatementLocationAsync(string sourcePath, string fileName)
    {
        try
        {
            var folder = Path.GetDirectoryName(sourcePath);
            if (string.IsNullOrEmpty(folder)) return;

            await _sender.Send(new RenlaRa.Application.Accounts.Commands.SetAccountStatementFetchLocation.SetAccountStatementFetchLocationCommand(
                AccountId, folder, fileName));

            _rememberedDownloadFolder = folder;
            _rememberedLastFileName = fileName;
            LogInfo("[AutoAttach] Persisted statement location: folder='{0}', file='{1}'", folder, fileName);
        }
        catch (Exception ex)
        {
            LogWarning("[AutoAttach] Failed to persist statement location: {0}", ex.Message);
        }
    }

    private void StartAutoAttachWatcherIfEligible()
    {
        if (_fileWatcher is null) return;
        // Without a previously attached file and its folder there is nothing to match against, so
        // the watcher is not started.
        if (string.IsNullOrWhiteSpace(_rememberedDownloadFolder) ||
            string.IsNullOrWhiteSpace(_rememberedLastFileName))
        {
            LogInfo("[AutoAttach] No prior folder/filename — skipping watcher.");
            return;
        }

        // The user's Downloads folder under the profile is passed to the watcher alongside the
        // remembered folder.
        var downloadsRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            "Downloads");

        try
        {
            HookWatcher(false);
            HookWatcher(true);
            // The current UTC time is passed in together with the two folders and the last file
            // name.
            _fileWatcher.Start(_rememberedDownloadFolder!, downloadsRoot,
                _rememberedLastFileName!, DateTime.UtcNow);
            LogInfo("[AutoAttach] Watcher started. Remembered folder='{0}', Downloads='{1}', lastFile='{2}'",
                _rememberedDownloadFolder, downloadsRoot, _rememberedLastFileName);
        }
        catch (Exception ex)
        {
            LogWarning("[AutoAttach] Failed to start watcher: {0}", ex.Message);
        }
    }

    private void StopAutoAttachWatcher()
    {
        // Errors from Stop are ignored, so the handler is still removed and the list still
        // cleared.
        try { _fileWatcher?.Stop(); } catch { /* best effort */ }
        HookWatcher(false);

        if (StatementCandidates.Count > 0)
        {
            StatementCandidates.Clear();
        }
    }

    private void OnCandidateDetected(object? sender, StatementFileCandidate candidate)
    {
        // Events arrive on the watcher's background thread — marshal onto the UI thread
        Dispatcher.UIThread.Post(() =>
        {
            // Insert preserving order: score desc, DetectedAtUtc asc (earlier first on tie)
            var insertIndex = 0;
            // Insertion keeps score descending, and for equal scores the earlier detection comes
            // first. Example: with [90, 70] a new 80 goes to index 1. A new 70 detected after the
            // existing 70 goes to the end.
            while (insertIndex < StatementCandidates.Count)
            {
                var existing = StatementCandidates[insertIndex];
                if (candidate.Score > existing.Score) break;
                if (candidate.Score == existing.Score && candidate.DetectedAtUtc < existing.DetectedAtUtc) break;
                insertIndex++;
            }
            StatementCandidates.Insert(insertIndex, candidate);
        });
    }

    [RelayCommand]
    private async Task AttachCandidateAsync(StatementFileCandidate? candidate)
    {
        // The command receives the candidate from the view, and a null is ignored.
        if (candidate == null) return;
        try
        {
            var bytes = await File.ReadAllBytesAsync(candidate.FullPath);
            // The candidate's full path is passed as the source, so its folder and name are
            // remembered for the next login.
            SetStatementFile(candidate.FileName, bytes, "application/pdf", sourcePath: candidate.FullPath);
        }
        catch (Exception ex)
        {
            LogWarning("[AutoAttach] Failed to read candidate '{0}': {1}", candidate.FullPath, ex.Message);
            // A read failure is shown in the fetch status line, and the candidate stays in the
            // list.
            FetchStatusMessage = $"Could not read file: {ex.Message}";
        }
    }

    [RelayCommand]
    private void DismissCandidate(StatementFileCandidate? candidate)
    {
        if (candidate == null) return;
        // The candidate's hash goes to the watcher's Dismiss, and the candidate is dropped from
        // the list.
        _fileWatcher?.Dismiss(candidate.Sha256Hash);
        StatementCandidates.Remove(candidate);
    }

    [RelayCommand]
    private void DismissAllCandidates()
    {
        // The loop only reads the list. It is cleared once afterwards, so the collection is not
        // changed while being enumerated.
        foreach (var c in StatementCandidates)
        {
            _fileWatcher?.Dismiss(c.Sha256Hash);
        }
        StatementCandidates.Clear();
    }

    /// <summary>
    /// Parses the PDF statement using AI to extract statement date, balance, dates, and transactions.
    /// Uses the dedicated PDF import endpoint for optimized parsing.
    /// </summary>
    private async Task ParsePdfStatementAsync(byte[] pdfBytes, string fileName)
    {
        // The order matters: parse, apply the date and balances, validate, build lines, show the
        // info card, check the period, then save. Start stays disabled from here until the finally
        // block.
        IsParsingStatement = true;
        ParsingStatus = "Extracting statement information...";
        HasExtractedMetadata = false;
        ExtractedStatementInfo = null;
        // IsParsingStatement has no NotifyPropertyChangedFor(CanStart), so CanStart is raised by
        // hand here and again in finally.
        OnPropertyChanged(nameof(CanStart));

        try
        {
            // Use the dedicated PDF import endpoint which has optimized prompting
            var result = await _aiParser!.ParseStatementFromPdfAsync(
                pdfBytes,
                fileName);

            if (result.Success)
            {
                LogInfo("[StatementImport] Parse success: EndDate={0}, EndBal={1}, BeginBal={2}, TxCount={3}",
                    result.StatementEndDate?.ToString() ?? "null",
                    result.EndingBalance?.ToString("F2") ?? "null",
                    result.BeginningBalance?.ToString("F2") ?? "null",
                    result.Transactions.Count);
                // Update properties with extracted values
                if (result.StatementEndDate.HasValue)
                {
                    // Setting StatementDate also runs OnStatementDateChanged, which starts its own
                    // period validation for a loaded, non-resume account.
                    StatementDate = result.StatementEndDate.Value.ToDateTime(TimeOnly.MinValue);
                    _extractedPeriodEnd = result.StatementEndDate.Value.ToDateTime(TimeOnly.MinValue);
                }

                if (result.StatementStartDate.HasValue)
                {
                    _extractedPeriodStart = result.StatementStartDate.Value.ToDateTime(TimeOnly.MinValue);
                }

                if (result.BeginningBalance.HasValue)
                {
                    // With negation on, a PDF beginning balance of 1,250.00 is stored as
                    // -1,250.00.
                    _extractedBeginningBalance = NegateStatementAmounts ? -result.BeginningBalance.Value : result.BeginningBalance.Value;

                    // Only apply to the dialog's BeginningBalance if this is the first reconciliation.
                    // If we already have previous reconciliations, keep the last completed balance as BeginningBalance
                    // since those transactions have already been reconciled.
                    if (!(LastReconciliation?.HasPreviousReconciliation ?? false) && (!_accountOpeningBalance.HasValue || _accountOpeningBalance == 0))
                    {
                        // Applied only when there is no previous reconciliation and the opening
                        // balance is null or zero. For example, an account with opening balance
                        // 200.00 keeps 200.00 even when the PDF says otherwise.
                        BeginningBalance = _extractedBeginningBalance.Value;
                        LogInfo("[StatementImport] Using PDF beginning balance {0:F2} for first reconciliation (no prior recon, opening balance={1})",
                            _extractedBeginningBalance.Value, _accountOpeningBalance?.ToString("F2") ?? "null");
                    }
                }

                if (result.EndingBalance.HasValue)
                {
                    // The ending balance uses the same sign rule as the beginning balance.
                    StatementBalance = NegateStatementAmounts ? -result.EndingBalance.Value : result.EndingBalance.Value;
                }
                
                // Both balances must be set before ValidateExtractedBalances runs next, because it
                // compares the ending balance and the extracted beginning balance with
                // BeginningBalance.
                LogInfo("[StatementImport] After NegateStatementAmounts={0}: StatementBalance={1:F2}, BeginningBalance={2}", NegateStatementAmounts, StatementBalance, _extractedBeginningBalance?.ToString("F2") ?? "null");

                // Validate extracted balances before summary
                ValidateExtractedBalances();

                LogInfo("[StatementImport] Final values: StatementDate={0}, StatementBalance={1:F2}, BeginningBalance={2:F2}",
                    StatementDate?.ToString("d") ?? "null", StatementBalance, BeginningBalance);

                // Convert parsed transactions to internal type
                _parsedTransactions = result.Transactions
                    .Where(t => t.IsValid && t.Date.HasValue && t.Amount.HasValue)
                    .Select((t, idx) => {
                        // Only valid lines that have both a date and an amount are kept. Index is
                        // the position in that filtered list, and a zero amount is typed as debit.
                        var rawAmount = t.Amount!.Value;
                        var finalAmount = NegateStatementAmounts ? -rawAmount : rawAmount;
                        // Logging covers the first five lines and one near the end, so large
                        // statements do not flood the log.
                        if (idx < 5 || idx == result.Transactions.Count() - 1)
                        {
                            LogInfo("[SignPipeline] TX #{0}: rawAmount={1:F2}, NegateStatementAmounts={2}, finalAmount={3:F2}, type={4}, desc='{5}'",
                                idx + 1, rawAmount, NegateStatementAmounts, finalAmount,
                                finalAmount > 0 ? "credit" : "debit",
                                (t.Payee ?? t.Memo ?? "Unknown").Length > 40 ? (t.Payee ?? t.Memo ?? "Unknown")[..40] + "..." : (t.Payee ?? t.Memo ?? "Unknown"));
                        }
                        return new RenlaRa.Application.Reconciliation.Models.ParsedStatementTransaction
                        {
                            Index = idx,
                            Date = t.Date!.Value,
                            Description = t.Payee ?? t.Memo ?? "Unknown",
                            Amount = finalAmount,
                            Type = finalAmount > 0 ? "credit" : "debit",
                            RawLine = null,
                            CheckImageBase64 = t.CheckImageBase64,
                            OcrPayee = t.OcrPayee
                        };
                    })
                    .ToList();

                if (result.Transactions.Count > 6)
                {
                    LogInfo("[SignPipeline] ... ({0} more transactions, showing first 5 + last)", result.Transactions.Count - 6);
                }

                // Convert loan payment breakdowns if present
                if (result.LoanPaymentBreakdowns?.Count > 0)
                {
                    // The breakdowns are copied field by field into the wizard's own type.
                    _loanPaymentBreakdowns = result.LoanPaymentBreakdowns.Select(b => new LoanPaymentBreakdown
                    {
                        PaymentDate = b.PaymentDate,
                        TotalPayment = b.TotalPayment,
                        PrincipalPortion = b.PrincipalPortion,
                        InterestPortion = b.InterestPortion,
                        EscrowPortion = b.EscrowPortion
                    }).ToList();
                    LogInfo("[LoanReconciliation] Loaded {0} payment breakdowns from statement", _loanPaymentBreakdowns.Count);

                    // Add separate interest and escrow lines for each loan payment
                if (_parsedTransactions != null)
                {
                    foreach (var breakdown in _loanPaymentBreakdowns)
                    {
                        // Check if there's already a payment transaction for this date
                        var existingPayment = _parsedTransactions.FirstOrDefault(t =>
                            t.Date == breakdown.PaymentDate);
                        // Synthetic lines are added only when a parsed transaction shares the
                        // payment date. They are always negative, whatever NegateStatementAmounts
                        // is. Example: interest 412.50 and escrow 300.00 add FINANCECHARGE -412.50
                        // and ESCROW -300.00, and a zero escrow adds no escrow line.
                        if (existingPayment != null)
                        {
                            // Add interest line (always add - it's part of the loan payment)
                            var interestAmount = -breakdown.InterestPortion; // Negative because it's a debit
                            // Each synthetic Index is the list count at insertion, so it continues
                            // after the parsed lines.
                            var interestLine = new RenlaRa.Application.Reconciliation.Models.ParsedStatementTransaction
                            {
                                Index = _parsedTransactions.Count,
                                Date = breakdown.PaymentDate,
                                Description = "FINANCECHARGE",
                                Amount = interestAmount,
                                Type = interestAmount > 0 ? "credit" : "debit",
                                RawLine = null
                            };
                            _parsedTransactions.Add(interestLine);
                            LogInfo("[LoanReconciliation] Added synthetic interest line: date={0}, amount={1:F2}", 
                                breakdown.PaymentDate, interestAmount);

                            // Add escrow line when the payment has an escrow portion
                            if (breakdown.EscrowPortion > 0)
                            {
                                var escrowAmount = -breakdown.EscrowPortion; // Negative because it's a debit
                                var escrowLine = new RenlaRa.Application.Reconciliation.Models.ParsedStatementTransaction
                                {
                                    Index = _parsedTransactions.Count,
                                    Date = breakdown.PaymentDate,
                                    Description = "ESCROW",
                                    Amount = escrowAmount,
                                    Type = escrowAmount > 0 ? "credit" : "debit",
                                    RawLine = null
                                };
                                _parsedTransactions.Add(escrowLine);
                                LogInfo("[LoanReconciliation] Added synthetic escrow line: date={0}, amount={1:F2}", 
                                    breakdown.PaymentDate, escrowAmount);
                            }
                        }
                    }
                }
                }

                // Expand installment purchases (e.g. Apple Card) into component statement lines.
                // No change for non-installment statements (InstallmentPurchases absent → nothing appended).
                if (_parsedTransactions != null)
                {
                    if (result.InstallmentPurchases?.Count > 0)
                    {
                        // The builder gets the statement period, the negate flag and the current
                        // line count. The lines it returns are appended after the parsed and loan
                        // lines.
                        var installmentLines = RenlaRa.Application.Reconciliation.Services.InstallmentStatementLineBuilder.Build(
                            result.InstallmentPurchases, result.StatementStartDate, result.StatementEndDate,
                            NegateStatementAmounts, _parsedTransactions.Count);
                        foreach (var line in installmentLines)
                        {
                            _parsedTransactions.Add(line);
                            LogInfo("[Installments] Added installment statement line: date={0}, amount={1:F2}, desc='{2}'",
                                line.Date, line.Amount, line.Description);
                        }
                    }
                }

                // Show metadata success card with extracted info
                var infoParts = new List<string>();
                // The card joins the known parts with " • ", for example bank name, account type,
                // ****1234, the period, the balance and the transaction count. It falls back to a
                // plain success text when nothing is known.
                if (!string.IsNullOrEmpty(result.BankName))
                    infoParts.Add($"{result.BankName}");
                if (!string.IsNullOrEmpty(result.AccountType))
                    infoParts.Add($"{result.AccountType}");
                if (!string.IsNullOrEmpty(result.AccountNumber))
                    infoParts.Add($"****{result.AccountNumber}");
                if (result.StatementStartDate.HasValue && result.StatementEndDate.HasValue)
                    infoParts.Add($"{result.StatementStartDate.Value:MMM d, yyyy} - {result.StatementEndDate.Value:MMM d, yyyy}");
                if (result.EndingBalance.HasValue)
                    infoParts.Add($"Balance: {StatementBalance:C2}");
                if (result.Transactions.Count > 0)
                    infoParts.Add($"{result.Transactions.Count} transactions");
                if (!string.IsNullOrEmpty(result.ProviderName))
                {
                    var parserName = result.ProviderName;
                    // A "PdfExtractor:" prefix is dropped, so "PdfExtractor:Foo" is shown as
                    // "Parser: Foo".
                    if (parserName.StartsWith("PdfExtractor:"))
                        parserName = parserName.Substring("PdfExtractor:".Length);
                    infoParts.Add($"Parser: {parserName}");
                }

                HasExtractedMetadata = true;
                ExtractedStatementInfo = infoParts.Count > 0
                    ? string.Join(" • ", infoParts)
                    : "Statement parsed successfully";

                // The save below uses the PDF start date, then its end date, then today, as the
                // period start, and the end date or today as the period end.
                ParsingStatus = null;

                // Check for duplicate statement based on end date
                if (result.StatementEndDate.HasValue)
                {
                    // The parsed end date is checked for duplicate, skipped and out-of-order
                    // periods before the statement is saved.
                    await ValidateStatementAsync(result.StatementEndDate.Value);
                }

                // Save statement to database
                await SaveStatementToDatabaseAsync(
                    pdfBytes,
                    fileName,
                    result.StatementStartDate ?? (result.StatementEndDate ?? DateOnly.FromDateTime(DateTime.Today)),
                    result.StatementEndDate ?? DateOnly.FromDateTime(DateTime.Today),
                    StatementBalance,
                    _extractedBeginningBalance);
            }
            else
            {
                // AI extraction failed - show the error and save with fallback dates
                LogWarning("[StatementImport] Parse failed: {0}", result.ErrorMessage ?? "Unknown error");
                ParsingStatus = result.ErrorMessage ?? "Could not extract statement information";

                // The PDF is stored even when parsing fails, using the current statement date (or
                // today) as both period start and end, with no beginning balance.
                await SaveStatementToDatabaseAsync(
                    pdfBytes,
                    fileName,
                    StatementDate != null ? DateOnly.FromDateTime(StatementDate!.Value) : DateOnly.FromDateTime(DateTime.Today),
                    StatementDate != null ? DateOnly.FromDateTime(StatementDate!.Value) : DateOnly.FromDateTime(DateTime.Today),
                    StatementBalance,
                    null);
            }
        }
        catch (Exception ex)
        {
            LogWarning("[StatementImport] Exception during parse: {0}", ex.Message);

            // Show the error and save with fallback dates
            ParsingStatus = $"Error parsing statement: {ex.Message}";

            // An exception gets the same fallback save as a failed parse, so the uploaded file is
            // still kept.
            await SaveStatementToDatabaseAsync(
                pdfBytes,
                fileName,
                StatementDate != null ? DateOnly.FromDateTime(StatementDate!.Value) : DateOnly.FromDateTime(DateTime.Today),
                StatementDate != null ? DateOnly.FromDateTime(StatementDate!.Value) : DateOnly.FromDateTime(DateTime.Today),
                StatementBalance,
                null);
        }
        finally
        {
            // Parsing always ends here, so start is enabled again whatever happened above.
            IsParsingStatement = false;
            OnPropertyChanged(nameof(CanStart));
        }
    }

    /// <summary>
    /// Uploads the file as a statement row and remembers its id for attaching at start. The parsed
    /// lines are saved in a second command only when there are any. Any failure is logged and
    /// leaves the previous id in place.
    /// </summary>
    private async Task SaveStatementToDatabaseAsync(
        byte[] fileContent,
        string fileName,
        DateOnly periodStart,
        DateOnly periodEnd,
        decimal endingBalance,
        decimal? beginningBalance)
    {
        try
        {
            var command = new RenlaRa.Application.Statements.Commands.UploadStatement.UploadStatementCommand(
                AccountId: AccountId,
                PeriodStart: periodStart,
                PeriodEnd: periodEnd,
                EndingBalance: endingBalance,
                FileName: fileName,
                ContentType: "application/pdf",
                FileContent: fileContent);

            var statementId = await _sender.Send(command);
            _savedStatementId = statementId;

            // Save parsed lines if we have them
            if (_parsedTransactions != null && _parsedTransactions.Count > 0)
            {
                // Each in-memory line maps one-to-one onto a ParsedLineDto, keeping its index,
                // date, description, amount, type, raw text and installment flag.
                var parsedLines = _parsedTransactions.Select(t => new ParsedLineDto(
                    t.Index, t.Date, t.Description, t.Amount, t.Type, t.RawLine, t.IsInstallment)).ToList();

                var saveLinesCommand = new RenlaRa.Application.Statements.Commands.SaveStatementParsedLines.SaveStatementParsedLinesCommand(
                    StatementId: statementId,
                    Lines: parsedLines,
                    BeginningBalance: beginningBalance);

                await _sender.Send(saveLinesCommand);
            }

            LogInfo("Statement saved to database: {0}", statementId);
        }
        catch (Exception ex)
        {
            LogWarning("Failed to save statement to database: {0}", ex.Message);
        }
    }

    /// <summary>
    /// Writes the bytes to a file in the temp folder named with a fixed prefix plus the statement
    /// name, then opens it with the default application.
    /// </summary>
    [RelayCommand]
    private async Task ViewStatementAsync()
    {
        // Nothing is opened unless both the bytes and the file name are present.
        if (StatementFileContent == null || StatementFileName == null)
            return;

        // Save to temp file and open with default app
        var tempPath = Path.Combine(Path.GetTempPath(), "RenlaRa_" + StatementFileName);
        try
        {
            await File.WriteAllBytesAsync(tempPath, StatementFileContent);
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = tempPath,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            LogWarning("Failed to open statement file: {0}", ex.Message);
        }
    }

    /// <summary>
    /// Clears the attached file, all parse results and every warning. The date and both balances
    /// keep whatever parsing put in them, and the saved statement row is only forgotten here, not
    /// deleted.
    /// </summary>
    [RelayCommand]
    private void RemoveStatement()
    {
        StatementFileName = null;
        StatementFileContent = null;
        StatementContentType = null;
        HasExtractedMetadata = false;
        ExtractedStatementInfo = null;
        ParsingStatus = null;
        _parsedTransactions = null;
        _loanPaymentBreakdowns = null;
        _extractedBeginningBalance = null;
        _extractedPeriodStart = null;
        _extractedPeriodEnd = null;
        _savedStatementId = null;
        IsDuplicateStatement = false;
        DuplicateWarningMessage = null;
        IsSkippedPeriod = false;
        SkippedPeriodWarning = null;
        IsOutOfOrder = false;
        OutOfOrderWarning = null;
        IsWrongStatement = false;
        WrongStatementWarning = null;
        IsBalanceMismatch = false;
        BalanceMismatchWarning = null;
    }

    /// <summary>
    /// Validates that the statement is not a duplicate and checks period continuity.
    /// </summary>
    private async Task ValidateStatementAsync(DateOnly statementDate)
    {
        try
        {
            var query = new ValidateStatementPeriodQuery(AccountId, statementDate);
            var result = await _sender.Send(query);

            // Handle duplicate
            IsDuplicateStatement = result.IsDuplicate;
            // A duplicate shows the completion date when the query provides one, for example
            // "already reconciled on Mar 5, …". Otherwise it shows "a previous date".
            DuplicateWarningMessage = result.IsDuplicate
                ? $"This statement was already reconciled on {result.DuplicateCompletedAt?.ToString("MMM d, yyyy") ?? "a previous date"}. You cannot reconcile the same statement twice."
                : null;

            // Handle skipped period
            IsSkippedPeriod = result.IsSkippedPeriod;
            SkippedPeriodWarning = result.SkippedPeriodMessage;

            // Handle out of order
            IsOutOfOrder = result.IsOutOfOrder;
            OutOfOrderWarning = result.OutOfOrderMessage;
        }
        catch (Exception ex)
        {
            // On error every flag is cleared, so a validation failure never blocks starting.
            LogWarning("Failed to validate statement period: {0}", ex.Message);
            // Don't block the wizard on validation errors - just log and continue
            IsDuplicateStatement = false;
            DuplicateWarningMessage = null;
            IsSkippedPeriod = false;
            SkippedPeriodWarning = null;
            IsOutOfOrder = false;
            OutOfOrderWarning = null;
        }
    }

    /// <summary>
    /// Validates extracted balance information against reconciliation data.
    /// </summary>
    private void ValidateExtractedBalances()
    {
        // Reset warnings
        IsWrongStatement = false;
        // The wrong-statement and mismatch flags are reset first, so a new parse never inherits
        // warnings from an earlier file.
        WrongStatementWarning = null;
        IsBalanceMismatch = false;
        BalanceMismatchWarning = null;

        if (!_extractedBeginningBalance.HasValue)
        {
            // No extracted beginning balance to validate
            return;
        }

        var extractedBeginning = _extractedBeginningBalance.Value;
        var previousBalance = BeginningBalance; // BeginningBalance is set from last reconciliation
        // BeginningBalance may already have been replaced by the PDF value above. In that case
        // extracted and expected beginning balances are equal, and no mismatch is raised.
        var statementEnding = StatementBalance;

        // Check if the statement's ending balance matches the previous reconciliation's ending balance
        // This indicates the user may have uploaded the wrong statement (the previous one, not the new one)
        // Note: previousBalance = 0 is valid for first-ever reconciliation, so we allow it but skip the check
        if (previousBalance != 0 && Math.Abs(statementEnding - previousBalance) < 0.01m)
        {
            // Example: previous balance 500.00 and a statement ending at 500.00, within one cent,
            // mean the old statement was attached, so start is blocked. A previous balance of 0
            // skips this check.
            IsWrongStatement = true;
            WrongStatementWarning = $"This appears to be the wrong statement. The statement's ending balance ({statementEnding:C2}) matches your last reconciled balance, suggesting this is the previous month's statement that was already reconciled. Please attach your most recent statement.";
            return;
        }

        // Check for balance mismatch: extracted beginning balance should match previous ending balance
        if (previousBalance != 0 && Math.Abs(extractedBeginning - previousBalance) > 0.01m)
        {
            // Balance mismatch detected
            IsBalanceMismatch = true;
            // Example: extracted beginning 480.00 against an expected 500.00 differs by more than
            // one cent, so a warning is shown, but start is still allowed.
            BalanceMismatchWarning = $"The statement's beginning balance ({extractedBeginning:C2}) doesn't match the expected beginning balance ({previousBalance:C2}). This could mean the wrong statement was attached or the PDF extraction was inaccurate. You may edit the Beginning Balance field if needed.";
        }
    }

    /// <summary>
    /// Persists the negate statement amounts setting to the account.
    /// </summary>
    private async Task SaveNegateStatementAmountsAsync(bool value)
    {
        // The flag is saved in the background, and errors are ignored, so the checkbox never fails
        // visibly.
        try
        {
            await _sender.Send(new RenlaRa.Application.Accounts.Commands.SetAccountNegateStatementAmounts.SetAccountNegateStatementAmountsCommand(
                AccountId, value));
        }
        catch { /* best effort */ }
    }

    /// <summary>
    /// Whether the account type is a loan-type account (supports loan payment tracking).
    /// </summary>
    private static bool IsLoanAccountType(string accountType)
        => accountType == "Mortgage"
        || accountType == "AutoLoan"
        || accountType == "StudentLoan"
        || accountType == "PersonalLoan"
        || accountType == "HELOC";

    /// <summary>
    /// Predicts the next statement end date based on the account's completed statement dates.
    /// Uses the median day-of-month from that history, placed in the month after the last statement
    /// and clamped to that month's last day. Falls back to lastStatementDate + 1 month.
    /// </summary>
    private static DateTime PredictNextStatementDate(
        IReadOnlyList<ReconciliationSummaryDto> reconciliations,
        DateOnly lastStatementDate)
    {
        // Extract day-of-month from recent statement dates (the "period end day")
        var recentDays = reconciliations
            .Where(r => r.Status == "Completed")
            .OrderBy(r => r.StatementDate)
            .Select(r => r.StatementDate.Day)
            .ToList();

        // Needs at least two completed dates. The median takes index Count/2 of the sorted days,
        // so days 15, 28, 30, 31 give 30. After a January 31 statement the target is February, so
        // 30 is clamped to February's last day.
        if (recentDays.Count >= 2)
        {
            // Use the median day of month (most likely the statement generation day)
            var medianDay = recentDays.OrderBy(d => d).ElementAt(recentDays.Count / 2);

            // Predict: next month after the last statement, on that same day
            var targetMonth = lastStatementDate.AddMonths(1);
            var daysInTargetMonth = DateTime.DaysInMonth(targetMonth.Year, targetMonth.Month);
            var targetDay = Math.Min(medianDay, daysInTargetMonth);

            var predicted = new DateOnly(targetMonth.Year, targetMonth.Month, targetDay);
            return predicted.ToDateTime(TimeOnly.MinValue);
        }

        // Fallback: last statement date + 1 month
        var predictedFallback = lastStatementDate.AddMonths(1);
        // With fewer than two completed dates, DateOnly.AddMonths moves one month and clamps the
        // day to the end of a shorter month.
        return predictedFallback.ToDateTime(TimeOnly.MinValue);
    }

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vKey);
    /// <summary>
    /// The operating-system check runs first, so the user32 import is only called on Windows.
    /// </summary>
    private static bool IsShiftKeyHeld() => System.OperatingSystem.IsWindows() && (GetAsyncKeyState(0x10) & 0x8000) != 0;
}
