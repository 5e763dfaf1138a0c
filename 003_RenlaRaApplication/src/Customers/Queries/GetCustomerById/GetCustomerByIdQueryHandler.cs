using MediatR;

using RenlaRa.Application.Customers.DTOs;
using RenlaRa.Application.Customers.Mappings;
using RenlaRa.Domain.Customers;

namespace RenlaRa.Application.Customers.Queries.GetCustomerById;

/// <summary>
/// Handler for <see cref="GetCustomerByIdQuery"/>.
/// </summary>
/// <remarks>
/// <para>
/// This handler retrieves a customer from the repository by their ID and maps it
/// to a <see cref="CustomerDto"/>. If the customer is not found, it returns null.
/// </para>
/// </remarks>
public class GetCustomerByIdQueryHandler : IRequestHandler<GetCustomerByIdQuery, CustomerDto?>
{
    private readonly ICustomerRepository _repository;

    public GetCustomerByIdQueryHandler(ICustomerRepository repository)
    {
        _repository = repository;
    }

    public async Task<CustomerDto?> Handle(GetCustomerByIdQuery query, CancellationToken cancellationToken)
    {
        // The raw Guid is wrapped in the domain CustomerId before the lookup.
        var customer = await _repository.GetByIdAsync(
            new CustomerId(query.CustomerId),
            cancellationToken);

        // A missing customer gives null instead of an exception, so callers must check for null.
        if (customer == null)
            return null;

        return customer.ToDto();
    }
}
