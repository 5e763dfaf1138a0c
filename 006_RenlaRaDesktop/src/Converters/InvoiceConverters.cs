using Avalonia.Data.Converters;
using Avalonia.Media;

namespace RenlaRa.Desktop.Converters;

/// <summary>
/// Shared converter instances the invoice list's cells name (x:Static InvoiceConverters.*): the
/// status badge converters, and the overdue colouring of due dates and amounts.
/// </summary>
public static class InvoiceConverters
{
    public static readonly IValueConverter InvoiceStatusBadgeBackgroundConverter = new InvoiceStatusBadgeBackgroundConverter();

    public static readonly IValueConverter InvoiceStatusBadgeForegroundConverter = new InvoiceStatusBadgeForegroundConverter();

    /// <summary>
    /// An overdue row (true) is drawn in the error colour, any other in the primary text colour.
    /// </summary>
    public static readonly IValueConverter OverdueForegroundConverter = new FuncValueConverter<bool, IBrush>(
        isOverdue => isOverdue
            ? ThemeResources.Brush("SemanticErrorBrush", "#DC2626")
            : ThemeResources.Brush("TextPrimaryBrush", "#111827"));
}
