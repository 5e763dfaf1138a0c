/*
 * Represents one line of a reconciliation grid that pairs an optional statement transaction with
 * an optional register transaction. Which sides are present decides the match flags, the row type,
 * the date and the action text. Checkbox changes are passed on through callback properties so an
 * owner can react, and the row also holds drag-over state for the view.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Reconciliation;

public partial class ReconciliationRowViewModel : ObservableObject
{
    [ObservableProperty]
    private StatementTransactionViewModel? _statementTransaction;

    [ObservableProperty]
    private RegisterTransactionViewModel? _registerTransaction;

    [ObservableProperty]
    private int _confidencePercent;

    /// <summary>
    /// When at least one side is set, exactly one of these three flags is true, and with both sides
    /// null all three are false.
    /// </summary>
    public bool IsMatched => StatementTransaction != null && RegisterTransaction != null;
    public bool IsStatementMissing => StatementTransaction == null && RegisterTransaction != null;
    public bool IsRegisterMissing => StatementTransaction != null && RegisterTransaction == null;

    public bool IsPendingRegister => IsMatched && (RegisterTransaction?.IsPending ?? false);

    public Guid Id { get; init; } = Guid.NewGuid();

    [ObservableProperty]
    private bool _isDragOver;

    [ObservableProperty]
    private bool _isCheckedForAdd;

    [ObservableProperty]
    private bool _isCheckedForInclude;

    public Action? OnCheckedChanged { get; set; }
    public Action? OnCheckedForIncludeChanged { get; set; }

    /// <summary>
    /// The generated setters call these hooks only when the value actually changes, so assigning
    /// the same value again does not fire the callbacks.
    /// </summary>
    partial void OnIsCheckedForAddChanged(bool value) => OnCheckedChanged?.Invoke();

    partial void OnIsCheckedForIncludeChanged(bool value) => OnCheckedForIncludeChanged?.Invoke();

    public List<string> MatchReasons { get; init; } = new();

    public ReconciliationRowType RowType
    {
        get
        {
            if (IsMatched)
                return ReconciliationRowType.Matched;

            // This check must come before the plain missing-from-statement check, because a
            // register-only row whose transaction is user-cleared is reported as UserSelected
            // instead.
            if (IsStatementMissing && (RegisterTransaction?.IsUserCleared ?? false))
                return ReconciliationRowType.UserSelected;

            if (IsStatementMissing)
                return ReconciliationRowType.MissingFromStatement;

            if (IsRegisterMissing)
                return ReconciliationRowType.MissingFromRegister;

            return ReconciliationRowType.Unknown;
        }
    }

    /// <summary>
    /// The statement date takes precedence, and a row with neither side yields DateOnly.MinValue.
    /// </summary>
    public DateOnly Date => StatementTransaction?.Date ?? RegisterTransaction?.Date ?? DateOnly.MinValue;
    public string ActionText => RowType switch
    {
        ReconciliationRowType.MissingFromStatement => "Delete",
        ReconciliationRowType.MissingFromRegister => "Auto Add",
        _ => string.Empty
    };

    /// <summary>
    /// Only MissingFromStatement and MissingFromRegister rows have an action, matching the two
    /// non-empty ActionText cases.
    /// </summary>
    public bool HasAction => RowType != ReconciliationRowType.Matched && RowType != ReconciliationRowType.UserSelected && RowType != ReconciliationRowType.Unknown;
}
