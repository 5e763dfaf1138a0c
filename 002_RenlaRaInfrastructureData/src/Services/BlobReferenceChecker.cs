/*
 * Answers whether a SHA-256 value is still in use by a live attachment, as either its content or
 * its thumbnail, or by any statement.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Application.Common.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace RenlaRa.Infrastructure.Data.Services;

/// <summary>
/// Detects whether any row holds an on-device blob reference.
/// </summary>
public class BlobReferenceChecker : IBlobReferenceChecker
{
    private readonly RenlaRaDbContext _context;

    public BlobReferenceChecker(RenlaRaDbContext context)
    {
        // A null context fails at construction instead of at the first query.
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public async Task<bool> IsReferencedAsync(string sha256, CancellationToken ct = default)
    {
        // A blank hash never matches, so no query runs for it.
        if (string.IsNullOrWhiteSpace(sha256)) return false;
        // Legacy attachment columns.
        if (await _context.Attachments.AnyAsync(a => !a.IsDeleted && (a.ContentHash == sha256 || a.ThumbnailContentHash == sha256), ct))
            return true;
        // Statement column.
        return await _context.Statements.AnyAsync(s => s.ContentHash == sha256, ct);
    }
}
