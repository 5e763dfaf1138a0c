namespace RenlaRa.Application.Import.DTOs;

// ImportOptionsDto is declared once, in ImportOptionsDto.cs (the members its callers set).

/// <summary>
/// Summary of a completed import operation.
/// </summary>
public record ImportResultSummary
{
    /// <summary>Total records in file.</summary>
    public int TotalRecords { get; set; }

    /// <summary>New transactions created.</summary>
    public int NewTransactions { get; set; }

    /// <summary>Duplicates that were skipped.</summary>
    public int DuplicatesSkipped { get; set; }

    /// <summary>Transfer pairs created within same import.</summary>
    public int TransferPairsCreated { get; set; }

    /// <summary>Transactions that were categorized.</summary>
    public int CategorizedCount { get; set; }

    /// <summary>Transactions still needing manual categorization.</summary>
    public int UncategorizedCount { get; set; }

    /// <summary>Records that failed to parse.</summary>
    public int ParseErrors { get; set; }

    /// <summary>Total amount of new transactions.</summary>
    public decimal TotalAmount { get; set; }

    /// <summary>Date range of new transactions.</summary>
    public (DateOnly Start, DateOnly End)? NewDateRange { get; set; }

    /// <summary>Import batch ID if created.</summary>
    public Guid? BatchId { get; set; }

    /// <summary>Import duration in milliseconds.</summary>
    public long DurationMs { get; set; }

    /// <summary>Profile used for mapping.</summary>
    public Guid? ProfileId { get; set; }
    
    /// <summary>
    /// Error message if import failed.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>Individual transactions that were imported (for wizard display).</summary>
    public List<ProcessedTransactionDto> Transactions { get; set; } = [];

    /// <summary>True if the import completed with no errors.</summary>
    public bool Success { get; set; }
}

/// <summary>
/// A transaction that was processed (imported or skipped).
/// </summary>
public record ProcessedTransactionDto
{
    /// <summary>
    /// This is the transaction's id for the wizard's result list.
    /// </summary>
    public Guid Id { get; set; }
    public DateOnly Date { get; set; }
    public string? Payee { get; set; }
    /// <summary>
    /// The amount is signed as it was imported.
    /// </summary>
    public decimal Amount { get; set; }
    /// <summary>
    /// The category name is null when the transaction stayed uncategorized.
    /// </summary>
    public string? Category { get; set; }
    public string? Memo { get; set; }
    /// <summary>
    /// False means the transaction was processed but skipped, for example as a duplicate.
    /// </summary>
    public bool Imported { get; set; }
}
