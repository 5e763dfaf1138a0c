using RenlaRa.Application.Export.Models;

namespace RenlaRa.Application.Export.Interfaces;

/// <summary>
/// Provides data and field information for an export.
/// Each export type implements this to define what fields are available.
/// </summary>
public interface IExportDataSource
{
    /// <summary>
    /// Title displayed in the exported document.
    /// </summary>
    string ExportTitle { get; }

    /// <summary>
    /// All fields available for this export type.
    /// </summary>
    IReadOnlyList<ExportFieldDefinition> AvailableFields { get; }

    /// <summary>
    /// Fields that can be used for "Group By".
    /// </summary>
    IReadOnlyList<ExportFieldDefinition> AvailableGroupingFields { get; }

    /// <summary>
    /// Default visible fields when export is first opened.
    /// </summary>
    IReadOnlyList<ExportFieldDefinition> DefaultVisibleFields { get; }

}
