/*
 * Builds the yearly 1099 report. It loads every vendor, fetches all their payment totals for the
 * tax year in one batched call, and puts each vendor with a nonzero total into one of three
 * groups. Vendors not marked 1099-eligible go to the not-eligible group whatever they were paid,
 * and eligible vendors are split at the 600 threshold. Iterating in name order keeps each group
 * alphabetical.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Vendors.DTOs;
using RenlaRa.Application.Vendors.Mappings;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Application.Vendors.Queries.GetVendor1099Report;

/// <summary>
/// Handler for GetVendor1099ReportQuery.
/// </summary>
public class GetVendor1099ReportQueryHandler : IRequestHandler<GetVendor1099ReportQuery, Vendor1099ReportDto>
{
    private readonly IVendorRepository _repository;
    private readonly ITaxIdEncryptionService _encryptionService;
    private readonly IVendorPaymentService _paymentService;

    /// <summary>
    /// IRS threshold for 1099-NEC reporting.
    /// </summary>
    private const decimal Threshold1099 = 600m;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetVendor1099ReportQueryHandler"/> class.
    /// </summary>
    public GetVendor1099ReportQueryHandler(
        IVendorRepository repository,
        ITaxIdEncryptionService encryptionService,
        IVendorPaymentService paymentService)
    {
        _repository = repository;
        _encryptionService = encryptionService;
        _paymentService = paymentService;
    }

    /// <inheritdoc />
    public async Task<Vendor1099ReportDto> Handle(GetVendor1099ReportQuery query, CancellationToken cancellationToken)
    {
        // Get all vendors
        var allVendors = await _repository.GetAllAsync(cancellationToken);
        // The IDs are collected once so that payments for all vendors come from a single service
        // call instead of one call per vendor.
        var vendorIds = allVendors.Select(v => v.Id).ToList();

        // Batch query annual payments for all vendors
        var paymentTotals = await _paymentService.GetAnnualPaymentsAsync(vendorIds, query.TaxYear, cancellationToken);

        var requiringVendors = new List<Vendor1099ReportItemDto>();
        var underThresholdVendors = new List<Vendor1099ReportItemDto>();
        var notEligibleVendors = new List<Vendor1099ReportItemDto>();

        foreach (var vendor in allVendors.OrderBy(v => v.Name))
        {
            // A vendor missing from the returned totals counts as 0 and is skipped just below.
            var totalPayments = paymentTotals.GetValueOrDefault(vendor.Id, 0m);

            // Skip vendors with no payments for this year
            if (totalPayments == 0)
            {
                continue;
            }

            // The tax ID is decrypted and masked only for vendors that have one. Vendors without a
            // stored ID never reach the encryption service and get a null mask.
            var maskedTaxId = vendor.HasTaxId
                ? _encryptionService.MaskDecrypted(_encryptionService.Decrypt(vendor.EncryptedTaxId), vendor.TaxIdType)
                : null;

            var dto = VendorMappings.To1099ReportItemDto(vendor, maskedTaxId, totalPayments);

            // For example, an eligible vendor with a total of 600 goes to requiring, and one with
            // 599.99 goes to under-threshold. An ineligible vendor paid 5000 still goes to
            // not-eligible.
            if (!vendor.Is1099Eligible)
            {
                notEligibleVendors.Add(dto);
            }
            else if (totalPayments >= Threshold1099)
            {
                requiringVendors.Add(dto);
            }
            else
            {
                underThresholdVendors.Add(dto);
            }
        }

        return new Vendor1099ReportDto
        {
            TaxYear = query.TaxYear,
            Threshold = Threshold1099,
            RequiringVendors = requiringVendors,
            UnderThresholdVendors = underThresholdVendors,
            NotEligibleVendors = notEligibleVendors,
        };
    }
}
