using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Application.Reconciliation.DTOs;
using ReconciliationCompletionStatus = RenlaRa.Domain.Reconciliation.ReconciliationStatus;

namespace RenlaRa.Desktop.ViewModels.Reconciliation;

/// <summary>
/// Represents a proactive suggestion for reconciliation issue
/// Now supports Smart Match data for the Fix It modal
/// </summary>
public class ReconciliationSuggestion
{
    /// <summary>
    /// A fresh Id is made for each instance unless the initializer supplies one.
    /// </summary>
    public Guid Id { get; init; } = Guid.NewGuid();
    public string Title { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string DetailedExplanation { get; init; } = string.Empty;
    public ReconciliationSuggestionType Type { get; init; }
    public decimal? Amount { get; init; }
    public Guid? TransactionId { get; init; }
    public Guid? RelatedTransactionId { get; init; }
    public string PrimaryAction { get; init; } = string.Empty;
    public string? SecondaryAction { get; init; }
    public string? TertiaryAction { get; init; }
    
    // Smart Match fields (for Fix It modal)
    public int ConfidencePercent { get; init; }
    public string? MatchReason { get; init; }
    public SmartMatchData? SmartMatch { get; init; }
}

/// <summary>
/// Smart Match data for side-by-side comparison in Fix It modal
/// </summary>
public class SmartMatchData
{
    public string OurDate { get; init; } = string.Empty;
    public string OurPayee { get; init; } = string.Empty;
    public string OurAmount { get; init; } = string.Empty;
    public string StatementDate { get; init; } = string.Empty;
    public string StatementPayee { get; init; } = string.Empty;
    public string StatementAmount { get; init; } = string.Empty;
    public int ConfidencePercent { get; init; }
    /// <summary>
    /// This defaults to an empty array, not null, so bindings can enumerate it without a null
    /// check.
    /// </summary>
    public string[] MatchReasons { get; init; } = Array.Empty<string>();
}

/// <summary>
/// Represents the data captured when starting a reconciliation session
/// </summary>
public class ReconciliationSessionData
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public Guid AccountId { get; init; }
    public string AccountName { get; init; } = string.Empty;
    public DateTime StatementDate { get; init; }
    public decimal StatementBalance { get; init; }
    public decimal BeginningBalance { get; init; }
    public bool IsLiabilityAccount { get; init; }
    public DateTime? StatementPeriodStart { get; set; }
    public DateTime? StatementPeriodEnd { get; set; }
    public DateTime? CompletedAt { get; set; }
    /// <summary>
    /// This is local time, taken when the object is created.
    /// </summary>
    public DateTime StartedAt { get; init; } = DateTime.Now;
    public bool IsCompleted { get; set; }
    public Guid? StatementId { get; set; }
    public string? StatementFileName { get; set; }
    public byte[]? StatementFileContent { get; set; }
    public string? StatementContentType { get; set; }
    /// <summary>
    /// A parsed list counts as a statement even when it holds no transactions, because only null is
    /// tested.
    /// </summary>
    public bool HasStatement => StatementId.HasValue || StatementFileContent != null || HasParsedTransactions;
    public bool NegateStatementAmounts { get; set; }
    public List<RenlaRa.Application.Reconciliation.Models.ParsedStatementTransaction>? ParsedTransactions { get; set; }
    public bool HasParsedTransactions => ParsedTransactions != null;
    /// <summary>
    /// This set is get-only and is changed in place. Callers add and remove IDs rather than replace
    /// the set.
    /// </summary>
    public HashSet<Guid> ClearedTransactionIds { get; } = new();
    /// <summary>
    /// Unlike the cleared set, this one can be replaced wholesale. A null assignment is not
    /// blocked.
    /// </summary>
    public HashSet<Guid> UserIncludedRegisterIds { get; set; } = new(); // Register IDs user explicitly included during begin
    
    // Loan payment breakdown properties
    public bool IsLoanAccount { get; init; }
    public List<LoanPaymentBreakdown>? StatementPaymentBreakdowns { get; set; }
    /// <summary>
    /// When the list is null, null &gt; 0 is false, so no breakdowns is reported rather than an
    /// exception.
    /// </summary>
    public bool HasLoanBreakdowns => StatementPaymentBreakdowns?.Count > 0;
    
