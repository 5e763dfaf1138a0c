/*
 * Resumes a bill reminder by id. It loads the reminder, throws NotFoundException when none
 * matches, calls Resume, then updates through the repository and saves the unit of work.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Billing;

namespace RenlaRa.Application.Billing.Commands.ResumeBillReminder;

public record ResumeBillReminderCommand(Guid Id) : ICommand;

public class ResumeBillReminderCommandHandler : IRequestHandler<ResumeBillReminderCommand>
{
    private readonly IBillReminderRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public ResumeBillReminderCommandHandler(IBillReminderRepository repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(ResumeBillReminderCommand command, CancellationToken cancellationToken)
    {
        var bill = await _repository.GetByIdAsync(new BillReminderId(command.Id), cancellationToken)
            ?? throw new NotFoundException(nameof(BillReminder), command.Id);
        // If Resume throws, the update and save below are never reached.
        bill.Resume();
        await _repository.UpdateAsync(bill, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
