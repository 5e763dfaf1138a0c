using MediatR;

namespace RenlaRa.Application.Amazon.Commands;

/// <summary>
/// Command to capture and save an Amazon invoice import.
/// </summary>
public record CaptureAmazonInvoiceCommand : IRequest<CaptureAmazonInvoiceResult>
{
    /// <summary>
    /// The full HTML content of the Amazon page.
    /// </summary>
    public string HtmlContent { get; init; } = null!;

    /// <summary>
    /// The URL where the capture was initiated.
    /// </summary>
    public string? SourceUrl { get; init; }
}
