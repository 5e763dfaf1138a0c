using RenlaRa.Domain.Vendors;

namespace RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Service for querying vendor payment totals from transactions.
/// </summary>
public interface IVendorPaymentService
{
    /// <summary>
    /// Gets the total payments made to each vendor for a specific year.
    /// </summary>
    Task<Dictionary<VendorId, decimal>> GetYtdPaymentsAsync(IEnumerable<VendorId> vendorIds, int year, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the total payments made to each vendor (all time).
    /// </summary>
    Task<Dictionary<VendorId, decimal>> GetTotalPaymentsAsync(IEnumerable<VendorId> vendorIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the most recent payment date for each vendor.
    /// </summary>
    Task<Dictionary<VendorId, DateOnly>> GetLastPaymentDatesAsync(IEnumerable<VendorId> vendorIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the count of transactions for each vendor.
    /// </summary>
    Task<Dictionary<VendorId, int>> GetTransactionCountsAsync(IEnumerable<VendorId> vendorIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the total payments made to each vendor for a specific tax year.
    /// Used for 1099 threshold checking.
    /// </summary>
    Task<Dictionary<VendorId, decimal>> GetAnnualPaymentsAsync(IEnumerable<VendorId> vendorIds, int year, CancellationToken cancellationToken = default);
}
