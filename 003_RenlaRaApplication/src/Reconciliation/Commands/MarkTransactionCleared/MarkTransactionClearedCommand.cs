/*
 * Carries the transaction and reconciliation ids for marking one transaction as cleared.
 */
using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Reconciliation.Commands.MarkTransactionCleared;

public record MarkTransactionClearedCommand(Guid TransactionId, Guid ReconciliationId) : ICommand;
