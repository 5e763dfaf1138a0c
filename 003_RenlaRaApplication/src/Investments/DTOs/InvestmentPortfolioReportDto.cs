namespace RenlaRa.Application.Investments.DTOs;

/// <summary>
/// Portfolio summary report with aggregated totals and individual holdings.
/// </summary>
public record InvestmentPortfolioReportDto
{
    public decimal TotalMarketValue { get; init; }
    public decimal TotalCostBasis { get; init; }
    public decimal TotalGainLoss { get; init; }
    public decimal TotalGainLossPercent { get; init; }
    public decimal TotalDayChange { get; init; }
    public decimal TotalDayChangePercent { get; init; }
    /// <summary>
    /// Starts as an empty list when no initializer sets it, so readers get zero rows rather than
    /// null.
    /// </summary>
    public List<PortfolioHoldingRowDto> Holdings { get; init; } = [];
}
