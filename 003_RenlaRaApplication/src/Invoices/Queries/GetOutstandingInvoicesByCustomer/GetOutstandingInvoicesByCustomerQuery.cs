using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Invoices.DTOs;

namespace RenlaRa.Application.Invoices.Queries.GetOutstandingInvoicesByCustomer;

/// <summary>
/// Query to retrieve outstanding (unpaid and partially paid) invoices for a customer.
/// </summary>
public record GetOutstandingInvoicesByCustomerQuery(Guid CustomerId)
    : IQuery<IReadOnlyList<OutstandingInvoiceDto>>;
