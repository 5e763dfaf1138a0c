namespace RenlaRa.Application.StatementProcessing.Models;

/// <summary>
/// Result of processing a financial statement.
/// </summary>
public record StatementProcessingResult
{
    /// <summary>
    /// Whether the processing completed successfully.
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// Error message if processing failed.
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Original file type (QFX, OFX, CSV, PDF).
    /// </summary>
    public string FileType { get; init; } = string.Empty;

    /// <summary>
    /// Original file name.
    /// </summary>
    public string FileName { get; init; } = string.Empty;

    /// <summary>
    /// Metadata extracted from the statement.
    /// </summary>
    public StatementMetadata Metadata { get; init; } = StatementMetadata.Empty;

    /// <summary>
    /// Parsed transactions from the statement.
    /// </summary>
    public IReadOnlyList<StatementTransaction> Transactions { get; init; } = [];

    /// <summary>
    /// Confidence score for the overall parsing (0-1).
    /// </summary>
    public decimal Confidence { get; init; }

    /// <summary>
    /// Name of the AI provider used (for logging/debugging).
    /// </summary>
    public string? ProviderName { get; init; }

    /// <summary>
    /// Processing time in milliseconds.
    /// </summary>
    public int ProcessingTimeMs { get; init; }

    /// <summary>
    /// Balance validation result.
    /// </summary>
    public BalanceValidationResult? BalanceValidation { get; init; }

    /// <summary>
    /// Raw extracted text from PDF (available for manual input fallback).
    /// </summary>
    public string? RawExtractedText { get; init; }

    /// <summary>
    /// Indicates if this is a PDF statement that could benefit from manual text input.
    /// </summary>
    public bool IsPdfStatement { get; init; }

    /// <summary>
    /// Creates a successful result.
    /// </summary>
    public static StatementProcessingResult Successful(
        string fileType,
        string fileName,
        StatementMetadata metadata,
        IReadOnlyList<StatementTransaction> transactions,
        decimal confidence,
        string? providerName = null,
        int processingTimeMs = 0,
        BalanceValidationResult? balanceValidation = null,
        string? rawExtractedText = null)
    {
        // IsPdfStatement is never passed in; it is derived from fileType with a case-insensitive
        // match, so "pdf" and "PDF" both set it, while any other value, including an empty string,
        // leaves it false. Callers only need to supply the type string.
        return new StatementProcessingResult
        {
            Success = true,
            FileType = fileType,
            FileName = fileName,
            Metadata = metadata,
            Transactions = transactions,
            Confidence = confidence,
            ProviderName = providerName,
            ProcessingTimeMs = processingTimeMs,
            BalanceValidation = balanceValidation,
            RawExtractedText = rawExtractedText,
            IsPdfStatement = fileType.Equals("PDF", StringComparison.OrdinalIgnoreCase)
        };
    }

    /// <summary>
    /// Creates a failed result.
    /// </summary>
    public static StatementProcessingResult Failed(
        string errorMessage,
        string fileType = "",
        string fileName = "",
        string? rawExtractedText = null)
    {
        // A failed result always carries empty metadata and no transactions, so consumers can read
        // Metadata and Transactions without null checks whatever the outcome. Confidence and
        // ProcessingTimeMs stay at zero and IsPdfStatement stays false even when fileType is
        // "PDF", because only Successful derives that flag. RawExtractedText is still kept so the
        // extracted text can be offered for manual input after a failure.
        return new StatementProcessingResult
        {
            Success = false,
            ErrorMessage = errorMessage,
            FileType = fileType,
            FileName = fileName,
            Metadata = StatementMetadata.Empty,
            Transactions = [],
            RawExtractedText = rawExtractedText
        };
    }
}

/// <summary>
/// A single transaction from a statement.
/// </summary>
public record StatementTransaction
{
    /// <summary>
    /// Row number in the original statement (for traceability).
    /// </summary>
    public int RowNumber { get; init; }

    /// <summary>
    /// Transaction date.
    /// </summary>
    public DateOnly Date { get; init; }

    /// <summary>
    /// Transaction amount (negative for debits/withdrawals, positive for credits/deposits).
    /// </summary>
    public decimal Amount { get; init; }

    /// <summary>
    /// Transaction description/payee.
    /// </summary>
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// Optional memo or additional notes.
    /// </summary>
    public string? Memo { get; init; }

    /// <summary>
    /// Check number if applicable.
    /// </summary>
    public string? CheckNumber { get; init; }

    /// <summary>
    /// Transaction type (DEBIT, CREDIT, CHECK, TRANSFER, etc.).
    /// </summary>
    public string? TransactionType { get; init; }

    /// <summary>
    /// Import ID or reference number for duplicate detection.
    /// </summary>
    public string? ImportId { get; init; }

    /// <summary>
    /// Running balance after transaction (if available).
    /// </summary>
    public decimal? RunningBalance { get; init; }

    /// <summary>
    /// Reference number from the bank.
    /// </summary>
    public string? ReferenceNumber { get; init; }

    /// <summary>
    /// Whether this transaction is valid/parseable.
    /// </summary>
    public bool IsValid { get; init; } = true;

    /// <summary>
    /// Validation error message if transaction is invalid.
    /// </summary>
    public string? ValidationError { get; init; }

