/*
 * Avalonia user control whose constructor just loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Bills;

public partial class BillHistoryView : UserControl
{
    public BillHistoryView()
    {
        // Builds the child controls declared in the paired markup file.
        InitializeComponent();
    }
}
