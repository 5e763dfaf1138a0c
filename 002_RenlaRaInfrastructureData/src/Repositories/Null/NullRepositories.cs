/*
 * Empty repositories implement the scheduling, billing, vehicle, mileage-entry and customer
 * repository interfaces without any storage behind them. Every lookup by id yields null, every
 * list query an empty list or sequence, every existence or name check false, and every count or
 * total zero. Every add, update, delete or set-default call finishes without effect. Because
 * nothing is kept, a write followed by a read of the same item still finds nothing. Each result is
 * an already completed task, and no method reads its arguments or cancellation token.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Billing;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Mileage;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Infrastructure.Data.Repositories.Null;

/// <summary>
/// Null implementation of IScheduledTransactionRepository for when DB is not configured.
/// Returns empty collections.
/// </summary>
public class NullScheduledTransactionRepository : IScheduledTransactionRepository
{
    /// <summary>
    /// Returns a completed task holding null, so a caller's not-found branch runs for every id,
    /// including one just passed to AddAsync.
    /// </summary>
    public Task<ScheduledTransaction?> GetByIdAsync(ScheduledTransactionId id, CancellationToken cancellationToken = default)
        => Task.FromResult<ScheduledTransaction?>(null);

    /// <summary>
    /// The collection expression builds an empty list typed as IReadOnlyList, so callers can read
    /// Count and iterate without a null check; it holds zero items whatever was added before.
    /// </summary>
    public Task<IReadOnlyList<ScheduledTransaction>> GetAllAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<ScheduledTransaction>>([]);

    public Task<IReadOnlyList<ScheduledTransaction>> GetByAccountAsync(AccountId accountId, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<ScheduledTransaction>>([]);

    /// <summary>
    /// Active and paused queries both come back empty, so the two lists never overlap and never
    /// hold anything to act upon.
    /// </summary>
    public Task<IReadOnlyList<ScheduledTransaction>> GetActiveAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<ScheduledTransaction>>([]);

    public Task<IReadOnlyList<ScheduledTransaction>> GetPausedAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<ScheduledTransaction>>([]);

    /// <summary>
    /// The date bounds are neither compared nor checked; a range whose start falls after its end
    /// still gives an empty list rather than an error.
    /// </summary>
    public Task<IReadOnlyList<ScheduledTransaction>> GetDueInRangeAsync(DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<ScheduledTransaction>>([]);

    /// <summary>
    /// Nothing is reported as ready, so a generation loop driven by this result processes no items
    /// for any date.
    /// </summary>
    public Task<IReadOnlyList<ScheduledTransaction>> GetReadyToGenerateAsync(DateOnly asOfDate, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<ScheduledTransaction>>([]);

    /// <summary>
    /// The days argument, 14 by default, is ignored; 0, 14 or a negative value all produce the same
    /// empty list.
    /// </summary>
    public Task<IReadOnlyList<ScheduledTransaction>> GetUpcomingAsync(int days = 14, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<ScheduledTransaction>>([]);

    /// <summary>
    /// Completes at once without storing the item, so later GetByIdAsync, ExistsAsync and
    /// GetAllAsync calls do not see it.
    /// </summary>
    public Task AddAsync(ScheduledTransaction scheduledTransaction, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    public Task UpdateAsync(ScheduledTransaction scheduledTransaction, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    public Task DeleteAsync(ScheduledTransaction scheduledTransaction, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    /// <summary>
    /// Answers false for every id, in agreement with GetByIdAsync returning null.
    /// </summary>
    public Task<bool> ExistsAsync(ScheduledTransactionId id, CancellationToken cancellationToken = default)
        => Task.FromResult(false);

    /// <summary>
    /// Both counts are zero, matching the empty lists from GetActiveAsync and the due-range
    /// queries.
    /// </summary>
    public Task<int> GetActiveCountAsync(CancellationToken cancellationToken = default)
        => Task.FromResult(0);

    public Task<int> GetDueOrOverdueCountAsync(DateOnly asOfDate, CancellationToken cancellationToken = default)
        => Task.FromResult(0);
}

/// <summary>
/// Null implementation of IBillReminderRepository for when DB is not configured.
/// Returns empty collections.
/// </summary>
public class NullBillReminderRepository : IBillReminderRepository
{
    public Task<BillReminder?> GetByIdAsync(BillReminderId id, CancellationToken cancellationToken = default)
        => Task.FromResult<BillReminder?>(null);

    /// <summary>
    /// Behaves like GetByIdAsync: no reminder, and therefore no payments, is returned for any id.
    /// </summary>
    public Task<BillReminder?> GetByIdWithPaymentsAsync(BillReminderId id, CancellationToken cancellationToken = default)
        => Task.FromResult<BillReminder?>(null);

    public Task<IReadOnlyList<BillReminder>> GetAllAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<BillReminder>>([]);

    public Task<IReadOnlyList<BillReminder>> GetActiveAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<BillReminder>>([]);

    /// <summary>
    /// With an empty overdue list here and a zero from GetOverdueCountAsync, any view built from
    /// either shows nothing overdue.
    /// </summary>
    public Task<IReadOnlyList<BillReminder>> GetOverdueAsync(DateOnly asOfDate, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<BillReminder>>([]);

    public Task<IReadOnlyList<BillReminder>> GetDueInRangeAsync(DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<BillReminder>>([]);

    /// <summary>
    /// The default lookahead here is 30 days rather than 14; the value is not used, so the result
    /// is empty either way.
    /// </summary>
    public Task<IReadOnlyList<BillReminder>> GetUpcomingAsync(int days = 30, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<BillReminder>>([]);

    public Task<IReadOnlyList<BillReminder>> GetRemindersToShowAsync(DateOnly asOfDate, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<BillReminder>>([]);

    /// <summary>
    /// Business and personal queries both return empty lists, so their union stays empty too.
    /// </summary>
    public Task<IReadOnlyList<BillReminder>> GetBusinessBillsAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<BillReminder>>([]);

    public Task<IReadOnlyList<BillReminder>> GetPersonalBillsAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<BillReminder>>([]);

    /// <summary>
    /// Writes are accepted and discarded; the task completes at once and no later query reflects
    /// the change.
    /// </summary>
    public Task AddAsync(BillReminder billReminder, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    public Task UpdateAsync(BillReminder billReminder, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    public Task DeleteAsync(BillReminder billReminder, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    public Task<bool> ExistsAsync(BillReminderId id, CancellationToken cancellationToken = default)
        => Task.FromResult(false);

    public Task<int> GetActiveCountAsync(CancellationToken cancellationToken = default)
        => Task.FromResult(0);

    public Task<int> GetOverdueCountAsync(DateOnly asOfDate, CancellationToken cancellationToken = default)
        => Task.FromResult(0);

    /// <summary>
    /// Returns decimal zero (the m suffix) rather than null, so totals can be added or shown
    /// directly; the date range is not inspected.
    /// </summary>
    public Task<decimal> GetTotalDueInRangeAsync(DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default)
        => Task.FromResult(0m);
}

/// <summary>
/// Null implementation of IVehicleRepository for when DB is not configured.
/// Returns empty collections.
/// </summary>
public class NullVehicleRepository : IVehicleRepository
{
    /// <summary>
    /// The short ct parameter name differs from other members, but it is handled the same way:
    /// ignored, with a null result.
    /// </summary>
    public Task<Vehicle?> GetByIdAsync(VehicleId id, CancellationToken ct = default)
        => Task.FromResult<Vehicle?>(null);

    /// <summary>
    /// Two GetAllAsync overloads exist: this one returns an empty IEnumerable sequence, while the
    /// one taking activeOnly returns an empty IReadOnlyList; both hold zero vehicles.
    /// </summary>
    public Task<IEnumerable<Vehicle>> GetAllAsync(CancellationToken ct = default)
        => Task.FromResult(Enumerable.Empty<Vehicle>());

    public Task AddAsync(Vehicle entity, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task UpdateAsync(Vehicle entity, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task DeleteAsync(Vehicle entity, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task<bool> ExistsAsync(VehicleId id, CancellationToken ct = default)
        => Task.FromResult(false);

    /// <summary>
    /// activeOnly does not change the result; true and false both give an empty list.
    /// </summary>
    public Task<IReadOnlyList<Vehicle>> GetAllAsync(bool activeOnly = false, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Vehicle>>([]);

    /// <summary>
    /// No default vehicle is ever present, even after SetDefaultAsync, since that call records
    /// nothing.
    /// </summary>
    public Task<Vehicle?> GetDefaultAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<Vehicle?>(null);

    public Task SetDefaultAsync(VehicleId vehicleId, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    /// <summary>
    /// Reports no clash for any name, so a caller's duplicate-name check always passes;
    /// excludeVehicleId is not consulted.
    /// </summary>
    public Task<bool> NameExistsAsync(string name, VehicleId? excludeVehicleId = null, CancellationToken cancellationToken = default)
        => Task.FromResult(false);

    /// <summary>
    /// Zero entries for every vehicle, consistent with NullMileageEntryRepository.GetByVehicleAsync
    /// returning an empty list.
    /// </summary>
    public Task<int> GetMileageEntryCountAsync(VehicleId vehicleId, CancellationToken cancellationToken = default)
        => Task.FromResult(0);
}

/// <summary>
/// Null implementation of IMileageEntryRepository for when DB is not configured.
/// Returns empty collections.
/// </summary>
public class NullMileageEntryRepository : IMileageEntryRepository
{
    public Task<MileageEntry?> GetByIdAsync(MileageEntryId id, CancellationToken ct = default)
        => Task.FromResult<MileageEntry?>(null);

    public Task<IEnumerable<MileageEntry>> GetAllAsync(CancellationToken ct = default)
        => Task.FromResult(Enumerable.Empty<MileageEntry>());

    public Task AddAsync(MileageEntry entity, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task UpdateAsync(MileageEntry entity, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task DeleteAsync(MileageEntry entity, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task<bool> ExistsAsync(MileageEntryId id, CancellationToken ct = default)
        => Task.FromResult(false);

    public Task<IReadOnlyList<MileageEntry>> GetByDateRangeAsync(DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<MileageEntry>>([]);

    /// <summary>
    /// The optional start and end dates are not read; omitting them or passing any pair gives the
    /// same empty list.
    /// </summary>
    public Task<IReadOnlyList<MileageEntry>> GetByVehicleAsync(VehicleId vehicleId, DateOnly? startDate = null, DateOnly? endDate = null, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<MileageEntry>>([]);

    /// <summary>
    /// Builds a new MileageSummary from four zero arguments on each call, so callers receive a
    /// non-null summary object instead of null.
    /// </summary>
    public Task<MileageSummary> GetSummaryAsync(DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default)
        => Task.FromResult(new MileageSummary(0, 0, 0, 0));

    public Task<IReadOnlyList<VehicleMileageSummary>> GetSummaryByVehicleAsync(DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<VehicleMileageSummary>>([]);

    /// <summary>
    /// The year is not checked; any value, including one in the future, yields the same all-zero
    /// summary as GetSummaryAsync.
    /// </summary>
    public Task<MileageSummary> GetYearToDateSummaryAsync(int year, CancellationToken cancellationToken = default)
        => Task.FromResult(new MileageSummary(0, 0, 0, 0));

    /// <summary>
    /// Neither the search term nor the maxResults limit of 50 is read; an empty term gives the same
    /// empty result as any other.
    /// </summary>
    public Task<IReadOnlyList<MileageEntry>> SearchAsync(string searchTerm, int maxResults = 50, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<MileageEntry>>([]);

    public Task<IReadOnlyList<MileageEntry>> GetByProjectAsync(Guid projectId, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<MileageEntry>>([]);

    public Task<IReadOnlyList<MileageEntry>> GetRecentAsync(int count = 10, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<MileageEntry>>([]);

    /// <summary>
    /// Location and purpose suggestions are empty lists for any prefix, so an autocomplete fed by
    /// them offers nothing.
    /// </summary>
    public Task<IReadOnlyList<string>> GetDistinctLocationsAsync(string? prefix = null, int maxResults = 20, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<string>>([]);

    public Task<IReadOnlyList<string>> GetDistinctPurposesAsync(string? prefix = null, int maxResults = 20, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<string>>([]);
}

/// <summary>
/// Null implementation of ICustomerRepository for when DB is not configured.
/// Returns empty collections.
/// </summary>
public class NullCustomerRepository : ICustomerRepository
{
    public Task<Customer?> GetByIdAsync(CustomerId id, CancellationToken cancellationToken = default)
        => Task.FromResult<Customer?>(null);

    public Task<IReadOnlyList<Customer>> GetAllAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Customer>>([]);

    public Task<IReadOnlyList<Customer>> GetActiveAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Customer>>([]);

    public Task<IReadOnlyList<Customer>> GetInactiveAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Customer>>([]);

    /// <summary>
    /// Returns empty regardless of the search term and activeOnly.
    /// </summary>
    public Task<IReadOnlyList<Customer>> SearchAsync(string searchTerm, bool activeOnly = true, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Customer>>([]);

    /// <summary>
    /// Even when ids are supplied the result is empty, so callers mapping ids to customers find no
    /// match for any of them.
    /// </summary>
    public Task<IReadOnlyList<Customer>> GetByIdsAsync(IEnumerable<CustomerId> ids, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<Customer>>([]);

    /// <summary>
    /// Name and email uniqueness checks both answer false, so validation based on them never
    /// reports a duplicate.
    /// </summary>
    public Task<bool> ExistsByNameAsync(string name, CustomerId? excludeId = null, CancellationToken cancellationToken = default)
        => Task.FromResult(false);

    public Task<bool> ExistsByEmailAsync(string email, CustomerId? excludeId = null, CancellationToken cancellationToken = default)
        => Task.FromResult(false);

    public Task AddAsync(Customer customer, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    public Task UpdateAsync(Customer customer, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    public Task DeleteAsync(Customer customer, CancellationToken cancellationToken = default)
        => Task.CompletedTask;

    public Task<bool> ExistsAsync(CustomerId id, CancellationToken cancellationToken = default)
        => Task.FromResult(false);

    /// <summary>
    /// Active and total counts are both zero, consistent with the empty GetActiveAsync and
    /// GetAllAsync lists.
    /// </summary>
    public Task<int> GetActiveCountAsync(CancellationToken cancellationToken = default)
        => Task.FromResult(0);

    public Task<int> GetTotalCountAsync(CancellationToken cancellationToken = default)
        => Task.FromResult(0);

    /// <summary>
    /// The list element is a named tuple of id and name; the type argument on FromResult fixes the
    /// element type so the empty collection expression matches the interface's return type.
    /// </summary>
    public Task<IReadOnlyList<(CustomerId Id, string Name)>> GetLookupAsync(bool activeOnly = true, CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<(CustomerId Id, string Name)>>([]);
}
