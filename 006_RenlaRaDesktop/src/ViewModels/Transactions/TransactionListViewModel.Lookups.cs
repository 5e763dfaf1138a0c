namespace RenlaRa.Desktop.ViewModels.Transactions;

public partial class TransactionListViewModel
{
    /// <summary>
    /// The type of a loaded account, as the account filter list holds it; null when the account is
    /// not in that list.
    /// </summary>
    private string? GetAccountType(Guid accountId) =>
        AccountFilters.FirstOrDefault(a => a.Id == accountId)?.AccountType;
}
