using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>One row in a category spending breakdown.</summary>
public partial class CategorySpendingRowViewModel : ViewModelBase
{
    /// <summary>
    /// Name shown for the category; the row's share and colour sit beside it in the breakdown.
    /// </summary>
    [ObservableProperty] private string _categoryName = string.Empty;
    [ObservableProperty] private decimal _amount;
    [ObservableProperty] private decimal _percentage;
    /// <summary>
    /// Neutral fallback colour, kept until a palette colour is assigned.
    /// </summary>
    [ObservableProperty] private string _color = "#64748B";
    [ObservableProperty] private int _transactionCount;
    [ObservableProperty] private bool _isSelected;

    /// <summary>Command invoked when the row is selected. May be null.</summary>
    public IRelayCommand<CategorySpendingRowViewModel>? SelectCommand { get; init; }
}
