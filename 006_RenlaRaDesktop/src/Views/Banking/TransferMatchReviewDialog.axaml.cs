/*
 * Code-behind for an Avalonia user control; InitializeComponent loads its layout from the paired
 * XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Banking;

public partial class TransferMatchReviewDialog : UserControl
{
    public TransferMatchReviewDialog()
    {
        InitializeComponent();
    }
}
