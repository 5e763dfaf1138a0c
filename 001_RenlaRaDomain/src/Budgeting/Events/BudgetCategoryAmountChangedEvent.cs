using RenlaRa.Domain.Common;

namespace RenlaRa.Domain.Budgeting.Events
{
    /// <summary>
    /// Evento de dominio que representa el cambio en el monto planificado de una categoría.
    /// Se emite cuando se modifica el monto de una categoría específica.
    /// </summary>
    public record BudgetCategoryAmountChangedEvent(
        BudgetId BudgetId,
        BudgetCategoryId BudgetCategoryId,
        Guid CategoryId,
        decimal OldAmount,
        decimal NewAmount) : IDomainEvent
    {
        /// <summary>
        /// Taken from the UTC clock when the event is built, not when the amount is stored. A with
        /// copy changing NewAmount keeps this timestamp.
        /// </summary>
        public DateTime OccurredOn { get; } = DateTime.UtcNow;
    }
}
