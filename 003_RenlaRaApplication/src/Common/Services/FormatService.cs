/*
 * Caches the currency, date pattern and culture taken from the user preferences service, and
 * formats amounts and dates with them. The constructor seeds US defaults, subscribes to preference
 * changes, and then loads the real preferences. When DefaultCurrency or DateFormat changes, the
 * cache is rebuilt before FormatSettingsChanged fires, so listeners read the new values. Numbers
 * use the culture linked to the chosen currency.
 */
using RenlaRa.Application.Common.Interfaces;

namespace RenlaRa.Application.Common.Services;

/// <summary>
/// Service for formatting currency and date values based on user preferences.
/// </summary>
public class FormatService : IFormatService
{
    private readonly IUserPreferencesService _preferencesService;
    private CurrencyInfo _currencyInfo;
    private string _dateFormat;
    private System.Globalization.CultureInfo _cultureInfo;

    public event EventHandler? FormatSettingsChanged;

    public FormatService(IUserPreferencesService preferencesService)
    {
        _preferencesService = preferencesService;
        _currencyInfo = CurrencyOptions.GetCurrency("USD");
        _dateFormat = "MM/dd/yyyy";
        _cultureInfo = System.Globalization.CultureInfo.GetCultureInfo("en-US");

        _preferencesService.PreferencesChanged += OnPreferencesChanged;
        RefreshSettings();
    }

    private void OnPreferencesChanged(object? sender, PreferencesChangedEventArgs e)
    {
        // Names are compared exactly, and any other preference leaves the cache untouched and
        // raises no event.
        if (e.PreferenceName == "DefaultCurrency" || e.PreferenceName == "DateFormat")
        {
            RefreshSettings();
            FormatSettingsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public string CurrencySymbol => _currencyInfo.Symbol;
    public string CurrencyCode => _currencyInfo.Code;
    public string DateFormat => _dateFormat;

    public string FormatCurrency(decimal amount, bool showSign = false)
    {
        // The symbol and sign are placed by hand, not by the culture's currency pattern. In USD,
        // -1234.5 gives -$1,234.50, and with showSign zero gives +$0.00.
        var absAmount = Math.Abs(amount);
        var formattedNumber = absAmount.ToString("N2", _cultureInfo);

        if (showSign || amount < 0)
        {
            var sign = amount >= 0 ? "+" : "-";
            return $"{sign}{_currencyInfo.Symbol}{formattedNumber}";
        }

        return $"{_currencyInfo.Symbol}{formattedNumber}";
    }

    public string FormatAmount(decimal amount)
    {
        return amount.ToString("N2", _cultureInfo);
    }

    public string FormatDate(DateTime date)
    {
        return date.ToString(_dateFormat, _cultureInfo);
    }

    public string FormatDate(DateTime? date)
    {
        return date?.ToString(_dateFormat, _cultureInfo) ?? string.Empty;
    }

    public string FormatDateTime(DateTime dateTime)
    {
        // A 12-hour time part is appended to whichever date pattern is chosen, for example
        // 01/15/2026 3:05 PM.
        return dateTime.ToString(_dateFormat + " h:mm tt", _cultureInfo);
    }

    public string FormatShortDate(DateTime date)
    {
        return date.ToString("MMM d", _cultureInfo);
    }

    public bool TryParseDate(string dateString, out DateTime result)
    {
        // Only text that exactly matches the current pattern parses, so a string written under an
        // earlier DateFormat can fail.
        return DateTime.TryParseExact(dateString, _dateFormat, _cultureInfo, System.Globalization.DateTimeStyles.None, out result);
    }

    public System.Globalization.CultureInfo GetCultureInfo()
    {
        return _cultureInfo;
    }

    public void RefreshSettings()
    {
        var currencyCode = _preferencesService.DefaultCurrency;
        // Unknown currency codes resolve to USD through GetCurrency.
        _currencyInfo = CurrencyOptions.GetCurrency(currencyCode);
        _dateFormat = _preferencesService.DateFormat;

        // Create culture info based on currency for number formatting
        try
        {
            // If the culture lookup fails, the invariant culture is used so that formatting still
            // works.
            _cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(_currencyInfo.CultureName);
        }
        catch
        {
            _cultureInfo = System.Globalization.CultureInfo.InvariantCulture;
        }
    }
}
