namespace RenlaRa.Domain.Import.ValueObjects;

/// <summary>
/// Represents an error encountered during import parsing.
/// </summary>
public record ImportError(
    int RowNumber,
    string Field,
    string Message,
    string RawValue);
