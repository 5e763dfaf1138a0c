/*
 * Loads license state from an ILicenseService and exposes it as bindable properties for a settings
 * view. The toolkit generators turn each attributed field into a property that raises change
 * notifications, and turn RefreshStatusAsync into a RefreshStatusCommand. Nothing is loaded until
 * that method runs, so until then the field defaults, such as the "Free" tier, are shown. Each
 * refresh copies the service's details and derives a key display, a status label and two flags
 * that drive warning and error styling.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenlaRa.Infrastructure.Licensing.Models;
using RenlaRa.Infrastructure.Licensing.Services;

namespace RenlaRa.Desktop.ViewModels.License;

/// <summary>
/// ViewModel for license status display in Settings.
/// Shows tier, license key (masked), status, expiry, and validation info.
/// </summary>
public partial class LicenseStatusViewModel : ViewModelBase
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
    private DateTimeOffset? _lastCheckIn;

    [ObservableProperty]
    private bool _isCheckInOverdue;

    [ObservableProperty]
    private string _maskedLicenseKey = string.Empty;

    [ObservableProperty]
    private string _statusDisplayText = "Free";

    [ObservableProperty]
    private bool _isWarningState;

    [ObservableProperty]
    private bool _isErrorState;

    public LicenseStatusViewModel(ILicenseService licenseService)
    {
        _licenseService = licenseService;
    }

    [RelayCommand]
    public async Task RefreshStatusAsync()
    {
        try
        {
            var details = _licenseService.GetStatusDetails();
            // The tier comes from a separate call, so labels combine this tier with status values
            // from details.
            var currentTier = _licenseService.GetCurrentTier();

            // The tier text is the enum member's name.
            TierName = currentTier.ToString();
            Status = details.Status;
            ExpiresAt = details.ExpiresAt;
            DaysRemaining = details.DaysRemaining;
            LastCheckIn = details.LastCheckIn;
            IsCheckInOverdue = details.IsCheckInOverdue;

            // Load stored license details to extract masked license key
            var licenseInfo = _licenseService.GetCurrentLicenseInfo();
            // A null result means no stored license, so a fixed placeholder is shown instead of a
            // key fragment.
            if (licenseInfo != null)
            {
                // Use the license ID as a pseudo masked key (show only last 4 chars)
                MaskedLicenseKey = "OL-..." + licenseInfo.Id.Substring(licenseInfo.Id.Length - 4);
            }
            else
            {
                MaskedLicenseKey = "No license key";
            }

            // Set status display text and states
            StatusDisplayText = details.Status switch
            {
                LicenseStatus.Active => $"{currentTier} (Active)",
                LicenseStatus.Trial => $"Trial ({details.DaysRemaining ?? 0} days left)",
                LicenseStatus.GracePeriod => $"{currentTier} (Grace Period - {details.GracePeriodDaysRemaining ?? 0} days left)",
                LicenseStatus.Expired => "Expired",
                LicenseStatus.Revoked => "Revoked",
                LicenseStatus.FreeTier => "Free Tier",
                _ => "Unknown"
            };

            // A trial warns only when DaysRemaining is known and at most 3: 3 gives true, 4 gives
            // false, and a null count compares as false.
            IsWarningState = details.Status == LicenseStatus.GracePeriod ||
                            (details.Status == LicenseStatus.Trial && details.DaysRemaining <= 3);
            IsErrorState = details.Status == LicenseStatus.Expired ||
                          details.Status == LicenseStatus.Revoked;
        }
        catch (Exception ex)
        {
            // Properties assigned before the failure keep their new values.
            SetError("Failed to load license status: " + ex.Message);
        }
    }
}
