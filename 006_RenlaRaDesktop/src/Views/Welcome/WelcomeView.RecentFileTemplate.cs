namespace RenlaRa.Desktop.Views.Welcome;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using RenlaRa.Desktop.Controls;

/// <summary>
/// Welcome screen — the empty-state canvas shown to a fresh user the moment before
/// any file has been opened (or after the last open file has been closed).
/// </summary>
public partial class WelcomeView : UserControl
{
    /// <summary>
    /// Item template for the recent files list: one card per entry, spaced 6px apart.
    /// </summary>
    internal static readonly FuncDataTemplate<object> RecentFileTemplate =
        new((_, _) => new RecentFileCard { Margin = new Thickness(0, 0, 0, 6) });

    /// <summary>
    /// Public parameterless constructor, which lets Avalonia create this view from XAML.
    /// </summary>
    public WelcomeView()
    {
        // The view has no XAML; BuildLayout creates the whole tree, so named elements exist only
        // after this call returns.
        BuildLayout();
    }
}
