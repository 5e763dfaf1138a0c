/*
 * Removes one payment from an invoice and, on request, deletes the transaction linked to that
 * payment. The handler loads the invoice with its payments, finds the payment by id, keeps its
 * amount and linked transaction id, removes it, deletes the transaction only when asked and
 * allowed, records a PaymentRemoved activity showing the new balance, and saves once. The
 * validator rejects empty ids.
 */
using FluentValidation;
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Invoices.Commands.DeletePayment;

public record DeleteInvoicePaymentCommand(
    Guid PaymentId,
    Guid InvoiceId,
    bool DeleteLinkedTransaction = false
) : ICommand<Unit>;

public class DeleteInvoicePaymentCommandHandler : IRequestHandler<DeleteInvoicePaymentCommand, Unit>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IInvoiceActivityRepository _activityRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteInvoicePaymentCommandHandler(
        IInvoiceRepository invoiceRepository,
        IInvoiceActivityRepository activityRepository,
        ITransactionRepository transactionRepository,
        IUnitOfWork unitOfWork)
    {
        _invoiceRepository = invoiceRepository;
        _activityRepository = activityRepository;
        _transactionRepository = transactionRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Unit> Handle(DeleteInvoicePaymentCommand command, CancellationToken cancellationToken)
    {
        var invoice = await _invoiceRepository.GetByIdWithPaymentsAsync(
            new InvoiceId(command.InvoiceId), cancellationToken);

        if (invoice is null)
        {
            throw new NotFoundException(nameof(Invoice), command.InvoiceId);
        }

        // Only this invoice's loaded payments are searched; a payment id not among them raises
        // NotFoundException.
        var payment = invoice.Payments.FirstOrDefault(p => p.Id == new InvoicePaymentId(command.PaymentId));

        if (payment is null)
        {
            throw new NotFoundException("Payment", command.PaymentId);
        }

        // Amount and linked transaction id are read before RemovePayment, because the transaction
        // delete and the activity text still need them once the payment is gone from the invoice.
        var removedAmount = payment.Amount.Amount;
        var linkedTransactionId = payment.LinkedTransactionId;

        // 1. Remove the payment from the invoice (recalculates AmountPaid/AmountDue)
        invoice.RemovePayment(new InvoicePaymentId(command.PaymentId));

        // 2. Optionally delete the linked transaction
        if (linkedTransactionId is not null && command.DeleteLinkedTransaction)
        {
            var transaction = await _transactionRepository.GetByIdAsync(linkedTransactionId!, cancellationToken);
            // A missing transaction or one whose CanDelete is false does not stop the payment
            // removal, which has already happened on the invoice.
            if (transaction is not null && transaction.CanDelete)
            {
                await _transactionRepository.DeleteAsync(transaction, cancellationToken);
            }
            // If the transaction can't be deleted, we silently skip.
        }

        // 3. Record activity log
        var description = command.DeleteLinkedTransaction && linkedTransactionId is not null
            ? $"Payment of {removedAmount:C} removed (linked transaction deleted) — Balance: {invoice.AmountDue.Amount:C}"
            : $"Payment of {removedAmount:C} removed — Balance: {invoice.AmountDue.Amount:C}";

        // The balance text is read after RemovePayment, so it shows the recalculated AmountDue;
        // both amounts use the current culture's currency format.
        var activity = InvoiceActivity.Record(
            invoice.Id,
            InvoiceActivityType.PaymentRemoved,
            description);

        await _activityRepository.AddAsync(activity, cancellationToken);

        // The activity, invoice update and any transaction delete are all staged first, then
        // SaveChangesAsync is called once.
        await _invoiceRepository.UpdateAsync(invoice, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return Unit.Value;
    }
}

/// <summary>
/// NotEmpty on a Guid rejects Guid.Empty; DeleteLinkedTransaction has no rule and defaults to
/// false.
/// </summary>
public class DeleteInvoicePaymentCommandValidator : AbstractValidator<DeleteInvoicePaymentCommand>
{
    public DeleteInvoicePaymentCommandValidator()
    {
        RuleFor(x => x.PaymentId)
            .NotEmpty()
            .WithMessage("Payment ID is required.");

        RuleFor(x => x.InvoiceId)
            .NotEmpty()
            .WithMessage("Invoice ID is required.");
    }
}
