/*
 * Describes one exportable column: its key, display name, type and groupability.
 */
namespace RenlaRa.Application.Export.Models;

public record ExportFieldDefinition(
    string Key,
    string DisplayName,
    ExportFieldType Type,
    bool IsGroupable);
