/*
 * Immutable summary for one marketplace account: gross sales, fees, net payout, clearing balance
 * and its balanced flag, plus counts of settlements, unmapped fees and pending reconciliations;
 * every value is set on construction, and the flag is stored rather than computed.
 */
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.DTOs;

public record MarketplaceSummaryDto
{
    public Guid MarketplaceAccountId { get; init; }
    public string AccountName { get; init; }
    public MarketplacePlatform Platform { get; init; }
    public decimal TotalGrossSales { get; init; }
    public decimal TotalFees { get; init; }
    public decimal TotalNetPayout { get; init; }
    public decimal ClearingBalance { get; init; }
    public bool IsClearingBalanced { get; init; }
    public int SettlementCount { get; init; }
    public int UnmappedFeeCount { get; init; }
    public int PendingReconciliationCount { get; init; }
}
