/*
 * Lets the user pick one of three telemetry levels during setup. Three boolean flags act as
 * radio-style choices. When a flag turns true, its change handler sets SelectedLevel and clears
 * the other two flags. Options supplies the label and description shown for each choice, and
 * GetSelectedLevel returns the chosen level.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Setup;

public partial class PrivacySetupStepViewModel : ViewModelBase, IWizardStep
{
    /// <summary>
    /// Each description adds to the one before it, from no usage data, to crash data, to feature
    /// usage.
    /// </summary>
    public List<TelemetryOption> Options { get; } =
    [
        new("Essential Only", "Update checks and license validation only. No data about your usage is sent.", TelemetryLevel.Essential),
        new("Include Crash Reports", "Send anonymized crash data when errors occur. Helps us fix bugs faster.", TelemetryLevel.CrashReports),
        new("Include Usage Analytics", "Send anonymized feature usage data. Helps us prioritize development.", TelemetryLevel.UsageAnalytics)
    ];

    [ObservableProperty]
    private TelemetryLevel _selectedLevel;

    [ObservableProperty]
    private bool _isEssentialSelected = true;

    [ObservableProperty]
    private bool _isCrashReportsSelected;

    [ObservableProperty]
    private bool _isUsageAnalyticsSelected;

    public PrivacySetupStepViewModel(WizardState state)
    {
    }

    /// <summary>
    /// Clearing the other two flags re-enters their handlers with false, which do nothing, so at
    /// most one flag stays true. A flag turning false on its own leaves SelectedLevel at the last
    /// level chosen.
    /// </summary>
    partial void OnIsEssentialSelectedChanged(bool value)
    {
        if (value)
        {
            SelectedLevel = TelemetryLevel.Essential;
            IsCrashReportsSelected = false;
            IsUsageAnalyticsSelected = false;
        }
    }

    partial void OnIsCrashReportsSelectedChanged(bool value)
    {
        if (value)
        {
            SelectedLevel = TelemetryLevel.CrashReports;
            IsEssentialSelected = false;
            IsUsageAnalyticsSelected = false;
        }
    }

    partial void OnIsUsageAnalyticsSelectedChanged(bool value)
    {
        if (value)
        {
            SelectedLevel = TelemetryLevel.UsageAnalytics;
            IsEssentialSelected = false;
            IsCrashReportsSelected = false;
        }
    }

    public Task SaveStateAsync()
    {
        return Task.CompletedTask;
    }

    public TelemetryLevel GetSelectedLevel()
    {
        return SelectedLevel;
    }
}

public record TelemetryOption(
    string Name,
    string Description,
    TelemetryLevel Level
);
