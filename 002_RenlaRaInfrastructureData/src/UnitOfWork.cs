/*
 * Exposes the scoped RenlaRaDbContext for saving and for one explicit transaction at a time, held
 * in _transaction. Begin opens it. Commit saves and commits. Rollback rolls back. Commit and
 * Rollback both always dispose and clear it, so Begin can be called again afterwards.
 * ExecuteInTransactionAsync combines these steps.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;

namespace RenlaRa.Infrastructure.Data;

/// <summary>
/// The scope's unit of work: it shares the scoped context with the repositories, so a save writes
/// everything they staged.
/// </summary>
public class UnitOfWork : IUnitOfWork
{
    private readonly RenlaRaDbContext _context;
    /// <summary>
    /// Null whenever no transaction is open. Every method below relies on this to decide what to
    /// do.
    /// </summary>
    private IDbContextTransaction? _transaction;

    public UnitOfWork(RenlaRaDbContext context)
    {
        _context = context;
    }

    public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
        => _context.SaveChangesAsync(cancellationToken);

    public IEnumerable<IDomainEvent> GetPendingDomainEvents()
        => _context.PeekDomainEvents();

    public async Task BeginTransactionAsync(CancellationToken cancellationToken = default)
    {
        // Transactions do not nest here. A second Begin throws instead of opening an inner
        // transaction.
        if (_transaction is not null)
            throw new InvalidOperationException("A transaction is already in progress.");
        _transaction = await _context.Database.BeginTransactionAsync(cancellationToken);
    }

    public async Task CommitTransactionAsync(CancellationToken cancellationToken = default)
    {
        if (_transaction is null)
            throw new InvalidOperationException("No transaction is in progress.");
        try
        {
            // Saving first writes the tracked changes inside the transaction, so the commit
            // includes them.
            await _context.SaveChangesAsync(cancellationToken);
            await _transaction.CommitAsync(cancellationToken);
        }
        finally
        {
            // Even a failed save or commit clears the field, so the next Begin does not throw.
            await _transaction.DisposeAsync();
            _transaction = null;
        }
    }

    public async Task RollbackTransactionAsync(CancellationToken cancellationToken = default)
    {
        // Rollback with nothing open does nothing, so error paths can call it without checking
        // first.
        if (_transaction is null)
            return;
        try
        {
            await _transaction.RollbackAsync(cancellationToken);
        }
        finally
        {
            await _transaction.DisposeAsync();
            _transaction = null;
        }
    }

    /// <summary>
    /// Runs the work in its own transaction and saves; any exception rolls everything back and is
    /// rethrown. Inside an already open transaction the work simply joins it.
    /// </summary>
    public async Task ExecuteInTransactionAsync(Func<CancellationToken, Task> work, CancellationToken cancellationToken = default)
    {
        if (_transaction is not null)
        {
            // Joining means no save and no commit here. The code that opened the transaction
            // commits it, and an exception reaches that code.
            await work(cancellationToken);
            return;
        }

        await BeginTransactionAsync(cancellationToken);
        try
        {
            await work(cancellationToken);
            await CommitTransactionAsync(cancellationToken);
        }
        catch
        {
            // If the commit itself failed, its finally block has already cleared _transaction, so
            // this rollback returns at once.
            await RollbackTransactionAsync(cancellationToken);
            throw;
        }
    }

    public void ClearChangeTracker() => _context.ChangeTracker.Clear();

    public void Dispose()
    {
        // An open transaction is disposed without a commit. The context itself is not disposed
        // here.
        _transaction?.Dispose();
        _transaction = null;
        GC.SuppressFinalize(this);
    }
}
