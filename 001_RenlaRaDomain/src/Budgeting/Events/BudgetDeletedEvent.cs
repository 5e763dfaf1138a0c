using RenlaRa.Domain.Common;


namespace RenlaRa.Domain.Budgeting.Events
{
    /// <summary>
    /// Evento de dominio que representa la eliminación de un presupuesto.
    /// Se emite cuando un presupuesto se marca como eliminado (soft delete).
    /// </summary>
    public record BudgetDeletedEvent(BudgetId BudgetId, string Name, int Year) : IDomainEvent
    {
        /// <summary>
        /// Record equality compares this field too, so two deletions of the same budget are never
        /// equal unless created at the same tick.
        /// </summary>
        public DateTime OccurredOn { get; } = DateTime.UtcNow;
    }
}
