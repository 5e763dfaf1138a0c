using MediatR;

using RenlaRa.Application.Common;
using RenlaRa.Application.Customers.DTOs;

namespace RenlaRa.Application.Customers.Queries.GetCustomerLookup;

/// <summary>
/// Query to retrieve customers for dropdown/select lists.
/// </summary>
/// <param name="ActiveOnly">Whether to include only active customers. Defaults to true.</param>
public record GetCustomerLookupQuery(bool ActiveOnly = true) : IQuery<IReadOnlyList<CustomerLookupDto>>;
