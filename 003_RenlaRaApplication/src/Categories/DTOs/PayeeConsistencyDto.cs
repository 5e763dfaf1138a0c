namespace RenlaRa.Application.Categories.DTOs;

/// <summary>
/// Report of payees whose transactions sit under more than one category. The collections default to
/// empty, so a report with no inconsistent payees carries an empty list, not null.
/// </summary>
public record PayeeConsistencyReportDto
{
    public int TotalPayeesAnalyzed { get; init; }
    public int InconsistentPayeeCount { get; init; }
    public int AffectedTransactionCount { get; init; }
    public IReadOnlyList<InconsistentPayeeDto> InconsistentPayees { get; init; } = [];
}

/// <summary>
/// One payee found in several categories, with its per-category counts.
/// </summary>
public record InconsistentPayeeDto()
{
    /// <summary>The normalized payee key shared by all transactions in this group.</summary>
    public string NormalizedPayee { get; init; }
    /// <summary>The display name of the payee as it appears in transactions.</summary>
    public string DisplayPayee { get; init; }
    /// <summary>Total number of transactions across all categories for this payee.</summary>
    public int TotalTransactionCount { get; init; }
    /// <summary>Breakdown of transaction counts per category.</summary>
    public IReadOnlyList<PayeeCategoryBreakdownDto> Categories { get; init; } = [];
}
