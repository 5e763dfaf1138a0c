/*
 * Avalonia user control whose constructor builds its interface from paired markup.
 */
using Avalonia.Controls;

namespace RenlaRa.Desktop.Views.Investments;

public partial class HoldingsView : UserControl
{
    public HoldingsView()
    {
        // Named child controls exist only after this call.
        InitializeComponent();
    }
}
