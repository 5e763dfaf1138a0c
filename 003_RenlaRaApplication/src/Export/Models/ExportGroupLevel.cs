/*
 * One grouping level: the row value key to group by, and its sort direction.
 */
namespace RenlaRa.Application.Export.Models;

public class ExportGroupLevel
{
    public required string FieldKey { get; init; }
    public SortDirection SortDirection { get; init; }
}
