/*
 * Removes a service that has never been used. The service is loaded by ID, and a missing service
 * throws InvalidOperationException. Any service whose UsageCount is above zero is rejected. Only
 * otherwise does the handler call DeleteAsync and commit with SaveChangesAsync.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Services;

namespace RenlaRa.Application.Services.Commands.DeleteService;

/// <summary>
/// Handler for the DeleteServiceCommand.
/// </summary>
public class DeleteServiceCommandHandler : IRequestHandler<DeleteServiceCommand, Unit>
{
    private readonly IServiceRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteServiceCommandHandler(IServiceRepository repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(DeleteServiceCommand command, CancellationToken cancellationToken)
    {
        var serviceId = new ServiceId(command.ServiceId);

        var service = await _repository.GetByIdAsync(serviceId, cancellationToken)
            ?? throw new InvalidOperationException($"Service with ID {command.ServiceId} not found.");

        // A service that has been used cannot be deleted
        if (service.UsageCount > 0)
        {
            // This throws before DeleteAsync, so nothing is removed. A service with UsageCount 3
            // gives a message saying it has been used 3 time(s) and suggesting deactivation.
            throw new InvalidOperationException(
                $"Cannot delete service '{service.Name}' as it has been used {service.UsageCount} time(s). " +
                $"Please deactivate it instead.");
        }

        await _repository.DeleteAsync(service, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }
}
