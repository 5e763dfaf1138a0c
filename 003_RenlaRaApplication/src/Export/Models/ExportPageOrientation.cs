namespace RenlaRa.Application.Export.Models;

/// <summary>
/// Page orientation options for exports.
/// </summary>
public enum ExportPageOrientation
{
    /// <summary>
    /// Page orientation, which applies only to page-based output.
    /// </summary>
    Portrait,
    Landscape
}
