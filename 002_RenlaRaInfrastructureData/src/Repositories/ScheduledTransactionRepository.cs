/*
 * Reads and stages changes to scheduled transactions through an Entity Framework Core context
 * supplied by the constructor. Query methods turn their filters and sorting into database queries,
 * except the generation check, which loads active schedules and filters them in memory. Add,
 * update and delete only mark entities in the context's change tracker, so nothing is written
 * until the caller saves that context.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class ScheduledTransactionRepository : IScheduledTransactionRepository
{
	private readonly RenlaRaDbContext _context;

	public ScheduledTransactionRepository(RenlaRaDbContext context)
	{
		_context = context;
	}

	public async Task<ScheduledTransaction?> GetByIdAsync(ScheduledTransactionId id, CancellationToken cancellationToken = default) =>
		await _context.ScheduledTransactions
			.FirstOrDefaultAsync(s => s.Id == id, cancellationToken);

	/// <summary>
	/// Ties on NextDueDate are broken by Payee, as in most list queries here; the paused list sorts
	/// by Payee alone.
	/// </summary>
	public async Task<IReadOnlyList<ScheduledTransaction>> GetAllAsync(CancellationToken cancellationToken = default) =>
		await _context.ScheduledTransactions
			.OrderBy(s => s.NextDueDate)
			.ThenBy(s => s.Payee)
			.ToListAsync(cancellationToken);

	public async Task<IReadOnlyList<ScheduledTransaction>> GetByAccountAsync(AccountId accountId, CancellationToken cancellationToken = default) =>
		await _context.ScheduledTransactions
			.Where(s => s.AccountId == accountId)
			.OrderBy(s => s.NextDueDate)
			.ThenBy(s => s.Payee)
			.ToListAsync(cancellationToken);

	public async Task<IReadOnlyList<ScheduledTransaction>> GetActiveAsync(CancellationToken cancellationToken = default) =>
		await _context.ScheduledTransactions
			.Where(s => s.IsActive)
			.OrderBy(s => s.NextDueDate)
			.ThenBy(s => s.Payee)
			.ToListAsync(cancellationToken);

	public async Task<IReadOnlyList<ScheduledTransaction>> GetPausedAsync(CancellationToken cancellationToken = default) =>
		await _context.ScheduledTransactions
			.Where(s => !s.IsActive)
			.OrderBy(s => s.Payee)
			.ToListAsync(cancellationToken);

	/// <summary>
	/// Both bounds are inclusive and paused schedules are excluded, so a start date after the end
	/// date yields an empty list.
	/// </summary>
	public async Task<IReadOnlyList<ScheduledTransaction>> GetDueInRangeAsync(
		DateOnly startDate,
		DateOnly endDate,
		CancellationToken cancellationToken = default) =>
		await _context.ScheduledTransactions
			.Where(s => s.IsActive && s.NextDueDate >= startDate && s.NextDueDate <= endDate)
			.OrderBy(s => s.NextDueDate)
			.ThenBy(s => s.Payee)
			.ToListAsync(cancellationToken);

	public async Task<IReadOnlyList<ScheduledTransaction>> GetReadyToGenerateAsync(
		DateOnly asOfDate,
		CancellationToken cancellationToken = default)
	{
		// Get all active schedules and filter in memory since ShouldGenerateOn is a method
		var activeSchedules = await _context.ScheduledTransactions
			.Where(s => s.IsActive)
			.ToListAsync(cancellationToken);

		// After the in-memory filter, the result is sorted by NextDueDate only, with no Payee
		// tie-break.
		return activeSchedules
			.Where(s => s.ShouldGenerateOn(asOfDate))
			.OrderBy(s => s.NextDueDate)
			.ToList();
	}

	public async Task<IReadOnlyList<ScheduledTransaction>> GetUpcomingAsync(
		int days = 14,
		CancellationToken cancellationToken = default)
	{
		// Today comes from the local machine clock; with the default of 14 days the window ends
		// fourteen days after today, inclusive, and there is no lower bound, so overdue active
		// schedules are returned too.
		var today = DateOnly.FromDateTime(DateTime.Today);
		var endDate = today.AddDays(days);

		return await _context.ScheduledTransactions
			.Where(s => s.IsActive && s.NextDueDate <= endDate)
			.OrderBy(s => s.NextDueDate)
			.ThenBy(s => s.Payee)
			.ToListAsync(cancellationToken);
	}

	public async Task AddAsync(ScheduledTransaction scheduledTransaction, CancellationToken cancellationToken = default)
	{
		// Only starts tracking the entity as added; the insert happens when the context is saved.
		await _context.ScheduledTransactions.AddAsync(scheduledTransaction, cancellationToken);
	}

	public Task UpdateAsync(ScheduledTransaction scheduledTransaction, CancellationToken cancellationToken = default)
	{
		// Update marks the entity as modified without touching the database, so a completed task
		// is returned at once.
		_context.ScheduledTransactions.Update(scheduledTransaction);
		return Task.CompletedTask;
	}

	public Task DeleteAsync(ScheduledTransaction scheduledTransaction, CancellationToken cancellationToken = default)
	{
		// Remove marks the entity as deleted; the row goes away on the next save.
		_context.ScheduledTransactions.Remove(scheduledTransaction);
		return Task.CompletedTask;
	}

	public async Task<bool> ExistsAsync(ScheduledTransactionId id, CancellationToken cancellationToken = default) =>
		await _context.ScheduledTransactions.AnyAsync(s => s.Id == id, cancellationToken);

	public async Task<int> GetActiveCountAsync(CancellationToken cancellationToken = default) =>
		await _context.ScheduledTransactions.CountAsync(s => s.IsActive, cancellationToken);

	/// <summary>
	/// Overdue schedules count as well, because only the upper bound asOfDate is checked.
	/// </summary>
	public async Task<int> GetDueOrOverdueCountAsync(DateOnly asOfDate, CancellationToken cancellationToken = default) =>
		await _context.ScheduledTransactions
			.CountAsync(s => s.IsActive && s.NextDueDate <= asOfDate, cancellationToken);
}
