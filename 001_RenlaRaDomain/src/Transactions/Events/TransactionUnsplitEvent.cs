/*
 * Domain event record carrying only the id of the transaction that was unsplit.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Transactions.Events;

public record TransactionUnsplitEvent(TransactionId TransactionId) : DomainEvent;
