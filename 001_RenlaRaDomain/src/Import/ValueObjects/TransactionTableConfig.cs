using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Import.ValueObjects;

/// <summary>
/// Immutable configuration object for transaction table processing.
/// Contains all parameters needed to extract transaction data from a table without external knowledge.
/// </summary>
public record TransactionTableConfig : ValueObject
{
    /// <summary>
    /// Regex patterns to identify section headers (e.g., "Distributions", "Money Received").
    /// Empty collection means no section detection (all rows are transactions).
    /// </summary>
    public IReadOnlyList<string> SectionPatterns { get; init; } = [];

    /// <summary>
    /// Regex patterns to identify column headers (e.g., "Transaction Date", "Amount").
    /// Empty collection means no header detection (first row is assumed to be header).
    /// </summary>
    public IReadOnlyList<string> HeaderPatterns { get; init; } = [];

    /// <summary>
    /// Whether transactions span multiple lines (i.e., split across wrapped lines).
    /// If false, each line is a complete transaction.
    /// </summary>
    public bool MultiLineFormat { get; init; } = false;

    /// <summary>
    /// Number of lines per transaction when MultiLineFormat is true.
    /// Ignored when MultiLineFormat is false.
    /// </summary>
    public int? LinesPerTransaction { get; init; }

    /// <summary>
    /// Column mapping that defines how table columns map to transaction fields.
    /// </summary>
    public IReadOnlyList<ColumnMapping> Columns { get; init; } = [];

    /// <summary>
    /// Regex patterns for rows that should be skipped (e.g., "Total", "Subtotal").
    /// Empty collection means no rows are skipped.
    /// </summary>
    public IReadOnlyList<string> SkipPatterns { get; init; } = [];

    /// <summary>
    /// Regex patterns that indicate the end of a transaction section (e.g., "Grand Total").
    /// Useful for stopping at totals in the middle of the table.
    /// </summary>
    public IReadOnlyList<string> EndPatterns { get; init; } = [];

    /// <summary>
    /// Minimum number of columns expected per row.
    /// Rows with fewer columns are skipped.
    /// </summary>
    public int MinColumns { get; init; } = 3;

    /// <summary>
    /// Index of the header row within the table (when header should be detected by position).
    /// Null means automatic detection using HeaderPatterns.
    /// </summary>
    public int? HeaderRowIndex { get; init; } = 0;

    /// <summary>
    /// Index of the first data row within the table.
    /// </summary>
    public int DataStartRow { get; init; } = 1;

    /// <summary>
    /// Amount sign convention for the import source.
    /// Values: "positive_credit", "negative_debit", "debit_credit_columns"
    /// </summary>
    public string AmountSignConvention { get; init; } = "negative_debit";

    /// <summary>
    /// Creates a basic configuration for standard table formats.
    /// </summary>
    public static TransactionTableConfig CreateBasic(
        IEnumerable<ColumnMapping> columns,
        IEnumerable<string>? headerPatterns = null) =>
        new()
        {
            Columns = Guard.NotNull(columns).ToList() is { Count: > 0 } colList
                ? colList
                : throw new ArgumentException("At least one column mapping is required."),
            HeaderPatterns = headerPatterns?.ToList() ?? []
        };

    /// <summary>
    /// Creates a configuration for multi-section tables (e.g., Misc Distributions).
    /// </summary>
    public static TransactionTableConfig CreateMultiSection(
        IEnumerable<ColumnMapping> columns,
        IEnumerable<string> sectionPatterns,
        IEnumerable<string>? headerPatterns = null) =>
        new()
        {
            Columns = Guard.NotNull(columns).ToList() is { Count: > 0 } colList
                ? colList
                : throw new ArgumentException("At least one column mapping is required."),
            SectionPatterns = Guard.NotNull(sectionPatterns).ToList(),
            HeaderPatterns = headerPatterns?.ToList() ?? []
        };
}
