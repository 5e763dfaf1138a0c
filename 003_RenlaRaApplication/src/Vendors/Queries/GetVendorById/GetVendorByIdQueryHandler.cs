/*
 * Loads one vendor by ID and returns it as a detail DTO with payment figures and a masked tax ID,
 * or null when no vendor matches. The repository is queried first, and the four payment-service
 * calls run only for a found vendor. Each of those calls gets a one-element ID array and returns a
 * map keyed by vendor ID, and the four results are then passed to the mapper.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Vendors.DTOs;
using RenlaRa.Application.Vendors.Mappings;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Application.Vendors.Queries.GetVendorById;

/// <summary>
/// Handler for getting a vendor by ID.
/// </summary>
public class GetVendorByIdQueryHandler : IRequestHandler<GetVendorByIdQuery, VendorDto?>
{
    private readonly IVendorRepository _repository;
    private readonly ITaxIdEncryptionService _encryptionService;
    private readonly IVendorPaymentService _paymentService;

    public GetVendorByIdQueryHandler(
        IVendorRepository repository,
        ITaxIdEncryptionService encryptionService,
        IVendorPaymentService paymentService)
    {
        _repository = repository;
        _encryptionService = encryptionService;
        _paymentService = paymentService;
    }

    public async Task<VendorDto?> Handle(
        GetVendorByIdQuery query,
        CancellationToken cancellationToken)
    {
        // The raw Guid from the query is wrapped in the domain VendorId type that the repository
        // lookup takes.
        var vendor = await _repository.GetByIdAsync(new VendorId(query.VendorId), cancellationToken);

        if (vendor is null)
            return null;

        // The year comes from UTC, so around midnight on New Year's it can differ from the local
        // calendar year.
        var currentYear = DateTime.UtcNow.Year;
        var vendorId = new[] { vendor.Id };

        var ytdPayments = await _paymentService.GetYtdPaymentsAsync(vendorId, currentYear, cancellationToken);
        var totalPayments = await _paymentService.GetTotalPaymentsAsync(vendorId, cancellationToken);
        var transactionCounts = await _paymentService.GetTransactionCountsAsync(vendorId, cancellationToken);
        var lastPayments = await _paymentService.GetLastPaymentDatesAsync(vendorId, cancellationToken);

        // TryGetValue leaves the out variable at its type's default when the vendor has no entry,
        // so a vendor with no payments maps with a default value instead of failing. The returned
        // bool is not checked.
        ytdPayments.TryGetValue(vendor.Id, out var ytd);
        totalPayments.TryGetValue(vendor.Id, out var total);
        transactionCounts.TryGetValue(vendor.Id, out var txCount);
        lastPayments.TryGetValue(vendor.Id, out var lastPayment);

        // Decryption runs only when HasTaxId is true, and the plaintext goes straight into
        // MaskDecrypted with the vendor's TaxIdType, so the DTO gets only the masked form.
        var decryptedTaxId = vendor.HasTaxId
            ? _encryptionService.MaskDecrypted(_encryptionService.Decrypt(vendor.EncryptedTaxId), vendor.TaxIdType)
            : null;

        return VendorMappings.ToDto(vendor, decryptedTaxId, null, ytd, total, txCount, lastPayment);
    }
}
