using Avalonia.Media;
using RenlaRa.Application.Export.Models;

namespace RenlaRa.Desktop.ViewModels.Reports;

/// <summary>
/// Single detail-row cell. Wraps an <see cref="ExportFieldDefinition"/> + pre-formatted display string
/// + alignment so the template can bind every column with no per-cell logic. Set
/// <see cref="Stretch"/> on the column(s) that should dynamically consume free width
/// (typically the free-text column like Description).
/// </summary>
public sealed class GroupedReportCellViewModel
{
    public ExportFieldDefinition Field { get; }
    public string DisplayText { get; }
    public TextAlignment TextAlignment { get; }
    public bool IsNumeric { get; }
    /// <summary>Pixel width for the cell — null when the column has no fixed width.</summary>
    public double? Width { get; }
    public bool Stretch { get; }

    /// <summary>Width constants for non-stretch cells (Date / Number / Currency).</summary>
    public const double NumericCellWidth = 140;
    public const double DateCellWidth    = 110;

    public GroupedReportCellViewModel(ExportFieldDefinition field, string displayText, bool stretch)
    {
        Field        = field;
        DisplayText  = displayText;
        Stretch      = stretch;
        IsNumeric    = field.Type is ExportFieldType.Number or ExportFieldType.Currency;
        // Number and Currency cells align right so digits line up down the column; all other types
        // align left.
        TextAlignment = IsNumeric ? TextAlignment.Right : TextAlignment.Left;
        // Date and numeric columns get fixed widths; every other type returns null whatever the
        // stretch flag is, leaving its width to the layout.
        Width = field.Type switch
        {
            ExportFieldType.Date                       => DateCellWidth,
            ExportFieldType.Number
            or ExportFieldType.Currency                => NumericCellWidth,
            _ when !stretch                            => null,
            _                                          => null,
        };
    }
}

/// <summary>
/// Display wrapper coupling an <see cref="ExportRow"/> with its pre-built set of cells.
/// Lets the DataGrid bind to <see cref="Cells"/> without per-row converters.
/// </summary>
public sealed class GroupedReportDetailRowViewModel
{
    public ExportRow Row { get; }
    public IReadOnlyList<GroupedReportCellViewModel> Cells { get; }
    /// <summary>Left padding (in device-independent pixels) for nested-group indent.</summary>
    public double Indent { get; }

    /// <summary>
    /// Cells are stored as given, so their order must match the column order.
    /// </summary>
    public GroupedReportDetailRowViewModel(
        ExportRow row,
        IReadOnlyList<GroupedReportCellViewModel> cells,
        double indent)
    {
        Row    = row;
        Cells  = cells;
        Indent = indent;
    }
}
