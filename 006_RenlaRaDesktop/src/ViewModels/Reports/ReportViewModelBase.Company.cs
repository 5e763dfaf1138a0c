namespace RenlaRa.Desktop.ViewModels.Reports;

public abstract partial class ReportViewModelBase
{
    /// <summary>
    /// Company mailing address from settings (both lines, comma-separated), shown under the company
    /// name on paper-style reports; empty when none is set.
    /// </summary>
    public string DisplayCompanyAddress => string.Join(", ",
        new[] { SettingsService?.CompanyAddressLine1, SettingsService?.CompanyAddressLine2 }
            .Where(line => !string.IsNullOrWhiteSpace(line)));
}
