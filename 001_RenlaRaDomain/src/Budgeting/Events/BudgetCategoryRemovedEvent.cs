using RenlaRa.Domain.Common;


namespace RenlaRa.Domain.Budgeting.Events
{
    /// <summary>
    /// Evento de dominio que representa la eliminación de una categoría de un presupuesto.
    /// Se emite cuando se remueve una categoría del presupuesto.
    /// </summary>
    public record BudgetCategoryRemovedEvent(
        BudgetId BudgetId,
        BudgetCategoryId BudgetCategoryId,
        Guid CategoryId) : IDomainEvent
    {
        /// <summary>
        /// Read-only and set by the initializer, so callers cannot supply or backdate it; it always
        /// reflects construction time in UTC.
        /// </summary>
        public DateTime OccurredOn { get; } = DateTime.UtcNow;
    }
}
