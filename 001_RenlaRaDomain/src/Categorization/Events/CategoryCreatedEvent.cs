using System;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;
namespace RenlaRa.Domain.Categorization.Events;

/// <summary>
/// Domain event raised when a category is created.
/// </summary>
public record CategoryCreatedEvent(
    CategoryId CategoryId,
    string Name,
    CategoryType Type,
    CategoryUsageType UsageType,
    CategoryId ParentId) : DomainEvent;
