using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Reconciliation;

/// <summary>
/// A transaction row in the local ledger register.
/// Mirrors a subset of the ledger transaction fields needed for reconciliation.
/// Used as the "book" side of the reconciliation match.
/// </summary>
public partial class RegisterTransactionViewModel : ObservableObject
{
    // --- Flat Properties ---

    public Guid Id { get; init; }
    public DateOnly Date { get; init; }
    public string Payee { get; init; } = string.Empty;
    public string Category { get; init; }
    public decimal Amount { get; init; }
    public string? CheckNumber { get; init; }
    /// <summary>
    /// An empty check number counts the same as none.
    /// </summary>
    public bool IsCheck => !string.IsNullOrEmpty(CheckNumber);
    public string? Memo { get; init; }
    public bool IsTransfer { get; init; }

    [ObservableProperty] private bool _isSelected;

    /// <summary>
    /// "Cleared" is also what the factory uses when the source status is null.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPending))]
    private string _status = "Cleared";

    /// <summary>
    /// Only these two exact, case-sensitive strings count as pending, so "pending" or "Cleared" do
    /// not.
    /// </summary>
    public bool IsPending => Status == "Pending" || Status == "Downloaded";

    /// <summary>
    /// A row counts as unmatched only while IsMatched, IsOutstanding and IsUserCleared are all
    /// false.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(IsUnmatched))]
    private bool _isMatched;

    /// <summary>The statement row index this register row matched (null if unmatched).</summary>
    [ObservableProperty] private int? _matchedStatementIndex;

    /// <summary>True when the user checked this book-only item as outstanding.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(IsUnmatched))]
    private bool _isOutstanding;

    /// <summary>
    /// True when this row was manually checked by the user as already clearing at the bank.
    /// Counts toward the cleared balance without a statement match. Unchecking reverts.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(IsUnmatched))]
    private bool _isUserCleared;

    /// <summary>
    /// The payee/description of the statement transaction this row matched.
    /// May stay null when no live statement row is available.
    /// </summary>
    [ObservableProperty] private string? _matchedDescription;

    /// <summary>Match confidence 0-100.</summary>
    [ObservableProperty] private int _matchConfidence;

    // --- Computed Properties ---

    public bool IsUnmatched => !IsMatched && !IsOutstanding && !IsUserCleared;
    /// <summary>
    /// The "/" is replaced by the culture's date separator, and the year is two digits.
    /// </summary>
    public string FormattedDate => Date.ToString("MM/dd/yy");
    public string FormattedAmount => Amount.ToString("C2");
    /// <summary>
    /// Zero counts as positive.
    /// </summary>
    public bool IsPositiveAmount => Amount >= 0;
    /// <summary>
    /// The checks run in a fixed order. Matched wins over Outstanding, which wins over User
    /// Selected, so a row flagged both outstanding and user-cleared shows "Outstanding".
    /// </summary>
    public string StatusText => IsMatched ? "Matched"
                                : IsOutstanding ? "Outstanding"
                                : IsUserCleared ? "User Selected"
                                : "Not on Statement";

    // --- Factory ---

    /// <summary>Creates a RegisterTransactionVm from the richer reconciliation VM for display in the register panel.</summary>
    public static RegisterTransactionViewModel FromReconciliationVm(ReconciliationTransactionViewModel vm) => new()
    {
        Id = vm.Id,
        Date = vm.Date,
        Payee = vm.Payee,
        Category = vm.Category,
        Amount = vm.Amount,
        CheckNumber = vm.CheckNumber,
        Memo = vm.Memo,
        IsTransfer = vm.IsTransfer,
        MatchConfidence = vm.MatchConfidence,
        Status = vm.TransactionStatus ?? "Cleared",
    };
}
