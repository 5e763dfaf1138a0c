/*
 * Removes one line item from an invoice that can still be edited, then persists the change. The
 * handler loads the invoice together with its line items. It rejects a missing invoice with
 * NotFoundException and a non-editable one with ForbiddenAccessException, and only then calls the
 * domain removal.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Commands.RemoveLineItem;

public class RemoveLineItemCommandHandler : IRequestHandler<RemoveLineItemCommand>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IUnitOfWork _unitOfWork;

    public RemoveLineItemCommandHandler(IInvoiceRepository invoiceRepository, IUnitOfWork unitOfWork)
    {
        _invoiceRepository = invoiceRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(RemoveLineItemCommand command, CancellationToken cancellationToken)
    {
        // The raw Guids from the command are wrapped in typed ids before they reach the repository
        // and the domain.
        var invoiceId = new InvoiceId(command.InvoiceId);
        var invoice = await _invoiceRepository.GetByIdWithLineItemsAsync(invoiceId, cancellationToken);

        if (invoice is null)
        {
            throw new NotFoundException(nameof(Invoice), command.InvoiceId);
        }

        if (!invoice.CanEdit)
        {
            throw new ForbiddenAccessException("Cannot remove line items from an invoice that has been sent.");
        }

        invoice.RemoveLineItem(new InvoiceLineItemId(command.LineItemId));

        // UpdateAsync stages the invoice and SaveChangesAsync commits it. If either check above
        // throws, neither call is reached.
        await _invoiceRepository.UpdateAsync(invoice, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
