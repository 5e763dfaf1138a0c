namespace RenlaRa.Application.Export.Models;

/// <summary>
/// Data field types for exports.
/// </summary>
public enum ExportFieldType
{
    /// <summary>
    /// Chooses how a field's values are formatted and aligned in exports.
    /// </summary>
    Text,
    Date,
    Currency,
    Number
}
