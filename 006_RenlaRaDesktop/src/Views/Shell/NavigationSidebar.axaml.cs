using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Shell;

public partial class NavigationSidebar : UserControl
{
    public NavigationSidebar() => InitializeComponent();

    /// <summary>
    /// Passing false skips loading the markup, leaving the control without its visual tree.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
            AvaloniaXamlLoader.Load(this);
    }
}
