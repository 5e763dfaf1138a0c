/*
 * Lists recurring invoices with customer details for list views. The handler picks one repository
 * query based on the filters, loads each distinct customer once, and maps every invoice with its
 * customer into a list item DTO, keeping the repository's order.
 */
using MediatR;
using RenlaRa.Application.RecurringInvoices.DTOs;
using RenlaRa.Application.RecurringInvoices.Mappings;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.Queries.GetRecurringInvoices;

public class GetRecurringInvoicesQueryHandler(
    IRecurringInvoiceRepository recurringInvoiceRepository,
    ICustomerRepository customerRepository)
    : IRequestHandler<GetRecurringInvoicesQuery, IReadOnlyList<RecurringInvoiceListItemDto>>
{
    public async Task<IReadOnlyList<RecurringInvoiceListItemDto>> Handle(
        GetRecurringInvoicesQuery query,
        CancellationToken cancellationToken)
    {
        IReadOnlyList<RecurringInvoice> recurringInvoices;

        // Only one filter applies: a non-blank search term wins over customer, and customer wins
        // over status; lower filters are ignored when a higher one is set.
        if (!string.IsNullOrWhiteSpace(query.SearchTerm))
        {
            recurringInvoices = await recurringInvoiceRepository.SearchAsync(query.SearchTerm, cancellationToken);
        }
        else if (query.CustomerId.HasValue)
        {
            recurringInvoices = await recurringInvoiceRepository.GetByCustomerIdAsync(
                new CustomerId(query.CustomerId.Value), cancellationToken);
        }
        else if (query.Status.HasValue)
        {
            recurringInvoices = await recurringInvoiceRepository.GetByStatusAsync(query.Status.Value, cancellationToken);
        }
        else
        {
            recurringInvoices = await recurringInvoiceRepository.GetAllAsync(cancellationToken);
        }

        // Get unique customer IDs and fetch each customer once
        var customerIds = recurringInvoices.Select(ri => ri.CustomerId).Distinct().ToList();
        var customers = new Dictionary<Guid, Customer>();

        foreach (var customerId in customerIds)
        {
            var customer = await customerRepository.GetByIdAsync(customerId, cancellationToken);
            // Customers that cannot be found are left out of the dictionary, which is keyed by the
            // raw Guid.
            if (customer != null)
            {
                customers[customerId.Value] = customer;
            }
        }

        // Map recurring invoices to DTOs using the dictionary
        return recurringInvoices.Select(ri =>
        {
            // An invoice whose customer was not found gets null here and is still mapped, not
            // dropped.
            var customer = customers.GetValueOrDefault(ri.CustomerId.Value);
            return RecurringInvoiceMappings.ToListItemDto(ri, customer);
        }).ToList();
    }
}
