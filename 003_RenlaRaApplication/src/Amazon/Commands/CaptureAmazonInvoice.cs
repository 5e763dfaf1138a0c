namespace RenlaRa.Application.Amazon.Commands;

using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Amazon.Interfaces;
using RenlaRa.Domain.Amazon;
using RenlaRa.Domain.Transactions;
using RenlaRa.Application.Common.Interfaces;

/// <summary>
/// Carries one saved invoice page. A single page may yield several invoices, and each one is
/// captured separately.
/// </summary>
public record CaptureAmazonInvoiceCommand : IRequest<CaptureAmazonInvoiceResult>
{
    public string HtmlContent { get; init; } = null!;
}

/// <summary>
/// Outcome of one capture run. InvoicesExtracted counts only the newly created captures. Duplicates
/// and failed invoices appear only in DuplicatesSkipped and Warnings.
/// </summary>
public record CaptureAmazonInvoiceResult
{
    public bool Success { get; init; }
    public IReadOnlyList<Guid> CaptureIds { get; init; } = Array.Empty<Guid>();
    public int InvoicesExtracted { get; init; }
    public int DuplicatesSkipped { get; init; }
    public IReadOnlyList<string> Errors { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// InvoicesExtracted is always captureIds.Count. With an empty list and no duplicates, it
    /// reports zero.
    /// </summary>
    public static CaptureAmazonInvoiceResult Succeeded(
        IReadOnlyList<Guid> captureIds,
        int duplicatesSkipped = 0,
        IReadOnlyList<string>? warnings = null) => new()
        {
            Success = true,
            CaptureIds = captureIds,
            InvoicesExtracted = captureIds.Count,
            DuplicatesSkipped = duplicatesSkipped,
            Warnings = warnings ?? Array.Empty<string>()
        };

    /// <summary>
    /// Used only on failure, so Warnings and CaptureIds stay empty.
    /// </summary>
    public static CaptureAmazonInvoiceResult Failed(params string[] errors) => new()
    {
        Success = false,
        Errors = errors
    };
}

public class CaptureAmazonInvoiceCommandHandler : IRequestHandler<CaptureAmazonInvoiceCommand, CaptureAmazonInvoiceResult>
{
    private readonly IAmazonExtractionService _extractionService;
    private readonly IAmazonCaptureRepository _captureRepository;
    private readonly IAmazonInvoiceRepository _invoiceRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<CaptureAmazonInvoiceCommandHandler> _logger;

