/*
 * Domain event record for an import into one account, with its source, transaction count and date
 * range.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Transactions.Events;

public record TransactionsImportedEvent(
    AccountId AccountId,
    string ImportSource,
    int TransactionCount,
    DateOnly StartDate,
    DateOnly EndDate) : DomainEvent;
