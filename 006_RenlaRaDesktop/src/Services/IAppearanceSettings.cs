namespace RenlaRa.Desktop.Services;

/// <summary>
/// Segment of <see cref="IDesktopSettingsService"/> exposing
/// only appearance-related settings.  Consumers that just need theme/scale
/// access should depend on this interface rather than the full settings service.
/// </summary>
public interface IAppearanceSettings
{
    /// <summary>Application colour theme.</summary>
    AppTheme Theme { get; set; }
    /// <summary>UI scale percentage.</summary>
    int InterfaceScale { get; set; }
    /// <summary>Row spacing and padding density.</summary>
    UIDensity Density { get; set; }
    /// <summary>Whether the navigation sidebar starts in its collapsed (icon-only) state.</summary>
    bool StartWithSidebarCollapsed { get; set; }
    /// <summary>Whether account balances are shown in the sidebar.</summary>
    bool ShowAccountBalancesInSidebar { get; set; }

    /// <summary>Whether the user has explicitly chosen a theme.</summary>
    bool HasChosenTheme { get; set; }
}
