/*
 * Applies a partial update to an invoice that can still be edited. The handler loads the invoice
 * with its line items and refuses missing or non-editable invoices. It then walks the request
 * field by field, changing only what the request supplies. A supplied customer must exist and a
 * supplied invoice number must not clash, and both are checked through the repositories before the
 * change is made. All changes are persisted together by the final UpdateAsync and
 * SaveChangesAsync.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Commands.UpdateInvoice;

public class UpdateInvoiceCommandHandler : IRequestHandler<UpdateInvoiceCommand>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly ICustomerRepository _customerRepository;
    private readonly IUnitOfWork _unitOfWork;

    public UpdateInvoiceCommandHandler(
        IInvoiceRepository invoiceRepository,
        ICustomerRepository customerRepository,
        IUnitOfWork unitOfWork)
    {
        _invoiceRepository = invoiceRepository;
        _customerRepository = customerRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task Handle(UpdateInvoiceCommand command, CancellationToken cancellationToken)
    {
        var invoiceId = new InvoiceId(command.InvoiceId);
        var invoice = await _invoiceRepository.GetByIdWithLineItemsAsync(invoiceId, cancellationToken);

        if (invoice is null)
        {
            throw new NotFoundException(nameof(Invoice), command.InvoiceId);
        }

        if (!invoice.CanEdit)
        {
            throw new ForbiddenAccessException("Invoice cannot be edited after it has been sent.");
        }

        var request = command.Request;

        // Validate optional customer change
        if (request.CustomerId.HasValue)
        {
            var customerId = new CustomerId(request.CustomerId.Value);
            var customer = await _customerRepository.GetByIdAsync(customerId, cancellationToken);

            if (customer is null)
            {
                throw new NotFoundException(nameof(Customer), request.CustomerId.Value);
            }

            invoice.UpdateCustomer(customer.Id);
        }

        // Validate optional invoice number change
        if (!string.IsNullOrWhiteSpace(request.InvoiceNumber))
        {
            var exists = await _invoiceRepository.InvoiceNumberExistsAsync(
                request.InvoiceNumber, invoice.Id, cancellationToken);

            if (exists)
            {
                throw new ConflictException($"Invoice number '{request.InvoiceNumber}' already exists.");
            }

            invoice.UpdateInvoiceNumber(request.InvoiceNumber);
        }

        if (request.IssueDate.HasValue)
        {
            invoice.UpdateIssueDate(request.IssueDate.Value);
        }

        if (request.DueDate.HasValue)
        {
            invoice.UpdateDueDate(request.DueDate.Value);
        }

        // These text fields use a null check rather than a blank check, so an empty string is
        // applied and replaces the stored value.
        if (request.Notes is not null)
        {
            invoice.UpdateNotes(request.Notes);
        }

        if (request.Terms is not null)
        {
            invoice.UpdateTerms(request.Terms);
        }

        if (request.CustomerReference is not null)
        {
            invoice.UpdateCustomerReference(request.CustomerReference);
        }

        // ApplyTax and TaxRate are applied independently, so a request can change the rate without
        // switching tax on or off.
        if (request.ApplyTax.HasValue)
        {
            invoice.SetApplyTax(request.ApplyTax.Value);
        }

        if (request.TaxRate.HasValue)
        {
            invoice.SetTaxRate(request.TaxRate.Value);
        }

        // If any check above throws, the handler never reaches SaveChangesAsync, so the handler
        // does not commit its earlier in-memory edits.
        await _invoiceRepository.UpdateAsync(invoice, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
