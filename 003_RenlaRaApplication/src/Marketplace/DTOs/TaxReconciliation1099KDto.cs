namespace RenlaRa.Application.Marketplace.DTOs;

/// <summary>
/// Combined 1099-K reconciliation: gross sales down to net revenue, with the amounts that explain
/// the difference.
/// </summary>
public record TaxReconciliation1099KDto
{
    public decimal GrossSales { get; init; }
    public decimal MarketplaceFees { get; init; }
    public decimal RefundsIssued { get; init; }
    public decimal SalesTaxCollectedByPlatform { get; init; }
    public decimal ShippingReimbursements { get; init; }
    public decimal OtherAdjustments { get; init; }
    public decimal NetRevenue { get; init; }
    public decimal DifferenceExplained { get; init; }
    public decimal UnreconciledAmount { get; init; }
    public bool IsFullyReconciled { get; init; }
}
