/*
 * Deletes an invoice by id. The handler loads the invoice, rejects a missing one with
 * NotFoundException and one whose CanEdit is false with ForbiddenAccessException, then asks the
 * repository to delete it and calls SaveChangesAsync on the unit of work.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Commands.DeleteInvoice;

public record DeleteInvoiceCommand(
    Guid InvoiceId
) : ICommand;

public class DeleteInvoiceCommandHandler : IRequestHandler<DeleteInvoiceCommand>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IUnitOfWork _unitOfWork;

    public DeleteInvoiceCommandHandler(
        IInvoiceRepository invoiceRepository,
        IUnitOfWork unitOfWork)
    {
        _invoiceRepository = invoiceRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(DeleteInvoiceCommand command, CancellationToken cancellationToken)
    {
        var invoice = await _invoiceRepository.GetByIdAsync(
            new InvoiceId(command.InvoiceId), cancellationToken);

        if (invoice is null)
        {
            throw new NotFoundException(nameof(Invoice), command.InvoiceId);
        }

        // CanEdit decides deletability; the message treats a non-editable invoice as one that has
        // been sent and must be cancelled instead.
        if (!invoice.CanEdit)
        {
            throw new ForbiddenAccessException("Only draft invoices can be deleted. Cancel sent invoices instead.");
        }

        // Both guards run before anything is staged, so a rejected request leaves no pending
        // change for the unit of work.
        await _invoiceRepository.DeleteAsync(invoice, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
