/*
 * Mirrors deactivation in reverse. The Guid is wrapped in a VendorId, the vendor is loaded and
 * Reactivate is called on it. Then the repository's UpdateAsync and the unit of work's
 * SaveChangesAsync run in that order. An unknown ID throws InvalidOperationException and nothing
 * is saved.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Vendors;

namespace RenlaRa.Application.Vendors.Commands.ReactivateVendor;

public class ReactivateVendorCommandHandler : IRequestHandler<ReactivateVendorCommand>
{
    private readonly IVendorRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public ReactivateVendorCommandHandler(
        IVendorRepository repository,
        IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(ReactivateVendorCommand command, CancellationToken cancellationToken)
    {
        var vendor = await _repository.GetByIdAsync(new VendorId(command.VendorId), cancellationToken)
            ?? throw new InvalidOperationException($"Vendor with ID {command.VendorId} not found.");

        vendor.Reactivate();
        await _repository.UpdateAsync(vendor, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
