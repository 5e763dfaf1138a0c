namespace RenlaRa.Desktop.ViewModels.BankSync;

/// <summary>
/// What to do with a bank link whose account no longer exists: remove the link, or keep the
/// imported history.
/// </summary>
public enum BrokenLinkAction
{
    RemoveLink,
    KeepHistory
}