    public CaptureAmazonInvoiceCommandHandler(
        IAmazonExtractionService extractionService,
        IAmazonCaptureRepository captureRepository,
        IAmazonInvoiceRepository invoiceRepository,
        IUnitOfWork unitOfWork,
        ILogger<CaptureAmazonInvoiceCommandHandler> logger)
    {
        _extractionService = extractionService ?? throw new ArgumentNullException(nameof(extractionService));
        _captureRepository = captureRepository ?? throw new ArgumentNullException(nameof(captureRepository));
        _invoiceRepository = invoiceRepository ?? throw new ArgumentNullException(nameof(invoiceRepository));
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<CaptureAmazonInvoiceResult> Handle(
        CaptureAmazonInvoiceCommand request,
        CancellationToken cancellationToken)
    {
        // Null, empty and whitespace-only pages are rejected before extraction or logging, so the
        // length log never sees a null.
        if (string.IsNullOrWhiteSpace(request.HtmlContent))
        {
            return CaptureAmazonInvoiceResult.Failed("HTML content is required.");
        }

        _logger.LogInformation(
            "Starting Amazon invoice extraction from HTML ({Length} chars)",
            request.HtmlContent.Length);

        // Step 1: Extract invoice data from HTML
        var extractionResult = await _extractionService.ExtractFromHtmlAsync(
            request.HtmlContent,
            cancellationToken);

        // Extraction errors are passed through unchanged, and nothing is added.
        if (!extractionResult.Success)
        {
            _logger.LogWarning(
                "Amazon extraction failed: {Errors}",
                string.Join(", ", extractionResult.Errors));

            return CaptureAmazonInvoiceResult.Failed(extractionResult.Errors.ToArray());
        }

        // A successful extraction with no invoices still counts as a failure. Callers never get
        // Success when nothing was found.
        if (extractionResult.Invoices.Count == 0)
        {
            return CaptureAmazonInvoiceResult.Failed("No invoices found in HTML.");
        }

        _logger.LogInformation(
            "Extracted {Count} invoices from HTML",
            extractionResult.Invoices.Count);

        // Step 2: Create captures and invoices for each extracted invoice
        var createdCaptureIds = new List<Guid>();
        var duplicatesSkipped = 0;
        var warnings = new List<string>();

        foreach (var extractedInvoice in extractionResult.Invoices)
        {
            // Each invoice is handled on its own. An exception becomes a warning, and the loop
            // goes on to the next invoice.
            try
            {
                // Check for duplicate by signature
                var signature = AmazonCapture.GenerateCaptureSignature(
                    extractedInvoice.OrderId,
                    extractedInvoice.InvoiceDate,
                    extractedInvoice.TotalCharged,
                    extractedInvoice.ShipmentId);

                // The signature is built from order id, invoice date, total charged and shipment
                // id. A match is counted as a duplicate and not stored again.
                var isDuplicate = await _captureRepository.SignatureExistsAsync(
                    signature,
                    cancellationToken);

                if (isDuplicate)
                {
                    _logger.LogDebug(
                        "Skipping duplicate capture for order {OrderId}",
                        extractedInvoice.OrderId);
                    duplicatesSkipped++;
                    continue;
                }

                // Create capture
                var capture = AmazonCapture.Create(
                    extractedInvoice.OrderId,
                    extractedInvoice.InvoiceDate,
                    extractedInvoice.TotalCharged,
                    request.HtmlContent, // Store the original HTML in each capture
                    extractedInvoice.ShipmentId,
                    extractedInvoice.CardLast4);

                // The capture comes first because the invoice below refers to capture.Id.
                await _captureRepository.AddAsync(capture, cancellationToken);

                // Create invoice
                var invoice = AmazonInvoice.Create(
                    capture.Id,
                    extractedInvoice.OrderId,
                    extractedInvoice.OrderDate,
                    extractedInvoice.InvoiceDate,
                    extractedInvoice.Subtotal,
                    extractedInvoice.ShippingCost,
                    extractedInvoice.Tax,
                    extractedInvoice.TotalCharged,
                    extractedInvoice.CardLast4,
                    extractedInvoice.ShippingAddress,
                    extractedInvoice.ShipmentId);

                // Add line items
                foreach (var item in extractedInvoice.Items)
                {
                    // No category is set at capture time.
                    invoice.AddItem(
                        description: item.Description,
                        quantity: item.Quantity,
                        unitPrice: item.UnitPrice,
                        totalPrice: item.TotalPrice,
                        asin: item.ASIN,
                        sellerName: item.Seller,
                        suggestedCategoryId: null);
                }

                await _invoiceRepository.AddAsync(invoice, cancellationToken);

                // The id is recorded only after both the capture and the invoice were added. An
                // invoice that throws earlier never appears in CaptureIds.
                createdCaptureIds.Add(capture.Id.Value);

                _logger.LogInformation(
                    "Created capture {CaptureId} for order {OrderId} - ${Amount}",
                    capture.Id.Value,
                    extractedInvoice.OrderId,
                    extractedInvoice.TotalCharged);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex,
                    "Failed to create capture for order {OrderId}",
                    extractedInvoice.OrderId);

                warnings.Add($"Failed to capture order {extractedInvoice.OrderId}: {ex.Message}");
            }
        }

        // Step 3: Save all changes
        await _unitOfWork.SaveChangesAsync(cancellationToken);

        // If every invoice was a duplicate, the run is a success with a warning, not a failure.
        // This check must stay ahead of the empty check below.
        if (createdCaptureIds.Count == 0 && duplicatesSkipped > 0)
        {
            return CaptureAmazonInvoiceResult.Succeeded(
                Array.Empty<Guid>(),
                duplicatesSkipped,
                new[] { "All invoices were already captured." });
        }

        // Reached when nothing was created and nothing was skipped. The loop's per-invoice
        // warnings are not returned here, only this single error.
        if (createdCaptureIds.Count == 0)
        {
            return CaptureAmazonInvoiceResult.Failed("No invoices could be captured.");
        }

        _logger.LogInformation(
            "Successfully captured {Count} invoices, skipped {Duplicates} duplicates",
            createdCaptureIds.Count,
            duplicatesSkipped);

        // Per-invoice failures come back as warnings on a successful result.
        return CaptureAmazonInvoiceResult.Succeeded(
            createdCaptureIds,
            duplicatesSkipped,
            warnings);
    }
}
