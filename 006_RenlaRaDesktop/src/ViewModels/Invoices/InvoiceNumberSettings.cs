namespace RenlaRa.Desktop.ViewModels.Invoices;

/// <summary>
/// Invoice-number scheme: prefix, next number, zero-padding, optional year part and
/// yearly reset.
///
/// Immutable value with defaults "INV-", next number 1, five padding digits and year
/// format "yyyy".
/// </summary>
public record InvoiceNumberSettings
{
    public string Prefix { get; init; } = "INV-";
    public int NextNumber { get; init; } = 1;
    /// <summary>
    /// Minimum digits, so 42 with width 5 reads "00042".
    /// </summary>
    public int PaddingDigits { get; init; } = 5;
    public bool IncludeYear { get; init; }
    /// <summary>
    /// Custom .NET date format string used for the year part; "yyyy" gives four digits, such as
    /// 2025.
    /// </summary>
    public string YearFormat { get; init; } = "yyyy";
    public bool ResetYearly { get; init; }
}
