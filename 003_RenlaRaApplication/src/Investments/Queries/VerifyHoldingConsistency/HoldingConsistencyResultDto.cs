/*
 * Carries the outcome of comparing manual holdings' share counts with the sums of their
 * quantity-affecting transactions. It holds one discrepancy record per mismatched holding, plus
 * counts for the whole run.
 */
namespace RenlaRa.Application.Investments.Queries.VerifyHoldingConsistency;

/// <summary>
/// Represents a discrepancy found in a manual holding's share count.
/// </summary>
public record HoldingDiscrepancyDto
{
    public Guid HoldingId { get; init; }
    public string AccountName { get; init; } = string.Empty;
    public string Symbol { get; init; } = string.Empty;
    public string SecurityName { get; init; } = string.Empty;
    public decimal HoldingShares { get; init; }
    public decimal ExpectedSharesFromTransactions { get; init; }
    /// <summary>
    /// Holding shares minus expected shares, so a positive value means the holding shows more
    /// shares than its transactions add up to.
    /// </summary>
    public decimal Difference { get; init; }
    public int TransactionCount { get; init; }
}

/// <summary>
/// Result of a holding consistency verification.
/// </summary>
public record HoldingConsistencyResultDto
{
    public int TotalHoldingsChecked { get; init; }
    public int ConsistentCount { get; init; }
    public int InconsistentCount { get; init; }
    public int SyncedHoldingsSkipped { get; init; }
    public IReadOnlyList<HoldingDiscrepancyDto> Discrepancies { get; init; } = Array.Empty<HoldingDiscrepancyDto>();
    /// <summary>
    /// True also when no holdings were checked at all.
    /// </summary>
    public bool IsFullyConsistent => InconsistentCount == 0;
}
