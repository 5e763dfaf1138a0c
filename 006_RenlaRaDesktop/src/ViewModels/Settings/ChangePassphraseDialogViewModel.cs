/*
 * Drives a dialog that changes the database passphrase. ChangeAsync checks the new entries
 * locally, then asks the instance settings service to verify the current passphrase and store the
 * new one. Each result either closes the dialog or sets an error message. Both commands set
 * DialogResult before invoking CloseAction, so a host that wants the window closed assigns
 * CloseAction first and reads DialogResult afterwards.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Settings;

public partial class ChangePassphraseDialogViewModel(IInstanceSettingsService instanceSettings) : ObservableObject
{
    [ObservableProperty] private string _currentPassphrase = string.Empty;
    [ObservableProperty] private string _newPassphrase = string.Empty;
    [ObservableProperty] private string _confirmPassphrase = string.Empty;
    [ObservableProperty] private bool _revealPassphrase;
    [ObservableProperty] private string? _errorMessage;
    [ObservableProperty] private bool _isBusy;

    public bool DialogResult { get; private set; }
    public Action? CloseAction { get; set; }

    [RelayCommand]
    private async Task ChangeAsync()
    {
        // These local checks return before IsBusy is set or the service is called; an empty
        // current passphrase is not checked here and is left for the service to judge.
        if (string.IsNullOrEmpty(NewPassphrase))
        {
            ErrorMessage = "Enter a new passphrase.";
            return;
        }

        if (NewPassphrase != ConfirmPassphrase)
        {
            ErrorMessage = "New passphrase entries do not match.";
            return;
        }

        IsBusy = true;
        ErrorMessage = null;

        try
        {
            // A result value not matched by the switch below leaves ErrorMessage cleared and the
            // dialog open.
            var result = await instanceSettings.ChangePassphraseAsync(CurrentPassphrase, NewPassphrase);
            switch (result)
            {
                case ChangePassphraseResult.Success:
                    DialogResult = true;
                    CloseAction?.Invoke();
                    break;
                case ChangePassphraseResult.WrongCurrentPassphrase:
                    ErrorMessage = "Current passphrase is incorrect.";
                    break;
                case ChangePassphraseResult.NoPassphraseSet:
                    ErrorMessage = "No passphrase is set for this database yet. Use 'Set passphrase' instead.";
                    break;
            }
        }
        catch (Exception ex)
        {
            // Any exception from the service is shown as its message rather than escaping the
            // command, and the finally block clears IsBusy on this path too.
            ErrorMessage = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        DialogResult = false;
        CloseAction?.Invoke();
    }
}
