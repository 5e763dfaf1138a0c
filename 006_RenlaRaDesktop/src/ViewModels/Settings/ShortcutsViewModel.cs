namespace RenlaRa.Desktop.ViewModels.Settings;

/// <summary>
/// The Keyboard Shortcuts page: the keys the main window and the shell handle, for reference.
/// </summary>
public class ShortcutsViewModel : ViewModelBase
{
    /// <summary>
    /// One row per key the main window (MainWindow.OnKeyDown) and the shell (AppShell key
    /// bindings) act on.
    /// </summary>
    public IReadOnlyList<ShortcutItem> Shortcuts { get; } =
    [
        new("Open the first to fifth sidebar item", "Ctrl+1 … Ctrl+5"),
        new("Open Settings", "Ctrl+,"),
        new("Show or hide the sidebar", "Ctrl+B"),
        new("Switch between light and dark theme", "Ctrl+Shift+D"),
        new("Zoom in", "Ctrl++"),
        new("Zoom out", "Ctrl+-"),
        new("Reset zoom", "Ctrl+0"),
        new("Show or hide the user guide", "F1"),
        new("Refresh the current screen", "F5"),
        new("Go back", "Alt+Left"),
        new("Go forward", "Alt+Right"),
    ];
}
