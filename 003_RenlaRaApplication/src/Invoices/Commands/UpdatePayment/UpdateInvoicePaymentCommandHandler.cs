/*
 * Edits one payment on an invoice and returns its saved state. It loads the invoice with its
 * payments and checks that the optional linked transaction exists. It then has the invoice apply
 * the change and records an activity entry carrying the new balance. Finally it stages the invoice
 * update and commits both through the unit of work in one save. A missing invoice or transaction
 * throws NotFoundException before anything is changed.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Domain.Billing;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Invoices.Commands.UpdatePayment;

public class UpdateInvoicePaymentCommandHandler : IRequestHandler<UpdateInvoicePaymentCommand, InvoicePaymentDto>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IInvoiceActivityRepository _activityRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateInvoicePaymentCommandHandler(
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

    public async Task<InvoicePaymentDto> Handle(UpdateInvoicePaymentCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;
        // Payments must be loaded with the invoice, because UpdatePayment and the later lookup
        // both work on invoice.Payments.
        var invoice = await _invoiceRepository.GetByIdWithPaymentsAsync(new InvoiceId(request.InvoiceId), cancellationToken);

        if (invoice is null)
        {
            throw new NotFoundException("Invoice", request.InvoiceId);
        }

        TransactionId? linkedTransactionId = null;
        // Only the id read back from the stored transaction is passed on, so a link to a
        // transaction that does not exist is rejected here and never saved.
        if (request.LinkedTransactionId.HasValue)
        {
            var tx = await _transactionRepository.GetByIdAsync(new TransactionId(request.LinkedTransactionId.Value), cancellationToken);
            if (tx is null)
            {
                throw new NotFoundException("Transaction", request.LinkedTransactionId.Value);
            }
            linkedTransactionId = tx.Id;
        }

        // The amount is always wrapped as US dollars, whatever currency the caller meant.
        invoice.UpdatePayment(
            new InvoicePaymentId(request.PaymentId),
            Money.USD(request.Amount),
            request.PaymentDate,
            request.Method,
            request.ReferenceNumber,
            linkedTransactionId,
            request.Notes);

        // Built after UpdatePayment, so invoice.AmountDue already reflects the edited amount; the
        // :C format follows the current culture.
        var activity = InvoiceActivity.Record(
            invoice.Id,
            InvoiceActivityType.PaymentUpdated,
            $"Payment of {request.Amount:C} updated — Balance: {invoice.AmountDue.Amount:C}");
        await _activityRepository.AddAsync(activity, cancellationToken);

        await _invoiceRepository.UpdateAsync(invoice, cancellationToken);
        // The activity and the invoice changes are written together by this single save.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // First throws if no payment in invoice.Payments has the requested id.
        var payment = invoice.Payments.First(p => p.Id == new InvoicePaymentId(request.PaymentId));

        return new InvoicePaymentDto
        {
            Id = payment.Id.Value,
            InvoiceId = payment.InvoiceId.Value,
            PaymentDate = payment.PaymentDate,
            Amount = payment.Amount.Amount,
            Method = payment.Method,
            MethodDisplayName = payment.Method.GetDisplayName(),
            ReferenceNumber = payment.ReferenceNumber,
            LinkedTransactionId = payment.LinkedTransactionId?.Value,
            Notes = payment.Notes,
            RecordedAt = payment.RecordedAt
        };
    }
}
