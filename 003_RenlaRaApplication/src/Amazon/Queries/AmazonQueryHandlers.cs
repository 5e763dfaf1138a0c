/*
 * Answers three read-only MediatR queries about Amazon invoice captures. The capture query loads a
 * capture by id and, only if it exists, its invoice with items, flattening both into one DTO. The
 * match-candidates query hands straight off to the matching service, and the status-count query
 * reshapes the repository's per-status counts into a DTO with one field per status. The handlers
 * share no state beyond their injected dependencies.
 */
using MediatR;
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Application.Amazon.Interfaces;
using RenlaRa.Domain.Amazon;

namespace RenlaRa.Application.Amazon.Queries;

/// <summary>
/// Handler for GetAmazonCaptureQuery.
/// </summary>
public class GetAmazonCaptureQueryHandler(
    IAmazonCaptureRepository captureRepository,
    IAmazonInvoiceRepository invoiceRepository)
    : IRequestHandler<GetAmazonCaptureQuery, AmazonCaptureWithInvoiceDto?>
{
    /// <summary>
    /// Each null dependency fails at construction rather than on the first query.
    /// </summary>
    private readonly IAmazonCaptureRepository _captureRepository = captureRepository ?? throw new ArgumentNullException(nameof(captureRepository));
    private readonly IAmazonInvoiceRepository _invoiceRepository = invoiceRepository ?? throw new ArgumentNullException(nameof(invoiceRepository));

    public async Task<AmazonCaptureWithInvoiceDto?> Handle(
        GetAmazonCaptureQuery request,
        CancellationToken cancellationToken)
    {
        // The raw id from the request is wrapped in the domain id type before the repository
        // lookup.
        var capture = await _captureRepository.GetByIdAsync(
            new AmazonCaptureId(request.CaptureId), cancellationToken);

        // A missing capture yields null, so the invoice lookup is skipped entirely.
        if (capture is null)
        {
            return null;
        }

        // A capture need not have an invoice, so this may return null.
        var invoice = await _invoiceRepository.GetByCaptureIdWithItemsAsync(
            capture.Id, cancellationToken);

        // Status is sent as its enum name, so a matched capture reports "Matched". With no
        // invoice, ItemCount falls back to 0 and Invoice stays null.
        return new AmazonCaptureWithInvoiceDto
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
            ItemCount = invoice?.Items.Count ?? 0,
            Invoice = invoice is not null ? MapInvoiceToDto(invoice) : null
        };
    }

    /// <summary>
    /// Copies invoice fields one-to-one. ToList materializes the items so the DTO holds a finished
    /// list rather than a deferred projection over the entity's collection. A missing suggested
    /// category maps to null.
    /// </summary>
    private static AmazonInvoiceDto MapInvoiceToDto(AmazonInvoice invoice)
    {
        return new AmazonInvoiceDto
        {
            Id = invoice.Id.Value,
            CaptureId = invoice.CaptureId.Value,
            OrderId = invoice.OrderId,
            OrderDate = invoice.OrderDate,
            InvoiceDate = invoice.InvoiceDate,
            Subtotal = invoice.Subtotal,
            ShippingCost = invoice.ShippingCost,
            Tax = invoice.Tax,
            TotalCharged = invoice.TotalCharged,
            CardLast4 = invoice.CardLast4,
            ShippingAddress = invoice.ShippingAddress,
            Items = invoice.Items.Select(item => new AmazonInvoiceItemDto
            {
                Id = item.Id.Value,
                Description = item.Description,
                ASIN = item.ASIN,
                Quantity = item.Quantity,
                UnitPrice = item.UnitPrice,
                TotalPrice = item.TotalPrice,
                SellerName = item.SellerName,
                SuggestedCategoryId = item.SuggestedCategoryId?.Value
            }).ToList()
        };
    }
}

/// <summary>
/// Handler for GetMatchCandidatesQuery.
/// </summary>
public class GetMatchCandidatesQueryHandler(IAmazonMatchingService matchingService)
    : IRequestHandler<GetMatchCandidatesQuery, AmazonMatchResult>
{
    private readonly IAmazonMatchingService _matchingService = matchingService ?? throw new ArgumentNullException(nameof(matchingService));

    /// <summary>
    /// No async or await here: the service's task is returned as is, so its result and exceptions
    /// pass through unchanged.
    /// </summary>
    public Task<AmazonMatchResult> Handle(
        GetMatchCandidatesQuery request,
        CancellationToken cancellationToken)
    {
        return _matchingService.FindMatchesAsync(request.CaptureId, cancellationToken);
    }
}

/// <summary>
/// Handler for GetCaptureStatusCountsQuery.
/// </summary>
public class GetCaptureStatusCountsQueryHandler(IAmazonCaptureRepository captureRepository)
    : IRequestHandler<GetCaptureStatusCountsQuery, CaptureStatusCountsDto>
{
    private readonly IAmazonCaptureRepository _captureRepository = captureRepository ?? throw new ArgumentNullException(nameof(captureRepository));

    public async Task<CaptureStatusCountsDto> Handle(
        GetCaptureStatusCountsQuery request,
        CancellationToken cancellationToken)
    {
        // Statuses with no captures may be absent from the returned dictionary.
        var counts = await _captureRepository.GetStatusCountsAsync(cancellationToken);

        // Each absent status defaults to 0, so counts holding only Matched = 3 produce Matched 3
        // and zeros elsewhere. Statuses outside these five named ones are not reported.
        return new CaptureStatusCountsDto
        {
            Captured = counts.TryGetValue(AmazonCaptureStatus.Captured, out var captured) ? captured : 0,
            Matched = counts.TryGetValue(AmazonCaptureStatus.Matched, out var matched) ? matched : 0,
            SplitCreated = counts.TryGetValue(AmazonCaptureStatus.SplitCreated, out var split) ? split : 0,
            ManualReview = counts.TryGetValue(AmazonCaptureStatus.ManualReview, out var review) ? review : 0,
            Dismissed = counts.TryGetValue(AmazonCaptureStatus.Dismissed, out var dismissed) ? dismissed : 0
        };
    }
}
