/*
 * Domain event record pairing a transaction id with the id of the added tag.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Transactions.Events;

public record TransactionTagAddedEvent(
    TransactionId TransactionId,
    TagId TagId) : DomainEvent;
