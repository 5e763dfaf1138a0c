/*
 * Reads statement parsers and stages changes to them through the EF Core context. Lookups by id or
 * fingerprint, and the full listing, eagerly load each parser's Versions; the usable listing does
 * not. The existence checks run as database-side Any queries without materializing parsers. Add,
 * update and delete only change the tracker, so the context must be saved for them to persist.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.StatementExtractor;

namespace RenlaRa.Infrastructure.Data.Repositories;

public class StatementParserRepository : IStatementParserRepository
{
    private readonly RenlaRaDbContext _context;

    public StatementParserRepository(RenlaRaDbContext context)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public async Task<StatementParser?> GetByIdAsync(StatementParserId id, CancellationToken ct = default)
        => await _context.StatementParsers
            .Include(p => p.Versions)
            .FirstOrDefaultAsync(p => p.Id == id, ct);

    /// <summary>
    /// Results are alphabetical by BankName. Parsers with the same bank name come back in whatever
    /// order the database returns.
    /// </summary>
    public async Task<IEnumerable<StatementParser>> GetAllAsync(CancellationToken ct = default)
        => await _context.StatementParsers
            .Include(p => p.Versions)
            .OrderBy(p => p.BankName)
            .ToListAsync(ct);

    public async Task AddAsync(StatementParser entity, CancellationToken ct = default)
        => await _context.StatementParsers.AddAsync(entity, ct);

    public Task UpdateAsync(StatementParser entity, CancellationToken ct = default)
    {
        _context.StatementParsers.Update(entity);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(StatementParser entity, CancellationToken ct = default)
    {
        _context.StatementParsers.Remove(entity);
        return Task.CompletedTask;
    }

    public async Task<bool> ExistsAsync(StatementParserId id, CancellationToken ct = default)
        => await _context.StatementParsers.AnyAsync(p => p.Id == id, ct);

    /// <summary>
    /// Status is ignored here, so this can return a parser that
    /// GetProductionParserForFingerprintAsync would skip. Returns null when no parser has the
    /// fingerprint.
    /// </summary>
    public async Task<StatementParser?> GetByFingerprintAsync(string fingerprint, CancellationToken ct = default)
        => await _context.StatementParsers
            .Include(p => p.Versions)
            .FirstOrDefaultAsync(p => p.BankFingerprint == fingerprint, ct);

    /// <summary>
    /// Production and Published both count as usable; the highest Confidence wins, and ties fall
    /// to whatever order the database returns.
    /// </summary>
    public async Task<StatementParser?> GetProductionParserForFingerprintAsync(string fingerprint, CancellationToken ct = default)
        => await _context.StatementParsers
            .Include(p => p.Versions)
            .Where(p => p.BankFingerprint == fingerprint
                     && (p.Status == ParserStatus.Production
                      || p.Status == ParserStatus.Published))
            .OrderByDescending(p => p.Confidence)
            .FirstOrDefaultAsync(ct);

    /// <summary>
    /// Unlike the other queries that return parsers, this one has no Include for Versions, so the
    /// query does not load them.
    /// </summary>
    public async Task<IEnumerable<StatementParser>> GetUsableAsync(CancellationToken ct = default)
        => await _context.StatementParsers
            .Where(p => p.Status == ParserStatus.Production
                     || p.Status == ParserStatus.Published)
            .OrderBy(p => p.BankName)
            .ToListAsync(ct);
    
    /// <summary>
    /// This makes the same match as GetByFingerprintAsync without loading a row. It returns true if
    /// a parser of any status has the fingerprint.
    /// </summary>
    public async Task<bool> FingerprintExistsAsync(
    string fingerprint,
    CancellationToken ct = default)
    {
        return await _context.StatementParsers
            .AnyAsync(
                p => p.BankFingerprint == fingerprint,
                ct);
    }
}
