using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Transactions.Events;

/// <summary>Raised when a transaction is moved to a different account.</summary>
public record TransactionMovedEvent(
    TransactionId TransactionId,
    AccountId OldAccountId,
    AccountId NewAccountId) : DomainEvent;
