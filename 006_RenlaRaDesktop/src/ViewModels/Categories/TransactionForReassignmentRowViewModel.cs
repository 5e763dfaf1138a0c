using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Categories;

/// <summary>
/// A single row in the list of transactions offered for category reassignment.
/// IsSelected is observable so bound views are notified of per-row toggles.
/// </summary>
public partial class TransactionForReassignmentRowViewModel : ObservableObject
{
    /// <summary>
    /// The toolkit source generator turns this field into a public IsSelected property that raises
    /// change notifications, so bind to IsSelected, not the field.
    /// </summary>
    [ObservableProperty] private bool _isSelected;

    public Guid Id { get; init; }
    public DateOnly Date { get; init; }
    /// <summary>
    /// The null-forgiving default assumes every initializer sets a payee name.
    /// </summary>
    public string PayeeDisplayName { get; init; } = null!;
    public decimal Amount { get; init; }
    public string? CurrentCategoryName { get; init; }
}
