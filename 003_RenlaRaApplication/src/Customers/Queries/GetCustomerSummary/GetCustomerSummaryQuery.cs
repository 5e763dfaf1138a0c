using MediatR;

using RenlaRa.Application.Common;
using RenlaRa.Application.Customers.DTOs;

namespace RenlaRa.Application.Customers.Queries.GetCustomerSummary;

/// <summary>
/// Query to retrieve summary statistics for the customers workspace.
/// </summary>
public record GetCustomerSummaryQuery : IQuery<CustomerSummaryDto>;
