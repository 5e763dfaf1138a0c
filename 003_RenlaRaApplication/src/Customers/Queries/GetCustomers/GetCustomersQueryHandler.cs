using MediatR;

using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Application.Customers.Mappings;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Customers.Queries.GetCustomers;

/// <summary>
/// Handler for <see cref="GetCustomersQuery"/>.
/// </summary>
/// <remarks>
/// <para>
/// This handler retrieves customers from the repository based on the query parameters.
/// By default, it returns active customers only. Set <see cref="GetCustomersQuery.IncludeInactive"/>
/// to true to include inactive customers in the results.
/// </para>
/// </remarks>
public class GetCustomersQueryHandler : IRequestHandler<GetCustomersQuery, IReadOnlyList<CustomerListItemDto>>
{
    private readonly ICustomerRepository _repository;
    private readonly IInvoiceRepository _invoiceRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetCustomersQueryHandler"/> class.
    /// </summary>
    /// <param name="repository">The customer repository.</param>
    /// <param name="invoiceRepository">The invoice repository.</param>
    public GetCustomersQueryHandler(ICustomerRepository repository, IInvoiceRepository invoiceRepository)
    {
        _repository = repository;
        _invoiceRepository = invoiceRepository;
    }

    /// <summary>
    /// Handles the get customers query asynchronously.
    /// </summary>
    /// <param name="query">The query to handle.</param>
    /// <param name="cancellationToken">Token to cancel the operation.</param>
    /// <returns>A list of customer list items.</returns>
    public async Task<IReadOnlyList<CustomerListItemDto>> Handle(
        GetCustomersQuery query,
        CancellationToken cancellationToken)
    {
        // Determine which customers to retrieve based on query parameters
        IReadOnlyList<Customer> customers;

        // ActiveOnly is checked first so it wins over IncludeInactive; with both true only active
        // customers come back. The first and last branches make the same call, so only
        // IncludeInactive true with ActiveOnly false reaches GetAllAsync.
        if (query.ActiveOnly)
        {
            // Only active customers
            customers = await _repository.GetActiveAsync(cancellationToken);
        }
        else if (query.IncludeInactive)
        {
            // All customers including inactive
            customers = await _repository.GetAllAsync(cancellationToken);
        }
        else
        {
            // Default: active customers only
            customers = await _repository.GetActiveAsync(cancellationToken);
        }

        // Sort by name and map to DTO, with each customer's balance due on its sent, partly paid
        // and overdue invoices and the date of its newest invoice
        var invoices = await _invoiceRepository.GetAllAsync(cancellationToken);
        return customers
            .OrderBy(c => c.Name)
            .Select(c => c.ToListItemDto(
                invoices.Where(i => i.CustomerId == c.Id && i.Status.IsFinalized() && i.Status.IsOpen()).Sum(i => i.AmountDue.Amount),
                invoices.Where(i => i.CustomerId == c.Id).Select(i => (DateOnly?)DateOnly.FromDateTime(i.IssueDate)).Max()))
            .ToList();
    }
}
