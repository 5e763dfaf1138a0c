/*
 * Carries one dated price record for a security, linked by its Guid, for display.
 */
namespace RenlaRa.Application.Investments.DTOs;

/// <summary>
/// DTO for price history data display
/// </summary>
public record PriceHistoryDto
{
    public Guid Id { get; init; }
    public Guid SecurityId { get; init; }
    public DateTime PriceDate { get; init; }
    public decimal ClosePrice { get; init; }
    /// <summary>
    /// Only the close is required; open, high, low and volume may be absent.
    /// </summary>
    public decimal? OpenPrice { get; init; }
    public decimal? HighPrice { get; init; }
    public decimal? LowPrice { get; init; }
    public long? Volume { get; init; }
    public string? Source { get; init; }
}
