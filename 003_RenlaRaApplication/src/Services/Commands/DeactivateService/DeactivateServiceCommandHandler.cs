/*
 * Deactivates an existing service. The Guid is wrapped in a ServiceId, the service is loaded and
 * Deactivate is called on it, then the entity goes to UpdateAsync and is committed with
 * SaveChangesAsync. An unknown ID throws InvalidOperationException before any update or save, so
 * nothing is written.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Services;

namespace RenlaRa.Application.Services.Commands.DeactivateService;

/// <summary>
/// Handler for the DeactivateServiceCommand.
/// </summary>
public class DeactivateServiceCommandHandler : IRequestHandler<DeactivateServiceCommand, Unit>
{
    private readonly IServiceRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public DeactivateServiceCommandHandler(IServiceRepository repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(DeactivateServiceCommand command, CancellationToken cancellationToken)
    {
        var serviceId = new ServiceId(command.ServiceId);

        var service = await _repository.GetByIdAsync(serviceId, cancellationToken)
            ?? throw new InvalidOperationException($"Service with ID {command.ServiceId} not found.");

        // The state change is made on the loaded entity before UpdateAsync hands it back to the
        // repository.
        service.Deactivate();

        await _repository.UpdateAsync(service, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }
}
