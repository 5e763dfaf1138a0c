using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace RenlaRa.Desktop.Views.Shell;

public partial class NavigationSidebar : UserControl
{
    public NavigationSidebar() => InitializeComponent();

    // InitializeComponent is the one Avalonia's name generator writes from the .axaml.
}
