using RenlaRa.Domain.Import;

namespace RenlaRa.Application.Import.DTOs;

/// <summary>
/// Options for import operations
/// </summary>
public record ImportOptionsDto
{
    /// <summary>
    /// Detect and mark duplicate transactions
    /// </summary>
    public bool DetectDuplicates { get; init; } = true;

    /// <summary>
    /// How to handle detected duplicates
    /// </summary>
    public DuplicateHandling DuplicateHandling { get; init; } = DuplicateHandling.Skip;

    /// <summary>
    /// Auto-assign categories based on payee/description matching
    /// </summary>
    public bool AutoCategorize { get; init; } = true;

    /// <summary>
    /// With AutoCategorize off, still create transactions that end up with no category.
    /// </summary>
    public bool CreateUncategorizedTransactions { get; init; } = true;

    /// <summary>
    /// Date format for CSV parsing (e.g., "yyyy-MM-dd", "MM/dd/yyyy")
    /// </summary>
    public string? DateFormat { get; init; }

    /// <summary>
    /// Field delimiter for CSV parsing (e.g., ',', ';', '\t')
    /// </summary>
    public char? Delimiter { get; init; }

    /// <summary>
    /// Column mapping for CSV import
    /// </summary>
    public CsvColumnMappingDto? CsvMapping { get; init; }

    /// <summary>
    /// Flip the sign of all amounts (positive becomes negative and vice versa).
    /// Needed for credit card statements where charges are positive numbers.
    /// </summary>
    public bool FlipSigns { get; init; } = false;

    /// <summary>
    /// Known bank account names/types for transfer detection
    /// </summary>
    public HashSet<string> KnownBankAccountNames { get; init; } = [];

    /// <summary>
    /// Known credit card account names/types for transfer detection
    /// </summary>
    public HashSet<string> KnownCreditCardAccountNames { get; init; } = [];

    /// <summary>
    /// Skip Accounts Receivable/Payable transactions during import.
    /// When enabled, any split touching an AR or AP account will be cleared from the payload.
    /// </summary>
    public bool SkipARAPTransactions { get; init; } = false;

    /// <summary>
    /// Known Accounts Receivable/Payable account names (from source file)
    /// </summary>
    public HashSet<string> ARAPAccountNames { get; init; } = [];
}
