/*
 * Turns a create-invoice request into a saved invoice and returns the invoice's id. It loads the
 * customer, then settles the invoice number by either generating one or checking a supplied one
 * for clashes. A missing due date is derived from the customer's payment terms. Each line is built
 * either from a stored service or from the request's own values. The invoice is added and saved
 * only after every line has been built.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Services;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Invoices.Commands.CreateInvoice;

public class CreateInvoiceCommandHandler : IRequestHandler<CreateInvoiceCommand, Guid>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly ICustomerRepository _customerRepository;
    private readonly IServiceRepository _serviceRepository;
    private readonly IUnitOfWork _unitOfWork;

    public CreateInvoiceCommandHandler(
        IInvoiceRepository invoiceRepository,
        ICustomerRepository customerRepository,
        IServiceRepository serviceRepository,
        IUnitOfWork unitOfWork)
    {
        _invoiceRepository = invoiceRepository;
        _customerRepository = customerRepository;
        _serviceRepository = serviceRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<Guid> Handle(CreateInvoiceCommand command, CancellationToken cancellationToken)
    {
        var request = command.Request;

        // A missing customer stops the request before any number is generated or checked.
        var customer = await _customerRepository.GetByIdAsync(new CustomerId(request.CustomerId), cancellationToken);
        if (customer == null)
        {
            throw new NotFoundException(nameof(Customer), request.CustomerId);
        }

        string invoiceNumber;
        // A whitespace-only number counts as absent and gets a generated number from the prefix.
        if (string.IsNullOrWhiteSpace(request.InvoiceNumber))
        {
            invoiceNumber = await _invoiceRepository.GetNextInvoiceNumberAsync(request.InvoiceNumberPrefix, cancellationToken);
        }
        else
        {
            invoiceNumber = request.InvoiceNumber;
            // A supplied number that matches a stored invoice raises a conflict instead of
            // creating a duplicate.
            var exists = await _invoiceRepository.InvoiceNumberExistsAsync(invoiceNumber, null, cancellationToken);
            if (exists)
            {
                throw new ConflictException($"Invoice number '{invoiceNumber}' already exists.");
            }
        }

        // An explicit due date wins; otherwise a customer with EffectivePaymentTermsDays of 30
        // gets a due date 30 days after the issue date.
        var dueDate = request.DueDate ?? request.IssueDate.AddDays(customer.EffectivePaymentTermsDays);

        var invoice = Invoice.Create(customer.Id, invoiceNumber, request.IssueDate, dueDate);
        invoice.UpdateNotes(request.Notes);
        invoice.UpdateTerms(request.Terms);
        invoice.UpdateCustomerReference(request.CustomerReference);
        // When ApplyTax is false, tax is left as Invoice.Create set it, and any TaxRate in the
        // request is ignored.
        if (request.ApplyTax)
        {
            invoice.ConfigureTax(true, request.TaxRate);
        }

        foreach (var lineItemRequest in request.LineItems)
        {
            // A service id that matches no stored service fails the request rather than dropping
            // that line.
            if (lineItemRequest.ServiceId.HasValue)
            {
                var service = await _serviceRepository.GetByIdAsync(new ServiceId(lineItemRequest.ServiceId.Value), cancellationToken);
                if (service != null)
                {
                    invoice.AddLineItemFromService(
                        service,
                        lineItemRequest.Quantity,
                        lineItemRequest.Rate > 0 ? Money.USD(lineItemRequest.Rate) : null,
                        string.IsNullOrWhiteSpace(lineItemRequest.Description) ? null : lineItemRequest.Description,
                        lineItemRequest.Details
                    );
                    // Usage is recorded only for a service that was actually added; a later
                    // failing line throws before SaveChangesAsync runs.
                    service.RecordUsage();
                }
                else
                {
                    throw new NotFoundException("Service", lineItemRequest.ServiceId.Value);
                }
            }
            else
            {
                // A line without a service uses the request's values as given, so a rate of 0 here
                // becomes a zero USD price.
                invoice.AddLineItem(
                    lineItemRequest.Description,
                    lineItemRequest.Quantity,
                    Money.USD(lineItemRequest.Rate),
                    lineItemRequest.UnitLabel,
                    lineItemRequest.Details,
                    lineItemRequest.CategoryId.HasValue ? new CategoryId(lineItemRequest.CategoryId.Value) : null,
                    lineItemRequest.IsTaxable
                );
            }
        }

        // The invoice is added and saved only after every line has been built, so nothing is
        // written if any line fails.
        await _invoiceRepository.AddAsync(invoice, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // Returns the raw Guid inside the invoice's typed id.
        return invoice.Id.Value;
    }
}
