using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;
namespace RenlaRa.Domain.Categorization.Events;

/// <summary>
/// Domain event raised when category visibility is changed.
/// </summary>
public record CategoryHiddenChangedEvent(
    CategoryId CategoryId,
    bool IsHidden) : DomainEvent;
