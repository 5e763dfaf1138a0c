using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;
namespace RenlaRa.Domain.Categorization.Events;

/// <summary>
/// Domain event raised when category appearance is updated.
/// </summary>
public record CategoryAppearanceUpdatedEvent(
    CategoryId CategoryId,
    string Icon,
    string Color) : DomainEvent;
