/*
 * Creates a recurring invoice from a request and returns it as a DTO. The handler loads the
 * customer, builds a RecurringInvoice with its schedule, delivery, tax and text settings, then
 * adds each requested line as an installment, service-based or custom item. Services and
 * categories found along the way go into dictionaries keyed by id, which the mapper uses with the
 * customer to build the result. A missing customer or service throws NotFoundException before the
 * invoice is added or saved, so nothing is stored for a request that fails.
 */
using MediatR;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.RecurringInvoices.DTOs;
using RenlaRa.Application.RecurringInvoices.Commands.AddLineItem;
using RenlaRa.Application.RecurringInvoices.Mappings;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Common;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Services;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.RecurringInvoices.Commands.CreateRecurringInvoice;

public class CreateRecurringInvoiceCommandHandler
    : IRequestHandler<CreateRecurringInvoiceCommand, RecurringInvoiceDto>
{
    private readonly IRecurringInvoiceRepository _recurringInvoiceRepository;
    private readonly ICustomerRepository _customerRepository;
    private readonly IServiceRepository _serviceRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IUnitOfWork _unitOfWork;

    public CreateRecurringInvoiceCommandHandler(
        IRecurringInvoiceRepository recurringInvoiceRepository,
        ICustomerRepository customerRepository,
        IServiceRepository serviceRepository,
        ICategoryRepository categoryRepository,
        IUnitOfWork unitOfWork)
    {
        _recurringInvoiceRepository = recurringInvoiceRepository;
        _customerRepository = customerRepository;
        _serviceRepository = serviceRepository;
        _categoryRepository = categoryRepository;
        _unitOfWork = unitOfWork;
    }

    public async Task<RecurringInvoiceDto> Handle(
        CreateRecurringInvoiceCommand command,
        CancellationToken cancellationToken)
    {
        var request = command.Request;

        // Validate customer exists
        var customer = await _customerRepository.GetByIdAsync(
            new CustomerId(request.CustomerId),
            cancellationToken);

        // A null customer ends the request before any invoice is built; the loaded customer is
        // also passed to the mapper at the end.
        if (customer == null)
            throw new NotFoundException(nameof(Customer), request.CustomerId);

        // Create recurring invoice
        var recurringInvoice = RecurringInvoice.Create(
            customer.Id,
            request.Name,
            request.Frequency,
            request.StartDate,
            request.PaymentTermsDays,
            request.AutoSend,
            request.DaysBeforeDue);

        // Configure send mode
        if (request.SendMode != InvoiceSendMode.Manual)
        {
            // ConfigureDelivery is called only for non-Manual modes, so a Manual request ignores
            // SendOffsetDays, CcEmail and BccEmail.
            recurringInvoice.ConfigureDelivery(
                request.SendMode,
                request.SendOffsetDays,
                request.CcEmail,
                request.BccEmail);
        }

        // Set recurrence options
        if (request.Interval > 1)
            recurringInvoice.SetInterval(request.Interval);

        if (request.DayOfMonth.HasValue)
            recurringInvoice.SetDayOfMonth(request.DayOfMonth.Value);

        if (request.DayOfWeek.HasValue)
        {
            // A week ordinal is used only together with a day of week: for example, ordinal 2 with
            // Tuesday goes to SetWeekOrdinalAndDay, while Tuesday alone goes to SetDayOfWeek. An
            // ordinal with no day is ignored.
            if (request.WeekOrdinal.HasValue)
                recurringInvoice.SetWeekOrdinalAndDay(request.WeekOrdinal.Value, request.DayOfWeek.Value);
            else
                recurringInvoice.SetDayOfWeek(request.DayOfWeek.Value);
        }

        // If both are given, the end date wins and EndAfterOccurrences is not applied.
        if (request.EndDate.HasValue)
            recurringInvoice.SetEndDate(request.EndDate);
        else if (request.EndAfterOccurrences.HasValue)
            recurringInvoice.SetEndAfterOccurrences(request.EndAfterOccurrences);

        // Notes and terms are passed on every request, including when they are null.
        recurringInvoice.UpdateNotes(request.Notes);
        recurringInvoice.UpdateTerms(request.Terms);

        // Tax is configured only when ApplyTax is true; otherwise TaxRate is ignored.
        if (request.ApplyTax)
            recurringInvoice.ConfigureTax(true, request.TaxRate);

        // Add line items
        var services = new Dictionary<Guid, Domain.Services.Service>();
        var categories = new Dictionary<Guid, Category>();

        foreach (var lineItemRequest in request.LineItems)
        {
            // The checks run in order: IsInstallment takes priority over a ServiceId, and a line
            // with neither becomes a custom item.
            if (lineItemRequest.IsInstallment)
            {
                // Add installment line item
                recurringInvoice.AddInstallmentLineItem(lineItemRequest);
            }
            else if (lineItemRequest.ServiceId.HasValue)
            {
                // Add from service
                var service = await _serviceRepository.GetByIdAsync(
                    new ServiceId(lineItemRequest.ServiceId.Value),
                    cancellationToken);

                if (service != null)
                {
                    // A rate of zero or less is passed as null, and so is a blank description, so
                    // AddLineItemFromService gets no override for that value.
                    recurringInvoice.AddLineItemFromService(
                        service,
                        lineItemRequest.Quantity,
                        lineItemRequest.Rate > 0 ? Money.USD(lineItemRequest.Rate) : null,
                        string.IsNullOrWhiteSpace(lineItemRequest.Description) ? null : lineItemRequest.Description,
                        lineItemRequest.Details);

                    // Only services actually found are added to the lookup passed to the mapper,
                    // keyed by id so a service used on several lines appears once. A service id
                    // that resolves to nothing fails the request below, before anything is saved.
                    services[service.Id.Value] = service;
                }
                else
                {
                    throw new NotFoundException(nameof(Domain.Services.Service), lineItemRequest.ServiceId.Value);
                }
            }
            else
            {
                // Add custom line item
                var categoryId = lineItemRequest.CategoryId.HasValue
                    ? new CategoryId(lineItemRequest.CategoryId.Value)
                    : null;

                // Custom lines pass the rate to Money.USD exactly as given, including zero.
                recurringInvoice.AddLineItem(
                    lineItemRequest.Description,
                    lineItemRequest.Quantity,
                    Money.USD(lineItemRequest.Rate),
                    lineItemRequest.UnitLabel,
                    lineItemRequest.Details,
                    categoryId,
                    lineItemRequest.IsTaxable);

                if (categoryId != null)
                {
                    // The category is looked up after the line is added. An id that resolves to
                    // nothing is not an error: the line keeps the id, but the mapper gets no
                    // category entry for it.
                    var category = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);
                    if (category != null)
                        categories[category.Id.Value] = category;
                }
            }
        }

        // The add is only staged here. It is persisted by SaveChangesAsync, which runs after every
        // line has been added.
        await _recurringInvoiceRepository.AddAsync(recurringInvoice, cancellationToken);
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // The DTO is mapped from the in-memory invoice, together with the customer and the
        // collected service and category lookups.
        return RecurringInvoiceMappings.ToDto(recurringInvoice, customer, services, categories);
    }
}
