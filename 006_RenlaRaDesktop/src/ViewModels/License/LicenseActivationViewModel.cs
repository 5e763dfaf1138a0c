/*
 * Drives the license activation dialog. The view binds to the key, the status text and the flags,
 * and four commands act on them: one activates a key through the injected license service, two set
 * the Trial or Free tier locally, and one opens the pricing page in the default browser. The host
 * supplies CloseAction, which the activation, trial and free paths invoke to dismiss the dialog.
 */
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Infrastructure.Licensing.Models;
using RenlaRa.Infrastructure.Licensing.Services;

namespace RenlaRa.Desktop.ViewModels.License;

/// <summary>
/// ViewModel for the License Activation dialog.
/// </summary>
public partial class LicenseActivationViewModel(
    ILicenseService licenseService) : ViewModelBase
{
    [ObservableProperty] private string _licenseKey = string.Empty;
    [ObservableProperty] private string _statusMessage = string.Empty;
    [ObservableProperty] private bool _isActivating;
    [ObservableProperty] private bool _isActivated;
    [ObservableProperty] private LicenseTier _activatedTier = LicenseTier.Free;
    [ObservableProperty] private bool _isStatusError;

    /// <summary>
    /// Closes the parent dialog.
    /// </summary>
    public Action? CloseAction { get; set; }

    [RelayCommand]
    private async Task ActivateAsync()
    {
        // A blank or whitespace-only key stops here before the service is called, and IsActivating
        // is never set on this path.
        if (string.IsNullOrWhiteSpace(LicenseKey))
        {
            StatusMessage = "Please enter a license key.";
            IsStatusError = true;
            return;
        }

        // The previous message is cleared before the await. IsActivating stays true through the
        // whole call, including the 1500 ms success pause, until finally resets it.
        IsActivating = true;
        StatusMessage = string.Empty;
        IsStatusError = false;

        try
        {
            // Trim drops spaces pasted around the key. A failed result goes to the else branch,
            // while a thrown exception goes to catch.
            var result = await licenseService.ActivateAsync(LicenseKey.Trim());

            // A success flag without LicenseInfo is treated as a failure.
            if (result.Success && result.LicenseInfo != null)
            {
                IsActivated = true;
                ActivatedTier = result.LicenseInfo.Tier;
                StatusMessage = $"Activated: {ActivatedTier} license";
                IsStatusError = false;

                // Auto-close after brief pause to show success
                await Task.Delay(1500);
                // If no host set CloseAction, the dialog stays open showing the success message.
                CloseAction?.Invoke();
            }
            else
            {
                // The service's own message is shown when present, otherwise a generic hint.
                StatusMessage = result.Message ?? "Activation failed. Please check your license key.";
                IsStatusError = true;
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Activation error: {ex.Message}";
            IsStatusError = true;
        }
        finally
        {
            IsActivating = false;
        }
    }

    [RelayCommand]
    private void StartTrial()
    {
        // Sets the Trial tier and closes at once, without calling the license service.
        IsActivated = true;
        ActivatedTier = LicenseTier.Trial;
        StatusMessage = "14-day trial started. Full access to all features.";
        IsStatusError = false;
        CloseAction?.Invoke();
    }

    [RelayCommand]
    private void ContinueFree()
    {
        IsActivated = true;
        ActivatedTier = LicenseTier.Free;
        CloseAction?.Invoke();
    }

    [RelayCommand]
    private void PurchaseLicense()
    {
        try
        {
            // UseShellExecute must be true so the OS opens the URL with its default handler rather
            // than trying to run it as an executable.
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://vendor.example/pricing",
                UseShellExecute = true
            });
        }
        catch
        {
            // Any failure to launch falls back to showing the address as an error.
            StatusMessage = "Could not open browser. Visit https://vendor.example/pricing";
            IsStatusError = true;
        }
    }
}
