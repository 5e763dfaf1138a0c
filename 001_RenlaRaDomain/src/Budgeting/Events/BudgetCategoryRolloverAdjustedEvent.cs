using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Budgeting.Events;

/// <summary>
/// Fired when the rollover amount of a budget category is adjusted
/// </summary>
public record BudgetCategoryRolloverAdjustedEvent(
    BudgetId BudgetId,
    BudgetCategoryId BudgetCategoryId,
    Guid CategoryId,
    decimal OldAmount,
    decimal NewAmount
) : IDomainEvent
{
    /// <summary>
    /// Captured in UTC at construction; copies made with a with-expression keep this original
    /// timestamp.
    /// </summary>
    public DateTime OccurredOn { get; } = DateTime.UtcNow;
}
