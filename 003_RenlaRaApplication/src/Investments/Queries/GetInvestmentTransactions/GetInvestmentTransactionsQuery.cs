/*
 * Request for a list of investment transactions. Every filter is optional, and the handler picks
 * which combination it honours.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;

namespace RenlaRa.Application.Investments.Queries.GetInvestmentTransactions;

public record GetInvestmentTransactionsQuery : IRequest<IReadOnlyList<InvestmentTransactionDto>>
{
    public Guid? AccountId { get; init; }
    public Guid? SecurityId { get; init; }
    public DateOnly? StartDate { get; init; }
    public DateOnly? EndDate { get; init; }
    public int? Limit { get; init; }
}
