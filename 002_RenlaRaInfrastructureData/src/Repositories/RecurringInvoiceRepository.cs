using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Repository implementation for RecurringInvoice persistence using Entity Framework Core.
/// </summary>
/// <remarks>
/// Manages recurring invoice templates with:
/// - Template customer and line items
/// - Generation schedule (frequency, next generation date)
/// - Status tracking (Active vs Paused)
/// - Query methods for ready-to-generate recurrences
/// - Support for batch processing
/// </remarks>
public class RecurringInvoiceRepository : IRecurringInvoiceRepository
{
    /// <summary>
    /// The repository shares this context with other repositories in the same unit of work, so
    /// tracked changes from Add, Update and Delete are saved together.
    /// </summary>
    private readonly RenlaRaDbContext _context;

    /// <summary>
    /// Initializes a new instance of the <see cref="RecurringInvoiceRepository"/> class.
    /// </summary>
    /// <param name="context">The database context.</param>
    public RecurringInvoiceRepository(RenlaRaDbContext context)
    {
        // The context is injected, and its lifetime is owned by the container rather than this
        // class.
        _context = context;
    }

    /// <summary>
    /// Retrieves a recurring invoice by its unique identifier.
    /// </summary>
    /// <param name="id">The recurring invoice identifier.</param>
    /// <param name="cancellationToken">Cancellation token for async operation.</param>
    /// <returns>The recurring invoice if found; otherwise, null.</returns>
    /// <remarks>
    /// Loads the template line items ordered by line number.
    /// </remarks>
    public async Task<RecurringInvoice?> GetByIdAsync(RecurringInvoiceId id, CancellationToken cancellationToken = default)
    {
        // The filtered Include sorts the loaded line items by LineNumber, so callers receive them
        // in line order without sorting again.
        return await _context.RecurringInvoices
            .Include(ri => ri.TemplateLineItems.OrderBy(li => li.LineNumber))
            .FirstOrDefaultAsync(ri => ri.Id == id, cancellationToken);
    }

    /// <summary>
    /// Retrieves a recurring invoice by its unique identifier.
    /// </summary>
    /// <param name="id">The recurring invoice identifier.</param>
    /// <param name="cancellationToken">Cancellation token for async operation.</param>
    /// <returns>The recurring invoice if found; otherwise, null.</returns>
    /// <remarks>
    /// Loads the template line items ordered by line number.
    /// </remarks>
    public async Task<RecurringInvoice?> GetByIdWithGeneratedInvoicesAsync(RecurringInvoiceId id, CancellationToken cancellationToken = default)
    {
        // Same query and Include as GetByIdAsync, returning the template with its ordered line
        // items.
        return await _context.RecurringInvoices
            .Include(ri => ri.TemplateLineItems.OrderBy(li => li.LineNumber))
            .FirstOrDefaultAsync(ri => ri.Id == id, cancellationToken);
    }

