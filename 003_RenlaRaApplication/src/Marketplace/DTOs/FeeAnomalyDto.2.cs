/*
 * Mutable record of one settlement's fee ratio against an average; Deviation is stored as
 * supplied, not computed here.
 */
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.DTOs
{
    public class FeeAnomalyDto
    {
        public string SettlementId { get; set; } = null!;
        public MarketplacePlatform Platform { get; set; }
        public DateOnly? DepositDate { get; set; }
        public decimal FeeRatio { get; set; }
        public decimal AverageRatio { get; set; }
        public decimal Deviation { get; set; }
    }
}
