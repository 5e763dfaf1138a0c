/*
 * Adds one line item to an existing invoice that can still be edited and returns the new item's
 * id. The invoice is loaded with its line items and checked. The item is then either built from a
 * stored service, with an optional rate and description override, or made as a custom item from
 * the request's fields. Finally the invoice is updated through its repository and committed by the
 * unit of work.
 */
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Services;
using RenlaRa.Domain.Transactions;
using MediatR;

namespace RenlaRa.Application.Invoices.Commands.AddLineItem;

public class AddLineItemCommandHandler : IRequestHandler<AddLineItemCommand, Guid>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly IServiceRepository _serviceRepository;
    private readonly IUnitOfWork _unitOfWork;

    public AddLineItemCommandHandler(
        IInvoiceRepository invoiceRepository,
        IServiceRepository serviceRepository,
        IUnitOfWork unitOfWork)
    {
        _invoiceRepository = invoiceRepository;
        _serviceRepository = serviceRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(AddLineItemCommand command, CancellationToken cancellationToken)
    {
        var invoice = await _invoiceRepository.GetByIdWithLineItemsAsync(
            new InvoiceId(command.InvoiceId), 
            cancellationToken);

        // A missing invoice raises NotFoundException with the requested id before any edit is
        // tried.
        if (invoice == null)
        {
            throw new NotFoundException(nameof(Invoice), command.InvoiceId);
        }

        // When CanEdit is false the handler stops here, so nothing is added or saved.
        if (!invoice.CanEdit)
        {
            throw new ForbiddenAccessException(
                "Cannot add line items to an invoice that has been sent.");
        }

        var request = command.Request;
        InvoiceLineItem lineItem;

        // Add from service or custom description
        if (request.ServiceId.HasValue)
        {
            // Add from Service
            var service = await _serviceRepository.GetByIdAsync(new ServiceId(request.ServiceId.Value), cancellationToken);
            if (service == null)
            {
                throw new NotFoundException(nameof(Service), request.ServiceId.Value);
            }

            // A Rate of 0 is passed as null, so no override is given, while Rate 150 passes USD
            // 150. A blank or whitespace Description is likewise passed as null.
            lineItem = invoice.AddLineItemFromService(
                service,
                request.Quantity,
                request.Rate > 0 ? Money.USD(request.Rate) : null, // Custom Rate
                string.IsNullOrWhiteSpace(request.Description) ? null : request.Description, // Custom Description
                request.Details);

            // Usage is recorded only after the add succeeded, so a throw from
            // AddLineItemFromService leaves the service untouched.
            service.RecordUsage();
        }
        else
        {
            // Add custom line item
            lineItem = invoice.AddLineItem(
                description: request.Description,
                quantity: request.Quantity,
                rate: Money.USD(request.Rate),
                unitLabel: request.UnitLabel,
                details: request.Details,
                categoryId: request.CategoryId.HasValue ? new CategoryId(request.CategoryId.Value) : null,
                isTaxable: request.IsTaxable);
        }

        // These calls come after every check and the add, so an exception above persists nothing
        // through this handler.
        await _invoiceRepository.UpdateAsync(invoice, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // The id is taken from the item the invoice created, not from the request.
        return lineItem.Id.Value;
    }
}
