/*
 * Carries the input for recording a dividend paid by one security into one account, with optional
 * reinvestment share count and price.
 */
namespace RenlaRa.Application.Investments.DTOs;

public record CreateDividendRequest
{
    public Guid AccountId { get; init; }
    public DateOnly Date { get; init; }
    public Guid SecurityId { get; init; }
    public decimal Amount { get; init; }
    public bool Reinvest { get; init; }
    public decimal? ReinvestShares { get; init; }
    public decimal? ReinvestPricePerShare { get; init; }
    public string? Memo { get; init; }
}
