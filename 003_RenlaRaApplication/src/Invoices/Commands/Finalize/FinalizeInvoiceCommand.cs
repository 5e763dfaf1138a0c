/*
 * Finalizes an invoice in a fixed order: load it with its line items, fail if it is missing or
 * cannot be sent, call Finalize on it, then add a Finalized activity entry. The update and the
 * activity are then saved together through one unit-of-work call.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Commands.Finalize;

/// <summary>
/// Locks a draft invoice that has line items.
/// </summary>
public record FinalizeInvoiceCommand : ICommand<bool>
{
    public FinalizeInvoiceCommand(Guid InvoiceId)
    {
        this.InvoiceId = InvoiceId;
    }

    public Guid InvoiceId { get; init; }

    public void Deconstruct(out Guid InvoiceId)
    {
        InvoiceId = this.InvoiceId;
    }
}

public class FinalizeInvoiceCommandHandler : IRequestHandler<FinalizeInvoiceCommand, bool>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IInvoiceActivityRepository _activityRepository;
    private readonly IUnitOfWork _unitOfWork;

    public FinalizeInvoiceCommandHandler(
        IInvoiceRepository invoiceRepository,
        IInvoiceActivityRepository activityRepository,
        IUnitOfWork unitOfWork)
    {
        _invoiceRepository = invoiceRepository;
        _activityRepository = activityRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<bool> Handle(FinalizeInvoiceCommand command, CancellationToken cancellationToken)
    {
        var invoice = await _invoiceRepository.GetByIdWithLineItemsAsync(new InvoiceId(command.InvoiceId), cancellationToken);
        // An unknown id throws NotFoundException before any state check, so nothing is staged for
        // an invoice that isn't there.
        if (invoice == null) throw new NotFoundException(nameof(Invoice), command.InvoiceId);

        // When CanSend is false, a ValidationException keyed to Status is thrown before Finalize
        // runs, so the invoice is left as loaded and no activity is added.
        if (!invoice.CanSend)
            throw new ValidationException(
                "Status",
                "Only draft invoices with line items can be finalized.");

        invoice.Finalize();

        // The activity is built from the invoice's typed id rather than the raw Guid in the
        // command.
        var activity = InvoiceActivity.Record(invoice.Id, InvoiceActivityType.Finalized, "Invoice finalized");
        await _activityRepository.AddAsync(activity, cancellationToken);

        await _invoiceRepository.UpdateAsync(invoice, cancellationToken);
        // SaveChangesAsync is called once, after both the activity add and the invoice update are
        // staged.
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Every failure path above throws, so this handler never returns false.
        return true;
    }
}
