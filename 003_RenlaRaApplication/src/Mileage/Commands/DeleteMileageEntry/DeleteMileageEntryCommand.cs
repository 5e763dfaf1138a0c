/*
 * Deletes one logged trip by id. The entry is loaded first, and an unknown id throws
 * NotFoundException, so only a found entry reaches DeleteAsync and the save.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Mileage;

namespace RenlaRa.Application.Mileage.Commands.DeleteMileageEntry;

/// <summary>
/// Deletes a logged trip.
/// </summary>
public record DeleteMileageEntryCommand : IRequest
{
    public Guid Id { get; init; }
}

public class DeleteMileageEntryCommandHandler : IRequestHandler<DeleteMileageEntryCommand>
{
    private readonly IMileageEntryRepository _mileageEntryRepository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteMileageEntryCommandHandler(IMileageEntryRepository mileageEntryRepository, IUnitOfWork unitOfWork)
    {
        _mileageEntryRepository = mileageEntryRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(DeleteMileageEntryCommand request, CancellationToken cancellationToken)
    {
        // The null-coalescing throw stops the handler before DeleteAsync, so deleting an id that
        // doesn't exist fails instead of quietly succeeding.
        var entry = await _mileageEntryRepository.GetByIdAsync(new MileageEntryId(request.Id), cancellationToken)
            ?? throw new NotFoundException(nameof(MileageEntry), request.Id);

        await _mileageEntryRepository.DeleteAsync(entry, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
