/*
 * Reads and stages changes to AmazonCapture records through the EF Core context passed to the
 * constructor. Each query method builds a LINQ query on the AmazonCaptures set and runs it
 * asynchronously, and most list queries put the newest invoice date first. Add, Update and Delete
 * only mark entities in the context's change tracker and write nothing, so the same context must
 * be saved afterwards for a change to persist.
 */
using RenlaRa.Domain.Amazon;
using Microsoft.EntityFrameworkCore;

namespace RenlaRa.Infrastructure.Data.Repositories;

/// <summary>
/// Implementação do repositório de capturas do Amazon.
/// </summary>
public class AmazonCaptureRepository : IAmazonCaptureRepository
{
    private readonly RenlaRaDbContext _context;

    public AmazonCaptureRepository(RenlaRaDbContext context)
    {
        // Failing here on a null context makes every later query safe to dereference it.
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public async Task<AmazonCapture?> GetByIdAsync(AmazonCaptureId id, CancellationToken cancellationToken = default)
    {
        // Returns null when no capture has the id.
        return await _context.AmazonCaptures.FirstOrDefaultAsync(c => c.Id == id, cancellationToken);
    }

    public async Task<AmazonCapture?> GetBySignatureAsync(string signature, CancellationToken cancellationToken = default)
    {
        // If several captures share a signature, one is returned with no defined order;
        // SignatureExistsAsync checks for one without loading it.
        return await _context.AmazonCaptures.FirstOrDefaultAsync(c => c.CaptureSignature == signature, cancellationToken);
    }

    public async Task<IReadOnlyList<AmazonCapture>> GetUnmatchedAsync(CancellationToken cancellationToken = default)
    {
        // Captures still Captured or waiting in ManualReview count as unmatched; every other
        // status is left out.
        return await _context.AmazonCaptures
            .Where(c => c.Status == AmazonCaptureStatus.Captured || c.Status == AmazonCaptureStatus.ManualReview)
            .OrderByDescending(c => c.InvoiceDate)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<AmazonCapture>> GetByOrderIdAsync(string orderId, CancellationToken cancellationToken = default)
    {
        // Unlike the other lists, this is ordered oldest invoice first.
        return await _context.AmazonCaptures
            .Where(c => c.OrderId == orderId)
            .OrderBy(c => c.InvoiceDate)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<AmazonCapture>> GetByDateRangeAsync(DateOnly startDate, DateOnly endDate, CancellationToken cancellationToken = default)
    {
        // Both bounds are inclusive, so startDate equal to endDate yields that single day; a start
        // after the end yields an empty list.
        return await _context.AmazonCaptures
            .Where(c => c.InvoiceDate >= startDate && c.InvoiceDate <= endDate)
            .OrderByDescending(c => c.InvoiceDate)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<AmazonCapture>> GetByStatusAsync(AmazonCaptureStatus status, CancellationToken cancellationToken = default)
    {
        return await _context.AmazonCaptures
            .Where(c => c.Status == status)
            .OrderByDescending(c => c.InvoiceDate)
            .ToListAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<AmazonCapture>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        return await _context.AmazonCaptures
            .OrderByDescending(c => c.InvoiceDate)
            .ToListAsync(cancellationToken);
    }

    public async Task<bool> SignatureExistsAsync(string signature, CancellationToken cancellationToken = default)
    {
        return await _context.AmazonCaptures
            .AnyAsync(c => c.CaptureSignature == signature, cancellationToken);
    }

    /// <summary>
    /// Only stages the insert, and the cancellation token is not used.
    /// </summary>
    public Task AddAsync(AmazonCapture capture, CancellationToken cancellationToken = default)
    {
        _context.AmazonCaptures.Add(capture);
        return Task.CompletedTask;
    }

    public Task UpdateAsync(AmazonCapture capture, CancellationToken cancellationToken = default)
    {
        _context.AmazonCaptures.Update(capture);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(AmazonCapture capture, CancellationToken cancellationToken = default)
    {
        _context.AmazonCaptures.Remove(capture);
        return Task.CompletedTask;
    }

    public async Task<IDictionary<AmazonCaptureStatus, int>> GetStatusCountsAsync(CancellationToken cancellationToken = default)
    {
        // Grouping runs in the database, so only one row per status that has captures comes back;
        // statuses with no captures are missing from the dictionary rather than mapped to zero,
        // e.g. three Captured and one ManualReview give just those two keys.
        var counts = await _context.AmazonCaptures
            .GroupBy(c => c.Status)
            .Select(g => new { Status = g.Key, Count = g.Count() })
            .ToListAsync(cancellationToken);

        return counts.ToDictionary(x => x.Status, x => x.Count);
    }

    public async Task<IReadOnlyList<AmazonCapture>> GetRecentAsync(int count = 10, CancellationToken cancellationToken = default)
    {
        // Ordered by capture time, not invoice date, and Take returns fewer than count when fewer
        // captures exist.
        return await _context.AmazonCaptures
            .OrderByDescending(c => c.CapturedAt)
            .Take(count)
            .ToListAsync(cancellationToken);
    }
}
