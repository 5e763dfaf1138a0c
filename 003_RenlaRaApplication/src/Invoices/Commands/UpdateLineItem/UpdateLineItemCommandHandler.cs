/*
 * Edits one line item on an editable invoice and returns true once the change is saved. The
 * handler loads the invoice with its line items and rejects missing or non-editable invoices. It
 * passes the new description, quantity, rate, unit label and details to the domain UpdateLineItem.
 * It then sets the taxable flag directly on the matching line item entity before persisting.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Commands.UpdateLineItem;

public class UpdateLineItemCommandHandler : IRequestHandler<UpdateLineItemCommand, bool>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateLineItemCommandHandler(IInvoiceRepository invoiceRepository, IUnitOfWork unitOfWork)
    {
        _invoiceRepository = invoiceRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<bool> Handle(UpdateLineItemCommand command, CancellationToken cancellationToken)
    {
        var invoiceId = new InvoiceId(command.InvoiceId);
        var invoice = await _invoiceRepository.GetByIdWithLineItemsAsync(invoiceId, cancellationToken);

        if (invoice is null)
        {
            throw new NotFoundException(nameof(Invoice), command.InvoiceId);
        }

        if (!invoice.CanEdit)
        {
            throw new ForbiddenAccessException("Cannot edit line items on a finalized invoice.");
        }

        // Update basic line item fields
        invoice.UpdateLineItem(
            new InvoiceLineItemId(command.LineItemId),
            command.Description,
            command.Quantity,
            Money.USD(command.Rate),
            command.UnitLabel,
            command.Details
        );

        // Update taxable status separately (needs to be on the line item entity)
        var lineItem = invoice.LineItems.FirstOrDefault(li => li.Id.Value == command.LineItemId);
        // The rate is passed to the domain as a USD Money value. The item is then looked up again
        // by its raw Guid, and if none matches, the taxable flag is simply left alone without
        // raising an error here.
        if (lineItem is not null)
        {
            lineItem.SetTaxable(command.IsTaxable);
        }

        await _invoiceRepository.UpdateAsync(invoice, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        return true;
    }
}
