namespace RenlaRa.Desktop.ViewModels.Categories;

/// <summary>
/// What happens to a deleted category's transactions.
/// </summary>
public enum DeleteTransactionOption
{
    MoveToParent,
    MarkUncategorized,
    MoveToCategory
}
