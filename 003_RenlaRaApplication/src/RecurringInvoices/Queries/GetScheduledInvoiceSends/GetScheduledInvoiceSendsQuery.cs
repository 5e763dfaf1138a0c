/*
 * Builds the list of outstanding scheduled invoice sends for display. The handler loads the
 * outstanding sends, looks up each one's invoice and that invoice's customer, and flattens them
 * into DTOs. Sends whose invoice no longer resolves are dropped. Customer names are cached per
 * customer for the one request, and overdue status is judged against the local date, taken once at
 * the start.
 */
using MediatR;
using RenlaRa.Domain.Customers;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.RecurringInvoices.Queries.GetScheduledInvoiceSends;

/// <summary>
/// Query to get the outstanding scheduled invoice sends,
/// ordered by due date and invoice number.
/// </summary>
public record GetScheduledInvoiceSendsQuery : IRequest<IReadOnlyList<ScheduledInvoiceSendDto>>;

/// <summary>
/// DTO for a scheduled invoice send.
/// </summary>
public record ScheduledInvoiceSendDto
{
    public Guid Id { get; init; }
    public Guid InvoiceId { get; init; }
    public string InvoiceNumber { get; init; } = string.Empty;
    public string CustomerName { get; init; } = string.Empty;
    public decimal Amount { get; init; }
    public string RecipientEmail { get; init; } = string.Empty;
    public DateOnly DueDate { get; init; }
    public ScheduledInvoiceSendStatus Status { get; init; }
    public int AttemptCount { get; init; }
    public string? LastError { get; init; }
    /// <summary>
    /// Copied from the send's CanAttempt, the same check the dispatcher makes before it delivers.
    /// </summary>
    public bool CanSend { get; init; }
    public bool IsOverdue { get; init; }
}

public class GetScheduledInvoiceSendsQueryHandler : IRequestHandler<GetScheduledInvoiceSendsQuery, IReadOnlyList<ScheduledInvoiceSendDto>>
{
    private readonly IScheduledInvoiceSendRepository _sendRepository;
    private readonly IInvoiceRepository _invoiceRepository;
    private readonly ICustomerRepository _customerRepository;

    public GetScheduledInvoiceSendsQueryHandler(
        IScheduledInvoiceSendRepository sendRepository,
        IInvoiceRepository invoiceRepository,
        ICustomerRepository customerRepository)
    {
        _sendRepository = sendRepository;
        _invoiceRepository = invoiceRepository;
        _customerRepository = customerRepository;
    }

    public async Task<IReadOnlyList<ScheduledInvoiceSendDto>> Handle(GetScheduledInvoiceSendsQuery query, CancellationToken cancellationToken)
    {
        // Taken once so every row in one result is judged against the same day; DateTime.Today is
        // the local date, not UTC.
        var today = DateOnly.FromDateTime(DateTime.Today);
        var sends = await _sendRepository.GetOutstandingAsync(cancellationToken);

        // Resolve each customer once — many invoices share a customer.
        var customerNames = new Dictionary<CustomerId, string>();
        // Sized to the number of sends as an upper bound; skipped sends leave the list shorter.
        var results = new List<ScheduledInvoiceSendDto>(sends.Count);

        foreach (var send in sends)
        {
            // One invoice lookup per send, awaited one after another.
            var invoice = await _invoiceRepository.GetByIdAsync(send.InvoiceId, cancellationToken);
            if (invoice is null)
                continue;

            // The fallback name is cached too, so a customer that cannot be found is looked up
            // only once per request.
            if (!customerNames.TryGetValue(invoice.CustomerId, out var customerName))
            {
                var customer = await _customerRepository.GetByIdAsync(invoice.CustomerId, cancellationToken);
                customerName = customer?.Name ?? "Unknown customer";
                customerNames[invoice.CustomerId] = customerName;
            }

            results.Add(new ScheduledInvoiceSendDto
            {
                Id = send.Id.Value,
                InvoiceId = send.InvoiceId.Value,
                InvoiceNumber = invoice.InvoiceNumber,
                CustomerName = customerName,
                Amount = invoice.Total.Amount,
                RecipientEmail = send.RecipientEmail,
                DueDate = send.DueDate,
                Status = send.Status,
                AttemptCount = send.AttemptCount,
                LastError = send.LastError,
                CanSend = send.CanAttempt,
                IsOverdue = send.IsOverdueOn(today)
            });
        }

        // Sorted after building because the sends arrive in repository order. InvoiceNumber
        // compares as a string, so within one due date "INV-10" comes before "INV-9".
        return results
            .OrderBy(r => r.DueDate)
            .ThenBy(r => r.InvoiceNumber)
            .ToList();
    }
}
