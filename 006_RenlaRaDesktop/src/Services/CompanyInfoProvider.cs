/*
 * Exposes company contact details by reading each value from the desktop settings service on every
 * access, so changed settings show up at once without any copy held here.
 */
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Desktop.Services;

public class CompanyInfoProvider : ICompanyInfoProvider
{
    private readonly IDesktopSettingsService _settings;

    public CompanyInfoProvider(IDesktopSettingsService settings)
    {
        _settings = settings;
    }

    public string CompanyName => _settings.CompanyName;
    public string AddressLine1 => _settings.CompanyAddressLine1;
    public string AddressLine2 => _settings.CompanyAddressLine2;
    public string Phone => _settings.CompanyPhone;
    public string Email => _settings.CompanyEmail;
    public string Website => _settings.CompanyWebsite;
    public string TaxId => _settings.CompanyTaxId;
}
