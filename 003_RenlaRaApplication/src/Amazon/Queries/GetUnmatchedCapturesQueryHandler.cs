/*
 * Lists unmatched captures as DTOs, loading each capture's invoice with its items only to fill in
 * an item count. The captures come from the capture repository, and then one invoice lookup runs
 * per capture in order, so n captures cost n+1 repository calls.
 */
using MediatR;
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Application.Amazon.Queries;

public class GetUnmatchedCapturesQueryHandler(
    IAmazonCaptureRepository captureRepository,
    IAmazonInvoiceRepository invoiceRepository)
    : IRequestHandler<GetUnmatchedCapturesQuery, IReadOnlyList<AmazonCaptureDto>>
{
    /// <summary>
    /// Both dependencies fail fast with ArgumentNullException when the handler is constructed, not
    /// on first use.
    /// </summary>
    private readonly IAmazonCaptureRepository _captureRepository = captureRepository ?? throw new ArgumentNullException(nameof(captureRepository));
    private readonly IAmazonInvoiceRepository _invoiceRepository = invoiceRepository ?? throw new ArgumentNullException(nameof(invoiceRepository));

    public async Task<IReadOnlyList<AmazonCaptureDto>> Handle(GetUnmatchedCapturesQuery request, CancellationToken cancellationToken)
    {
        var captures = await _captureRepository.GetUnmatchedAsync(cancellationToken);
        var result = new List<AmazonCaptureDto>();

        foreach (var capture in captures)
        {
            // Look up the capture's invoice for its item count
            var invoice = await _invoiceRepository.GetByCaptureIdWithItemsAsync(capture.Id, cancellationToken);
            // A capture with no invoice gets an item count of 0, so a zero count does not
            // distinguish a missing invoice from one with no items.
            result.Add(MapToDto(capture, invoice?.Items.Count ?? 0));
        }

        return result;
    }

    private static AmazonCaptureDto MapToDto(AmazonCapture capture, int itemCount)
    {
        // The status is sent as its enum name string, and a missing matched transaction id becomes
        // null.
        return new AmazonCaptureDto
        {
            Id = capture.Id.Value,
            OrderId = capture.OrderId,
            ShipmentId = capture.ShipmentId,
            InvoiceDate = capture.InvoiceDate,
            AmountCharged = capture.AmountCharged,
            CardLast4 = capture.CardLast4,
            CapturedAt = capture.CapturedAt,
            Status = capture.Status.ToString(),
            MatchedTransactionId = capture.MatchedTransactionId?.Value,
            MatchConfidence = capture.MatchConfidence,
            MatchNotes = capture.MatchNotes,
            ItemCount = itemCount
        };
    }
}
