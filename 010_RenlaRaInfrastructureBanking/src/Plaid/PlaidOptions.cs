using System.Linq;
using Going.Plaid;
using Going.Plaid.Entity;

namespace RenlaRa.Infrastructure.Banking.Plaid;

/// <summary>
/// Configuration options for Plaid integration.
/// </summary>
public class PlaidOptions
{
    /// <summary>
    /// Configuration section path; the colon separates nested keys, so the values live under
    /// Banking, then Plaid.
    /// </summary>
    public const string SectionName = "Banking:Plaid";

    /// <summary>
    /// Plaid Client ID from your Plaid dashboard.
    /// </summary>
    public string ClientId { get; set; } = string.Empty;

    /// <summary>
    /// Plaid Secret for the target environment (Sandbox, Development, Production).
    /// </summary>
    public string Secret { get; set; } = string.Empty;

    /// <summary>
    /// Target Plaid environment. Defaults to Sandbox for testing.
    /// </summary>
    public string EnvironmentName { get; set; } = "Sandbox";

    /// <summary>
    /// Address of the Plaid API; unset means the host of the chosen environment.
    /// </summary>
    public string? BaseUrl { get; set; }

    /// <summary>
    /// Client name displayed in Plaid Link UI.
    /// </summary>
    public string ClientName { get; set; } = "RenlaRa";

    /// <summary>
    /// Country codes for Plaid Link. Add more as needed.
    /// Defaults to US only. Some institutions may not be available in all countries.
    /// </summary>
    public string[] CountryCodes { get; set; } = ["US"];

    /// <summary>
    /// Language locale for Plaid Link UI. e.g., "en", "fr", "es".
    /// </summary>
    public string Language { get; set; } = "en";

    /// <summary>
    /// Only the credentials are checked. EnvironmentName, CountryCodes and Language always map to a
    /// value, because unknown entries fall back to defaults.
    /// </summary>
    public bool IsValid =>
        !string.IsNullOrWhiteSpace(ClientId) &&
        !string.IsNullOrWhiteSpace(Secret);

    /// <summary>
    /// Map string environment name to Plaid Environment enum.
    /// </summary>
    public Going.Plaid.Environment PlaidEnvironment => EnvironmentName.ToLowerInvariant() switch
    {
        "production" => Going.Plaid.Environment.Production,
        "development" => Going.Plaid.Environment.Development,
        _ => Going.Plaid.Environment.Sandbox
    };

    /// <summary>
    /// Convert configured country codes to Plaid CountryCode enum array.
    /// </summary>
    public CountryCode[] GetCountryCodes() => CountryCodes.Select(c => c.ToUpperInvariant() switch
    {
        "US" => CountryCode.Us,
        "GB" => CountryCode.Gb,
        "ES" => CountryCode.Es,
        "NL" => CountryCode.Nl,
        "FR" => CountryCode.Fr,
        "IE" => CountryCode.Ie,
        "CA" => CountryCode.Ca,
        "DE" => CountryCode.De,
        _ => CountryCode.Us
    }).ToArray();

    /// <summary>
    /// Convert configured language to Plaid Language enum.
    /// </summary>
    public Going.Plaid.Entity.Language GetLanguage() => Language.ToLowerInvariant() switch
    {
        "fr" => Going.Plaid.Entity.Language.French,
        "es" => Going.Plaid.Entity.Language.Spanish,
        "nl" => Going.Plaid.Entity.Language.Dutch,
        "de" => Going.Plaid.Entity.Language.German,
        _ => Going.Plaid.Entity.Language.English
    };
}
