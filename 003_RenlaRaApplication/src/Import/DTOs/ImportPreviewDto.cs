namespace RenlaRa.Application.Import.DTOs;

/// <summary>
/// Preview of import results before commit
/// </summary>
public record ImportPreviewDto
{
    /// <summary>
    /// Total records in import file
    /// </summary>
    public int TotalRecords { get; init; }

    /// <summary>
    /// Records that can be imported
    /// </summary>
    public int ValidRecords { get; init; }

    /// <summary>
    /// Detected potential duplicates
    /// </summary>
    public int DuplicateRecords { get; init; }

    /// <summary>
    /// Records with parsing/validation errors
    /// </summary>
    public int ErrorRecords { get; init; }

    /// <summary>
    /// Transfer transactions detected
    /// </summary>
    public int TransferRecords { get; init; }

    /// <summary>
    /// Date range of imported data
    /// </summary>
    public DateOnly? StartDate { get; init; }
    /// <summary>
    /// Closes the date range opened by StartDate, and is nullable in the same way, so a preview can
    /// carry no range at all. Read the two values as a pair: when both are set, StartDate and
    /// EndDate together bound the transaction dates found in the file.
    /// </summary>
    public DateOnly? EndDate { get; init; }

    /// <summary>
    /// Total amount of debits and credits
    /// </summary>
    public decimal? TotalAmount { get; init; }

    /// <summary>
    /// Filename of preview
    /// </summary>
    public string? FileName { get; init; }

    /// <summary>
    /// File format detected
    /// </summary>
    public string? FileFormat { get; init; }

    /// <summary>
    /// Sample of parsed items for preview
    /// </summary>
    public IReadOnlyList<ImportPreviewItemDto> Items { get; init; } = [];

    /// <summary>
    /// Errors encountered during parsing
    /// </summary>
    public IReadOnlyList<ImportErrorDto> Errors { get; init; } = [];
}
