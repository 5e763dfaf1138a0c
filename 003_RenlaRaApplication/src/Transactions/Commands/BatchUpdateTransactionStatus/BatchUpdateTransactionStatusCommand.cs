/*
 * Requests that every transaction in a list of ids be moved to one target status, returning a
 * batch result.
 */
using RenlaRa.Application.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Commands.BatchUpdateTransactionStatus;

public record BatchUpdateTransactionStatusCommand(
    IReadOnlyList<Guid> TransactionIds,
    TransactionStatus TargetStatus
) : ICommand<BatchUpdateStatusResult>;
