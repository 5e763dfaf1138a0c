namespace RenlaRa.Desktop.ViewModels.Reconciliation;

/// <summary>
/// Kind of a side-by-side reconciliation row: matched, cleared by the user, or present on only one
/// side.
/// </summary>
public enum ReconciliationRowType
{
    Unknown,
    Matched,
    UserSelected,
    MissingFromStatement,
    MissingFromRegister
}
