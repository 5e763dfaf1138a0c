/*
 * Returns customer list items that match a search term, with empty input short-circuiting before
 * any repository call. Matching customers come from the customer repository, optionally limited to
 * active ones. The full invoice list is then loaded once and filtered in memory for each customer.
 * Results are mapped through CustomerMappings.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Application.Customers.Mappings;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Customers.Queries.SearchCustomers;

public record SearchCustomersQuery(string SearchTerm, bool ActiveOnly = true)
    : IQuery<IReadOnlyList<CustomerListItemDto>>;

public class SearchCustomersQueryHandler(ICustomerRepository repository, IInvoiceRepository invoiceRepository)
    : IRequestHandler<SearchCustomersQuery, IReadOnlyList<CustomerListItemDto>>
{
    public async Task<IReadOnlyList<CustomerListItemDto>> Handle(SearchCustomersQuery query, CancellationToken cancellationToken)
    {
        // Null, empty or whitespace-only terms return an empty list, so neither repository is
        // queried.
        if (string.IsNullOrWhiteSpace(query.SearchTerm))
            return Array.Empty<CustomerListItemDto>();

        var customers = await repository.SearchAsync(query.SearchTerm, query.ActiveOnly, cancellationToken);
        // Results are ordered by name, each with its balance due on sent, partly paid and overdue
        // invoices and the date of its newest invoice.
        var invoices = await invoiceRepository.GetAllAsync(cancellationToken);
        // A customer with no invoices gets a zero balance, because the sum of an empty sequence is
        // 0, and a null last date, because Max over nullable values returns null when nothing
        // matches.
        return customers
            .OrderBy(c => c.Name)
            .Select(c => CustomerMappings.ToListItemDto(c,
                invoices.Where(i => i.CustomerId == c.Id && i.Status.IsFinalized() && i.Status.IsOpen()).Sum(i => i.AmountDue.Amount),
                invoices.Where(i => i.CustomerId == c.Id).Select(i => (DateOnly?)DateOnly.FromDateTime(i.IssueDate)).Max()))
            .ToList();
    }
}