    // Service charge and interest earned (per statement, set by user during reconciliation)
    public decimal ServiceChargeAmount { get; set; }
    public DateTime? ServiceChargeDate { get; set; }
    public Guid? ServiceChargeCategoryId { get; set; }
    public decimal InterestEarnedAmount { get; set; }
    public DateTime? InterestEarnedDate { get; set; }
    public Guid? InterestEarnedCategoryId { get; set; }
}

/// <summary>
/// Lightweight info about the last reconciliation — loaded asynchronously.
/// </summary>
public class LastReconciliationInfo
{
    public DateOnly? Date { get; init; }
    public decimal? Balance { get; init; }
    public int UnreconciledCount { get; init; }
    public int TransactionCount { get; init; }
    public string? StatementFileName { get; init; }
    public DateOnly? LatestReconciledTransactionDate { get; init; }
    /// <summary>
    /// Whether a previous reconciliation exists rests only on Date. Balance or counts alone do not
    /// make it true.
    /// </summary>
    public bool HasPreviousReconciliation => Date.HasValue;
    /// <summary>
    /// An empty file name counts the same as none.
    /// </summary>
    public bool HasStatementFile => !string.IsNullOrEmpty(StatementFileName);
    public bool HasLatestReconciledTransactionDate => LatestReconciledTransactionDate.HasValue;
}

/// <summary>
/// Represents a completed reconciliation record stored in history
/// </summary>

public class ReconciliationHistoryRecord
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public Guid AccountId { get; init; }
    public string AccountName { get; init; } = string.Empty;
    public DateTime CompletedDate { get; init; }
    public DateTime StatementDate { get; init; }
    public decimal StatementBalance { get; init; }
    public int TransactionCount { get; init; }
    public int AddedTransactionCount { get; init; }
    public int MergedTransactionCount { get; init; }
    public bool HasAdjustments { get; init; }
    public string? ReconciledBy { get; init; }
    public ReconciliationCompletionStatus Status { get; init; }
    public Guid? StatementId { get; init; }
    public bool HasStatement => StatementId.HasValue;
}

/// <summary>
/// Represents a plain language summary of the reconciliation
/// </summary>
public class ReconciliationSummary
{
    public string AccountName { get; init; } = string.Empty;
    public decimal StatementBalance { get; init; }
    public decimal ClearedBalance { get; init; }
    /// <summary>
    /// This is positive when the statement is higher than the cleared balance. For example, 1000.00
    /// - 950.00 = 50.00 still to account for.
    /// </summary>
    public decimal Difference => StatementBalance - ClearedBalance;
    /// <summary>
    /// The tolerance is strictly under one cent. A difference of 0.005 counts as balanced, but 0.01
    /// does not.
    /// </summary>
    public bool IsBalanced => Math.Abs(Difference) < 0.01m;
    public DateTime StatementDate { get; init; }
    public int TransactionCount { get; init; }
    public int AddedTransactionCount { get; init; }
    public int MergedTransactionCount { get; init; }
    public int AdjustmentCount { get; init; }
}

/// <summary>
/// Represents a discrepancy that needs to be explained
/// </summary>
public class DiscrepancyItem
{
    public string Description { get; init; } = string.Empty;
    public decimal Amount { get; init; }
    public ReconciliationSuggestionType Type { get; init; }
    public bool IsResolved { get; init; }
}

/// <summary>
/// Container for discrepancy explanation data
/// </summary>
public class DiscrepancyExplanationData
{
    public decimal TotalDifference { get; init; }
    /// <summary>
    /// An empty Items list sums to 0, so a zero TotalDifference with no items counts as fully
    /// explained.
    /// </summary>
    public decimal TotalExplained => Items.Sum(i => i.Amount);
    public List<DiscrepancyItem> Items { get; init; } = new();
    /// <summary>
    /// Item amounts are signed and summed as they are. For a difference of 25.00, items of 30.00
    /// and -5.00 count as fully explained. Anything within one cent also passes, such as 25.00
    /// against 24.995.
    /// </summary>
    public bool FullyExplained => Math.Abs(TotalDifference - TotalExplained) < 0.01m;
}

