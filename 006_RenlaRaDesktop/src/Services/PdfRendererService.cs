/*
 * Wraps a remote HTTP service for PDF page rendering, page counting, text extraction and
 * fingerprinting. Each method uploads the whole PDF as a multipart "file" field, adds its
 * parameters as text fields, and posts to an endpoint under the configured base URL. It then maps
 * the JSON or image reply to a result. Apart from the shared HttpClient, no state is kept between
 * calls, so every call uploads the document again. Non-success statuses and exceptions, including
 * timeouts and cancellation, are logged and turned into null, 0 or an empty list, so callers
 * cannot tell "nothing found" from "failed".
 */
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Avalonia.Media.Imaging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// PDF rendering and text extraction service backed by an HTTP extraction service
/// </summary>
public class PdfRendererService : IPdfRendererService
{
    private readonly HttpClient _httpClient;
    private readonly string _serviceUrl;
    private readonly ILogger<PdfRendererService> _logger;
    private readonly JsonSerializerOptions _jsonOptions;

    public PdfRendererService(IConfiguration configuration, ILogger<PdfRendererService> logger)
    {
        _logger = logger;
        // A request running past 60 seconds throws, and each method's catch block turns that into
        // its empty result.
        _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        var section = configuration.GetSection("PdfExtraction");
        // When PdfExtraction:ServiceUrl is absent the local default is used; the value is joined
        // as-is with paths such as "/render-page".
        _serviceUrl = section["ServiceUrl"] ?? "http://localhost:8100";

        // SnakeCaseLower maps a reply field like "page_count" onto PageCount; case-insensitivity
        // also accepts upper-case spellings of those snake names.
        _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        };
    }

    public async Task<Bitmap?> RenderPageAsync(byte[] pdfBytes, int pageNumber, int dpi = 150, CancellationToken ct = default)
    {
        try
        {
            // The file name is fixed; only the bytes and the page and dpi fields vary between
            // calls.
            using var content = new MultipartFormDataContent();
            content.Add(new ByteArrayContent(pdfBytes), "file", "document.pdf");
            content.Add(new StringContent(pageNumber.ToString()), "page");
            content.Add(new StringContent(dpi.ToString()), "dpi");

            var response = await _httpClient.PostAsync($"{_serviceUrl}/render-page", content, ct);
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("PDF render failed: {Status}", response.StatusCode);
                return null;
            }

            // The reply body is treated as raw image bytes; if Avalonia cannot decode them, the
            // exception lands in the catch and null is returned.
            var imageBytes = await response.Content.ReadAsByteArrayAsync(ct);
            using var stream = new MemoryStream(imageBytes);
            return new Bitmap(stream);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to render PDF page {Page}", pageNumber);
            return null;
        }
    }

    /// <summary>
    /// A result of 0 covers both a failed request and an empty reply, so callers should treat it as
    /// unknown.
    /// </summary>
    public async Task<int> GetPageCountAsync(byte[] pdfBytes, CancellationToken ct = default)
    {
        try
        {
            using var content = new MultipartFormDataContent();
            content.Add(new ByteArrayContent(pdfBytes), "file", "document.pdf");

            var response = await _httpClient.PostAsync($"{_serviceUrl}/page-count", content, ct);
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("PDF page count failed: {Status}", response.StatusCode);
                return 0;
            }

            var result = await response.Content.ReadFromJsonAsync<PageCountResponse>(_jsonOptions, ct);
            // A JSON literal null or a reply without page_count both end as 0.
            return result?.PageCount ?? 0;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get PDF page count");
            return 0;
        }
    }

    public async Task<string?> GetTextInRegionAsync(byte[] pdfBytes, int pageNumber,
        decimal x, decimal y, decimal width, decimal height, CancellationToken ct = default)
    {
        try
        {
            using var content = new MultipartFormDataContent();
            content.Add(new ByteArrayContent(pdfBytes), "file", "document.pdf");
            content.Add(new StringContent(pageNumber.ToString()), "page");
            // Coordinates are sent in invariant culture with four decimals, so 12.5m becomes
            // "12.5000" even where the local decimal mark is a comma; extra digits are rounded
            // away.
            content.Add(new StringContent(x.ToString("F4", CultureInfo.InvariantCulture)), "x");
            content.Add(new StringContent(y.ToString("F4", CultureInfo.InvariantCulture)), "y");
            content.Add(new StringContent(width.ToString("F4", CultureInfo.InvariantCulture)), "width");
            content.Add(new StringContent(height.ToString("F4", CultureInfo.InvariantCulture)), "height");

            var response = await _httpClient.PostAsync($"{_serviceUrl}/text-in-region", content, ct);
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("PDF text region extraction failed: {Status}", response.StatusCode);
                return null;
            }

            var result = await response.Content.ReadFromJsonAsync<TextRegionResponse>(_jsonOptions, ct);
            // A failed call and a successful reply carrying null text both reach the caller as
            // null.
            return result?.Text;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to extract text from region");
            return null;
        }
    }

    public async Task<IReadOnlyList<PdfTextBlock>> GetTextBlocksAsync(byte[] pdfBytes, int pageNumber, CancellationToken ct = default)
    {
        try
        {
            using var content = new MultipartFormDataContent();
            content.Add(new ByteArrayContent(pdfBytes), "file", "document.pdf");
            content.Add(new StringContent(pageNumber.ToString()), "page");

            var response = await _httpClient.PostAsync($"{_serviceUrl}/text-blocks", content, ct);
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("PDF text blocks extraction failed: {Status}", response.StatusCode);
                return Array.Empty<PdfTextBlock>();
            }

            var result = await response.Content.ReadFromJsonAsync<TextBlocksResponse>(_jsonOptions, ct);
            // The reply carries no page number, so each block is stamped with the requested
            // pageNumber; a missing "blocks" field yields an empty list rather than null.
            return result?.Blocks?.Select(b => new PdfTextBlock(b.Text, pageNumber, b.X, b.Y, b.Width, b.Height)).ToList()
                ?? new List<PdfTextBlock>();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get text blocks");
            return Array.Empty<PdfTextBlock>();
        }
    }

    /// <summary>
    /// The fingerprint is passed through as the service returns it, and is null on any failure.
    /// </summary>
    public async Task<string?> GetFingerprintAsync(byte[] pdfBytes, CancellationToken ct = default)
    {
        try
        {
            using var content = new MultipartFormDataContent();
            content.Add(new ByteArrayContent(pdfBytes), "file", "document.pdf");

            var response = await _httpClient.PostAsync($"{_serviceUrl}/fingerprint", content, ct);
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("PDF fingerprint extraction failed: {Status}", response.StatusCode);
                return null;
            }

            var result = await response.Content.ReadFromJsonAsync<FingerprintResponse>(_jsonOptions, ct);
            return result?.Fingerprint;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get PDF fingerprint");
            return null;
        }
    }

    /// <summary>
    /// These private records are filled through their constructors, so a field missing from the
    /// reply gets its type's default, for example 0 or null.
    /// </summary>
    private record PageCountResponse(int PageCount);
    private record TextRegionResponse(string? Text);
    private record TextBlocksResponse(List<TextBlockDto>? Blocks);
    private record TextBlockDto(string Text, decimal X, decimal Y, decimal Width, decimal Height);
    private record FingerprintResponse(string? Fingerprint);
}
