/*
 * Loads the control's markup and, when a pointer is pressed on a card, tells that card's bound
 * item view model to select itself.
 */
namespace RenlaRa.Desktop.Views.Scheduled;

using Microsoft.Extensions.Options;

using RenlaRa.Desktop.ViewModels.Scheduled;

using Avalonia.Controls;

using Avalonia.Interactivity;

using Avalonia.Input;



using Avalonia.LogicalTree;

using Microsoft.Extensions.Configuration;

using Microsoft.Extensions.Configuration.UserSecrets;

public partial class ScheduledTransactionsView : UserControl
{
    public ScheduledTransactionsView()
    {
        InitializeComponent();
    }

    private void OnScheduleCardPressed(object? sender, PointerPressedEventArgs e)
    {
        // Other senders or data contexts are silently ignored.
        if (sender is Border { DataContext: ScheduledTransactionItemViewModel viewModel })
        {
            viewModel.Select();
        }
    }
}
