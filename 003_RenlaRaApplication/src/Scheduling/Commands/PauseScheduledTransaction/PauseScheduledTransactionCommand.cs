/*
 * Defines a command that pauses one scheduled transaction by id, and its handler. The handler
 * loads the schedule and throws NotFoundException when no schedule has that id. It lets the
 * domain's Pause change the state, then passes the schedule to the repository and commits through
 * the unit of work. If Pause throws, the update and save calls are never reached.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Application.Scheduling.Commands.PauseScheduledTransaction;

/// <summary>
/// Pauses a schedule so it generates nothing until resumed.
/// </summary>
public record PauseScheduledTransactionCommand(Guid Id) : ICommand;

public class PauseScheduledTransactionCommandHandler : IRequestHandler<PauseScheduledTransactionCommand>
{
    private readonly IScheduledTransactionRepository _scheduledTransactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public PauseScheduledTransactionCommandHandler(
        IScheduledTransactionRepository scheduledTransactionRepository,
        IUnitOfWork unitOfWork)
    {
        _scheduledTransactionRepository = scheduledTransactionRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(PauseScheduledTransactionCommand command, CancellationToken cancellationToken)
    {
        // ScheduledTransactionId.From wraps the raw Guid in the typed id the repository takes.
        var schedule = await _scheduledTransactionRepository.GetByIdAsync(ScheduledTransactionId.From(command.Id), cancellationToken)
            ?? throw new NotFoundException("ScheduledTransaction", command.Id);

        schedule.Pause();

        await _scheduledTransactionRepository.UpdateAsync(schedule, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
