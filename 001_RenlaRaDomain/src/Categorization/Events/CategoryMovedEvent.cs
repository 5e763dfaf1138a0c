using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;
namespace RenlaRa.Domain.Categorization.Events;

/// <summary>
/// Domain event raised when a category is moved.
/// </summary>
public record CategoryMovedEvent(
    CategoryId CategoryId,
    CategoryId OldParentId,
    CategoryId NewParentId,
    string OldFullPath,
    string NewFullPath) : DomainEvent;
