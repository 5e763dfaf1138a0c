/*
 * Domain event record pairing a transaction id with the id of the removed tag.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Transactions.Events;

public record TransactionTagRemovedEvent(
    TransactionId TransactionId,
    TagId TagId) : DomainEvent;
