namespace RenlaRa.Application.Amazon.DTOs;

/// <summary>
/// Result of parsing an Amazon order history CSV file. Carries the successfully
/// parsed orders plus per-row validation errors.
/// </summary>
public record CsvParseResult
{
    public bool Success { get; init; }
    /// <summary>
    /// Collections default to empty arrays, so a result built by Failed or Empty never exposes null
    /// Orders or RowErrors.
    /// </summary>
    public IReadOnlyList<AmazonOrderDto> Orders { get; init; } = Array.Empty<AmazonOrderDto>();
    /// <summary>
    /// Set only by Failed; successful results leave it null.
    /// </summary>
    public string? ErrorMessage { get; init; }
    public IReadOnlyList<CsvRowError> RowErrors { get; init; } = Array.Empty<CsvRowError>();
    /// <summary>
    /// RowsParsed is passed in by the caller, not derived from Orders.Count, so the two can differ.
    /// </summary>
    public int RowsParsed { get; init; }
    public int RowsSkipped { get; init; }

    /// <summary>
    /// Success stays true even when rowErrors is non-empty; bad rows are reported per row without
    /// failing the file.
    /// </summary>
    public static CsvParseResult Succeeded(
        IReadOnlyList<AmazonOrderDto> orders,
        int rowsParsed,
        int rowsSkipped = 0,
        IReadOnlyList<CsvRowError>? rowErrors = null) => new()
    {
        Success = true,
        Orders = orders,
        RowsParsed = rowsParsed,
        RowsSkipped = rowsSkipped,
        RowErrors = rowErrors ?? Array.Empty<CsvRowError>()
    };

    /// <summary>File-level failure (parse error, missing columns).</summary>
    public static CsvParseResult Failed(string errorMessage) => new()
    {
        Success = false,
        ErrorMessage = errorMessage
    };

    /// <summary>
    /// Differs from Succeeded with no orders only in that RowsSkipped and RowErrors keep their
    /// defaults of zero and empty.
    /// </summary>
    public static CsvParseResult Empty() => new()
    {
        Success = true,
        Orders = Array.Empty<AmazonOrderDto>(),
        RowsParsed = 0
    };
}

/// <summary>One row's error during CSV parsing.</summary>
public record CsvRowError(int RowNumber, string? ColumnName, string Message);

/// <summary>
/// Aggregate result of an ImportAmazonCsv command. Mirrors CsvParseResult but
/// includes the tally (imported, updated, skipped) and the row errors.
/// </summary>
public record ImportAmazonCsvResult
{
    public bool Success { get; init; }
    public int ImportedCount { get; init; }
    public int UpdatedCount { get; init; }
    public int SkippedCount { get; init; }
    /// <summary>
    /// Always equals RowErrors.Count; Failed leaves it at zero.
    /// </summary>
    public int FailedRowCount { get; init; }
    public string? ErrorMessage { get; init; }
    public IReadOnlyList<CsvRowError> RowErrors { get; init; } = Array.Empty<CsvRowError>();

    /// <summary>
    /// FailedRowCount is derived here, e.g. three row errors give FailedRowCount 3 alongside any
    /// imported count.
    /// </summary>
    public static ImportAmazonCsvResult Succeeded(int imported, int updated, int skipped, IReadOnlyList<CsvRowError>? rowErrors = null) => new()
    {
        Success = true,
        ImportedCount = imported,
        UpdatedCount = updated,
        SkippedCount = skipped,
        FailedRowCount = rowErrors?.Count ?? 0,
        RowErrors = rowErrors ?? Array.Empty<CsvRowError>()
    };

    /// <summary>
    /// All counts stay zero on failure.
    /// </summary>
    public static ImportAmazonCsvResult Failed(string errorMessage) => new()
    {
        Success = false,
        ErrorMessage = errorMessage
    };
}
