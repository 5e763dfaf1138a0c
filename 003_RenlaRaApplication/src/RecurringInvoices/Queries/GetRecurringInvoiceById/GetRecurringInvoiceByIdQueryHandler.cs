/*
 * Loads one recurring invoice and builds its detail DTO. The handler fetches the invoice, then its
 * customer, then each distinct service and category referenced by template line items, then billed
 * installment numbers for installment lines, and hands all of it to
 * RecurringInvoiceMappings.ToDto. Each lookup is awaited in turn rather than run in parallel.
 */
using MediatR;
using RenlaRa.Application.RecurringInvoices.DTOs;
using RenlaRa.Application.RecurringInvoices.Mappings;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Services;

namespace RenlaRa.Application.RecurringInvoices.Queries.GetRecurringInvoiceById;

public class GetRecurringInvoiceByIdQueryHandler(
    IRecurringInvoiceRepository recurringInvoiceRepository,
    ICustomerRepository customerRepository,
    IServiceRepository serviceRepository,
    ICategoryRepository categoryRepository,
    IInvoiceRepository invoiceRepository)
    : IRequestHandler<GetRecurringInvoiceByIdQuery, RecurringInvoiceDto?>
{
    public async Task<RecurringInvoiceDto?> Handle(
        GetRecurringInvoiceByIdQuery query,
        CancellationToken cancellationToken)
    {
        var recurringInvoice = await recurringInvoiceRepository.GetByIdAsync(
            new RecurringInvoiceId(query.Id),
            cancellationToken);

        // An unknown id yields null rather than an exception, so callers must treat null as not
        // found.
        if (recurringInvoice is null)
            return null;

        // The customer may come back null; it is passed to the mapping unchanged.
        var customer = await customerRepository.GetByIdAsync(recurringInvoice.CustomerId, cancellationToken);

        // Fetch services and categories for line item enrichment
        var services = new Dictionary<Guid, Service>();
        var categories = new Dictionary<Guid, Category>();

        // Distinct keeps each service fetched once even when several lines share it; lines without
        // a service are skipped.
        var serviceIds = recurringInvoice.TemplateLineItems
            .Where(li => li.ServiceId != null)
            .Select(li => li.ServiceId!)
            .Distinct();

        foreach (var serviceId in serviceIds)
        {
            var service = await serviceRepository.GetByIdAsync(serviceId, cancellationToken);
            // A service that cannot be found is simply absent from the dictionary, which is keyed
            // by the Guid inside the id.
            if (service != null)
            {
                services[serviceId.Value] = service;
            }
        }

        var categoryIds = recurringInvoice.TemplateLineItems
            .Where(li => li.CategoryId != null)
            .Select(li => li.CategoryId!)
            .Distinct();

        foreach (var categoryId in categoryIds)
        {
            var category = await categoryRepository.GetByIdAsync(categoryId, cancellationToken);
            if (category != null)
            {
                categories[categoryId.Value] = category;
            }
        }

        // Fetch billed installment numbers for dashboard consistency
        var installmentLines = recurringInvoice.TemplateLineItems.Where(li => li.IsInstallment).ToList();
        // The null-forgiving operator relies on every line with IsInstallment set also carrying an
        // Installment.
        var runIds = installmentLines.Select(li => li.Installment!.RunId).ToList();
        // With no installment lines the repository is not called and the mapping receives a null
        // map.
        var billedMap = runIds.Count > 0
            ? await invoiceRepository.GetBilledInstallmentNumbersAsync(runIds, cancellationToken)
            : null;

        return RecurringInvoiceMappings.ToDto(recurringInvoice, customer, services, categories, billedMap);
    }
}
