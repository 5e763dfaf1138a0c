using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Application.Reconciliation.Models;

namespace RenlaRa.Desktop.ViewModels.Reconciliation;

/// <summary>
/// A single transaction row from a parsed bank statement.
/// Tracks whether the transaction has been matched to a register entry.
/// </summary>
public partial class StatementTransactionViewModel : ObservableObject
{
    // --- Flat Properties - from parsed statement ---

    public int Index { get; init; }
    public DateOnly Date { get; init; }
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// Changing Amount re-announces FormattedAmount and IsPositiveAmount so bound text and sign
    /// styling refresh; any new getter derived from Amount needs its own NotifyPropertyChangedFor.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FormattedAmount))]
    [NotifyPropertyChangedFor(nameof(IsPositiveAmount))]
    private decimal _amount;

    /// <summary>When set, displays the negation of Amount without modifying the original value.</summary>
    [ObservableProperty]
    private bool _isAmountInverted;

    /// <summary>Statement transaction type from parsers (e.g., DEBIT, CREDIT, CHECK).</summary>
    public string Type { get; init; } = string.Empty;

    /// <summary>Raw text line from the statement exactly as parsed, for debugging.</summary>
    public string RawLine { get; init; } = string.Empty;

    /// <summary>True when the row is an installment.</summary>
    public bool IsInstallment { get; init; }

    // --- Observable Properties - reconciliation state ---

    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// StatusText and IsUnmatched are computed on read, so bindings only learn of a change through
    /// the notices listed here.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(IsUnmatched))]
    private bool _isMatched;

    /// <summary>The ID of the matched local ledger transaction.</summary>
    [ObservableProperty] private Guid? _matchedTransactionId;

    /// <summary>Match confidence 0-100.</summary>
    [ObservableProperty] private int _matchConfidence;

    /// <summary>Why this match was made, shown in tooltip.</summary>
    [ObservableProperty] private string? _matchReason;

    /// <summary>The payee description of the matched ledger transaction, shown in tooltip.</summary>
    [ObservableProperty] private string? _matchedPayee;

    // --- Computed Properties - don't store, always derive from data ---

    public bool IsUnmatched => !IsMatched;
    /// <summary>
    /// The "/" in a custom date pattern is replaced by the culture's date separator, and the year
    /// is two digits, e.g. 2024-03-07 shows as 03/07/24 under en-US.
    /// </summary>
    public string FormattedDate => Date.ToString("MM/dd/yy");
    /// <summary>
    /// "C2" uses the current culture's currency symbol and two decimals, e.g. 12.5 shows as $12.50
    /// under en-US.
    /// </summary>
    public string FormattedAmount => Amount.ToString("C2");
    /// <summary>
    /// Zero counts as positive.
    /// </summary>
    public bool IsPositiveAmount => Amount >= 0;
    /// <summary>
    /// Display text only; code should test IsMatched, not this string.
    /// </summary>
    public string StatusText => IsMatched ? "Matched" : "Unmatched";

    // --- Factory ---

    /// <summary>Creates a view model from the parsed statement record.</summary>
    public static StatementTransactionViewModel FromParsed(ParsedStatementTransaction parsed) => new()
    {
        Index = parsed.Index,
        Date = parsed.Date,
        Description = parsed.Description,
        Amount = parsed.Amount,
        Type = parsed.Type,
        RawLine = parsed.RawLine ?? string.Empty,
        IsInstallment = parsed.IsInstallment,
    };
}
