/*
 * Domain event record holding a transaction id and the number of its splits.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Transactions.Events;

public record TransactionSplitEvent(
    TransactionId TransactionId,
    int SplitCount) : DomainEvent;
