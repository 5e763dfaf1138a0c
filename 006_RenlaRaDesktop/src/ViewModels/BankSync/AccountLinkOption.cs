namespace RenlaRa.Desktop.ViewModels.BankSync;

/// <summary>
/// What the setup wizard does with a discovered bank account: create a new account for it or link
/// it to an existing one.
/// </summary>
public enum AccountLinkOption
{
    CreateNew,
    LinkToExisting
}
