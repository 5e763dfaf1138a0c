/*
 * Deletes a bill reminder by id. It loads the bill first and throws NotFoundException with the
 * requested id when none exists. Otherwise it deletes the bill and commits through the unit of
 * work.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Billing;

namespace RenlaRa.Application.Billing.Commands.DeleteBillReminder;

/// <summary>
/// Handler for DeleteBillReminderCommand.
/// </summary>
public class DeleteBillReminderCommandHandler : IRequestHandler<DeleteBillReminderCommand>
{
    private readonly IBillReminderRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteBillReminderCommandHandler(IBillReminderRepository repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(DeleteBillReminderCommand command, CancellationToken cancellationToken)
    {
        var billId = new BillReminderId(command.Id);
        var bill = await _repository.GetByIdAsync(billId, cancellationToken)
            ?? throw new NotFoundException(nameof(BillReminder), command.Id);

        // DeleteAsync only stages the removal, and SaveChangesAsync commits it. A failed lookup
        // throws before either call runs.
        await _repository.DeleteAsync(bill, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
