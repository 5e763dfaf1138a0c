namespace RenlaRa.Domain.Billing;

/// <summary>
/// Repository interface for BillReminder aggregate.
/// Manages bill reminders for internal reminder tracking.
/// Note: Does NOT find due dates in user files - reminders only.
/// </summary>
public interface IBillReminderRepository
{
    /// <summary>
    /// Gets a bill reminder by its ID.
    /// </summary>
    /// <param name="id">The bill reminder ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The bill reminder or null if not found.</returns>
    Task<BillReminder?> GetByIdAsync(
        BillReminderId id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a bill reminder with its payments.
    /// </summary>
    /// <param name="id">The bill reminder ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The bill reminder with payments or null if not found.</returns>
    Task<BillReminder?> GetByIdWithPaymentsAsync(
        BillReminderId id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all bill reminders.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of all bill reminders.</returns>
    Task<IReadOnlyList<BillReminder>> GetAllAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all active bill reminders (excludes archived).
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of active bill reminders.</returns>
    Task<IReadOnlyList<BillReminder>> GetActiveAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets overdue bill reminders as of a specific date.
    /// </summary>
    /// <param name="asOfDate">The date to check against.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of overdue reminders, ordered by due date.</returns>
    Task<IReadOnlyList<BillReminder>> GetOverdueAsync(
        DateOnly asOfDate,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets bill reminders due within a date range.
    /// </summary>
    /// <param name="startDate">Start date.</param>
    /// <param name="endDate">End date.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of reminders due in range, ordered by due date.</returns>
    Task<IReadOnlyList<BillReminder>> GetDueInRangeAsync(
        DateOnly startDate,
        DateOnly endDate,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets upcoming bill reminders within the next N days.
    /// </summary>
    /// <param name="days">Number of days to look ahead (default: 30).</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of upcoming reminders, ordered by due date.</returns>
    Task<IReadOnlyList<BillReminder>> GetUpcomingAsync(
        int days = 30,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets reminders that should be shown to the user.
    /// Includes overdue bills and bills approaching due date with ShowOnStartup = true.
    /// </summary>
    /// <param name="asOfDate">Current date to check against.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of reminders to show, sorted by urgency.</returns>
    Task<IReadOnlyList<BillReminder>> GetRemindersToShowAsync(
        DateOnly asOfDate,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets business bill reminders for the Reports module.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of business bill reminders.</returns>
    Task<IReadOnlyList<BillReminder>> GetBusinessBillsAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets personal bill reminders.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of personal bill reminders.</returns>
    Task<IReadOnlyList<BillReminder>> GetPersonalBillsAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Adds a new bill reminder.
    /// </summary>
    /// <param name="billReminder">The bill reminder to add.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task AddAsync(
        BillReminder billReminder,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates an existing bill reminder.
    /// </summary>
    /// <param name="billReminder">The bill reminder to update.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task UpdateAsync(
        BillReminder billReminder,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a bill reminder.
    /// </summary>
    /// <param name="billReminder">The bill reminder to delete.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task DeleteAsync(
        BillReminder billReminder,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks if a bill reminder exists.
    /// </summary>
    /// <param name="id">The bill reminder ID.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if exists.</returns>
    Task<bool> ExistsAsync(
        BillReminderId id,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the count of active bill reminders.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Count of active reminders.</returns>
    Task<int> GetActiveCountAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the count of overdue bill reminders.
    /// </summary>
    /// <param name="asOfDate">Date to check against.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Count of overdue reminders.</returns>
    Task<int> GetOverdueCountAsync(
        DateOnly asOfDate,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the total amount due for bills in a date range.
    /// </summary>
    /// <param name="startDate">Start date.</param>
    /// <param name="endDate">End date.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Total amount due.</returns>
    Task<decimal> GetTotalDueInRangeAsync(
        DateOnly startDate,
        DateOnly endDate,
        CancellationToken cancellationToken = default);
}
