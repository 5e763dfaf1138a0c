using RenlaRa.Domain.Marketplace;

namespace RenlaRa.Application.Marketplace.Interfaces;

/// <summary>
/// Normalised line item parsed from any marketplace source.
/// Every adapter maps its native fields to this common shape.
/// </summary>
public record ParsedSettlementLine(
    DateOnly PostingDate,
    string TransactionType,    // raw native string e.g. "Order", "Commission"
    string AmountDescription,  // raw description
    decimal Amount,
    string CurrencyCode,
    string? OrderId,
    string? Sku,
    string? Marketplace,
    int RowNumber);            // 1-based row in source file

/// <summary>
/// Lines keep their native strings here; NetPayoutAmount is taken as given and may be zero when the
/// source reports none.
/// </summary>
public record ParsedSettlement(
    string ExternalSettlementId,
    DateOnly PeriodStart,
    DateOnly PeriodEnd,
    DateOnly? DepositDate,
    decimal NetPayoutAmount,
    string CurrencyCode,
    IReadOnlyList<ParsedSettlementLine> Lines);

/// <summary>
/// ErrorMessage and LastSyncAt are nullable, so a status can be reported before any sync has
/// happened.
/// </summary>
public record MarketplaceConnectionStatus(
    bool IsConnected,
    string? ErrorMessage,
    DateTime? LastSyncAt = null);
