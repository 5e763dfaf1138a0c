/*
 * Tracks the one current setup wizard view model and maps wizard outcomes to navigation targets.
 * ShowSetupWizardAsync creates a wizard from the factory and marks it active.
 * HandleWizardCompleted or CloseWizard clears it, so IsWizardActive is true only between those
 * calls. The two connection methods return fixed settings destinations and do not change the
 * wizard state.
 */
using Microsoft.Extensions.Logging;
using RenlaRa.Desktop.ViewModels.Banking;
using RenlaRa.Desktop.ViewModels.Dashboard;
using RenlaRa.Desktop.ViewModels.Settings;
using RenlaRa.Desktop.ViewModels.Setup;
using System;
using System.Threading.Tasks;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Manages the Setup Wizard lifecycle and navigation decisions.
/// </summary>
public class SetupWizardManager : ISetupWizardManager
{
    /// <summary>
    /// This factory is optional. When it is null, ShowSetupWizardAsync returns null and no wizard
    /// becomes active.
    /// </summary>
    private readonly Func<SetupWizardViewModel>? _setupWizardFactory;
    private readonly ILogger<SetupWizardManager>? _logger;
    /// <summary>
    /// Only ShowSetupWizardAsync sets this field. Calling it again replaces the wizard without
    /// clearing the earlier one first.
    /// </summary>
    private SetupWizardViewModel? _currentWizard;

    public SetupWizardManager(
        Func<SetupWizardViewModel>? setupWizardFactory,
        ILogger<SetupWizardManager>? logger)
    {
        _setupWizardFactory = setupWizardFactory;
        _logger = logger;
    }

    public bool IsWizardActive => _currentWizard != null;

    public async Task<SetupWizardState?> ShowSetupWizardAsync()
    {
        if (_setupWizardFactory == null)
        {
            _logger?.LogWarning("Setup wizard factory not available");
            return null;
        }

        // Small delay to ensure DI is fully initialized
        await Task.Delay(100);

        // The wizard is stored before the state is returned, so IsWizardActive is already true
        // when the caller gets it.
        _currentWizard = _setupWizardFactory();
        _logger?.LogInformation("Setup wizard displayed for new database file");

        return new SetupWizardState
        {
            WizardViewModel = _currentWizard,
            IsVisible = true
        };
    }

    public WizardCompletionResult HandleWizardCompleted(SetupWizardCompletedEventArgs args)
    {
        // This is cleared before the skip check, so the wizard becomes inactive whether it was
        // skipped or finished.
        _currentWizard = null;

        if (args.WasSkipped)
        {
            _logger?.LogInformation("Setup wizard was skipped");
            return new WizardCompletionResult
            {
                ShouldNavigateTo = null,
                StatusMessage = null
            };
        }

        // SyncBank goes to the banking center, and StartTour only sets a message. Any other
        // NextAction value falls through to the dashboard with no message.
        _logger?.LogInformation("Setup wizard completed. NextAction={NextAction}", args.NextAction);

        // Navigate based on wizard's next action
        return args.NextAction switch
        {
            WizardNextAction.SyncBank => new WizardCompletionResult
            {
                ShouldNavigateTo = typeof(BankingCenterViewModel),
                StatusMessage = "Navigate to Settings > Bank Connections to sync your accounts"
            },
            WizardNextAction.StartTour => new WizardCompletionResult
            {
                ShouldNavigateTo = null,
                StatusMessage = "Guided tour coming soon!"
            },
            _ => new WizardCompletionResult
            {
                ShouldNavigateTo = typeof(DashboardViewModel),
                StatusMessage = null
            }
        };
    }

    public NavigationTarget GetSimpleFINNavigationTarget()
    {
        // Parameter joins a settings section and a connection name with a colon, for example
        // "Connections:SimpleFIN". The current wizard stays stored, so it remains active after
        // this navigation.
        return new NavigationTarget
        {
            ViewModelType = typeof(SettingsShellViewModel),
            Parameter = "Connections:SimpleFIN",
            StatusMessage = "Configure your SimpleFIN connection, then return to the wizard"
        };
    }

    public NavigationTarget GetSnapTradeNavigationTarget()
    {
        return new NavigationTarget
        {
            ViewModelType = typeof(SettingsShellViewModel),
            Parameter = "Connections:SnapTrade",
            StatusMessage = "Configure your SnapTrade connection, then return to the wizard"
        };
    }

    public void CloseWizard()
    {
        _currentWizard = null;
        _logger?.LogInformation("Setup wizard closed");
    }
}