/// <summary>
/// Represents AI analysis results summary
/// </summary>
public class AIAnalysisSummary
{
    public int TotalTransactionsAnalyzed { get; init; }
    public int PerfectlyMatchedCount { get; init; }
    public int ItemsNeedingAttention { get; init; }
    public int ItemsToReview { get; init; }
    public string AnalysisStatusText { get; init; } = string.Empty;
    public bool IsAnalyzing { get; init; }
}

/// <summary>
/// Represents a learning feedback entry from user correction
/// </summary>
public class AILearningFeedback
{
    public Guid Id { get; init; } = Guid.NewGuid();
    public ReconciliationSuggestionType OriginalSuggestion { get; init; }
    public string CorrectedAction { get; init; } = string.Empty;
    public string FeedbackMessage { get; init; } = string.Empty;
    public string? MerchantNameMapping { get; init; }
    public DateTime Timestamp { get; init; } = DateTime.Now;
}

/// <summary>
/// Loan payment breakdown for principal/interest tracking during reconciliation.
/// Shown when reconciling a loan or mortgage account.
/// </summary>
public class LoanPaymentBreakdown
{
    public DateOnly PaymentDate { get; init; }
    public decimal TotalPayment { get; init; }
    public decimal PrincipalPortion { get; init; }
    public decimal InterestPortion { get; init; }
    public decimal EscrowPortion { get; init; }
}

#region Individual Transaction View Models

/// <summary>
/// Individual transaction view model for reconciliation with per-transaction clearing state
/// Supports cleared state, StatusIcon, and all transaction display properties
/// </summary>
public partial class ReconciliationTransactionViewModel : ViewModelBase
{
    public Guid Id { get; }
    public DateOnly Date { get; }
    public DateOnly? ClearedDate { get; }
    /// <summary>
    /// The "/" in a custom format is the current culture's date separator, so the output can use a
    /// different separator.
    /// </summary>
    public string FormattedDate => Date.ToString("MM/dd/yy");
    public string FormattedClearedDate => ClearedDate?.ToString("MM/dd/yy") ?? "";
    public string Payee { get; }
    public string PayeeOriginalName { get; }
    public decimal Amount { get; }
    /// <summary>
    /// The currency symbol and negative style come from the current culture.
    /// </summary>
    public string FormattedAmount => Amount.ToString("C2");
    /// <summary>
    /// Zero is treated as positive.
    /// </summary>
    public bool IsPositiveAmount => Amount >= 0;
    public string CheckNumber { get; }
    /// <summary>
    /// A check is recognised only by a non-empty check number. Whitespace still counts as a check.
    /// </summary>
    public bool IsCheck => !string.IsNullOrEmpty(CheckNumber);
    public string Category { get; }
    
    /// <summary>
    /// Display type for category: "Split", "Transfer", "None" for special cases, "Category" for regular categories
    /// </summary>
    public string CategoryDisplayType => Category switch
    {
        "--Split--" => "Split",
        "[Transfer]" => "Transfer",
        "" or null => "None",
        _ => "Category"
    };
    
    /// <summary>
    /// Display text for category: "Split" or "Transfer" for special cases, empty when none, actual name otherwise
    /// </summary>
    public string CategoryDisplayText => Category switch
    {
        "--Split--" => "Split",
        "[Transfer]" => "Transfer",
        "" or null => "",
        _ => Category
    };
    public string Memo { get; }
    public bool IsTransfer { get; }
    public Guid? TransferPairId { get; }
    public string TransactionType { get; }
    public string TransactionStatus { get; }
    
    /// <summary>
    /// Confidence percentage for match, e.g. "87%". Empty when not applicable.
    /// </summary>
    public string FormattedConfidence => MatchConfidence > 0 ? $"{MatchConfidence}%" : "";
    public bool HasMatchConfidence => MatchConfidence > 0;
    
    /// <summary>
    /// Fired when cleared state changes so parent can update totals
    /// </summary>
    public event Action<ReconciliationTransactionViewModel>? ClearedChanged;
    
