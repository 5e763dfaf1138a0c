using MediatR;

using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Domain.Customers;

namespace RenlaRa.Application.Customers.Queries.GetCustomerLookup;

/// <summary>
/// Handler for <see cref="GetCustomerLookupQuery"/>.
/// </summary>
public class GetCustomerLookupQueryHandler : IRequestHandler<GetCustomerLookupQuery, IReadOnlyList<CustomerLookupDto>>
{
    private readonly ICustomerRepository _repository;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetCustomerLookupQueryHandler"/> class.
    /// </summary>
    /// <param name="repository">The customer repository.</param>
    public GetCustomerLookupQueryHandler(ICustomerRepository repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// Handles the get customer lookup query asynchronously.
    /// </summary>
    /// <param name="query">The query to handle.</param>
    /// <param name="cancellationToken">Token to cancel the operation.</param>
    /// <returns>A list of customer lookup items.</returns>
    public async Task<IReadOnlyList<CustomerLookupDto>> Handle(
        GetCustomerLookupQuery query,
        CancellationToken cancellationToken)
    {
        // ActiveOnly is passed straight to the repository, which does the filtering; with false
        // the list may hold inactive customers.
        var customers = await _repository.GetLookupAsync(query.ActiveOnly, cancellationToken);
        var activeIds = query.ActiveOnly ? null
            : (await _repository.GetLookupAsync(true, cancellationToken)).Select(x => x.Id).ToHashSet();

        // IsActive carries each customer's real status, and the Name
        // ordering is applied here rather than relied on from the repository.
        return customers
            .OrderBy(x => x.Name)
            .Select(x => new CustomerLookupDto
            {
                Id = x.Id.Value,
                Name = x.Name,
                IsActive = activeIds?.Contains(x.Id) ?? true
            })
            .ToList();
    }
}
