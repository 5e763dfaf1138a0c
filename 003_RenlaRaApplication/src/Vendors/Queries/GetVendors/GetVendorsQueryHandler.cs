/*
 * Lists vendors sorted by name, choosing which repository query to run from three flags, and adds
 * the year-to-date total, last payment date and masked tax ID to each vendor. Payment data for the
 * whole set comes from two batched calls keyed by vendor ID, and each vendor is then mapped in
 * memory.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Vendors.DTOs;
using RenlaRa.Application.Vendors.Mappings;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Application.Vendors.Queries.GetVendors;

/// <summary>
/// Handler for getting all vendors.
/// </summary>
public class GetVendorsQueryHandler : IRequestHandler<GetVendorsQuery, IReadOnlyList<VendorListItemDto>>
{
    private readonly IVendorRepository _repository;
    private readonly ITaxIdEncryptionService _encryptionService;
    private readonly IVendorPaymentService _paymentService;

    public GetVendorsQueryHandler(
        IVendorRepository repository,
        ITaxIdEncryptionService encryptionService,
        IVendorPaymentService paymentService)
    {
        _repository = repository;
        _encryptionService = encryptionService;
        _paymentService = paymentService;
    }

    public async Task<IReadOnlyList<VendorListItemDto>> Handle(
        GetVendorsQuery query,
        CancellationToken cancellationToken)
    {
        IReadOnlyList<Vendor> vendors;

        // The flags are checked in a fixed order, so Eligible1099Only takes precedence.
        // IncludeInactive is negated here, so leaving it false passes true to the repository call.
        if (query.Eligible1099Only)
        {
            vendors = await _repository.Get1099EligibleAsync(!query.IncludeInactive, cancellationToken);
        }
        else if (query.ActiveOnly)
        {
            // ActiveOnly is checked before IncludeInactive, so setting both to true still returns
            // only active vendors.
            vendors = await _repository.GetActiveAsync(cancellationToken);
        }
        else if (query.IncludeInactive)
        {
            // Inactive vendors are returned here only when IncludeInactive is true and both other
            // flags are false.
            vendors = await _repository.GetAllAsync(cancellationToken);
        }
        else
        {
            // Default: active vendors only
            vendors = await _repository.GetActiveAsync(cancellationToken);
        }

        // Batch-fetch payment totals for all vendors
        var currentYear = DateTime.UtcNow.Year;
        // An empty vendor list still leads to both payment calls, each with an empty ID list.
        var vendorIds = vendors.Select(v => v.Id).ToList();
        var ytdPayments = await _paymentService.GetYtdPaymentsAsync(vendorIds, currentYear, cancellationToken);
        var lastPayments = await _paymentService.GetLastPaymentDatesAsync(vendorIds, cancellationToken);

        return vendors
            .OrderBy(v => v.Name)
            .Select(v =>
            {
                // Decrypt and mask run once per vendor inside the projection, and only for vendors
                // that have a tax ID. Other vendors get null.
                var decryptedTaxId = v.HasTaxId
                    ? _encryptionService.MaskDecrypted(_encryptionService.Decrypt(v.EncryptedTaxId), v.TaxIdType)
                    : null;
                // A vendor missing from a payment map gets its type's default value instead of
                // causing a failure.
                ytdPayments.TryGetValue(v.Id, out var ytd);
                lastPayments.TryGetValue(v.Id, out var lastPayment);
                return VendorMappings.ToListItemDto(v, decryptedTaxId, ytd, lastPayment);
            })
            .ToList();
    }
}
