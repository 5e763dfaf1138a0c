using MediatR;

using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Customers.Queries.GetCustomerSummary;

/// <summary>
/// Handler for <see cref="GetCustomerSummaryQuery"/>.
/// </summary>
public class GetCustomerSummaryQueryHandler : IRequestHandler<GetCustomerSummaryQuery, CustomerSummaryDto>
{
    private readonly ICustomerRepository _repository;
    private readonly IInvoiceRepository _invoiceRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetCustomerSummaryQueryHandler"/> class.
    /// </summary>
    /// <param name="repository">The customer repository.</param>
    /// <param name="invoiceRepository">The invoice repository.</param>
    public GetCustomerSummaryQueryHandler(ICustomerRepository repository, IInvoiceRepository invoiceRepository)
    {
        _repository = repository;
        _invoiceRepository = invoiceRepository;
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
        // Outstanding receivables are the balances due of the sent, partly paid and overdue
        // invoices; top customers are left empty.
        return new CustomerSummaryDto
        {
            TotalCustomers = totalCount,
            ActiveCustomers = activeCount,
            InactiveCustomers = totalCount - activeCount,
            TotalOutstandingAR = await _invoiceRepository.GetTotalUnpaidAmountAsync(cancellationToken),
            TopCustomers = Array.Empty<TopCustomerDto>()
        };
    }
}
