namespace RenlaRa.Application.Investments.DTOs;

/// <summary>
/// Represents a single holding row in the portfolio.
/// </summary>
public record PortfolioHoldingRowDto(
    string Symbol,
    string Name,
    string SecurityType,
    string AccountName,
    Guid AccountId,
    decimal Shares,
    decimal PricePerShare,
    decimal MarketValue,
    decimal CostBasis,
    decimal GainLoss,
    decimal GainLossPercent,
    decimal? DayChange,
    decimal? DayChangePercent);
