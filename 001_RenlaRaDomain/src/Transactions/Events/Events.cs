using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Enums;

namespace RenlaRa.Domain.Transactions.Events;

/// <summary>TransactionUpdated ドメインイベント。</summary>
public record TransactionUpdatedEvent(
    TransactionId TransactionId,
    string PropertyName) : DomainEvent;

/// <summary>TransactionAmountChanged ドメインイベント。</summary>
public record TransactionAmountChangedEvent(
    TransactionId TransactionId,
    Money OldAmount,
    Money NewAmount) : DomainEvent;

/// <summary>TransactionCategorized ドメインイベント。</summary>
public record TransactionCategorizedEvent(
    TransactionId TransactionId,
    CategoryId? OldCategoryId,
    CategoryId? NewCategoryId) : DomainEvent;

/// <summary>TransactionBusinessTypeChanged ドメインイベント。</summary>
public record TransactionBusinessTypeChangedEvent(
    TransactionId TransactionId,
    BusinessType OldBusinessType,
    BusinessType NewBusinessType,
    BusinessId? BusinessId) : DomainEvent;

/// <summary>TransactionStatusChanged ドメインイベント。</summary>
public record TransactionStatusChangedEvent(
    TransactionId TransactionId,
    TransactionStatus OldStatus,
    TransactionStatus NewStatus) : DomainEvent;

/// <summary>TransactionReconciled ドメインイベント。</summary>
public record TransactionReconciledEvent(
    TransactionId TransactionId) : DomainEvent;

/// <summary>TransactionUnreconciled ドメインイベント。</summary>
public record TransactionUnreconciledEvent(
    TransactionId TransactionId) : DomainEvent;

/// <summary>TransactionVoided ドメインイベント。</summary>
public record TransactionVoidedEvent(
    TransactionId TransactionId) : DomainEvent;

/// <summary>TransactionDeleted ドメインイベント。</summary>
public record TransactionDeletedEvent(
    TransactionId TransactionId,
    AccountId AccountId) : DomainEvent;
