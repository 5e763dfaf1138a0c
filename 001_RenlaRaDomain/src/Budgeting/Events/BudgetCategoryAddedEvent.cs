using RenlaRa.Domain.Common;


namespace RenlaRa.Domain.Budgeting.Events
{
    /// <summary>
    /// Evento de dominio que representa la adición de una categoría a un presupuesto.
    /// Se emite cuando se agrega una nueva categoría con su monto planificado.
    /// </summary>
    public record BudgetCategoryAddedEvent(
        BudgetId BudgetId,
        BudgetCategoryId BudgetCategoryId,
        Guid CategoryId,
        string CategoryName,
        decimal Amount) : IDomainEvent
    {
        /// <summary>
        /// Captured in UTC when the record is constructed. Because equality includes it, identical
        /// additions raised at different moments are distinct events.
        /// </summary>
        public DateTime OccurredOn { get; } = DateTime.UtcNow;
    }
}
