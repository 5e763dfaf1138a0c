/*
 * Records a payment against a bill reminder that is loaded together with its payments. If the
 * request asks for a transaction and names an account, the handler first sends a
 * CreateTransactionCommand through the mediator and links the new transaction's id. Otherwise it
 * links a caller-supplied transaction id, if one is given. The bill then records the payment, and
 * the handler updates the bill through the repository, saves, and returns the new payment's id
 * rather than the bill or transaction id.
 */
using MediatR;
using RenlaRa.Application.Billing.DTOs;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Transactions.Commands.CreateTransaction;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Billing;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Billing.Commands.MarkBillAsPaid;

public record MarkBillAsPaidCommand(
    Guid BillId,
    MarkBillAsPaidRequest Request) : ICommand<Guid>;

public class MarkBillAsPaidCommandHandler : IRequestHandler<MarkBillAsPaidCommand, Guid>
{
    private readonly IBillReminderRepository _repository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IMediator _mediator;

    public MarkBillAsPaidCommandHandler(IBillReminderRepository repository, IUnitOfWork unitOfWork, IMediator mediator)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
        _mediator = mediator;
    }

    public async Task<Guid> Handle(
        MarkBillAsPaidCommand command,
        CancellationToken cancellationToken)
    {
        // Clears tracked entities before the load, so the bill and its payments are not served
        // from instances already tracked in this unit of work.
        _unitOfWork.ClearChangeTracker();

        var bill = await _repository.GetByIdWithPaymentsAsync(
            new BillReminderId(command.BillId), cancellationToken)
            ?? throw new NotFoundException(nameof(BillReminder), command.BillId);

        var request = command.Request;

        // If a transaction was requested, create it first so its TransactionId
        // can be linked on the bill payment and the account balance is debited.
        TransactionId? linkedTransactionId = null;
        // Both the flag and an account id are needed. If CreateTransaction is set but no account
        // is given, control falls to the LinkedTransactionId branch. When a transaction is
        // created, any LinkedTransactionId in the request is ignored.
        if (request.CreateTransaction && request.TransactionAccountId.HasValue)
        {
            // A null request payee falls back to the bill's own payee.
            var payee = request.Payee ?? bill.Payee;

            var createdTransactionId = await _mediator.Send(
                new CreateTransactionCommand(new CreateTransactionRequest
                {
                    AccountId = request.TransactionAccountId.Value,
                    Date = request.PaidDate,
                    // Bill payments are always outflows from the user's perspective.
                    Amount = -Math.Abs(request.ActualAmount),
                    Payee = payee,
                    CategoryId = request.CategoryId,
                    Memo = request.Notes,
                    AutoCategorize = false,
                    // Bill payments are recorded as already cleared — they're past events.
                    Status = TransactionStatus.Cleared
                }),
                cancellationToken);

            linkedTransactionId = new TransactionId(createdTransactionId);
        }
        else if (request.LinkedTransactionId.HasValue)
        {
            linkedTransactionId = new TransactionId(request.LinkedTransactionId.Value);
        }

        // The payment keeps the unsigned amount. For example, ActualAmount -120.50 or 120.50 both
        // record 120.50 here, while the created transaction gets -120.50.
        var actualAmount = Money.FromCode(Math.Abs(request.ActualAmount), request.CurrencyCode);

        var payment = bill.MarkAsPaid(
            actualAmount,
            request.PaidDate,
            request.Method,
            linkedTransactionId,
            request.Notes);

        await _repository.UpdateAsync(bill, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return payment.Id.Value;
    }
}
