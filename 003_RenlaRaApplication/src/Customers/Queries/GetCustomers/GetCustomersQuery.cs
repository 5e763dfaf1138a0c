using MediatR;

using RenlaRa.Application.Common;
using RenlaRa.Application.Customers.DTOs;

namespace RenlaRa.Application.Customers.Queries.GetCustomers;

/// <summary>
/// Query to retrieve a list of customers with optional filtering.
/// </summary>
/// <remarks>
/// <para>
/// This query supports filtering by active status. By default, it returns
/// all active customers. Use <see cref="IncludeInactive"/> to also get
/// inactive customers in the results.
/// </para>
/// <para>
/// Example usage:
/// <code>
/// // Get active customers only (default)
/// var result = await mediator.Send(new GetCustomersQuery());
/// 
/// // Get all customers including inactive
/// var result = await mediator.Send(new GetCustomersQuery(IncludeInactive: true));
/// </code>
/// </para>
/// </remarks>
/// <param name="IncludeInactive">
/// When true, includes inactive customers in the results.
/// Default is false (active customers only).
/// </param>
/// <param name="ActiveOnly">
/// When true, returns only active customers. This overrides IncludeInactive.
/// </param>
public record GetCustomersQuery(
    bool IncludeInactive = false,
    bool ActiveOnly = false) : IQuery<IReadOnlyList<CustomerListItemDto>>;
