/*
 * Carries the input for recording one investment transaction: the account, security and action,
 * with share count, per-share price, an optional commission and memo, and a cash-deduction flag.
 */
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.DTOs;

public record CreateInvestmentTransactionRequest
{
    public Guid AccountId { get; init; }
    public DateOnly Date { get; init; }
    public InvestmentAction Action { get; init; }
    public Guid SecurityId { get; init; }
    public decimal Shares { get; init; }
    public decimal PricePerShare { get; init; }
    public decimal? Commission { get; init; }
    public string? Memo { get; init; }
    public bool DeductFromCash { get; init; }
}
