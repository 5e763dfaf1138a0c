using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;
namespace RenlaRa.Domain.Categorization.Events;

/// <summary>
/// Domain event raised when a category is renamed.
/// </summary>
public record CategoryRenamedEvent(
    CategoryId CategoryId,
    string OldName,
    string NewName) : DomainEvent;
