/*
 * Backs the license section of the settings screen. On construction it reads status, tier and
 * license info from the license service and copies them into observable properties the view binds
 * to. The deactivate, activate-new-key and check-in commands each clear the previous message, set
 * IsBusy, await the service, and on success call LoadStatusAsync again so the displayed fields
 * follow the service's new state. Two commands open web pages in the default browser. Failures are
 * reported through OperationMessage and IsOperationError instead of being thrown.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using RenlaRa.Infrastructure.Licensing.Models;
using RenlaRa.Infrastructure.Licensing.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace RenlaRa.Desktop.ViewModels.Settings;

/// <summary>
/// ViewModel for the License Management section in Settings.
/// Exposes license status, expiry, check-in, deactivate, and tier management.
/// </summary>
public partial class LicenseSettingsViewModel : ViewModelBase
{
    private readonly ILicenseService _licenseService;

    [ObservableProperty]
    private string _tierName = "Free";

    [ObservableProperty]
    private LicenseStatus _status;

    [ObservableProperty]
    private DateTimeOffset? _expiresAt;

    [ObservableProperty]
    private int? _daysRemaining;

    [ObservableProperty]
    private int _machinesAllowed;

    [ObservableProperty]
    private DateTimeOffset? _lastCheckIn;

    [ObservableProperty]
    private bool _isCheckInOverdue;

    [ObservableProperty]
    private string _maskedLicenseKey = "No license key";

    [ObservableProperty]
    private string _statusDisplayText = "Free Tier";

    [ObservableProperty]
    private bool _hasActiveLicense;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string _operationMessage = string.Empty;

    [ObservableProperty]
    private bool _isOperationError;

    [ObservableProperty]
    private string _newLicenseKey = string.Empty;

    [ObservableProperty]
    private bool _isEnterKeyVisible;

    public LicenseSettingsViewModel(ILicenseService licenseService)
    {
        _licenseService = licenseService;
        // LoadStatusAsync runs entirely synchronously and returns an already completed task, so
        // the properties are filled before the constructor returns; the task is simply discarded.
        _ = LoadStatusAsync();
    }

    /// <summary>
    /// Assignments run in order, so if a later service call or step throws, properties set before
    /// it keep their new values and the error goes to SetError.
    /// </summary>
    private Task LoadStatusAsync()
    {
        try
        {
            var details = _licenseService.GetStatusDetails();
            var tier = _licenseService.GetCurrentTier();
            var info = _licenseService.GetCurrentLicenseInfo();
            TierName = tier.ToString();
            Status = details.Status;
            ExpiresAt = details.ExpiresAt;
            DaysRemaining = details.DaysRemaining;
            LastCheckIn = details.LastCheckIn;
            IsCheckInOverdue = details.IsCheckInOverdue;

            // With no license info the machine count shows 0.
            MachinesAllowed = info?.MaxMachines ?? 0;

            // Depends only on tier, not on Status, so any non-Free tier sets this true whatever
            // status the service reports.
            HasActiveLicense = tier != LicenseTier.Free;

            // Mask the license key for display (show last 4 chars only)
            if (info != null && info.Id.Length >= 4)
            {
                // Keeps only the last four characters of Id after a fixed prefix; Ids shorter than
                // four characters get the placeholder text instead, because the range [^4..] would
                // throw for them.
                MaskedLicenseKey = $"OL-XXXXX-...{info.Id[^4..]}";
            }
            else
            {
                MaskedLicenseKey = "No license key";
            }

            // For example, Trial with DaysRemaining 5 gives "Trial (5 days left)", and a null
            // count shows 0; unlisted enum values show "Unknown".
            StatusDisplayText = details.Status switch
            {
                LicenseStatus.Active => $"{tier} (Active)",
                LicenseStatus.Trial => $"Trial ({details.DaysRemaining ?? 0} days left)",
                LicenseStatus.GracePeriod => $"{tier} (Grace Period)",
                LicenseStatus.Expired => "Expired - Renew to restore features",
                LicenseStatus.Revoked => "Revoked",
                LicenseStatus.Free => "Free Tier",
                _ => "Unknown",
            };
        }
        catch (Exception ex)
        {
            SetError($"Failed to load license status: {ex.Message}");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The toolkit generates DeactivateCommand from this method, dropping the Async suffix.
    /// </summary>
    [RelayCommand]
    private async Task DeactivateAsync()
    {
        // The old message is cleared before the await so a stale result is not shown while the
        // call is running.
        IsBusy = true;
        OperationMessage = string.Empty;
        IsOperationError = false;

        try
        {
            var success = await _licenseService.DeactivateAsync();
            if (success)
            {
                OperationMessage = "License deactivated. Reverted to Free tier.";
                IsOperationError = false;
                // Status is reloaded only on success, so a failed deactivation leaves the
                // displayed license unchanged.
                await LoadStatusAsync();
            }
            else
            {
                OperationMessage = "Deactivation failed. You may need to be online.";
                IsOperationError = true;
            }
        }
        catch (Exception ex)
        {
            OperationMessage = $"Deactivation error: {ex.Message}";
            IsOperationError = true;
        }
        finally
        {
            // Runs even when the service throws, so the view is never left busy.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void ShowEnterKey()
    {
        // Resets the input and any earlier message each time the entry is shown.
        IsEnterKeyVisible = true;
        NewLicenseKey = string.Empty;
        OperationMessage = string.Empty;
    }

    [RelayCommand]
    private async Task ActivateNewKeyAsync()
    {
        // Empty or whitespace-only input is rejected before IsBusy is set, so no service call is
        // made.
        if (string.IsNullOrWhiteSpace(NewLicenseKey))
        {
            OperationMessage = "Please enter a license key.";
            IsOperationError = true;
            return;
        }

        IsBusy = true;
        OperationMessage = string.Empty;
        IsOperationError = false;

        try
        {
            // The key is trimmed, so leading or trailing spaces are not sent.
            var result = await _licenseService.ActivateAsync(NewLicenseKey.Trim());
            if (result.Success)
            {
                // If LicenseInfo is null the tier is empty and the text ends after the colon.
                OperationMessage = $"License activated: {result.LicenseInfo?.Tier}";
                IsOperationError = false;
                // The entry is hidden and cleared only on success; on failure the typed key stays
                // for correction.
                IsEnterKeyVisible = false;
                NewLicenseKey = string.Empty;
                await LoadStatusAsync();
            }
            else
            {
                // Falls back to generic text when the result carries no message.
                OperationMessage = result.Message ?? "Activation failed.";
                IsOperationError = true;
            }
        }
        catch (Exception ex)
        {
            OperationMessage = $"Activation error: {ex.Message}";
            IsOperationError = true;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void ManageMachinesOnline()
    {
        try
        {
            // UseShellExecute set to true makes the OS open the address with its default handler
            // instead of treating it as an executable.
            Process.Start(new ProcessStartInfo("https://licensing.example/account/machines")
            {
                UseShellExecute = true
            });
        }
        catch
        {
            // Any failure to launch is caught here and shown as a message.
            OperationMessage = "Could not open browser.";
            IsOperationError = true;
        }
    }

    [RelayCommand]
    private async Task CheckInNowAsync()
    {
        IsBusy = true;
        OperationMessage = string.Empty;
        IsOperationError = false;

        try
        {
            // Same busy, message and reload-on-success pattern as deactivation.
            var success = await _licenseService.CheckInAsync();
            if (success)
            {
                OperationMessage = "Check-in successful.";
                IsOperationError = false;
                await LoadStatusAsync();
            }
            else
            {
                OperationMessage = "Check-in failed. Please ensure you are online.";
                IsOperationError = true;
            }
        }
        catch (Exception ex)
        {
            OperationMessage = $"Check-in error: {ex.Message}";
            IsOperationError = true;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void RenewLicense()
    {
        try
        {
            // Same launch and error handling as ManageMachinesOnline, for a different page.
            Process.Start(new ProcessStartInfo("https://licensing.example/pricing")
            {
                UseShellExecute = true
            });
        }
        catch
        {
            OperationMessage = "Could not open browser.";
            IsOperationError = true;
        }
    }
}
