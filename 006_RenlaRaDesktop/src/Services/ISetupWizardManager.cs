using RenlaRa.Desktop.Models;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Manages the setup wizard lifecycle.
/// Abstraction for testability and DI.
/// </summary>
public interface ISetupWizardManager
{
    /// <summary>
    /// Whether the wizard is currently active.
    /// </summary>
    bool IsWizardActive { get; }

    /// <summary>
    /// Shows the setup wizard and blocks until user completes or cancels.
    /// </summary>
    /// <returns>State indicating success or skip</returns>
    Task<SetupWizardState> ShowSetupWizardAsync();

    /// <summary>
    /// Handles wizard completion event from setup wizard.
    /// </summary>
    /// <param name="args">Event arguments from wizard</param>
    /// <returns>Navigation target determined by wizard steps</returns>
    WizardCompletionResult HandleWizardCompleted(RenlaRa.Desktop.ViewModels.Setup.SetupWizardCompletedEventArgs args);

    /// <summary>
    /// Gets SimpleFIN navigation target.
    /// </summary>
    NavigationTarget GetSimpleFINNavigationTarget();

    /// <summary>
    /// Gets SnapTrade navigation target.
    /// </summary>
    NavigationTarget GetSnapTradeNavigationTarget();

    /// <summary>
    /// Closes the wizard dialog if open.
    /// </summary>
    void CloseWizard();
}
