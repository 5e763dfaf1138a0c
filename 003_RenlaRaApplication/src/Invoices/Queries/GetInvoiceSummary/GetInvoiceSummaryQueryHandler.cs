/*
 * Builds an invoice dashboard summary from three repository reads: the count of invoices per
 * status, the unpaid total, and the overdue invoices, whose amounts due are summed in memory. The
 * counts for four named statuses are taken out of the status dictionary, and the whole dictionary
 * is also returned so callers can see every status.
 */
using MediatR;
using RenlaRa.Application.Invoices.DTOs;
using RenlaRa.Domain.Invoicing;

namespace RenlaRa.Application.Invoices.Queries.GetInvoiceSummary;

public class GetInvoiceSummaryQueryHandler : IRequestHandler<GetInvoiceSummaryQuery, InvoiceSummaryDto>
{
    private readonly IInvoiceRepository _invoiceRepository;

    public GetInvoiceSummaryQueryHandler(IInvoiceRepository invoiceRepository)
    {
        _invoiceRepository = invoiceRepository;
    }

    public async Task<InvoiceSummaryDto> Handle(
        GetInvoiceSummaryQuery request,
        CancellationToken cancellationToken)
    {
        var statusCounts = await _invoiceRepository.GetStatusCountsAsync(cancellationToken);
        var totalUnpaidAmount = await _invoiceRepository.GetTotalUnpaidAmountAsync(cancellationToken);
        var overdueInvoices = await _invoiceRepository.GetOverdueAsync(cancellationToken);
        // With no overdue invoices this sum is 0.
        var totalOverdueAmount = overdueInvoices.Sum(i => i.AmountDue.Amount);

        // The total sums every status the dictionary holds, including any not picked out below.
        var totalInvoices = statusCounts.Values.Sum();
        // A status missing from the dictionary leaves its count at the default of zero.
        statusCounts.TryGetValue(InvoiceStatus.Draft, out var draftCount);
        statusCounts.TryGetValue(InvoiceStatus.Sent, out var sentCount);
        statusCounts.TryGetValue(InvoiceStatus.Paid, out var paidCount);
        statusCounts.TryGetValue(InvoiceStatus.Overdue, out var overdueCount);

        return new InvoiceSummaryDto
        {
            TotalInvoices = totalInvoices,
            DraftCount = draftCount,
            SentCount = sentCount,
            PaidCount = paidCount,
            OverdueCount = overdueCount,
            TotalUnpaidAmount = totalUnpaidAmount,
            TotalOverdueAmount = totalOverdueAmount,
            StatusCounts = statusCounts
        };
    }
}
