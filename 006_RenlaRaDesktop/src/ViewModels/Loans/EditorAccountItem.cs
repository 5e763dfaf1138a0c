namespace RenlaRa.Desktop.ViewModels.Loans;

/// <summary>
/// An account to pick in the link-existing-payment search.
/// </summary>
public record EditorAccountItem(Guid Id, string Name);
