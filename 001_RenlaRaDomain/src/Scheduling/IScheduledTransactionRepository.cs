using RenlaRa.Domain.Accounts;

namespace RenlaRa.Domain.Scheduling;

/// <summary>
/// Repository interface for ScheduledTransaction aggregate
/// </summary>
public interface IScheduledTransactionRepository
{
    // ===== Queries =====

    /// <summary>
    /// Gets a scheduled transaction by ID
    /// </summary>
    Task<ScheduledTransaction?> GetByIdAsync(ScheduledTransactionId id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all scheduled transactions
    /// </summary>
    Task<IReadOnlyList<ScheduledTransaction>> GetAllAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets scheduled transactions for a specific account
    /// </summary>
    Task<IReadOnlyList<ScheduledTransaction>> GetByAccountAsync(AccountId accountId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets active (non-paused) scheduled transactions
    /// </summary>
    Task<IReadOnlyList<ScheduledTransaction>> GetActiveAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets paused scheduled transactions
    /// </summary>
    Task<IReadOnlyList<ScheduledTransaction>> GetPausedAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets scheduled transactions due within a date range
    /// </summary>
    Task<IReadOnlyList<ScheduledTransaction>> GetDueInRangeAsync(
        DateOnly startDate,
        DateOnly endDate,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets scheduled transactions that are ready to generate (due on or before the given date)
    /// </summary>
    Task<IReadOnlyList<ScheduledTransaction>> GetReadyToGenerateAsync(
        DateOnly asOfDate,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets upcoming scheduled transactions (for dashboard/preview)
    /// </summary>
    Task<IReadOnlyList<ScheduledTransaction>> GetUpcomingAsync(
        int days = 14,
        CancellationToken cancellationToken = default);

    // ===== Commands =====

    /// <summary>
    /// Adds a new scheduled transaction
    /// </summary>
    Task AddAsync(ScheduledTransaction scheduledTransaction, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates an existing scheduled transaction
    /// </summary>
    Task UpdateAsync(ScheduledTransaction scheduledTransaction, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a scheduled transaction
    /// </summary>
    Task DeleteAsync(ScheduledTransaction scheduledTransaction, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a scheduled transaction exists
    /// </summary>
    Task<bool> ExistsAsync(ScheduledTransactionId id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets count of active scheduled transactions
    /// </summary>
    Task<int> GetActiveCountAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets count of scheduled transactions due or overdue
    /// </summary>
    Task<int> GetDueOrOverdueCountAsync(DateOnly asOfDate, CancellationToken cancellationToken = default);
}
