/*
 * Carries the edited fields of an existing investment transaction to its handler, which answers
 * true once the edit is saved and the balance recalculated.
 */
using MediatR;
using RenlaRa.Domain.Investments;

namespace RenlaRa.Application.Investments.Commands.UpdateInvestmentTransaction;

/// <summary>
/// Command to update an investment transaction.
/// </summary>
public record UpdateInvestmentTransactionCommand : IRequest<bool>
{
    public Guid TransactionId { get; init; }
    public Guid? AccountId { get; init; }
    public DateOnly Date { get; init; }
    public Guid SecurityId { get; init; }
    public InvestmentAction Action { get; init; }
    public decimal Shares { get; init; }
    /// <summary>
    /// For a Dividend action this value is read as the whole dividend amount.
    /// </summary>
    public decimal PricePerShare { get; init; }
    public decimal? Commission { get; init; }
    public string? Memo { get; init; }
}
