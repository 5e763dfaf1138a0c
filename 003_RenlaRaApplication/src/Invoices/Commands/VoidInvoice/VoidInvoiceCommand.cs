/*
 * Voids one invoice by id. The handler loads the invoice, has the invoice void itself with the
 * caller's reason, adds a voided activity entry, updates the invoice and then saves. An unknown id
 * throws NotFoundException before anything is changed or written.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Commands.VoidInvoice;

/// <summary>
/// Voids an invoice, with an optional reason.
/// </summary>
public record VoidInvoiceCommand(Guid InvoiceId, string? Reason = null) : ICommand;

public class VoidInvoiceCommandHandler : IRequestHandler<VoidInvoiceCommand>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IInvoiceActivityRepository _activityRepository;
    private readonly IUnitOfWork _unitOfWork;

    public VoidInvoiceCommandHandler(
        IInvoiceRepository invoiceRepository,
        IInvoiceActivityRepository activityRepository,
        IUnitOfWork unitOfWork)
    {
        _invoiceRepository = invoiceRepository;
        _activityRepository = activityRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(VoidInvoiceCommand command, CancellationToken cancellationToken)
    {
        var invoice = await _invoiceRepository.GetByIdAsync(new InvoiceId(command.InvoiceId), cancellationToken);
        // A missing invoice stops the command here, so no activity entry is ever recorded for an
        // id that doesn't exist.
        if (invoice == null) throw new NotFoundException(nameof(Invoice), command.InvoiceId);

        // If Void throws, the activity insert, update and save below never run.
        invoice.Void(command.Reason);

        await _activityRepository.AddAsync(InvoiceActivity.RecordVoided(invoice.Id, command.Reason), cancellationToken);
        await _invoiceRepository.UpdateAsync(invoice, cancellationToken);
        // The save comes after both repository calls, so the activity entry and the voided invoice
        // go through the same unit of work.
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
