/*
 * Request that asks for one investment transaction, identified by its Guid.
 */
using MediatR;
using RenlaRa.Application.Investments.DTOs;

namespace RenlaRa.Application.Investments.Queries.GetInvestmentTransactionById;

public record GetInvestmentTransactionByIdQuery : IRequest<InvestmentTransactionDto?>
{
    public Guid TransactionId { get; init; }
}
