/*
 * View models for a nested category breakdown: each category group owns subcategory rows, and each
 * of those owns transaction rows. CommunityToolkit generates change-notifying properties from the
 * marked fields.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Reports;

public class CategoryGroupingOption
{
    public string DisplayName { get; init; } = string.Empty;
    public CategoryGroupingMode Mode { get; init; }
}

public partial class CategoryDetailGroupViewModel : ViewModelBase
{
    [ObservableProperty] private string _categoryName = string.Empty;
    [ObservableProperty] private decimal _amount;
    [ObservableProperty] private decimal _percentage;
    /// <summary>
    /// Hex color string the group keeps until a caller assigns another.
    /// </summary>
    [ObservableProperty] private string _color = "#64748B";
    [ObservableProperty] private int _transactionCount;
    /// <summary>
    /// Category groups start expanded, while subcategory rows start collapsed.
    /// </summary>
    [ObservableProperty] private bool _isExpanded = true;

    /// <summary>
    /// Get-only, so callers fill this one collection rather than replacing it, which keeps existing
    /// bindings attached.
    /// </summary>
    public ObservableCollection<SubcategoryDetailRowViewModel> Subcategories { get; } = new();
}

public partial class SubcategoryDetailRowViewModel : ViewModelBase
{
    [ObservableProperty] private string _subcategoryName = string.Empty;
    [ObservableProperty] private decimal _amount;
    [ObservableProperty] private decimal _percentage;
    [ObservableProperty] private int _transactionCount;
    [ObservableProperty] private bool _isExpanded;

    public ObservableCollection<TransactionRowViewModel> Transactions { get; } = new();
}
