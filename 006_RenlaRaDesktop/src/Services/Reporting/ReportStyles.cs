using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace RenlaRa.Desktop.Services.Reporting;

/// <summary>
/// Shared styling constants and helpers for report PDF documents.
/// Centralises colours, fonts, and spacing so all reports look consistent.
/// </summary>
public static class ReportStyles
{
    // Colors
    public static readonly string PrimaryColor = "#1a5276";
    /// <summary>
    /// Colours are hex strings passed directly to QuestPDF FontColor and background calls.
    /// </summary>
    public static readonly string SecondaryColor = "#2e7d32";
    public static readonly string NegativeColor = "#c62828";
    public static readonly string HeaderBackground = "#e8f4f8";
    public static readonly string AlternateRowBg = "#f8f9fa";
    public static readonly string BorderColor = "#dee2e6";
    public static readonly string TextPrimary = "#212529";
    public static readonly string TextSecondary = "#6c757d";
    public static readonly string SectionHeaderBg = "#e3f2fd";
    // Status fills (green / yellow / red)
    public static readonly string StatusGreenBg = "#d4edda";
    public static readonly string StatusYellowBg = "#fff3cd";
    public static readonly string StatusRedBg = "#f8d7da";
    /// <summary>
    /// Text colour for yellow status, kept separate because the pale StatusYellowBg fill would be
    /// too faint as text.
    /// </summary>
    public static readonly string StatusYellowText = "#f9a825";

    // Font sizes
    public const float TitleSize = 18;
    public const float SubtitleSize = 12;
    public const float SectionHeaderSize = 11;
    public const float BodySize = 10;
    public const float SmallSize = 9;
    /// <summary>
    /// Sizes are in points and run from 18 down to 8, so titles, headers, body and footers stay
    /// visually ordered.
    /// </summary>
    public const float FooterSize = 8;

    // Spacing
    public const float PageMargin = 36;
    public const float SectionSpacing = 12;
    public const float RowSpacing = 4;
    public const float CellPadding = 6;

    /// <summary>
    /// Applies report title styling to text.
    /// </summary>
    public static TextSpanDescriptor Title(this TextSpanDescriptor text)
    {
        return text.FontSize(TitleSize).Bold().FontColor(PrimaryColor);
    }

    /// <summary>
    /// Applies report subtitle styling (company name, date range, etc.).
    /// </summary>
    public static TextSpanDescriptor Subtitle(this TextSpanDescriptor text)
    {
        return text.FontSize(SubtitleSize).FontColor(TextSecondary);
    }

    /// <summary>
    /// Applies section header styling.
    /// </summary>
    public static TextSpanDescriptor SectionHeader(this TextSpanDescriptor text)
    {
        return text.FontSize(SectionHeaderSize).Bold().FontColor(PrimaryColor);
    }

    /// <summary>
    /// Applies standard body text styling.
    /// </summary>
    public static TextSpanDescriptor Body(this TextSpanDescriptor text)
    {
        return text.FontSize(BodySize).FontColor(TextPrimary);
    }

    /// <summary>
    /// Applies small text styling for footnotes and date ranges.
    /// </summary>
    public static TextSpanDescriptor Small(this TextSpanDescriptor text)
    {
        return text.FontSize(SmallSize).FontColor(TextSecondary);
    }

    /// <summary>
    /// Applies monetary value styling (negative amounts in red).
    /// </summary>
    public static TextSpanDescriptor MoneyValue(this TextSpanDescriptor text, decimal amount)
    {
        // Zero counts as non-negative, so a zero amount prints in the normal text colour, not red.
        var color = amount >= 0 ? TextPrimary : NegativeColor;
        return text.FontSize(BodySize).FontColor(color);
    }

    /// <summary>
    /// Applies the positive-change percentage styling (green).
    /// </summary>
    public static TextSpanDescriptor PositiveChange(this TextSpanDescriptor text)
    {
        return text.FontSize(SmallSize).FontColor(SecondaryColor);
    }

    /// <summary>
    /// Applies the negative-change percentage styling (red).
    /// </summary>
    public static TextSpanDescriptor NegativeChange(this TextSpanDescriptor text)
    {
        return text.FontSize(SmallSize).FontColor(NegativeColor);
    }

