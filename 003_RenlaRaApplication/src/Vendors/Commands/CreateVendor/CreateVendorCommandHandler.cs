/*
 * Creates a vendor from a request. It builds a Vendor from the name, contact, email, phone and
 * 1099 flag. It applies the address, encrypted tax ID, default category and default payment method
 * only when they are supplied, and sets website, account number and notes unconditionally. The
 * vendor is then added to the repository and committed through the unit of work, and its Guid is
 * returned.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Vendors.Mappings;
using RenlaRa.Domain.Transactions;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Application.Vendors.Commands.CreateVendor;

public class CreateVendorCommandHandler : IRequestHandler<CreateVendorCommand, Guid>
{
    private readonly IVendorRepository _repository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ITaxIdEncryptionService _encryptionService;

    public CreateVendorCommandHandler(
        IVendorRepository repository,
        IUnitOfWork unitOfWork,
        ITaxIdEncryptionService encryptionService)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
        _encryptionService = encryptionService;
    }

    public async Task<Guid> Handle(CreateVendorCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;

        var vendor = Vendor.Create(
            request.Name,
            request.ContactName,
            request.Email,
            request.Phone,
            request.Is1099Eligible);

        // Set address if provided
        var address = request.Address.ToAddress();
        // A null result from ToAddress leaves the vendor without an address.
        if (address != null)
        {
            vendor.SetAddress(address);
        }

        // Set tax ID if provided (encrypted)
        if (!string.IsNullOrWhiteSpace(request.TaxId) && request.TaxIdType.HasValue)
        {
            // The plain tax ID is not passed to the vendor; only the output of the encryption
            // service is.
            var encryptedTaxId = _encryptionService.Encrypt(request.TaxId);
            vendor.SetTaxId(request.TaxIdType, encryptedTaxId);
        }

        // Set default category if provided
        if (request.DefaultCategoryId.HasValue)
        {
            vendor.SetDefaultCategory(new CategoryId(request.DefaultCategoryId.Value));
        }

        // Set default payment method if provided
        if (request.DefaultPaymentMethod.HasValue)
        {
            vendor.SetDefaultPaymentMethod(request.DefaultPaymentMethod);
        }

        // Set additional fields
        vendor.UpdateWebsite(request.Website);
        vendor.UpdateAccountNumber(request.AccountNumber);
        vendor.UpdateNotes(request.Notes);

        await _repository.AddAsync(vendor, cancellationToken);
        // Saving comes after every setter, so the vendor is committed with all its optional fields
        // already set.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return vendor.Id.Value;
    }
}
