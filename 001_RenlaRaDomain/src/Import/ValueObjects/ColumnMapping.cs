/*
 * Describes how one named field is located in a statement. The two factories each set a single
 * locator, either a column index or a header pattern, and leave ValuePattern and HeaderRegion null
 * for callers to supply through init.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Import.ValueObjects;

public record ColumnMapping : ValueObject
{
    public string FieldName { get; init; } = string.Empty;
    public int? ColumnIndex { get; init; }
    public string? HeaderPattern { get; init; }
    public string? ValuePattern { get; init; }
    public CoordinateRegion? HeaderRegion { get; init; }

    public static ColumnMapping ByIndex(string fieldName, int columnIndex)
    {
        Guard.NotNullOrWhiteSpace(fieldName, nameof(fieldName));
        return new ColumnMapping { FieldName = fieldName, ColumnIndex = columnIndex };
    }

    public static ColumnMapping ByHeader(string fieldName, string headerPattern)
    {
        Guard.NotNullOrWhiteSpace(fieldName, nameof(fieldName));
        return new ColumnMapping { FieldName = fieldName, HeaderPattern = headerPattern };
    }
}