    /// <summary>
    /// Retrieves all recurring invoices.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for async operation.</param>
    /// <returns>Collection of all recurring invoices.</returns>
    public async Task<IReadOnlyList<RecurringInvoice>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        // Newest templates come first. Every line item is loaded too, so the result grows with the
        // whole table.
        return await _context.RecurringInvoices
            .Include(ri => ri.TemplateLineItems.OrderBy(li => li.LineNumber))
            .OrderByDescending(ri => ri.CreatedAt)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Retrieves all active recurring invoices.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for async operation.</param>
    /// <returns>Collection of active recurring invoices.</returns>
    public async Task<IReadOnlyList<RecurringInvoice>> GetActiveAsync(CancellationToken cancellationToken = default)
    {
        // Active templates are ordered by next generation date, so the soonest due comes first.
        return await _context.RecurringInvoices
            .Include(ri => ri.TemplateLineItems.OrderBy(li => li.LineNumber))
            .Where(ri => ri.Status == RecurringInvoiceStatus.Active)
            .OrderBy(ri => ri.NextGenerationDate)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Retrieves all paused recurring invoices.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for async operation.</param>
    /// <returns>Collection of paused recurring invoices.</returns>
    public async Task<IReadOnlyList<RecurringInvoice>> GetPausedAsync(CancellationToken cancellationToken = default)
    {
        // Paused templates are listed with the most recently paused first.
        return await _context.RecurringInvoices
            .Include(ri => ri.TemplateLineItems.OrderBy(li => li.LineNumber))
            .Where(ri => ri.Status == RecurringInvoiceStatus.Paused)
            .OrderByDescending(ri => ri.PausedDate)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Retrieves recurring invoices by status.
    /// </summary>
    /// <param name="status">The status to filter by.</param>
    /// <param name="cancellationToken">Cancellation token for async operation.</param>
    /// <returns>Collection of recurring invoices with the specified status.</returns>
    public async Task<IReadOnlyList<RecurringInvoice>> GetByStatusAsync(
        RecurringInvoiceStatus status,
        CancellationToken cancellationToken = default)
    {
        // Results are ordered by next generation date whatever status is requested. The
        // paused-only list above orders by pause date instead.
        return await _context.RecurringInvoices
            .Include(ri => ri.TemplateLineItems.OrderBy(li => li.LineNumber))
            .Where(ri => ri.Status == status)
            .OrderBy(ri => ri.NextGenerationDate)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Retrieves all recurring invoices for a specific customer.
    /// </summary>
    /// <param name="customerId">The customer identifier.</param>
    /// <param name="cancellationToken">Cancellation token for async operation.</param>
    /// <returns>Collection of recurring invoices for the customer.</returns>
    public async Task<IReadOnlyList<RecurringInvoice>> GetByCustomerIdAsync(
        CustomerId customerId,
        CancellationToken cancellationToken = default)
    {
        // Only templates for this customer are returned, newest first. If the customer has none,
        // the list is empty rather than null.
        return await _context.RecurringInvoices
            .Include(ri => ri.TemplateLineItems.OrderBy(li => li.LineNumber))
            .Where(ri => ri.CustomerId == customerId)
            .OrderByDescending(ri => ri.CreatedAt)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Retrieves all recurring invoices that are ready to be generated (Active status and due on asOfDate).
    /// </summary>
    /// <param name="asOfDate">The date to check against.</param>
    /// <param name="cancellationToken">Cancellation token for async operation.</param>
    /// <returns>Collection of recurring invoices ready for generation.</returns>
    /// <remarks>
    /// Filters at application level after fetching Active recurrences.
    /// </remarks>
    public async Task<IReadOnlyList<RecurringInvoice>> GetReadyToGenerateAsync(DateOnly asOfDate, CancellationToken cancellationToken = default)
    {
        // First get all active recurrences with their line items,
        // then filter in memory using the ShouldGenerateOn method which handles frequency logic
        return await _context.RecurringInvoices
            .Include(ri => ri.TemplateLineItems.OrderBy(li => li.LineNumber))
            .Where(ri => ri.Status == RecurringInvoiceStatus.Active)
            .ToListAsync(cancellationToken)
            .ContinueWith<IReadOnlyList<RecurringInvoice>>(
                t => t.Result
                    .Where(ri => ri.ShouldGenerateOn(asOfDate))
                    .ToList(),
                cancellationToken);
    }

    /// <summary>
    /// Retrieves all recurring invoices scheduled to generate within a date range.
    /// </summary>
    /// <param name="startDate">The start date of the range.</param>
    /// <param name="endDate">The end date of the range.</param>
    /// <param name="cancellationToken">Cancellation token for async operation.</param>
    /// <returns>Collection of recurring invoices scheduled in the range.</returns>
    public async Task<IReadOnlyList<RecurringInvoice>> GetDueInRangeAsync(
        DateOnly startDate,
        DateOnly endDate,
        CancellationToken cancellationToken = default)
    {
        // Both bounds are inclusive, so a template whose next generation date equals startDate or
        // endDate is returned. If startDate is later than endDate, nothing matches. Only the
        // stored NextGenerationDate is checked here; the frequency logic in ShouldGenerateOn is
        // not applied.
        return await _context.RecurringInvoices
            .Include(ri => ri.TemplateLineItems.OrderBy(li => li.LineNumber))
            .Where(ri => ri.Status == RecurringInvoiceStatus.Active &&
                         ri.NextGenerationDate >= startDate &&
                         ri.NextGenerationDate <= endDate)
            .OrderBy(ri => ri.NextGenerationDate)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Searches recurring invoices by name or customer.
    /// </summary>
    /// <param name="searchTerm">The search term (matches name or customer).</param>
    /// <param name="cancellationToken">Cancellation token for async operation.</param>
    /// <returns>Collection of matching recurring invoices.</returns>
    public async Task<IReadOnlyList<RecurringInvoice>> SearchAsync(string searchTerm, CancellationToken cancellationToken = default)
    {
        // The term is lowercased and trimmed once here, and the queries below compare it against
        // lowercased names, so matching ignores case and surrounding spaces in the term. For
        // example, "  Acme " becomes "acme" and matches a name stored as "ACME Ltd". The term must
        // not be null, because ToLower would throw before any query runs. An empty or all-space
        // term reduces to an empty string, which every name contains.
        var normalizedSearch = searchTerm.ToLower().Trim();

        // First find customer IDs matching the search term, then filter recurrences
        var matchingCustomerIds = await _context.Customers
            .Where(c => c.Name.ToLower().Contains(normalizedSearch))
            .Select(c => c.Id)
            .ToListAsync(cancellationToken);

        // The customer IDs were fetched in a separate query, so here they act as a fixed list
        // inside this query. A template is returned if its own name matches or its customer's name
        // matches. A template that matches both ways still appears only once, because the filter
        // is applied per row.
        return await _context.RecurringInvoices
            .Include(ri => ri.TemplateLineItems.OrderBy(li => li.LineNumber))
            .Where(ri => ri.Name.ToLower().Contains(normalizedSearch) ||
                         matchingCustomerIds.Contains(ri.CustomerId))
            .OrderByDescending(ri => ri.CreatedAt)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Gets the count of recurring invoices by status.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token for async operation.</param>
    /// <returns>Dictionary of status to count.</returns>
    public async Task<Dictionary<RecurringInvoiceStatus, int>> GetStatusCountsAsync(CancellationToken cancellationToken = default)
    {
        // The grouping runs in the database, so only one row per status comes back rather than
        // every template.
        var counts = await _context.RecurringInvoices
            .GroupBy(ri => ri.Status)
            .Select(g => new { Status = g.Key, Count = g.Count() })
            .ToListAsync(cancellationToken);

        // Only statuses that have at least one template appear as keys. Callers must treat a
        // missing key as zero rather than index it directly.
        return counts.ToDictionary(x => x.Status, x => x.Count);
    }

    /// <summary>
    /// Adds a new recurring invoice to the repository.
    /// </summary>
    /// <param name="recurringInvoice">The recurring invoice to add.</param>
    /// <param name="cancellationToken">Cancellation token for async operation.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public async Task AddAsync(RecurringInvoice recurringInvoice, CancellationToken cancellationToken = default)
    {
        // This only starts tracking the entity as Added. Nothing is written until SaveChanges is
        // called on the shared context.
        await _context.RecurringInvoices.AddAsync(recurringInvoice, cancellationToken);
    }

    /// <summary>
    /// Updates an existing recurring invoice in the repository.
    /// </summary>
    /// <param name="recurringInvoice">The recurring invoice to update.</param>
    /// <param name="cancellationToken">Cancellation token for async operation.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public Task UpdateAsync(RecurringInvoice recurringInvoice, CancellationToken cancellationToken = default)
    {
        // Update marks the whole graph reachable from this entity as Modified, including the
        // template line items. On save, every column is written, not just the changed ones.
        _context.RecurringInvoices.Update(recurringInvoice);
        // No I/O happens here; the change is persisted when the context is saved.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Deletes a recurring invoice from the repository.
    /// </summary>
    /// <param name="recurringInvoice">The recurring invoice to delete.</param>
    /// <param name="cancellationToken">Cancellation token for async operation.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public Task DeleteAsync(RecurringInvoice recurringInvoice, CancellationToken cancellationToken = default)
    {
        // Remove marks the entity as Deleted, and the row is removed on the next save. What
        // happens to its line items depends on the delete behaviour configured in the model.
        _context.RecurringInvoices.Remove(recurringInvoice);
        // Like UpdateAsync, this completes at once because only change tracking is affected.
        return Task.CompletedTask;
    }
}
