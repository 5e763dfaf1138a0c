/*
 * Sets the sent date on an invoice and logs the change. It loads the invoice and refuses the
 * change unless the invoice reports CanEditSentDate. It then applies the date, adds a Sent
 * activity, and saves the invoice and the activity in one unit-of-work commit.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Commands.UpdateSentDate;

public class UpdateInvoiceSentDateCommandHandler : IRequestHandler<UpdateInvoiceSentDateCommand, bool>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IInvoiceActivityRepository _activityRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateInvoiceSentDateCommandHandler(IInvoiceRepository invoiceRepository, IInvoiceActivityRepository activityRepository, IUnitOfWork unitOfWork)
    {
        _invoiceRepository = invoiceRepository;
        _activityRepository = activityRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<bool> Handle(
        UpdateInvoiceSentDateCommand command,
        CancellationToken cancellationToken)
    {
        var invoice = await _invoiceRepository.GetByIdWithLineItemsAsync(
            new InvoiceId(command.InvoiceId),
            cancellationToken);

        if (invoice is null)
        {
            throw new NotFoundException("Invoice", command.InvoiceId);
        }

        // Throws the application ValidationException keyed to SentDate, before any change or
        // activity is made.
        if (!invoice.CanEditSentDate)
        {
            throw new ValidationException(
                nameof(UpdateInvoiceSentDateCommand.SentDate),
                "The sent date can only be set on a finalized invoice.");
        }

        invoice.SetSentDate(command.SentDate);

        // ToLocalTime converts using the server's local zone and treats an Unspecified-kind date
        // as UTC, so the logged day can differ from the stored one.
        var activity = InvoiceActivity.Record(
            invoice.Id,
            InvoiceActivityType.Sent,
            $"Sent date set to {command.SentDate.ToLocalTime():MMM d, yyyy}");
        await _activityRepository.AddAsync(activity, cancellationToken);

        await _invoiceRepository.UpdateAsync(invoice, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Returns true whenever execution gets this far; failures surface as exceptions, never as
        // false.
        return true;
    }
}
