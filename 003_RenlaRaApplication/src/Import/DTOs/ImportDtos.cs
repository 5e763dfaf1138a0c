/*
 * Immutable records carry the output of parsing an import file: ParsedFileMetadata holds
 * file-level account, date-range and balance details, and ParsedTransaction holds one row.
 * ParsedTransaction is built through two factories: Valid for rows that parsed, with date, amount
 * and payee required, and Invalid for rows that failed, which carry only a row number and message.
 * As records, both compare by value, but Tags compares by list reference.
 */
namespace RenlaRa.Application.Import.DTOs;

/// <summary>
/// Metadata extracted from a parsed file — account info, balances, record counts.
/// </summary>
public record ParsedFileMetadata
{
    public string? AccountType { get; init; }
    public string? AccountId { get; init; }
    public string? AccountLast4 { get; init; }
    public string? InstitutionName { get; init; }
    public string? InstitutionId { get; init; }
    public string? RoutingNumber { get; init; }
    public string? Currency { get; init; }
    public DateOnly? StartDate { get; init; }
    public DateOnly? EndDate { get; init; }
    public decimal? BeginningBalance { get; init; }
    public DateOnly? BalanceAsOf { get; init; }
    public decimal? EndingBalance { get; init; }
    public bool IsPdfStatement { get; init; }
    public decimal? ParseConfidence { get; init; }
    public string? ParserProviderName { get; init; }
    /// <summary>
    /// Unlike the nullable members, this defaults to zero rather than null when unset.
    /// </summary>
    public int TransactionCount { get; init; }
    public string? SuggestedAccountName { get; init; }
    /// <summary>
    /// Nullable so three states exist: null means no outcome was recorded, which is distinct from
    /// false.
    /// </summary>
    public bool? BalanceValidationPassed { get; init; }
    /// <summary>
    /// Sits alongside EndingBalance so both the file's stated balance and a separately computed one
    /// can be carried.
    /// </summary>
    public decimal? CalculatedEndingBalance { get; init; }
    public string? ValidationWarning { get; init; }

    /// <summary>
    /// Each read builds a fresh instance, so no shared object is handed out; every nullable member
    /// is null, both bools are false and TransactionCount is zero.
    /// </summary>
    public static ParsedFileMetadata Empty => new();
}

/// <summary>
/// A single transaction extracted from a parsed file, with validation status.
/// </summary>
public record ParsedTransaction
{
    public int RowNumber { get; init; }
    public DateOnly? Date { get; init; }
    public decimal? Amount { get; init; }
    public string? Payee { get; init; }
    public string? Memo { get; init; }
    public string? CheckNumber { get; init; }
    public string? ImportId { get; init; }
    public string? TransactionType { get; init; }
    public string? CategoryPath { get; init; }
    /// <summary>
    /// Null and an empty list are different values here; nothing in these records converts one to
    /// the other.
    /// </summary>
    public IReadOnlyList<string>? Tags { get; init; }
    public string? BusinessType { get; init; }
    public decimal? BusinessPortion { get; init; }
    public bool IsTransfer { get; init; }
    public string? TransferAccountName { get; init; }
    public string? AccountName { get; init; }
    public string? ClearedStatus { get; init; }
    public string? CheckImageBase64 { get; init; }
    public string? OcrPayee { get; init; }
    /// <summary>Account number the parser read from the file, when the format carries one.</summary>
    public string? InferredAccountNumber { get; init; }
    /// <summary>
    /// Set only by the factories: true from Valid, false from Invalid; an object initializer
    /// without it leaves false.
    /// </summary>
    public bool IsValid { get; init; }
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Date, amount and payee are non-nullable parameters, so a Valid row always has them even
    /// though the properties allow null. ErrorMessage and InferredAccountNumber stay null; the
    /// latter can be added with a with expression.
    /// </summary>
    public static ParsedTransaction Valid(
        int rowNumber,
        DateOnly date,
        decimal amount,
        string payee,
        string? memo = null,
        string? checkNumber = null,
        string? importId = null,
        string? transactionType = null,
        string? categoryPath = null,
        IReadOnlyList<string>? tags = null,
        string? businessType = null,
        decimal? businessPortion = null,
        bool isTransfer = false,
        string? transferAccountName = null,
        string? accountName = null,
        string? clearedStatus = null,
        string? checkImageBase64 = null,
        string? ocrPayee = null) =>
        new()
        {
            RowNumber = rowNumber,
            Date = date,
            Amount = amount,
            Payee = payee,
            Memo = memo,
            CheckNumber = checkNumber,
            ImportId = importId,
            TransactionType = transactionType,
            CategoryPath = categoryPath,
            Tags = tags,
            BusinessType = businessType,
            BusinessPortion = businessPortion,
            IsTransfer = isTransfer,
            TransferAccountName = transferAccountName,
            AccountName = accountName,
            ClearedStatus = clearedStatus,
            CheckImageBase64 = checkImageBase64,
            OcrPayee = ocrPayee,
            IsValid = true
        };

    /// <summary>
    /// Only RowNumber, IsValid and ErrorMessage are set; for example Invalid(7, msg) gives row 7
    /// with null Date, Amount and Payee.
    /// </summary>
    public static ParsedTransaction Invalid(int rowNumber, string errorMessage) =>
        new() { RowNumber = rowNumber, IsValid = false, ErrorMessage = errorMessage };
}
