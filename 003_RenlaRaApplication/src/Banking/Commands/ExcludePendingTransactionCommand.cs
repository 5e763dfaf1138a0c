/*
 * Command to exclude a pending transaction, optionally naming a matched transaction.
 */
using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Banking.Commands;

public record ExcludePendingTransactionCommand(
    Guid PendingTransactionId,
    Guid? MatchedTransactionId = null) : ICommand<bool>, IRequest<bool>;
