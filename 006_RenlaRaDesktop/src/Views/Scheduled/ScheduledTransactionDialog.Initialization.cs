/*
 * Loads the dialog's XAML markup into the control as soon as it is constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Scheduled;

public partial class ScheduledTransactionDialog : UserControl
{
    public ScheduledTransactionDialog()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
