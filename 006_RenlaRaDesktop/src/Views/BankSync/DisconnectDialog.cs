using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Layout;
using AvaloniaThickness = Avalonia.Thickness;

namespace RenlaRa.Desktop.Views.BankSync;

/// <summary>
/// Code-behind for a panel whose visibility, bank name, commands and busy state all bind to
/// DisconnectDialogViewModel; it holds no state of its own.
/// </summary>
public partial class DisconnectDialog : UserControl
{
    public DisconnectDialog()
    {
        // Loads the markup; without it the panel renders empty.
        InitializeComponent();
    }

    // InitializeComponent: made by the Avalonia name generator from DisconnectDialog.axaml
}
