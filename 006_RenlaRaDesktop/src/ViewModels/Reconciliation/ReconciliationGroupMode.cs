namespace RenlaRa.Desktop.ViewModels.Reconciliation;

/// <summary>
/// How the reconciliation center groups its account list: not at all, by account type or by bank.
/// </summary>
public enum ReconciliationGroupMode
{
    None,
    ByAccountType,
    ByBank
}
