/*
 * Reads and writes BillReminder records through an EF Core context passed into the constructor.
 * List queries filter on IsActive, IsBusiness or NextDueDate windows, eager-load Payments, and
 * sort by NextDueDate and then Payee. Add, Update and Delete only stage changes in the context's
 * change tracker, and nothing here calls SaveChanges, so the caller must save through the same
 * context instance. The count and sum methods run as database aggregates without loading any
 * entities.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Billing;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Repository implementation for BillReminder aggregate.
/// </summary>
public class BillReminderRepository : IBillReminderRepository
{
    /// <summary>
    /// Shared by every method and never disposed here, so its lifetime belongs to whoever supplies
    /// it.
    /// </summary>
    private readonly RenlaRaDbContext _context;

    public BillReminderRepository(RenlaRaDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// This query has no Include, so the reminder's Payments are not loaded by it; use
    /// GetByIdWithPaymentsAsync when payments are needed.
    /// </summary>
    public async Task<BillReminder?> GetByIdAsync(BillReminderId id, CancellationToken cancellationToken = default)
    {
        return await _context.BillReminders.FirstOrDefaultAsync(b => b.Id == id, cancellationToken);
    }

    public async Task<BillReminder?> GetByIdWithPaymentsAsync(BillReminderId id, CancellationToken cancellationToken = default)
    {
        return await _context.BillReminders
            .Include(b => b.Payments)
            .FirstOrDefaultAsync(b => b.Id == id, cancellationToken);
    }

    public async Task<IReadOnlyList<BillReminder>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        return await _context.BillReminders
            .Include(b => b.Payments)
            .OrderBy(b => b.NextDueDate)
            .ThenBy(b => b.Payee)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<BillReminder>> GetActiveAsync(CancellationToken cancellationToken = default)
    {
        return await _context.BillReminders
            .Include(b => b.Payments)
            .Where(b => b.IsActive)
            .OrderBy(b => b.NextDueDate)
            .ThenBy(b => b.Payee)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// The comparison is strict, so a bill due exactly on asOfDate is not overdue. With asOfDate on
    /// day 10, a bill due on day 9 is returned and one due on day 10 is not.
    /// </summary>
    public async Task<IReadOnlyList<BillReminder>> GetOverdueAsync(DateOnly asOfDate, CancellationToken cancellationToken = default)
    {
        return await _context.BillReminders
            .Include(b => b.Payments)
            .Where(b => b.IsActive && b.NextDueDate < asOfDate)
            .OrderBy(b => b.NextDueDate)
            .ThenBy(b => b.Payee)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Both bounds are inclusive, so startDate equal to endDate returns the bills due on that
    /// single day, and startDate after endDate returns an empty list.
    /// </summary>
    public async Task<IReadOnlyList<BillReminder>> GetDueInRangeAsync(DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default)
    {
        return await _context.BillReminders
            .Include(b => b.Payments)
            .Where(b => b.IsActive && b.NextDueDate >= startDate && b.NextDueDate <= endDate)
            .OrderBy(b => b.NextDueDate)
            .ThenBy(b => b.Payee)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// The window starts from the local machine's DateTime.Today, but there is no lower bound, so
    /// active bills already past due are included too. With days = 30, today as day 1 gives an
    /// endDate of day 31.
    /// </summary>
    public async Task<IReadOnlyList<BillReminder>> GetUpcomingAsync(int days = 30, CancellationToken cancellationToken = default)
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        var endDate = today.AddDays(days);

        return await _context.BillReminders
            .Include(b => b.Payments)
            .Where(b => b.IsActive && b.NextDueDate <= endDate)
            .OrderBy(b => b.NextDueDate)
            .ThenBy(b => b.Payee)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Every active bill and its payments are loaded before filtering, so cost grows with the
    /// number of active bills. Unlike the other lists, the result is ordered by NextDueDate only,
    /// with no Payee tiebreak.
    /// </summary>
    public async Task<IReadOnlyList<BillReminder>> GetRemindersToShowAsync(DateOnly asOfDate, CancellationToken cancellationToken = default)
    {
        // Get all active bills where the reminder date has arrived but the due date has not passed
        var activeBills = await _context.BillReminders
            .Include(b => b.Payments)
            .Where(b => b.IsActive)
            .ToListAsync(cancellationToken);

        // Filter in memory because EF Core can't translate the domain methods
        return activeBills
            .Where(b => b.ReminderDate <= asOfDate && b.NextDueDate >= asOfDate)
            .OrderBy(b => b.NextDueDate)
            .ToList();
    }

    public async Task<IReadOnlyList<BillReminder>> GetBusinessBillsAsync(CancellationToken cancellationToken = default)
    {
        return await _context.BillReminders
            .Include(b => b.Payments)
            .Where(b => b.IsBusiness && b.IsActive)
            .OrderBy(b => b.NextDueDate)
            .ThenBy(b => b.Payee)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<BillReminder>> GetPersonalBillsAsync(CancellationToken cancellationToken = default)
    {
        return await _context.BillReminders
            .Include(b => b.Payments)
            .Where(b => !b.IsBusiness && b.IsActive)
            .OrderBy(b => b.NextDueDate)
            .ThenBy(b => b.Payee)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// This stages an insert that is written to the database only when the context is saved.
    /// </summary>
    public async Task AddAsync(BillReminder billReminder, CancellationToken cancellationToken = default)
    {
        await _context.BillReminders.AddAsync(billReminder, cancellationToken);
    }

    /// <summary>
    /// No I/O happens here, so a completed task is returned. The entity is marked Modified and
    /// written on the next save.
    /// </summary>
    public Task UpdateAsync(BillReminder billReminder, CancellationToken cancellationToken = default)
    {
        _context.BillReminders.Update(billReminder);
        return Task.CompletedTask;
    }

    /// <summary>
    /// This marks the entity Deleted, and the row is removed only when the context is saved.
    /// </summary>
    public Task DeleteAsync(BillReminder billReminder, CancellationToken cancellationToken = default)
    {
        _context.BillReminders.Remove(billReminder);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(BillReminderId id, CancellationToken cancellationToken = default)
    {
        return await _context.BillReminders.AnyAsync(b => b.Id == id, cancellationToken);
    }

    public async Task<int> GetActiveCountAsync(CancellationToken cancellationToken = default)
    {
        return await _context.BillReminders.CountAsync(b => b.IsActive, cancellationToken);
    }

    /// <summary>
    /// This uses the same predicate as GetOverdueAsync, so a change to one should be mirrored in
    /// the other to keep the count and the list in agreement.
    /// </summary>
    public async Task<int> GetOverdueCountAsync(DateOnly asOfDate, CancellationToken cancellationToken = default)
    {
        return await _context.BillReminders.CountAsync(b => b.IsActive && b.NextDueDate < asOfDate, cancellationToken);
    }

    /// <summary>
    /// This sums EstimatedAmount.Amount in the database using the same filter as
    /// GetDueInRangeAsync. It returns 0 when no bill matches.
    /// </summary>
    public async Task<decimal> GetTotalDueInRangeAsync(DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default)
    {
        return await _context.BillReminders
            .Where(b => b.IsActive && b.NextDueDate >= startDate && b.NextDueDate <= endDate)
            .SumAsync(b => b.EstimatedAmount.Amount, cancellationToken);
    }
}
