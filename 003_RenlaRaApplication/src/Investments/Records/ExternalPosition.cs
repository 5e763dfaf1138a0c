namespace RenlaRa.Application.Investments.Records;

/// <summary>
/// Represents a raw position as reported by an external broker (e.g. SnapTrade).
/// Contains just enough information to synchronise with the domain model.
/// </summary>
public record ExternalPosition(
    string Symbol,
    string SymbolDescription,
    decimal Units,
    decimal Price,
    decimal? AveragePurchasePrice = null,
    decimal? OpenPnl = null,
    string? SecurityType = null,
    string Currency = "USD")
{
    /// <summary>
    /// The calculated market value: Units × Price.
    /// </summary>
    public decimal MarketValue => Units * Price;

    /// <summary>
    /// Implied cost basis if AveragePurchasePrice is available: Units × AveragePurchasePrice.
    /// </summary>
    public decimal? CostBasis => AveragePurchasePrice.HasValue ? Units * AveragePurchasePrice.Value : null;
}
