using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Transactions.Events;

/// <summary>
/// Domain event raised when a new transaction is created.
/// </summary>
public record TransactionCreatedEvent(
    TransactionId TransactionId,
    AccountId AccountId,
    DateOnly Date,
    Money Amount,
    string PayeeName) : DomainEvent;
