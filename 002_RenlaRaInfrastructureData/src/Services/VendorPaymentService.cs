/*
 * Builds per-vendor payment figures from stored transactions: paid amounts for one calendar year
 * or for all time, the latest payment date, and transaction counts. Each method reads the vendor
 * ids once and returns an empty dictionary if there are none. Otherwise it queries transactions
 * for those vendors with Pending, Cleared or Reconciled status, keeps only the needed columns,
 * then groups the rows in memory. Vendors with no matching rows get no key in the result.
 */
using Microsoft.EntityFrameworkCore;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Transactions;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Infrastructure.Data.Services;

public class VendorPaymentService : IVendorPaymentService
{
    private readonly RenlaRaDbContext _context;

    public VendorPaymentService(RenlaRaDbContext context)
    {
        _context = context;
    }

    public async Task<Dictionary<VendorId, decimal>> GetYtdPaymentsAsync(
        IEnumerable<VendorId> vendorIds,
        int year,
        CancellationToken cancellationToken = default)
    {
        // The input is enumerated once; the same list drives the empty check and the Contains
        // filter in the query.
        var vendorIdList = vendorIds.ToList();
        if (vendorIdList.Count == 0)
            return new Dictionary<VendorId, decimal>();

        // Year 2024 gives 2024-01-01 through 2024-12-31 inclusive, the whole calendar year
        // regardless of today's date. A year outside 1 to 9999 makes DateOnly throw.
        var startDate = new DateOnly(year, 1, 1);
        var endDate = new DateOnly(year, 12, 31);

        // Vendor, date and status filtering run in the query; grouping and summing run on the
        // loaded list.
        var payments = await _context.Transactions
            .Where(t => t.VendorId != null &&
                       vendorIdList.Contains(t.VendorId!) &&
                       t.Date >= startDate &&
                       t.Date <= endDate &&
                       (t.Status == TransactionStatus.Pending ||
                        t.Status == TransactionStatus.Cleared ||
                        t.Status == TransactionStatus.Reconciled))
            .Select(t => new { t.VendorId, t.Amount.Amount })
            .ToListAsync(cancellationToken);

        // Only negative amounts count, summed as absolute values. For example, -50, -25 and +30
        // for one vendor give 75. A vendor with only positive amounts is left out.
        return payments
            .Where(t => t.Amount < 0) // Debits increase vendor payment
            .GroupBy(t => t.VendorId!)
            .ToDictionary(g => g.Key, g => g.Sum(t => Math.Abs(t.Amount)));
    }

    public async Task<Dictionary<VendorId, decimal>> GetTotalPaymentsAsync(
        IEnumerable<VendorId> vendorIds,
        CancellationToken cancellationToken = default)
    {
        var vendorIdList = vendorIds.ToList();
        if (vendorIdList.Count == 0)
            return new Dictionary<VendorId, decimal>();

        var payments = await _context.Transactions
            .Where(t => t.VendorId != null &&
                       vendorIdList.Contains(t.VendorId!) &&
                       (t.Status == TransactionStatus.Pending ||
                        t.Status == TransactionStatus.Cleared ||
                        t.Status == TransactionStatus.Reconciled))
            .Select(t => new { t.VendorId, t.Amount.Amount })
            .ToListAsync(cancellationToken);

        // Same rule as the yearly total but with no date bound, so it covers every matching
        // transaction.
        return payments
            .Where(t => t.Amount < 0)
            .GroupBy(t => t.VendorId!)
            .ToDictionary(g => g.Key, g => g.Sum(t => Math.Abs(t.Amount)));
    }

    public async Task<Dictionary<VendorId, DateOnly>> GetLastPaymentDatesAsync(
        IEnumerable<VendorId> vendorIds,
        CancellationToken cancellationToken = default)
    {
        var vendorIdList = vendorIds.ToList();
        if (vendorIdList.Count == 0)
            return new Dictionary<VendorId, DateOnly>();

        var payments = await _context.Transactions
            .Where(t => t.VendorId != null &&
                       vendorIdList.Contains(t.VendorId!) &&
                       (t.Status == TransactionStatus.Pending ||
                        t.Status == TransactionStatus.Cleared ||
                        t.Status == TransactionStatus.Reconciled))
            .Select(t => new { t.VendorId, t.Amount.Amount, t.Date })
            .ToListAsync(cancellationToken);

        // Pending transactions count here too, so the latest date can belong to a transaction that
        // has not cleared.
        return payments
            .Where(t => t.Amount < 0)
            .GroupBy(t => t.VendorId!)
            .ToDictionary(g => g.Key, g => g.Max(t => t.Date));
    }

    public async Task<Dictionary<VendorId, int>> GetTransactionCountsAsync(
        IEnumerable<VendorId> vendorIds,
        CancellationToken cancellationToken = default)
    {
        var vendorIdList = vendorIds.ToList();
        if (vendorIdList.Count == 0)
            return new Dictionary<VendorId, int>();

        var counts = await _context.Transactions
            .Where(t => t.VendorId != null &&
                       vendorIdList.Contains(t.VendorId!) &&
                       (t.Status == TransactionStatus.Pending ||
                        t.Status == TransactionStatus.Cleared ||
                        t.Status == TransactionStatus.Reconciled))
            .Select(t => new { t.VendorId })
            .ToListAsync(cancellationToken);

        // Counts include positive and negative amounts, unlike the payment methods, so a vendor
        // can have a count but no payment entry.
        return counts
            .GroupBy(t => t.VendorId!)
            .ToDictionary(g => g.Key, g => g.Count());
    }

    public async Task<Dictionary<VendorId, decimal>> GetAnnualPaymentsAsync(
        IEnumerable<VendorId> vendorIds,
        int year,
        CancellationToken cancellationToken = default)
    {
        // Delegates directly, so for the same year this returns exactly what GetYtdPaymentsAsync
        // returns.
        return await GetYtdPaymentsAsync(vendorIds, year, cancellationToken);
    }
}
