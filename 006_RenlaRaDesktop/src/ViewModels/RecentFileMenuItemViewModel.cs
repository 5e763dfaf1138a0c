using System.Windows.Input;

namespace RenlaRa.Desktop.ViewModels;

/// <summary>
/// View model for a recent file displayed in the Open > dropdown menu.
/// </summary>
public class RecentFileMenuItemViewModel
{
    public string DisplayName { get; init; } = string.Empty;

    public string FilePath { get; init; } = string.Empty;

    public string LastOpenedText { get; init; } = string.Empty;

    /// <summary>
    /// This can be null. Without a command, picking the entry does nothing.
    /// </summary>
    public ICommand? OpenCommand { get; init; }

    public bool IsCurrent { get; init; }
}
