using RenlaRa.Application.Amazon.DTOs;

namespace RenlaRa.Application.Amazon.Interfaces;

/// <summary>
/// Service for extracting Amazon order data from HTML invoices.
/// Uses a multi-strategy approach:
/// 1. Try AI extraction (most accurate, requires AI provider)
/// 2. Fall back to regex parsing for common Amazon formats
/// </summary>
public interface IAmazonExtractionService
{
    /// <summary>
    /// Extracts order data from Amazon invoice HTML.
    /// </summary>
    /// <param name="htmlContent">The raw HTML of the Amazon invoice page.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Extraction result with order data or error.</returns>
    Task<AmazonExtractionResult> ExtractFromHtmlAsync(
        string htmlContent,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Strips HTML tags and scripts, keeping only text content.
    /// Used to reduce file size and avoid sending unnecessary data to AI.
    /// </summary>
    string CleanHtmlForExtraction(string htmlContent);

    /// <summary>
    /// Validates that the HTML looks like an Amazon invoice page.
    /// </summary>
    bool IsValidAmazonInvoiceHtml(string htmlContent);
}
