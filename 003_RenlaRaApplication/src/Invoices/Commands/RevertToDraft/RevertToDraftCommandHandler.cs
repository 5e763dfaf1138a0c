/*
 * Moves an invoice back to draft unless it was emailed, and records the revert. After loading the
 * invoice, the handler reads its Sent activities, and the invoice counts as emailed when any Sent
 * description contains an '@'. Otherwise the domain RevertToDraft runs and a new activity is
 * added. The invoice update and the activity are then persisted by one SaveChangesAsync call.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Commands.RevertToDraft;

public class RevertToDraftCommandHandler : IRequestHandler<RevertToDraftCommand, bool>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IInvoiceActivityRepository _activityRepository;
    private readonly IUnitOfWork _unitOfWork;

    public RevertToDraftCommandHandler(
        IInvoiceRepository invoiceRepository,
        IInvoiceActivityRepository activityRepository,
        IUnitOfWork unitOfWork)
    {
        _invoiceRepository = invoiceRepository;
        _activityRepository = activityRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<bool> Handle(RevertToDraftCommand command, CancellationToken cancellationToken)
    {
        var invoiceId = new InvoiceId(command.InvoiceId);
        var invoice = await _invoiceRepository.GetByIdWithLineItemsAsync(invoiceId, cancellationToken);

        if (invoice is null)
        {
            throw new NotFoundException(nameof(Invoice), command.InvoiceId);
        }

        // Block revert if the invoice was ever emailed to a customer
        var emailActivities = await _activityRepository.GetByInvoiceIdAndTypeAsync(
            invoice.Id, InvoiceActivityType.Sent, cancellationToken);
        var wasEmailed = emailActivities.Any(a =>
            a.Description.Contains('@', StringComparison.Ordinal));

        if (wasEmailed)
        {
            throw new ValidationException(
                "Status",
                "Cannot revert to draft — this invoice has been emailed to a customer.");
        }

        invoice.RevertToDraft();

        // Log activity inside the handler
        var activity = InvoiceActivity.Record(
            invoice.Id,
            InvoiceActivityType.Created,
            "Reverted to Draft",
            null);

        // The activity and the invoice are only staged here. The single SaveChangesAsync call that
        // follows is what persists them.
        await _activityRepository.AddAsync(activity, cancellationToken);
        await _invoiceRepository.UpdateAsync(invoice, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return true;
    }
}
