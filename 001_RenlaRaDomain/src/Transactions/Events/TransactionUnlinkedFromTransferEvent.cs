/*
 * Domain event record holding a transaction id and its former paired transaction's id.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Transactions.Events;

public record TransactionUnlinkedFromTransferEvent(
    TransactionId TransactionId,
    TransactionId FormerPairedTransactionId) : DomainEvent;