    /// <summary>
    /// Confidence score for this transaction (0-1).
    /// </summary>
    public decimal Confidence { get; init; } = 1.0m;

    /// <summary>
    /// Original line text from the statement (for debugging).
    /// </summary>
    public string? RawLine { get; init; }

    /// <summary>
    /// Base64 encoded image data of a check associated with this transaction.
    /// </summary>
    public string? CheckImageBase64 { get; init; }

    /// <summary>
    /// Payee name extracted from OCR of the check image.
    /// </summary>
    public string? OcrPayee { get; init; }

    /// <summary>
    /// Creates a valid transaction.
    /// </summary>
    public static StatementTransaction Create(
        int rowNumber,
        DateOnly date,
        decimal amount,
        string description,
        string? memo = null,
        string? checkNumber = null,
        string? transactionType = null,
        string? importId = null,
        decimal? runningBalance = null,
        string? referenceNumber = null,
        decimal confidence = 1.0m,
        string? rawLine = null,
        string? checkImageBase64 = null,
        string? ocrPayee = null)
    {
        // IsValid is set to true explicitly and ValidationError is left null, so every row built
        // here counts as valid whatever its confidence. A low-confidence row has to be flagged
        // through Confidence, not IsValid.
        return new StatementTransaction
        {
            RowNumber = rowNumber,
            Date = date,
            Amount = amount,
            Description = description,
            Memo = memo,
            CheckNumber = checkNumber,
            TransactionType = transactionType,
            ImportId = importId,
            RunningBalance = runningBalance,
            ReferenceNumber = referenceNumber,
            IsValid = true,
            Confidence = confidence,
            RawLine = rawLine,
            CheckImageBase64 = checkImageBase64,
            OcrPayee = ocrPayee
        };
    }

    /// <summary>
    /// Creates an invalid transaction with error information.
    /// </summary>
    public static StatementTransaction Invalid(
        int rowNumber,
        string errorMessage,
        string? rawLine = null)
    {
        // An invalid row has Date set to default (0001-01-01) and Amount set to 0, and those
        // values must not be read as real data. Check IsValid before summing or range-checking, or
        // the row will add nothing to totals yet drag the earliest date back to year one.
        // Confidence is not set here, so it keeps the property default of 1.0 even though the row
        // failed.
        return new StatementTransaction
        {
            RowNumber = rowNumber,
            Date = default,
            Amount = 0,
            Description = string.Empty,
            IsValid = false,
            ValidationError = errorMessage,
            RawLine = rawLine
        };
    }
}

/// <summary>
/// Validation result for extracted statement data.
/// </summary>
public record StatementValidationResult
{
    /// <summary>
    /// Whether the statement passed all validation checks.
    /// </summary>
    public bool IsValid { get; init; }

    /// <summary>
    /// Balance validation details.
    /// </summary>
    public BalanceValidationResult? BalanceValidation { get; init; }

    /// <summary>
    /// Potential duplicate transactions found.
    /// </summary>
    public IReadOnlyList<DuplicateGroup> PotentialDuplicates { get; init; } = [];

    /// <summary>
    /// Anomalous patterns detected.
    /// </summary>
    public IReadOnlyList<AnomalyFlag> Anomalies { get; init; } = [];

    /// <summary>
    /// Date range issues (e.g., overlapping periods, gaps).
    /// </summary>
    public IReadOnlyList<DateRangeIssue> DateRangeIssues { get; init; } = [];

    /// <summary>
    /// Warnings that don't block import but should be reviewed.
    /// </summary>
    public IReadOnlyList<string> Warnings { get; init; } = [];

    /// <summary>
    /// Blocking errors that prevent import.
    /// </summary>
    public IReadOnlyList<string> Errors { get; init; } = [];

    /// <summary>
    /// Creates a valid result with no issues.
    /// </summary>
    public static StatementValidationResult Valid(
        BalanceValidationResult? balanceValidation = null)
    {
        // IsValid is true with every issue list left empty, including Warnings. A result that has
        // warnings but no errors therefore cannot come from this factory and has to be built with
        // an initializer.
        return new StatementValidationResult
        {
            IsValid = true,
            BalanceValidation = balanceValidation
        };
    }

    /// <summary>
    /// Creates an invalid result with errors.
    /// </summary>
    public static StatementValidationResult Invalid(
        IReadOnlyList<string> errors,
        IReadOnlyList<string>? warnings = null,
        BalanceValidationResult? balanceValidation = null,
        IReadOnlyList<DuplicateGroup>? duplicates = null,
        IReadOnlyList<AnomalyFlag>? anomalies = null,
        IReadOnlyList<DateRangeIssue>? dateIssues = null)
    {
        // Null issue lists are replaced with empty ones so consumers can enumerate every
        // collection without null checks. Errors is stored as given, however, and an empty list
        // still yields IsValid false, so callers should pass at least one message to explain the
        // failure.
        return new StatementValidationResult
        {
            IsValid = false,
            BalanceValidation = balanceValidation,
            PotentialDuplicates = duplicates ?? [],
            Anomalies = anomalies ?? [],
            DateRangeIssues = dateIssues ?? [],
            Warnings = warnings ?? [],
            Errors = errors
        };
    }
}
