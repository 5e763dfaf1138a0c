using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Application.Customers.Mappings;
using RenlaRa.Domain.Customers;

namespace RenlaRa.Application.Customers.Queries.SearchCustomers;

public record SearchCustomersQuery(string SearchTerm, bool ActiveOnly = true)
    : IQuery<IReadOnlyList<CustomerListItemDto>>;

public class SearchCustomersQueryHandler(ICustomerRepository repository)
    : IRequestHandler<SearchCustomersQuery, IReadOnlyList<CustomerListItemDto>>
{
    public async Task<IReadOnlyList<CustomerListItemDto>> Handle(SearchCustomersQuery query, CancellationToken cancellationToken)
    {
        // A blank or whitespace term returns an empty list without querying the repository.
        if (string.IsNullOrWhiteSpace(query.SearchTerm))
            return Array.Empty<CustomerListItemDto>();

        var customers = await repository.SearchAsync(query.SearchTerm, query.ActiveOnly, cancellationToken);
        // Results are ordered by name, and each list item is mapped with a zero balance and null
        // as the third argument.
        return customers
            .OrderBy(c => c.Name)
            .Select(c => CustomerMappings.ToListItemDto(c, 0m, null))
            .ToList();
    }
}
