/*
 * Domain event record holding a transaction id and the id of its paired transaction.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Transactions.Events;

public record TransactionLinkedAsTransferEvent(
    TransactionId TransactionId,
    TransactionId PairedTransactionId) : DomainEvent;
