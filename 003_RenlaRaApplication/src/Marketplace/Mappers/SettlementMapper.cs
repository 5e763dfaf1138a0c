/*
 * Turns a settlement and its lines into flat DTOs, unwrapping typed identifiers and money values
 * into their raw values and amounts. The two methods are independent: ToDto does not call
 * ToLineDto and summarises a settlement's lines only as a total count and an unmapped count, so
 * line details need a separate ToLineDto call for each line.
 */
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Mappers;

public static class SettlementMapper
{
    /// <summary>
    /// A stored net payout of exactly zero is replaced by gross minus fees minus refunds, with tax
    /// left out; for example gross 100, fees 15 and refunds 5 give 80. The currency code is read
    /// from NetPayout alone. The account name comes only from the caller and stays null when it is
    /// omitted.
    /// </summary>
    public static SettlementDto ToDto(Settlement settlement, string? accountName = null) =>
        new()
        {
            Id                   = settlement.Id.Value,
            MarketplaceAccountId = settlement.MarketplaceAccountId.Value,
            MarketplaceAccountName = accountName,
            ExternalSettlementId = settlement.ExternalSettlementId,
            PeriodStart          = settlement.PeriodStart,
            PeriodEnd            = settlement.PeriodEnd,
            DepositDate          = settlement.DepositDate,
            GrossSales           = settlement.GrossSales.Amount,
            TotalFees            = settlement.TotalFees.Amount,
            TotalRefunds         = settlement.TotalRefunds.Amount,
            TotalTax             = settlement.TotalTax.Amount,
            NetPayout            = settlement.NetPayout.Amount != 0 ? settlement.NetPayout.Amount
                                     : settlement.GrossSales.Amount - settlement.TotalFees.Amount - settlement.TotalRefunds.Amount,
            CurrencyCode         = settlement.NetPayout.Currency.Code,
            Status               = settlement.Status,
            ImportSource         = settlement.ImportSource,
            LineCount            = settlement.Lines.Count,
            UnmappedLineCount    = settlement.Lines.Count(l => l.MappingConfidence == MappingConfidence.Unmapped),
            CreatedAt            = settlement.CreatedAt,
        };

    /// <summary>
    /// The facilitator flag defaults to false, so a tax line is flagged only when the caller passes
    /// true. AppliedFeeMappingId is filled from AppliedMappingRuleId, and mapping identifiers that
    /// are null stay null.
    /// </summary>
    public static SettlementLineDto ToLineDto(SettlementLine line, bool isMarketplaceFacilitator = false) =>
        new()
        {
            Id                    = line.Id.Value,
            PostingDate           = line.PostingDate,
            TransactionType       = line.TransactionType,
            AmountDescription     = line.AmountDescription,
            NormalizedDescription = line.NormalizedDescription,
            Amount                = line.Amount.Amount,
            CurrencyCode          = line.Amount.Currency.Code,
            OrderId               = line.OrderId,
            Sku                   = line.Sku,
            LineCategory          = line.LineCategory,
            MappingConfidence     = line.MappingConfidence,
            MappedCategoryId      = line.MappedCategoryId?.Value,
            MappedAccountId       = line.MappedAccountId?.Value,
            AppliedFeeMappingId   = line.AppliedMappingRuleId?.Value,
            AccrualDate           = line.AccrualDate,
            FiscalMonth           = line.FiscalMonth,
            FiscalYear            = line.FiscalYear,
            // MFT: only flag when this is an MFT marketplace AND the line is tax
            IsMarketplaceFacilitatorTax = isMarketplaceFacilitator && line.LineCategory == SettlementLineCategory.Tax,
        };
}
