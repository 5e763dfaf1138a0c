using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Reports;

namespace RenlaRa.Desktop.Reports.Views;

public partial class Reports1099SummaryView : UserControl
{
    public Reports1099SummaryView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Handles double-click on the 1099 vendors DataGrid to edit the selected vendor.
    /// </summary>
    private void OnVendorDoubleTapped(object? sender, TappedEventArgs e)
    {
        // Only the grid's current selection is used, not the tapped element, so a double-tap on an
        // empty area still opens whichever vendor is selected.
        if (DataContext is Report1099SummaryViewModel vm
            && DataGrid1099.SelectedItem is Application.Vendors.DTOs.Vendor1099ReportItemDto item)
        {
            vm.EditVendorCommand.Execute(item);
        }
    }
}
