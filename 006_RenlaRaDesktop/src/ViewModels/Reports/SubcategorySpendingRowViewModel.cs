/*
 * Observable row with a subcategory's name and amount, each a generated change-notifying property.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenlaRa.Desktop.ViewModels.Reports;

public partial class SubcategorySpendingRowViewModel : ViewModelBase
{
    [ObservableProperty] private string _subcategoryName = string.Empty;
    [ObservableProperty] private decimal _amount;
}
