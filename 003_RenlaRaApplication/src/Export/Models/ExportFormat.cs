namespace RenlaRa.Application.Export.Models;

/// <summary>
/// Export file format options.
/// </summary>
public enum ExportFormat
{
    /// <summary>
    /// Output file format chosen for an export.
    /// </summary>
    Pdf,
    Excel,
    Csv
}