    /// <summary>
    /// Formats an amount with $ and accounting-convention (parens) negative formatting.
    /// showSymbol and showDollarSign both choose whether the currency symbol is printed; isTotal
    /// marks a total line, which prints the same text (callers style totals themselves);
    /// abbreviate shortens thousands and millions ("$12.3K", "$1.2M"); showSign prints "+" before
    /// positive amounts and a minus sign, not parentheses, before negative ones.
    /// </summary>
    public static string FormatCurrency(decimal amount, bool showParensForNegative = true,
        bool showSymbol = true, bool showDollarSign = true, bool isTotal = false,
        bool abbreviate = false, bool showSign = false)
    {
        var withSymbol = showSymbol && showDollarSign;
        var magnitude = Math.Abs(amount);
        string text;
        if (abbreviate && magnitude >= 1_000_000m)
            text = FormatMagnitude(magnitude / 1_000_000m, withSymbol, "N1") + "M";
        else if (abbreviate && magnitude >= 1_000m)
            text = FormatMagnitude(magnitude / 1_000m, withSymbol, "N1") + "K";
        else
            text = FormatMagnitude(magnitude, withSymbol, "N2");

        if (showSign)
            return amount > 0 ? "+" + text : amount < 0 ? "-" + text : text;
        // With parentheses, -1234.5 becomes "($1,234.50)" under a US culture; with
        // showParensForNegative false, a leading minus sign is used.
        if (amount < 0)
            return showParensForNegative ? $"({text})" : "-" + text;
        return text;
    }

    /// <summary>
    /// Formats a non-negative amount with the current culture's separators and, when asked, its
    /// currency symbol in the culture's position.
    /// </summary>
    private static string FormatMagnitude(decimal magnitude, bool withSymbol, string numberFormat)
    {
        if (!withSymbol)
            return magnitude.ToString(numberFormat);
        var nfi = (System.Globalization.NumberFormatInfo)System.Globalization.NumberFormatInfo.CurrentInfo.Clone();
        nfi.CurrencyDecimalDigits = numberFormat == "N1" ? 1 : 2;
        // The currency symbol and separators come from the current culture, not from a fixed "$".
        return magnitude.ToString("C", nfi);
    }

    /// <summary>
    /// Formats a percentage change for display (e.g., "+12.5%" or "-3.2%"). signed asks for the
    /// "+" as showSign does.
    /// </summary>
    public static string FormatPercent(decimal? percent, bool showSign = true, bool signed = false)
    {
        // A null percent, for example when there is no comparison base, prints as a dash instead
        // of "0.0%".
        if (percent == null)
            return "—";
        // Only positive values get "+", so 0 prints "0.0%" and negatives keep their own minus
        // sign, for example -3.24 becomes "-3.2%".
        var sign = (showSign || signed) && percent.Value > 0 ? "+" : "";
        return $"{sign}{percent.Value:F1}%";
    }

    /// <summary>
    /// Formats a date for report display.
    /// </summary>
    public static string FormatDate(DateTime date)
    {
        // Month names follow the current culture; for example, 5 March 2024 formats as "Mar 5,
        // 2024".
        return date.ToString("MMM d, yyyy");
    }

    /// <summary>
    /// Formats a date range for report subtitle.
    /// </summary>
    public static string FormatDateRange(DateTime start, DateTime end)
    {
        // For a range inside one month, the month is printed once, giving "March 1 - 31, 2024".
        if (start.Year == end.Year && start.Month == end.Month)
            return $"{start:MMMM d} - {end:d, yyyy}";
        // For the same year across months, the year is printed once, giving "January 1 - March 31,
        // 2024".
        if (start.Year == end.Year)
            return $"{start:MMMM d} - {end:MMMM d, yyyy}";
        return $"{start:MMMM d, yyyy} - {end:MMMM d, yyyy}";
    }

    /// <summary>Returns a period label when provided, otherwise falls back to a From/To date range.</summary>
    public static string FormatPeriodOrDateRange(string? label, DateTime start, DateTime end)
    {
        // An explicit label always wins over the dates, even when the dates are set.
        if (!string.IsNullOrWhiteSpace(label))
            return label;
        // Either date left at DateTime default means the range is unknown, so the result is an
        // empty string and no made-up range.
        if (start == default || end == default)
            return string.Empty;
        return FormatDateRange(start, end);
    }
}
