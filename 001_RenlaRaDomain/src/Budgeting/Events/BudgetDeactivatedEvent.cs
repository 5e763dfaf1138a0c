using RenlaRa.Domain.Common;


namespace RenlaRa.Domain.Budgeting.Events
{
    /// <summary>
    /// Evento de dominio que representa la desactivación de un presupuesto.
    /// Se emite cuando un presupuesto transiciona de Active a Inactive.
    /// </summary>
    public record BudgetDeactivatedEvent(BudgetId BudgetId) : IDomainEvent
    {
        /// <summary>
        /// Fixed at construction in UTC; a copy made with a with expression keeps this original
        /// timestamp.
        /// </summary>
        public DateTime OccurredOn { get; } = DateTime.UtcNow;
    }
}
