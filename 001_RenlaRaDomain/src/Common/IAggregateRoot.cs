/*
 * Aggregate roots expose a read-only integer Version.
 */
namespace RenlaRa.Domain.Common;





public interface IAggregateRoot
{
    int Version { get; }
}
