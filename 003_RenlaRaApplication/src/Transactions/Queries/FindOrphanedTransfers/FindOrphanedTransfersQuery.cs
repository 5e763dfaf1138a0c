/*
 * Defines a parameterless query for transfer problems and the flat record returned per flagged
 * transaction, with its account name, date, payee, amount, pair id and problem kind.
 */
using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Transactions.Queries.FindOrphanedTransfers;

public record FindOrphanedTransfersQuery : IQuery<IReadOnlyList<OrphanedTransferDto>>;

public record OrphanedTransferDto
{
    public Guid TransactionId { get; init; }
    public string? AccountName { get; init; }
    public DateOnly Date { get; init; }
    public string? Payee { get; init; }
    public decimal Amount { get; init; }
    public Guid? TransferPairId { get; init; }
    public OrphanedTransferProblem Problem { get; init; }
}
