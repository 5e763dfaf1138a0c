using MediatR;

using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Domain.Customers;

namespace RenlaRa.Application.Customers.Queries.GetCustomerSummary;

/// <summary>
/// Handler for <see cref="GetCustomerSummaryQuery"/>.
/// </summary>
public class GetCustomerSummaryQueryHandler : IRequestHandler<GetCustomerSummaryQuery, CustomerSummaryDto>
{
    private readonly ICustomerRepository _repository;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetCustomerSummaryQueryHandler"/> class.
    /// </summary>
    /// <param name="repository">The customer repository.</param>
    public GetCustomerSummaryQueryHandler(ICustomerRepository repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// Handles the get customer summary query asynchronously.
    /// </summary>
    /// <param name="query">The query to handle.</param>
    /// <param name="cancellationToken">Token to cancel the operation.</param>
    /// <returns>Customer summary statistics.</returns>
    public async Task<CustomerSummaryDto> Handle(
        GetCustomerSummaryQuery query,
        CancellationToken cancellationToken)
    {
        // The two counts come from separate calls, so a customer added or deactivated between them
        // can make the derived inactive figure off by one for that response.
        var totalCount = await _repository.GetTotalCountAsync(cancellationToken);
        var activeCount = await _repository.GetActiveCountAsync(cancellationToken);

        // Inactive is derived rather than counted, e.g. 40 total and 31 active gives 9 inactive.
        // Outstanding receivables and top customers are always zero and empty here.
        return new CustomerSummaryDto
        {
            TotalCustomers = totalCount,
            ActiveCustomers = activeCount,
            InactiveCustomers = totalCount - activeCount,
            TotalOutstandingAR = 0,
            TopCustomers = Array.Empty<TopCustomerDto>()
        };
    }
}
