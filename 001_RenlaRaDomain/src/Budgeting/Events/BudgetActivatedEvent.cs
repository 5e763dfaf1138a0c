using RenlaRa.Domain.Common;


namespace RenlaRa.Domain.Budgeting.Events
{
    /// <summary>
    /// Evento de dominio que representa la activación de un presupuesto.
    /// Se emite cuando un presupuesto transiciona de Inactive a Active.
    /// </summary>
    public record BudgetActivatedEvent(BudgetId BudgetId) : IDomainEvent
    {
        /// <summary>
        /// Set once at construction in UTC and never changed, so it records when the event was
        /// created, not when it is handled.
        /// </summary>
        public DateTime OccurredOn { get; } = DateTime.UtcNow;
    }
}
