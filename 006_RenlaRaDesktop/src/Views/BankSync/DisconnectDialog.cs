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
/// BankSyncViewModel; it holds no state of its own.
/// </summary>
public class DisconnectDialog : UserControl
{
    public DisconnectDialog()
    {
        // Loads the markup; without it the panel renders empty.
        InitializeComponent();
    }

    [global::System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.14.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }
    }
}
