/*
 * Code-behind that turns a double-tap on a row, or a second press on the grid, into the view
 * model's edit command for that row.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using RenlaRa.Desktop.ViewModels.Bills;

namespace RenlaRa.Desktop.Views.Bills;

public partial class BillRemindersView : UserControl
{
    public BillRemindersView()
    {
        InitializeComponent();
    }

    private void OnRowDoubleTapped(object? sender, TappedEventArgs e)
    {
        // Availability is checked with a null parameter, so it cannot depend on which row is
        // targeted.
        if (DataContext is BillRemindersViewModel vm && vm.EditCommand.CanExecute(null))
        {
            // The row comes from the tapped grid's own data context, not from the selection.
            if (sender is Grid grid && grid.DataContext is BillReminderRowViewModel row)
                vm.EditCommand.Execute(row);
        }
    }

    private void OnGridPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (e.ClickCount == 2 && DataContext is BillRemindersViewModel vm && vm.EditCommand.CanExecute(null))
        {
            // This path edits whatever row is currently selected.
            var item = DataGrid.SelectedItem;
            if (item is BillReminderRowViewModel row)
                vm.EditCommand.Execute(row);
        }
    }
}
