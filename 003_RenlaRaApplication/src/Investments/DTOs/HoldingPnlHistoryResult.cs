namespace RenlaRa.Application.Investments.DTOs;

/// <summary>
/// Daily profit-and-loss series per holding, the combined portfolio series and its summary.
/// </summary>
public record HoldingPnlHistoryResult
{
    public List<HoldingPnlSeriesDto> HoldingSeries { get; init; } = [];
    public List<PnlDataPointDto> CombinedSeries { get; init; } = [];
    public PnlSummaryDto? Summary { get; init; }
}

/// <summary>
/// Profit-and-loss series of one holding at historical closing prices.
/// </summary>
public record HoldingPnlSeriesDto
{
    public Guid HoldingId { get; init; }
    public Guid SecurityId { get; init; }
    public string Symbol { get; init; } = string.Empty;
    public string SecurityName { get; init; } = string.Empty;
    public decimal Shares { get; init; }
    public decimal CostBasis { get; init; }
    public List<PnlDataPointDto> DataPoints { get; init; } = [];
}
