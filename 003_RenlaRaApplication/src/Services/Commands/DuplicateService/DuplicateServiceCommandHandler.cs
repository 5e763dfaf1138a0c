/*
 * Copies an existing service under a new name and stores the copy as a separate service. The
 * source is loaded by ID, and a missing source throws InvalidOperationException. Duplicate builds
 * the copy, which is then added and committed. The source itself is never passed to UpdateAsync.
 */
using MediatR;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Services;

namespace RenlaRa.Application.Services.Commands.DuplicateService;

/// <summary>
/// Handler for the DuplicateServiceCommand.
/// </summary>
public class DuplicateServiceCommandHandler : IRequestHandler<DuplicateServiceCommand, Guid>
{
    private readonly IServiceRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public DuplicateServiceCommandHandler(IServiceRepository repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(DuplicateServiceCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;
        var sourceId = new ServiceId(request.SourceServiceId);

        var sourceService = await _repository.GetByIdAsync(sourceId, cancellationToken)
            ?? throw new InvalidOperationException($"Service with ID {request.SourceServiceId} not found.");

        var duplicate = sourceService.Duplicate(request.NewName);

        await _repository.AddAsync(duplicate, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Returns the copy's ID, not the source's, so the caller gets the newly added service.
        return duplicate.Id.Value;
    }
}
