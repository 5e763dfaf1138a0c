/*
 * Wraps a PageOrientation with its display name, read once at construction, so dialog lists can
 * show it.
 */
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Dialogs;

public class PageOrientationItem
{
    public PageOrientation Orientation { get; }
    public string DisplayName { get; }

    public PageOrientationItem(PageOrientation orientation)
    {
        Orientation = orientation;
        DisplayName = orientation.GetDisplayName();
    }
}
