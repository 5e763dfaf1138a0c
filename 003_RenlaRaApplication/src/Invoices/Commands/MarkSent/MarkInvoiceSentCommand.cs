/*
 * Marks an invoice as sent: load it with its line items, fail if it is missing or CanMarkSent is
 * false, pass the optional customer email and sent date to MarkAsSent, then add a sent activity
 * carrying the same email. The invoice update and the activity are saved through one unit-of-work
 * call. Both optional values default to null in the constructor, so a caller may give only the
 * invoice id.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Commands.MarkSent;

public record MarkInvoiceSentCommand : ICommand<bool>
{
    public MarkInvoiceSentCommand(Guid InvoiceId, string? CustomerEmail = null, DateTime? SentDate = null)
    {
        this.InvoiceId = InvoiceId;
        this.CustomerEmail = CustomerEmail;
        this.SentDate = SentDate;
    }

    public Guid InvoiceId { get; init; }
    public string? CustomerEmail { get; init; }
    /// <summary>
    /// Null is handed straight to MarkAsSent; this handler picks no default date itself.
    /// </summary>
    public DateTime? SentDate { get; init; }

    public void Deconstruct(out Guid InvoiceId, out string? CustomerEmail, out DateTime? SentDate)
    {
        InvoiceId = this.InvoiceId;
        CustomerEmail = this.CustomerEmail;
        SentDate = this.SentDate;
    }
}

public class MarkInvoiceSentCommandHandler : IRequestHandler<MarkInvoiceSentCommand, bool>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IInvoiceActivityRepository _activityRepository;
    private readonly IUnitOfWork _unitOfWork;

    public MarkInvoiceSentCommandHandler(
        IInvoiceRepository invoiceRepository,
        IInvoiceActivityRepository activityRepository,
        IUnitOfWork unitOfWork)
    {
        _invoiceRepository = invoiceRepository;
        _activityRepository = activityRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<bool> Handle(MarkInvoiceSentCommand command, CancellationToken cancellationToken)
    {
        var invoice = await _invoiceRepository.GetByIdWithLineItemsAsync(new InvoiceId(command.InvoiceId), cancellationToken);
        if (invoice == null) throw new NotFoundException(nameof(Invoice), command.InvoiceId);

        // The message names three possible causes, but the handler only sees one boolean and
        // cannot tell which cause applied.
        if (!invoice.CanMarkSent)
            throw new ValidationException(
                "Status",
                "Invoice has already been sent, is not open, or is missing line items.");

        // The email and date are passed as given; the handler neither validates nor trims them.
        invoice.MarkAsSent(command.CustomerEmail, command.SentDate);

        // The activity takes the email from the command, not a value read back from the invoice,
        // and may receive null.
        var activity = InvoiceActivity.RecordSent(invoice.Id, command.CustomerEmail);
        await _activityRepository.AddAsync(activity, cancellationToken);

        await _invoiceRepository.UpdateAsync(invoice, cancellationToken);
        // The activity and the invoice change are saved by this single call, made after both are
        // staged.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Failures surface as exceptions, so a completed call always yields true.
        return true;
    }
}
