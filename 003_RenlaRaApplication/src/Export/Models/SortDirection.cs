namespace RenlaRa.Application.Export.Models;

/// <summary>
/// Sort direction for export fields.
/// </summary>
public enum SortDirection
{
    /// <summary>
    /// Sort order applied to an export field.
    /// </summary>
    Ascending,
    Descending
}
