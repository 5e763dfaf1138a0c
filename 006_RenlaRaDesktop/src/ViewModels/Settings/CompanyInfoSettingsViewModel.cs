/*
 * Exposes company details as bindable properties that mirror the desktop settings service. The
 * constructor copies each stored value in, and every later edit is written straight back to the
 * service through the generated change hooks, so there is no separate save step.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenlaRa.Desktop.Services;

namespace RenlaRa.Desktop.ViewModels.Settings;

public partial class CompanyInfoSettingsViewModel : ViewModelBase
{
    private readonly IDesktopSettingsService _settingsService;

    [ObservableProperty]
    private string _companyName = string.Empty;

    [ObservableProperty]
    private string _addressLine1 = string.Empty;

    [ObservableProperty]
    private string _addressLine2 = string.Empty;

    [ObservableProperty]
    private string _phone = string.Empty;

    [ObservableProperty]
    private string _email = string.Empty;

    [ObservableProperty]
    private string _website = string.Empty;

    [ObservableProperty]
    private string _taxId = string.Empty;

    public CompanyInfoSettingsViewModel(IDesktopSettingsService settingsService)
    {
        _settingsService = settingsService;
        // Assigning through the generated properties can fire the change hooks, which write the
        // same value back to the service; the toolkit skips the hook when the value equals the
        // field's current one, as with an empty stored name against the empty initial field.
        CompanyName = settingsService.CompanyName;
        AddressLine1 = settingsService.CompanyAddressLine1;
        AddressLine2 = settingsService.CompanyAddressLine2;
        Phone = settingsService.CompanyPhone;
        Email = settingsService.CompanyEmail;
        Website = settingsService.CompanyWebsite;
        TaxId = settingsService.CompanyTaxId;
    }

    partial void OnCompanyNameChanged(string value) => _settingsService.CompanyName = value;
    partial void OnAddressLine1Changed(string value) => _settingsService.CompanyAddressLine1 = value;
    partial void OnAddressLine2Changed(string value) => _settingsService.CompanyAddressLine2 = value;
    partial void OnPhoneChanged(string value) => _settingsService.CompanyPhone = value;
    partial void OnEmailChanged(string value) => _settingsService.CompanyEmail = value;
    partial void OnWebsiteChanged(string value) => _settingsService.CompanyWebsite = value;
    partial void OnTaxIdChanged(string value) => _settingsService.CompanyTaxId = value;
}
