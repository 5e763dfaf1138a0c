/*
 * Avalonia user control whose constructor only loads its paired XAML layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.BankSync.Components;

public partial class DuplicateReviewDialog : UserControl
{
    public DuplicateReviewDialog()
    {
        // Named child controls from the XAML exist only after this call.
        InitializeComponent();
    }
}
