namespace RenlaRa.Desktop.Services;

/// <summary>
/// Service that persists the active ViewMode (All / Personal / Business) and
/// broadcasts changes to any subscriber. Backed by
/// <see cref="IDesktopSettingsService"/> so the choice survives across app
/// launches — without that, switching modes in Settings would reset to All on
/// every restart and undo the user's intent.
/// </summary>
public class ViewModeService : IViewModeService
{
    private readonly IDesktopSettingsService _settingsService;

    /// <summary>
    /// Creates a new instance of the ViewModeService class.
    /// </summary>
    public ViewModeService(IDesktopSettingsService settingsService)
    {
        _settingsService = settingsService;
    }

    /// <summary>
    /// Gets or sets the current view mode.
    /// </summary>
    public ViewMode CurrentMode
    {
        // No local copy is kept; the settings service is the single source of the mode.
        get => _settingsService.ViewMode;
        set
        {
            // Setting the same mode is a no-op, so subscribers only hear real changes.
            if (_settingsService.ViewMode == value) return;
            // Old value is read before writing so the event carries both sides.
            var oldMode = _settingsService.ViewMode;
            _settingsService.ViewMode = value;
            ViewModeChanged?.Invoke(this, new ViewModeChangedEventArgs(oldMode, value));
        }
    }

    /// <summary>
    /// Gets whether the current mode is filtered (not All).
    /// </summary>
    public bool IsFiltered => CurrentMode != ViewMode.All;

    /// <summary>
    /// Gets the display name for the current mode.
    /// </summary>
    public string CurrentModeDisplayName => CurrentMode switch
    {
        ViewMode.All => "All",
        ViewMode.Personal => "Personal",
        ViewMode.Business => "Business",
        _ => "All"
    };

    /// <summary>
    /// Gets the icon/indicator for the current mode.
    /// </summary>
    public string CurrentModeIcon => CurrentMode switch
    {
        ViewMode.All => "",
        ViewMode.Personal => "👤",
        ViewMode.Business => "💼",
        _ => ""
    };

    /// <summary>
    /// Gets the description for the current mode.
    /// </summary>
    public string CurrentModeDescription => CurrentMode switch
    {
        ViewMode.All => "Showing all transactions and accounts",
        ViewMode.Personal => "Showing only personal transactions and accounts",
        ViewMode.Business => "Showing only business transactions and accounts",
        _ => "Showing all transactions and accounts"
    };

    /// <summary>
    /// Cycles to the next view mode: All → Personal → Business → All.
    /// </summary>
    public void CycleMode()
    {
        // Unknown enum values go back to All, the same fallback the display properties use.
        CurrentMode = CurrentMode switch
        {
            ViewMode.All => ViewMode.Personal,
            ViewMode.Personal => ViewMode.Business,
            ViewMode.Business => ViewMode.All,
            _ => ViewMode.All
        };
    }

    /// <summary>
    /// Event raised when the view mode changes.
    /// </summary>
    public event EventHandler<ViewModeChangedEventArgs>? ViewModeChanged;
}
