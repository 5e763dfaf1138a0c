/*
 * Lists the invoices a customer still owes money on, earliest due date first, each stamped with
 * the customer's name. It loads every invoice for the customer and keeps those that can accept
 * payment and have a positive amount due. It then fetches the name with one more repository call,
 * which is skipped when nothing is outstanding.
 */
using MediatR;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Queries.GetOutstandingInvoicesByCustomer;

/// <summary>
/// Handler for GetOutstandingInvoicesByCustomerQuery.
/// </summary>
public class GetOutstandingInvoicesByCustomerQueryHandler
    : IRequestHandler<GetOutstandingInvoicesByCustomerQuery, IReadOnlyList<OutstandingInvoiceDto>>
{
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly ICustomerRepository _customerRepository;

    public GetOutstandingInvoicesByCustomerQueryHandler(
        IInvoiceRepository invoiceRepository,
        ICustomerRepository customerRepository)
    {
        _invoiceRepository = invoiceRepository;
        _customerRepository = customerRepository;
    }

    public async Task<IReadOnlyList<OutstandingInvoiceDto>> Handle(
        GetOutstandingInvoicesByCustomerQuery query,
        CancellationToken cancellationToken)
    {
        var customerId = new CustomerId(query.CustomerId);

        var invoices = await _invoiceRepository.GetByCustomerIdAsync(customerId, cancellationToken);

        // Filter using entity domain method for outstanding invoices
        var outstanding = invoices
            .Where(i => i.CanAcceptPayment && i.AmountDue.Amount > 0)
            .OrderBy(i => i.DueDate)
            .ToList();

        // Returning early here skips the customer lookup when there is nothing to show.
        if (outstanding.Count == 0)
            return [];

        // Get customer name for the DTO (de-normalization)
        var customers = await _customerRepository.GetByIdsAsync(new[] { customerId }, cancellationToken);
        // A customer that cannot be found gives an empty name instead of an error.
        var customerName = customers.FirstOrDefault()?.Name ?? string.Empty;

        // DueDate keeps only the date part of the invoice's DateTime. BalanceDue comes from
        // AmountDue, so the filter above guarantees it is greater than zero.
        return outstanding.Select(i => new OutstandingInvoiceDto
        {
            InvoiceId = i.Id.Value,
            InvoiceNumber = i.InvoiceNumber,
            CustomerName = customerName,
            DueDate = DateOnly.FromDateTime(i.DueDate),
            Total = i.Total.Amount,
            AmountPaid = i.AmountPaid.Amount,
            BalanceDue = i.AmountDue.Amount
        }).ToList();
    }
}
