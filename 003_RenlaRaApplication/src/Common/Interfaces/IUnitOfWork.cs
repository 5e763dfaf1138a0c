using RenlaRa.Domain.Common;

namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Abstraction for unit of work pattern.
/// </summary>
public interface IUnitOfWork : IDisposable
{
    /// <summary>
    /// Saves all changes made in this unit of work.
    /// </summary>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets domain events from tracked entities.
    /// </summary>
    IEnumerable<IDomainEvent> GetPendingDomainEvents();

    /// <summary>
    /// Starts a new database transaction.
    /// Use this to explicitly create a transaction boundary for operations.
    /// </summary>
    Task BeginTransactionAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Commits the current database transaction.
    /// </summary>
    Task CommitTransactionAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Rolls back the current database transaction.
    /// </summary>
    Task RollbackTransactionAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes an operation within a transaction with automatic commit/rollback.
    /// If the operation succeeds, commits. If it throws, rolls back.
    /// </summary>
    /// <param name="work">The operation to execute within the transaction.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task ExecuteInTransactionAsync(Func<CancellationToken, Task> work, CancellationToken cancellationToken = default);

    /// <summary>
    /// Clears the change tracker, detaching all tracked entities.
    /// Use this to reset the context after operations that encounter errors.
    /// </summary>
    void ClearChangeTracker();
}
