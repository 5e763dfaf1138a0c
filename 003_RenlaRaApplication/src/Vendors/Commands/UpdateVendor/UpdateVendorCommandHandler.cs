/*
 * Applies an UpdateVendorRequest to an existing vendor. The vendor is loaded by the request's Id,
 * and each editable field is overwritten from the request. A new tax ID is encrypted before it is
 * stored, and the vendor is then passed to UpdateAsync and saved through the unit of work. An
 * unknown Id throws InvalidOperationException before any setter runs.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Vendors.Mappings;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Application.Vendors.Commands.UpdateVendor;

public class UpdateVendorCommandHandler : IRequestHandler<UpdateVendorCommand>
{
    private readonly IVendorRepository _repository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ITaxIdEncryptionService _encryptionService;

    public UpdateVendorCommandHandler(
        IVendorRepository repository,
        IUnitOfWork unitOfWork,
        ITaxIdEncryptionService encryptionService)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
        _encryptionService = encryptionService;
    }

    public async Task Handle(UpdateVendorCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;
        var vendor = await _repository.GetByIdAsync(new VendorId(request.Id), cancellationToken)
            ?? throw new InvalidOperationException($"Vendor with ID {request.Id} not found.");

        vendor.UpdateName(request.Name);
        vendor.UpdateContactName(request.ContactName);
        vendor.UpdateEmail(request.Email);
        vendor.UpdatePhone(request.Phone);
        vendor.UpdateWebsite(request.Website);
        vendor.UpdateAccountNumber(request.AccountNumber);
        vendor.UpdateNotes(request.Notes);

        var address = request.Address.ToAddress();
        vendor.SetAddress(address);

        vendor.Set1099Eligibility(request.Is1099Eligible);

        // ClearTaxId takes precedence, so any TaxId sent with it is ignored. A new tax ID is set
        // only when the text is non-blank and a type is present; otherwise the stored one is left
        // as it is.
        if (request.ClearTaxId)
        {
            vendor.ClearTaxId();
        }
        else if (!string.IsNullOrWhiteSpace(request.TaxId) && request.TaxIdType.HasValue)
        {
            // Only the encrypted value is handed to the vendor.
            var encryptedTaxId = _encryptionService.Encrypt(request.TaxId);
            vendor.SetTaxId(request.TaxIdType, encryptedTaxId);
        }

        vendor.SetDefaultCategory(request.DefaultCategoryId.HasValue
            ? new Domain.Transactions.CategoryId(request.DefaultCategoryId.Value)
            : null);
        vendor.SetDefaultPaymentMethod(request.DefaultPaymentMethod);

        await _repository.UpdateAsync(vendor, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
