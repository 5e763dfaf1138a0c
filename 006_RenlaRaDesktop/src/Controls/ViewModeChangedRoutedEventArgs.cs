using Avalonia.Interactivity;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.Controls;

/// <summary>
/// Routed event args carrying the previous and the new view mode of a card.
/// </summary>
public class ViewModeChangedRoutedEventArgs : RoutedEventArgs
{
    /// <summary>
    /// Both modes are fixed at construction, so handlers further along the route see the same pair.
    /// </summary>
    public ViewMode OldMode { get; }
    public ViewMode NewMode { get; }
    public ViewModeChangedRoutedEventArgs(RoutedEvent routedEvent, ViewMode oldMode, ViewMode newMode)
        : base(routedEvent) { OldMode = oldMode; NewMode = newMode; }
}
