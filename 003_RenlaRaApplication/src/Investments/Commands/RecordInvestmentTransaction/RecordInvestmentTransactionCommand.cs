using MediatR;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.RecordInvestmentTransaction;

/// <summary>
/// Command to record a buy, sell, dividend or dividend reinvestment in an investment account
/// </summary>
public record RecordInvestmentTransactionCommand : IRequest<Guid>
{
    public Guid AccountId { get; init; }

    public DateOnly Date { get; init; }

    public Guid SecurityId { get; init; }

    public InvestmentAction Action { get; init; }

    /// <summary>
    /// For Dividend this is not read; only PricePerShare is used.
    /// </summary>
    public decimal Shares { get; init; }

    /// <summary>
    /// For Dividend this carries the total dividend amount rather than a per-share price.
    /// </summary>
    public decimal PricePerShare { get; init; }

    public decimal? Commission { get; init; }

    public string? Memo { get; init; }
}
