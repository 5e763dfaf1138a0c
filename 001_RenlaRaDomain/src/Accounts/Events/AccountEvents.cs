/*
 * Domain events for creating an account, carrying its type, financial class and opening balance,
 * and for renaming it, carrying both names.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Accounts.Events;

public record AccountCreatedEvent(
    AccountId AccountId,
    string Name,
    AccountType AccountType,
    FinancialClass FinancialClass,
    Money OpeningBalance) : DomainEvent;

public record AccountRenamedEvent(
    AccountId AccountId,
    string OldName,
    string NewName) : DomainEvent;
