namespace RenlaRa.Desktop.ViewModels.Reconciliation;

/// <summary>
/// Kind of issue a reconciliation suggestion points out.
/// </summary>
public enum ReconciliationSuggestionType
{
    OutstandingCheck,
    PossibleDuplicate,
    MissingTransaction,
    AmountMismatch,
    DateMismatch,
    PendingTransaction,
    BankFeeDetected,
    SmartMatch,
    Tip
}
