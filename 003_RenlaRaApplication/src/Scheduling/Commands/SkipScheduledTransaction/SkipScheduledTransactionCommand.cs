/*
 * Defines a command that skips a schedule's next occurrence, and its handler. The handler loads
 * the schedule by typed id and throws NotFoundException if it is missing. SkipNext decides how the
 * next date moves, and only then are the update and commit made. The handler keeps no state
 * between calls; each command loads, changes and saves one schedule.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Application.Scheduling.Commands.SkipScheduledTransaction;

/// <summary>
/// Skips the next occurrence of a schedule.
/// </summary>
public record SkipScheduledTransactionCommand(Guid Id) : ICommand;

public class SkipScheduledTransactionCommandHandler : IRequestHandler<SkipScheduledTransactionCommand>
{
    private readonly IScheduledTransactionRepository _scheduledTransactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public SkipScheduledTransactionCommandHandler(
        IScheduledTransactionRepository scheduledTransactionRepository,
        IUnitOfWork unitOfWork)
    {
        _scheduledTransactionRepository = scheduledTransactionRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(SkipScheduledTransactionCommand command, CancellationToken cancellationToken)
    {
        var schedule = await _scheduledTransactionRepository.GetByIdAsync(ScheduledTransactionId.From(command.Id), cancellationToken)
            ?? throw new NotFoundException("ScheduledTransaction", command.Id);

        schedule.SkipNext();

        await _scheduledTransactionRepository.UpdateAsync(schedule, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
