/*
 * Pauses a bill reminder by id. It loads the reminder, throws NotFoundException when none matches,
 * calls Pause, then updates through the repository and saves the unit of work.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Billing;

namespace RenlaRa.Application.Billing.Commands.PauseBillReminder;

public record PauseBillReminderCommand(Guid Id) : ICommand;

public class PauseBillReminderCommandHandler : IRequestHandler<PauseBillReminderCommand>
{
    private readonly IBillReminderRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public PauseBillReminderCommandHandler(IBillReminderRepository repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(PauseBillReminderCommand command, CancellationToken cancellationToken)
    {
        var bill = await _repository.GetByIdAsync(new BillReminderId(command.Id), cancellationToken)
            ?? throw new NotFoundException(nameof(BillReminder), command.Id);
        // If Pause throws, the update and save below are never reached.
        bill.Pause();
        await _repository.UpdateAsync(bill, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
