/*
 * Immutable event records for changes to an account: type, closing, reopening, archiving, balance,
 * bank connection links, institution and usage type, each deriving from DomainEvent and keyed by
 * AccountId.
 */
using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Accounts.Events;

public record AccountTypeChangedEvent(
    AccountId AccountId,
    AccountType OldType,
    AccountType NewType) : DomainEvent;

public record AccountClosedEvent(
    AccountId AccountId,
    Money FinalBalance) : DomainEvent;

public record AccountReopenedEvent(
    AccountId AccountId) : DomainEvent;

public record AccountArchivedEvent(
    AccountId AccountId) : DomainEvent;

/// <summary>
/// Both balances are carried, so a handler can work out the change, e.g. 100 to 140 is +40, without
/// loading the account.
/// </summary>
public record AccountBalanceChangedEvent(
    AccountId AccountId,
    Money OldBalance,
    Money NewBalance) : DomainEvent;

public record BankConnectionLinkedEvent(
    AccountId AccountId,
    BankConnectionId ConnectionId) : DomainEvent;

public record BankConnectionUnlinkedEvent(
    AccountId AccountId,
    BankConnectionId ConnectionId) : DomainEvent;

public record AccountInstitutionUpdatedEvent(
    AccountId AccountId,
    Institution NewInstitution) : DomainEvent;

/// <summary>
/// Unlike the other events here, this one also carries a BusinessId next to the account.
/// </summary>
public record AccountUsageTypeChangedEvent(
    AccountId AccountId,
    UsageType OldUsageType,
    UsageType NewUsageType,
    BusinessId BusinessId) : DomainEvent;
