using MediatR;

using RenlaRa.Application.Common;
using RenlaRa.Application.Customers.DTOs;

namespace RenlaRa.Application.Customers.Queries.GetCustomerById;

/// <summary>
/// Query to retrieve a customer by their unique identifier.
/// </summary>
/// <remarks>
/// <para>
/// This query returns a single customer with all fields populated, including
/// the billing and shipping addresses. If no customer exists with the specified
/// ID, the query returns null.
/// </para>
/// <para>
/// Example usage:
/// <code>
/// var result = await mediator.Send(new GetCustomerByIdQuery(customerId));
/// if (result == null)
/// {
///     // Customer not found
/// }
/// else
/// {
///     // Customer found, use result.Name, result.BillingAddress, etc.
/// }
/// </code>
/// </para>
/// </remarks>
/// <param name="CustomerId">The unique identifier of the customer to retrieve.</param>
public record GetCustomerByIdQuery(Guid CustomerId) : IQuery<CustomerDto?>;
