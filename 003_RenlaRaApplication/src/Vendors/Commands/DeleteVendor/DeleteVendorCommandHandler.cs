/*
 * Deletes a vendor only after two checks: it must exist, or InvalidOperationException is thrown,
 * and the repository must report no payment history for it. Removal goes through the repository's
 * DeleteAsync and is then saved by the unit of work.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Application.Vendors.Commands.DeleteVendor;

public class DeleteVendorCommandHandler : IRequestHandler<DeleteVendorCommand>
{
    private readonly IVendorRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteVendorCommandHandler(
        IVendorRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(DeleteVendorCommand command, CancellationToken cancellationToken)
    {
        var vendor = await _repository.GetByIdAsync(new VendorId(command.VendorId), cancellationToken)
            ?? throw new InvalidOperationException($"Vendor with ID {command.VendorId} not found.");

        // The check runs against the loaded vendor's Id. Any payment history blocks deletion, and
        // the error steers the caller toward deactivation instead.
        var hasPaymentHistory = await _repository.HasPaymentHistoryAsync(vendor.Id, cancellationToken);
        if (hasPaymentHistory)
        {
            throw new InvalidOperationException(
                "Cannot delete a vendor with payment history. Deactivate the vendor instead.");
        }

        await _repository.DeleteAsync(vendor, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
