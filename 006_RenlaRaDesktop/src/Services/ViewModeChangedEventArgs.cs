namespace RenlaRa.Desktop.Services;

/// <summary>
/// Event args for view mode changes.
/// </summary>
public class ViewModeChangedEventArgs : EventArgs
{
    /// <summary>
    /// Both modes are fixed at construction, so handlers see one consistent change.
    /// </summary>
    public ViewMode OldMode { get; }
    public ViewMode NewMode { get; }

    public ViewModeChangedEventArgs(ViewMode oldMode, ViewMode newMode)
    {
        OldMode = oldMode;
        NewMode = newMode;
    }
}
