using RenlaRa.Application.Common.Services;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Provides centralized formatting for currency and date values based on user preferences.
/// Uses dependency injection to resolve IFormatService.
/// All methods delegate to the shared format service to ensure consistency with the rest of the app.
///
/// Note: Avalonia controls with StringFormat="C" will use the system culture (based on LANG/LC_MONETARY
/// environment variables), which may differ from RenlaRa's configured currency format.
/// </summary>
public static class FormatProvider
{
    /// <summary>
    /// State is process-wide. Every caller shares the same service instance after Initialize.
    /// </summary>
    private static IFormatService? _formatService;

    /// <summary>
    /// Gets the current format service. Throws if Initialize has not been called.
    /// </summary>
    public static IFormatService FormatService
    {
        get
        {
            // Only this property throws before Initialize. The other members fall back to fixed
            // defaults instead.
            if (_formatService == null)
                throw new InvalidOperationException("FormatProvider not initialized. Call Initialize during app startup.");
            return _formatService;
        }
    }

    /// <summary>
    /// Gets the current currency symbol from the format service.
    /// </summary>
    public static string CurrencySymbol => _formatService?.CurrencySymbol ?? "$";

    /// <summary>
    /// Gets the current currency code from the format service.
    /// </summary>
    public static string CurrencyCode => _formatService?.CurrencyCode ?? "USD";

    /// <summary>
    /// Gets the current date format from the format service.
    /// </summary>
    public static string DateFormat => _formatService?.DateFormat ?? "MM/dd/yyyy";

    /// <summary>
    /// Event raised when format preferences are changed.
    /// </summary>
    public static event EventHandler? FormatSettingsChanged;

    /// <summary>
    /// Initializes the format service. Must be called during app startup.
    /// Uses dependency injection to resolve IFormatService.
    /// </summary>
    public static void Initialize(IFormatService formatService)
    {
        // The handler is removed from the previous service first, so calling Initialize again does
        // not leave an old subscription or forward events twice.
        if (_formatService != null)
            _formatService.FormatSettingsChanged -= OnFormatSettingsChanged;

        _formatService = formatService;
        _formatService.FormatSettingsChanged += OnFormatSettingsChanged;
    }

    /// <summary>
    /// Handles the FormatSettingsChanged event from the format service.
    /// Forwards the event to all subscribers.
    /// </summary>
    private static void OnFormatSettingsChanged(object? sender, EventArgs e)
    {
        // The original sender is passed through, so subscribers see the format service, not this
        // static class, as the source.
        FormatSettingsChanged?.Invoke(sender, e);
    }

    /// <summary>
    /// Formats a currency amount using the user's selected currency format.
    /// </summary>
    /// <param name="amount">The monetary amount</param>
    /// <param name="showSign">When true, prefixes non-negative amounts with "+" sign</param>
    /// <returns>Formatted currency string</returns>
    public static string FormatCurrency(decimal amount, bool showSign = false)
    {
        // The fallback applies only before Initialize. It ignores showSign and prints the absolute
        // value; for example, -12.5 gives "$12.50".
        return _formatService?.FormatCurrency(amount, showSign) ?? $"${Math.Abs(amount):N2}";
    }

    /// <summary>
    /// Formats a date using the user's selected date format.
    /// </summary>
    /// <param name="date">The date to format</param>
    /// <returns>Formatted date string using current date format setting</returns>
    public static string FormatDate(DateTime date)
    {
        return _formatService?.FormatDate(date) ?? date.ToString("MM/dd/yyyy");
    }

    /// <summary>
    /// Formats a nullable date using the user's selected date format.
    /// Returns empty string if date is null - useful for optional date fields.
    /// </summary>
    /// <param name="date">The nullable date to format</param>
    /// <returns>Formatted date string, or empty string if date is null</returns>
    public static string FormatDate(DateTime? date)
    {
        // Before Initialize, this overload returns an empty string even for a non-null date,
        // unlike the non-nullable overload.
        return _formatService?.FormatDate(date) ?? string.Empty;
    }
}
