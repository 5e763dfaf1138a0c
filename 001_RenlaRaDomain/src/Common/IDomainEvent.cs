/*
 * Each domain event exposes the time it occurred.
 */
namespace RenlaRa.Domain.Common;






public interface IDomainEvent
{
    DateTime OccurredOn { get; }
}
