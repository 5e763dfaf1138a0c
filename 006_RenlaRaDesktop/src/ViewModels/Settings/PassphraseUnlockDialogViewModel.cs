using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Settings;

/// <summary>
/// Drives the passphrase prompt that gates access to a database's
/// shared settings. In first-time-setup mode it asks the user to set
/// the passphrase instead of entering an existing one.
/// </summary>
public partial class PassphraseUnlockDialogViewModel : ObservableObject
{
    private readonly IInstanceSettingsService _instanceSettings;

    public PassphraseUnlockDialogViewModel(IInstanceSettingsService instanceSettings)
    {
        _instanceSettings = instanceSettings;
    }

    /// <summary>True when the user is setting a new passphrase.</summary>
    public bool IsFirstTimeSetup { get; set; }

    /// <summary>
    /// These texts are computed from IsFirstTimeSetup without change notification, so the flag
    /// should be set before the view binds.
    /// </summary>
    public string HeaderText => IsFirstTimeSetup ? "Set a settings passphrase" : "Unlock settings";

    public string Description => IsFirstTimeSetup
        ? "Create a passphrase to protect this database's shared settings. You'll enter it once on each machine."
        : "Enter the settings passphrase for this database.";

    public string PrimaryButtonText => IsFirstTimeSetup ? "Set" : "Unlock";

    [ObservableProperty]
    private string _passphrase = string.Empty;

    [ObservableProperty]
    private bool _revealPassphrase;

    /// <summary>Defaults to true.</summary>
    [ObservableProperty]
    private bool _rememberOnThisMachine = true;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _isBusy;

    public bool DialogResult { get; private set; }

    /// <summary>Set by the view to the callback that closes the dialog window.</summary>
    public Action? CloseAction { get; set; }

    [RelayCommand]
    private async Task UnlockAsync()
    {
        // A whitespace-only passphrase is rejected before the service is called.
        if (string.IsNullOrWhiteSpace(Passphrase))
        {
            ErrorMessage = "Enter a passphrase.";
            return;
        }

        IsBusy = true;
        // The previous error is cleared so that a stale message does not remain during a retry.
        ErrorMessage = null;

        try
        {
            // A false result means a wrong passphrase, while an exception carries a message of its
            // own, which is shown as is.
            var success = await _instanceSettings.UnlockAsync(Passphrase, RememberOnThisMachine);
            if (success)
            {
                DialogResult = true;
                // The result is set before closing so the caller can read it once the window has
                // closed.
                CloseAction?.Invoke();
            }
            else
            {
                ErrorMessage = "Incorrect passphrase.";
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = ex.Message;
        }
        finally
        {
            // This is reset in finally, so the busy state ends on success, on failure and when an
            // exception is thrown.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // The result is set to false explicitly, in case an earlier unlock already set it to true.
        DialogResult = false;
        CloseAction?.Invoke();
    }
}
