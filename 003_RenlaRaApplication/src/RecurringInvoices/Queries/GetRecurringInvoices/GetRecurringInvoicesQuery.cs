using MediatR;
using RenlaRa.Application.RecurringInvoices.DTOs;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.Queries.GetRecurringInvoices;

/// <summary>
/// Filters are not combined; the handler applies only one, with search text first, then customer,
/// then status.
/// </summary>
public record GetRecurringInvoicesQuery : IRequest<IReadOnlyList<RecurringInvoiceListItemDto>>
{
    /// <summary>
    /// Optional filter by status.
    /// </summary>
    public RecurringInvoiceStatus? Status { get; init; }

    /// <summary>
    /// Optional filter by customer.
    /// </summary>
    public Guid? CustomerId { get; init; }

    /// <summary>
    /// Optional search term for schedule number or description.
    /// </summary>
    public string? SearchTerm { get; init; }
}
