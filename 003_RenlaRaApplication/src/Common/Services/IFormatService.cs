namespace RenlaRa.Application.Common.Services;

/// <summary>
/// Centralized formatting service for currency, dates, and other values.
/// </summary>
public interface IFormatService
{
    // === Currency Settings ===
    string CurrencySymbol { get; }
    /// <summary>
    /// CurrencySymbol is used for display and CurrencyCode identifies the currency.
    /// </summary>
    string CurrencyCode { get; }

    // === Date Settings ===
    string DateFormat { get; }

    // === Event ===
    event EventHandler? FormatSettingsChanged;

    // === Currency Formatting ===
    /// <summary>
    /// Formats currency with the current symbol and formatting.
    /// </summary>
    string FormatCurrency(decimal amount, bool showSign = false);

    /// <summary>
    /// Formats amount without currency symbol.
    /// </summary>
    string FormatAmount(decimal amount);

    // === Date Formatting ===
    /// <summary>
    /// Formats date using the current date format.
    /// </summary>
    string FormatDate(DateTime date);

    /// <summary>
    /// Formats a nullable date.
    /// </summary>
    string FormatDate(DateTime? date);

    /// <summary>
    /// Formats date and time together.
    /// </summary>
    string FormatDateTime(DateTime dateTime);

    /// <summary>
    /// Formats date with short format (no year if current year).
    /// </summary>
    string FormatShortDate(DateTime date);

    // === Parsing ===
    /// <summary>
    /// Tries to parse a date string.
    /// </summary>
    bool TryParseDate(string dateString, out DateTime result);

    /// <summary>
    /// Gets the current culture info based on settings.
    /// </summary>
    System.Globalization.CultureInfo GetCultureInfo();

    /// <summary>
    /// Refreshes settings from preferences.
    /// </summary>
    void RefreshSettings();
}
