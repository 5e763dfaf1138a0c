/*
 * Removes one payment record from a bill reminder and saves the changed bill. The bill is loaded
 * with its payments so the payment can be found on it. A missing bill and a missing payment both
 * raise NotFoundException, each carrying the id that was not found.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Billing;

namespace RenlaRa.Application.Billing.Commands.DeleteBillPayment;

/// <summary>
/// Command to delete a payment record from a bill.
/// </summary>
public record DeleteBillPaymentCommand(Guid BillId, Guid PaymentId) : ICommand;

/// <summary>
/// Handler for DeleteBillPaymentCommand.
/// </summary>
public class DeleteBillPaymentCommandHandler : IRequestHandler<DeleteBillPaymentCommand>
{
    private readonly IBillReminderRepository _repository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteBillPaymentCommandHandler(IBillReminderRepository repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(DeleteBillPaymentCommand command, CancellationToken cancellationToken)
    {
        var billId = new BillReminderId(command.BillId);
        var bill = await _repository.GetByIdWithPaymentsAsync(billId, cancellationToken)
            ?? throw new NotFoundException(nameof(BillReminder), command.BillId);

        var paymentId = new BillPaymentId(command.PaymentId);
        // A false result means the payment id is not among this bill's payments. The exception is
        // thrown before the update, so nothing is saved.
        if (!bill.RemovePayment(paymentId))
        {
            throw new NotFoundException(nameof(BillPayment), command.PaymentId);
        }

        // The removal is persisted only once SaveChangesAsync commits it after the update.
        await _repository.UpdateAsync(bill, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
