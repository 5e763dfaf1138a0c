/*
 * Searches vendors by a term, optionally limited to active ones, and returns them sorted by name
 * as list items. Each item carries a masked tax ID, year-to-date payments and the last payment
 * date. Matching is done by the repository, payment data comes from two batched calls over the
 * matched IDs, and each vendor is then mapped in memory.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Vendors.DTOs;
using RenlaRa.Application.Vendors.Mappings;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Application.Vendors.Queries.SearchVendors;

/// <summary>
/// Handler for searching vendors by name.
/// </summary>
public class SearchVendorsQueryHandler : IRequestHandler<SearchVendorsQuery, IReadOnlyList<VendorListItemDto>>
{
    private readonly IVendorRepository _repository;
    private readonly ITaxIdEncryptionService _encryptionService;
    private readonly IVendorPaymentService _paymentService;

    public SearchVendorsQueryHandler(
        IVendorRepository repository,
        ITaxIdEncryptionService encryptionService,
        IVendorPaymentService paymentService)
    {
        _repository = repository;
        _encryptionService = encryptionService;
        _paymentService = paymentService;
    }

    public async Task<IReadOnlyList<VendorListItemDto>> Handle(
        SearchVendorsQuery query,
        CancellationToken cancellationToken)
    {
        // The search term and the active flag go to the repository unchanged, with no checks in
        // this handler.
        var vendors = await _repository.SearchAsync(query.SearchTerm, query.ActiveOnly, cancellationToken);

        // Batch-fetch payment totals for all vendors
        var currentYear = DateTime.UtcNow.Year;
        // IDs keep the repository's order, while the output is sorted again by name below.
        var vendorIds = vendors.Select(v => v.Id).ToList();
        var ytdPayments = await _paymentService.GetYtdPaymentsAsync(vendorIds, currentYear, cancellationToken);
        var lastPayments = await _paymentService.GetLastPaymentDatesAsync(vendorIds, cancellationToken);

        return vendors
            .OrderBy(v => v.Name)
            .Select(v =>
            {
                // Only vendors with HasTaxId are decrypted, and the plaintext is masked at once,
                // so the DTO gets only the masked value.
                var decryptedTaxId = v.HasTaxId
                    ? _encryptionService.MaskDecrypted(_encryptionService.Decrypt(v.EncryptedTaxId), v.TaxIdType)
                    : null;
                // A vendor with no entry in either map keeps the default value instead of causing
                // an exception.
                ytdPayments.TryGetValue(v.Id, out var ytd);
                lastPayments.TryGetValue(v.Id, out var lastPayment);
                return VendorMappings.ToListItemDto(v, decryptedTaxId, ytd, lastPayment);
            })
            .ToList();
    }
}
