namespace RenlaRa.Desktop.Services;

/// <summary>
/// Controls how the UI filters transactions between Personal, Business, and All data.
/// "Personal" = non-business (IsBusiness = false), "Business" = business only (IsBusiness = true).
/// </summary>
public enum ViewMode
{
    /// <summary>
    /// The explicit numbers matter because IDesktopSettingsService stores ViewMode. Renumbering
    /// would change what saved settings mean.
    /// </summary>
    All = 0,       // Show everything (no filter)
    Personal = 1,  // Show only non-business transactions (IsBusiness = false)
    Business = 2   // Show only business transactions (IsBusiness = true)
}

public interface IViewModeService
{
    /// <summary>
    /// Current active view mode. Changing this raises <see cref="ViewModeChanged"/>.
    /// </summary>
    ViewMode CurrentMode { get; set; }

    /// <summary>
    /// True if any filtering is active (everything except <see cref="ViewMode.All"/>).
    /// </summary>
    bool IsFiltered { get; }

    /// <summary>
    /// Human-readable label for the current mode.
    /// </summary>
    string CurrentModeDisplayName { get; }

    /// <summary>
    /// Glyph representing the current mode for compact display.
    /// </summary>
    string CurrentModeIcon { get; }

    /// <summary>
    /// Plain-language explanation of what is currently shown.
    /// </summary>
    string CurrentModeDescription { get; }

    /// <summary>
    /// Cycles to the next view mode.
    /// </summary>
    void CycleMode();

    /// <summary>
    /// Raised when CurrentMode changes, including through CycleMode.
    /// </summary>
    event EventHandler<ViewModeChangedEventArgs>? ViewModeChanged;
}
