/*
 * Routes pointer presses to view models: pressing a bill card selects the bill item bound to it,
 * and pressing the overlay closes the history dialog.
 */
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

    private void OnBillCardPressed(object? sender, PointerPressedEventArgs e)
    {
        // Presses on anything other than a Border bound to a bill item are ignored.
        if (sender is Border { DataContext: BillReminderItemViewModel item })
        {
            item.Select();
        }
    }

    private void OnOverlayPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is BillRemindersViewModel viewModel)
        {
            viewModel.CloseHistoryDialogCommand.Execute(null);
        }
    }
}
