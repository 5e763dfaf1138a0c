/*
 * Defines a command that resumes a paused scheduled transaction, and its handler. The handler
 * looks the schedule up by id and raises NotFoundException for an unknown one. It calls the
 * domain's Resume and then updates and commits. Any rule about which states may resume belongs to
 * Resume; the handler adds no check, and a throw there skips the save.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Scheduling;

namespace RenlaRa.Application.Scheduling.Commands.ResumeScheduledTransaction;

/// <summary>
/// Resumes a paused schedule.
/// </summary>
public record ResumeScheduledTransactionCommand(Guid Id) : ICommand;

public class ResumeScheduledTransactionCommandHandler : IRequestHandler<ResumeScheduledTransactionCommand>
{
    private readonly IScheduledTransactionRepository _scheduledTransactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public ResumeScheduledTransactionCommandHandler(
        IScheduledTransactionRepository scheduledTransactionRepository,
        IUnitOfWork unitOfWork)
    {
        _scheduledTransactionRepository = scheduledTransactionRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(ResumeScheduledTransactionCommand command, CancellationToken cancellationToken)
    {
        var schedule = await _scheduledTransactionRepository.GetByIdAsync(ScheduledTransactionId.From(command.Id), cancellationToken)
            ?? throw new NotFoundException("ScheduledTransaction", command.Id);

        schedule.Resume();

        await _scheduledTransactionRepository.UpdateAsync(schedule, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
