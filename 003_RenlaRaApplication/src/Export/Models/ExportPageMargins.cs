namespace RenlaRa.Application.Export.Models;

/// <summary>
/// Page margin options for PDF exports.
/// </summary>
public enum ExportPageMargins
{
    /// <summary>1 inch all around</summary>
    Normal,
    /// <summary>0.5 inch all around</summary>
    Narrow,
    /// <summary>1.5 inch all around</summary>
    Wide,
    /// <summary>No margins</summary>
    None
}