    public ReconciliationTransactionViewModel(ReconciliationTransactionDto dto)
    {
        // A null DTO fails here before any field is read.
        System.ArgumentNullException.ThrowIfNull(dto, nameof(dto));
        
        Id = dto.Id;
        Date = dto.Date;
        ClearedDate = dto.ClearedDate;
        Payee = dto.Payee;
        PayeeOriginalName = dto.PayeeOriginalName;
        Amount = dto.Amount;
        CheckNumber = dto.CheckNumber;
        Category = dto.CategoryName;
        Memo = dto.Memo;
        TransactionType = dto.TransactionType;
        TransactionStatus = dto.Status;
        IsTransfer = dto.IsTransfer;
        // The cleared flag below is written to the backing field, not through IsCleared, so
        // building a row never raises ClearedChanged. A parent has to total the initial cleared
        // rows itself rather than wait for events. Reconciled rows also start cleared even when
        // the DTO's IsCleared is false.
        TransferPairId = dto.TransferPairId;
        // Safe fallback: treat already-reconciled/cleared transactions as cleared
        _isCleared = dto.IsCleared || dto.IsReconciled;
        
        // Determine initial reconciliation status based on transaction status
        DetermineInitialStatus();
    }
    
    /// <summary>
    /// Factory method for creating from DTO (for complex creation logic)
    /// </summary>
    public static ReconciliationTransactionViewModel FromDto(ReconciliationTransactionDto dto)
    {
        return new ReconciliationTransactionViewModel(dto);
    }
    
    /// <summary>
    /// Order matters here. The check test has to run before the general "Pending" test, or
    /// outstanding checks would be shown as Check instead of Missing.
    /// </summary>
    private void DetermineInitialStatus()
    {
        // Determine initial status based on transaction properties
        if (IsCheck && TransactionStatus == "Pending")
        {
            // A check still pending at statement time is treated as not yet on the statement.
            Status = ReconciliationStatus.Missing; // Outstanding check
            return;
        }

        // The comparison is exact and case-sensitive. Any status other than "Pending", including
        // empty, falls through to Matched.
        if (TransactionStatus == "Pending")
        {
            Status = ReconciliationStatus.Check;
            return;
        }

        // Every non-pending transaction starts as Matched. A later match step can override this
        // through the Status property.
        Status = ReconciliationStatus.Matched; // Default to matched for cleared transactions
    }
    
    [ObservableProperty]
    private bool _isCleared;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(StatusIcon))]
    private ReconciliationStatus _status;

    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private int _matchConfidence;

    /// <summary>
    /// Reacts to IsCleared change by firing ClearedChanged event.
    /// Partial method invoked by the source-generated IsCleared setter.
    /// </summary>
    partial void OnIsClearedChanged(bool value)
    {
        // The toolkit's generated setter skips equal values, so this fires only on a real change,
        // whether from the setter or ToggleCleared.
        ClearedChanged?.Invoke(this);
    }

    /// <summary>
    /// Notifies the display properties that depend on MatchConfidence.
    /// </summary>
    partial void OnMatchConfidenceChanged(int value)
    {
        // FormattedConfidence and HasMatchConfidence are computed and have no change notification
        // of their own. Without these calls, bindings would keep showing the old percentage.
        OnPropertyChanged(nameof(FormattedConfidence));
        OnPropertyChanged(nameof(HasMatchConfidence));
    }

    /// <summary>
    /// This generates ToggleClearedCommand. It goes through the IsCleared setter, so every toggle
    /// also raises ClearedChanged.
    /// </summary>
    [RelayCommand]
    private void ToggleCleared()
    {
        IsCleared = !IsCleared;
    }

    /// <summary>
    /// Returns the StatusText for each ReconciliationStatus.
    /// </summary>
    public string StatusText => Status switch
    {
        ReconciliationStatus.Matched => "Matched",
        ReconciliationStatus.Check => "Check",
        ReconciliationStatus.Missing => "Missing",
        ReconciliationStatus.Duplicate => "Duplicate",
        ReconciliationStatus.Error => "Error",
        _ => string.Empty
    };

    /// <summary>
    /// Returns the StatusIcon for each ReconciliationStatus.
    /// </summary>
    public string StatusIcon => Status switch
    {
        ReconciliationStatus.Matched => "Checkmark",
        ReconciliationStatus.Check => "QuestionCircle",
        ReconciliationStatus.Missing => "Warning",
        ReconciliationStatus.Duplicate => "Warning",
        ReconciliationStatus.Error => "Dismiss",
        _ => "Circle"
    };
}

#endregion
