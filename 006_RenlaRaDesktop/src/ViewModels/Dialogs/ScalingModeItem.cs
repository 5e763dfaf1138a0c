/*
 * Pairs a print scaling mode with its display name, taken once when the item is constructed.
 */
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Dialogs;

public class ScalingModeItem
{
    public PrintScalingMode Mode { get; }
    public string DisplayName { get; }

    public ScalingModeItem(PrintScalingMode mode)
    {
        Mode = mode;
        DisplayName = mode.GetDisplayName();
    }
}
