/*
 * Builds vendor summary totals. The counts come from dedicated repository count calls, while the
 * 1099 requirement count and the year-to-date total are worked out in memory. That in-memory work
 * uses the active vendor list and one batched payment lookup keyed by vendor ID.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Vendors.DTOs;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Application.Vendors.Queries.GetVendorSummary;

/// <summary>
/// Handler for getting vendor summary data.
/// </summary>
public class GetVendorSummaryQueryHandler : IRequestHandler<GetVendorSummaryQuery, VendorSummaryDto>
{
    private readonly IVendorRepository _repository;
    private readonly IVendorPaymentService _paymentService;
    /// <summary>
    /// The comparison below is inclusive: a vendor with 600.00 paid year-to-date counts as
    /// requiring a 1099, and one with 599.99 does not. The value is also copied into the result
    /// DTO.
    /// </summary>
    private const decimal Threshold1099 = 600.00m;

    public GetVendorSummaryQueryHandler(IVendorRepository repository, IVendorPaymentService paymentService)
    {
        _repository = repository;
        _paymentService = paymentService;
    }

    public async Task<VendorSummaryDto> Handle(
        GetVendorSummaryQuery query,
        CancellationToken cancellationToken)
    {
        var totalCount = await _repository.GetTotalCountAsync(cancellationToken);
        var activeCount = await _repository.GetActiveCountAsync(cancellationToken);
        var eligible1099Count = await _repository.Get1099EligibleCountAsync(cancellationToken);

        var activeVendors = await _repository.GetActiveAsync(cancellationToken);
        // Only active vendors are tested against the threshold, so an eligible vendor that is
        // inactive never adds to Requiring1099Vendors.
        var eligible1099Vendors = activeVendors.Where(v => v.Is1099Eligible).ToList();

        // The whole list is loaded, but only its Count is used.
        var missingTaxIdVendors = await _repository.GetMissingTaxIdAsync(cancellationToken);

        // Batch-fetch payment totals for all active vendors
        var currentYear = DateTime.UtcNow.Year;
        var vendorIds = activeVendors.Select(v => v.Id).ToList();
        var ytdPayments = await _paymentService.GetYtdPaymentsAsync(vendorIds, currentYear, cancellationToken);

        // Sums every value the payment service returned for the active IDs, so an empty map gives
        // zero.
        var totalYtdPayments = ytdPayments.Values.Sum();

        // Count eligible 1099 vendors requiring 1099 (paid >= $600)
        var requiring1099Count = eligible1099Vendors.Count(v =>
            ytdPayments.TryGetValue(v.Id, out var ytd) && ytd >= Threshold1099);

        // InactiveVendors is derived by subtraction: 40 total and 31 active gives 9.
        return new VendorSummaryDto
        {
            TotalVendors = totalCount,
            ActiveVendors = activeCount,
            InactiveVendors = totalCount - activeCount,
            Eligible1099Vendors = eligible1099Count,
            Requiring1099Vendors = requiring1099Count,
            MissingTaxIdVendors = missingTaxIdVendors.Count,
            TotalYtdPayments = totalYtdPayments,
            Threshold1099 = Threshold1099
        };
    }
}
