using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Colours an invoice's days-past-due figure in the aging report the way the report's bucket totals
/// are coloured: not yet due in the positive colour, 1-30 days in the primary text colour, and more
/// than 30 days in the negative colour.
/// </summary>
public static class InvoiceDaysOverdueColorConverter
{
    public static readonly IValueConverter Instance = new FuncValueConverter<int, IBrush>(
        days => days <= 0
            ? ThemeResources.Brush("MoneyPositiveBrush", "#16A34A")
            : days <= 30
                ? ThemeResources.Brush("TextPrimaryBrush", "#111827")
                : ThemeResources.Brush("MoneyNegativeBrush", "#DC2626"));
}
