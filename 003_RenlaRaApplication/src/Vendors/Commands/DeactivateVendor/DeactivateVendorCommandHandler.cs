/*
 * Handles deactivation in four steps. The command's Guid is wrapped in a VendorId and the vendor
 * is loaded. Its Deactivate method is called, then the changed vendor goes to the repository's
 * UpdateAsync before the unit of work saves. An unknown ID throws InvalidOperationException before
 * any change is made or saved.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Application.Vendors.Commands.DeactivateVendor;

public class DeactivateVendorCommandHandler : IRequestHandler<DeactivateVendorCommand>
{
    private readonly IVendorRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public DeactivateVendorCommandHandler(
        IVendorRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(DeactivateVendorCommand command, CancellationToken cancellationToken)
    {
        var vendor = await _repository.GetByIdAsync(new VendorId(command.VendorId), cancellationToken)
            ?? throw new InvalidOperationException($"Vendor with ID {command.VendorId} not found.");

        vendor.Deactivate();
        await _repository.UpdateAsync(vendor, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
