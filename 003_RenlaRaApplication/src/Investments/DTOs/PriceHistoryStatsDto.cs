/*
 * Summarizes a security's stored price history by record count, date range and most recent close.
 */
namespace RenlaRa.Application.Investments.DTOs;

/// <summary>
/// Statistics about a security's price history
/// </summary>
public record PriceHistoryStatsDto
{
    public Guid SecurityId { get; init; }
    public string Symbol { get; init; } = string.Empty;
    public int RecordCount { get; init; }
    /// <summary>
    /// Nullable, so either end of the range may be absent.
    /// </summary>
    public DateTime? EarliestDate { get; init; }
    public DateTime? LatestDate { get; init; }
    public decimal? LatestClosePrice { get; init; }
}
