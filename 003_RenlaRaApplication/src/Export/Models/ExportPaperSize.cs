namespace RenlaRa.Application.Export.Models;

/// <summary>
/// Standard paper sizes for PDF exports.
/// </summary>
public enum ExportPaperSize
{
    /// <summary>
    /// Paper sizes that a PDF export can lay out on.
    /// </summary>
    Letter,
    Legal,
    A4,
    A3
}
