using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Amazon.DTOs;
using RenlaRa.Application.Amazon.Interfaces;

namespace RenlaRa.Application.Amazon.Services;

/// <summary>
/// Service for extracting Amazon invoice data from HTML using AI.
/// </summary>
public partial class AmazonExtractionService : IAmazonExtractionService
{
    private readonly IChatAIService _aiService;
    private readonly ILogger<AmazonExtractionService> _logger;

    public AmazonExtractionService(
        IChatAIService aiService,
        ILogger<AmazonExtractionService> logger)
    {
        _aiService = aiService ?? throw new ArgumentNullException(nameof(aiService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public async Task<AmazonExtractionResult> ExtractFromHtmlAsync(string htmlContent, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(htmlContent))
        {
            return AmazonExtractionResult.Failed("HTML content is empty.");
        }

        if (!IsValidAmazonInvoiceHtml(htmlContent))
        {
            return AmazonExtractionResult.Failed("Content does not appear to be a valid Amazon invoice page.");
        }

        try
        {
            var cleanedHtml = CleanHtmlForExtraction(htmlContent);
            _logger.LogDebug("Cleaned HTML from {OriginalLength} to {CleanedLength} characters",
                htmlContent.Length, cleanedHtml.Length);

            var prompt = BuildExtractionPrompt(cleanedHtml);

            // Get the first available AI provider
            var provider = _aiService.GetProviderStatuses()
                .FirstOrDefault(p => p.IsAvailable);
            
            if (provider == null)
            {
                return AmazonExtractionResult.Failed("No AI provider is configured. Please configure an AI provider in Settings.");
            }

            var response = await _aiService.GenerateResponseAsync(
                provider.Provider,
                "You are a data extraction engine. Extract structured data from HTML.",
                prompt,
                cancellationToken);

            if (!response.Success)
            {
                return AmazonExtractionResult.Failed(response.ErrorMessage ?? "AI extraction failed.");
            }

            var jsonResponse = response.Content;
            if (string.IsNullOrWhiteSpace(jsonResponse))
            {
                return AmazonExtractionResult.Failed("AI service returned empty response.");
            }

            return ParseExtractionResponse(jsonResponse);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to extract Amazon invoice data from HTML");
            return AmazonExtractionResult.Failed($"Extraction failed: {ex.Message}");
        }
    }

    /// <inheritdoc />
    public string CleanHtmlForExtraction(string htmlContent)
    {
        if (string.IsNullOrWhiteSpace(htmlContent))
        {
            return string.Empty;
        }

        // Remove <script> tags and their content
        var cleaned = ScriptRegex().Replace(htmlContent, "");

        // Remove <style> tags and their content
        cleaned = StyleRegex().Replace(cleaned, "");

        // Remove <svg> tags and their content
        cleaned = SvgRegex().Replace(cleaned, "");

        // Remove HTML comments
        cleaned = CommentRegex().Replace(cleaned, "");

        // Remove data-* attributes
        cleaned = DataAttributeRegex().Replace(cleaned, "");

        // Collapse multiple whitespace
        cleaned = WhitespaceRegex().Replace(cleaned, " ");

        // Collapse multiple newlines to single newline
        cleaned = NewlineRegex().Replace(cleaned, "\n");

        return cleaned.Trim();
    }

    /// <inheritdoc />
    public bool IsValidAmazonInvoiceHtml(string htmlContent)
    {
        if (string.IsNullOrWhiteSpace(htmlContent))
        {
            return false;
        }

        var lowerHtml = htmlContent.ToUpperInvariant();

        // Check for Amazon branding
        var hasAmazonBranding = lowerHtml.Contains("AMAZON") || lowerHtml.Contains("AMZN");

        // Check for invoice/order indicators
        var hasInvoiceIndicators = lowerHtml.Contains("ORDER") || 
                                   lowerHtml.Contains("INVOICE") || 
                                   lowerHtml.Contains("SHIPMENT");

        // Check for amount indicators (totals, charges)
        var hasAmountIndicators = lowerHtml.Contains("TOTAL") || 
                                  lowerHtml.Contains("SUBTOTAL") || 
                                  lowerHtml.Contains("CHARGED");

        return hasAmazonBranding && (hasInvoiceIndicators || hasAmountIndicators);
    }

    private static string BuildExtractionPrompt(string cleanedHtml)
    {
        return $@"You are a specialized data extraction engine for RenlaRa financial software.
Your only job is to convert raw Amazon Invoice HTML into strict JSON.

CRITICAL RULES:
1. Find the ""Credit Card transactions"" section to get the TRUE charge amount.
2. If there are multiple shipments in the HTML, extract them as SEPARATE objects.
3. The ""totalCharged"" must match what was charged to the card, NOT the order total.
4. Extract the last 4 digits of the card from the payment section.
5. Return ONLY valid JSON. No Markdown formatting, no explanations, no code fences.

INPUT HTML:
{cleanedHtml}

REQUIRED JSON STRUCTURE (return ONLY this JSON, nothing else):
{{
  ""success"": true,
  ""invoices"": [
    {{
      ""orderId"": ""114-1234567-8901234"",
      ""shipmentId"": ""D01-1234567-8901234"",
      ""orderDate"": ""2024-01-15"",
      ""invoiceDate"": ""2024-01-17"",
      ""cardLast4"": ""1234"",
      ""subtotal"": 42.99,
      ""shippingCost"": 0.00,
      ""tax"": 3.44,
      ""totalCharged"": 46.43,
      ""shippingAddress"": ""123 Main St, City, ST 12345"",
      ""items"": [
        {{
          ""description"": ""Item Description"",
          ""asin"": ""B09HM94VDS"",
          ""quantity"": 1,
          ""unitPrice"": 42.99,
          ""totalPrice"": 42.99,
          ""seller"": ""Amazon.com""
        }}
      ]
    }}
  ],
  ""errors"": []
}}

If you cannot extract required fields, set success to false and explain in the errors array.";
    }

    private AmazonExtractionResult ParseExtractionResponse(string response)
    {
        try
        {
            // Handle potential markdown code fences in response
            var jsonStr = response.Trim();
            if (jsonStr.StartsWith("```"))
            {
                var firstNewline = jsonStr.IndexOf('\n');
                if (firstNewline > 0)
                {
                    jsonStr = jsonStr.Substring(firstNewline + 1);
                }
                if (jsonStr.EndsWith("```"))
                {
                    jsonStr = jsonStr[..^3];
                }
                jsonStr = jsonStr.Trim();
            }

            var parsed = JsonSerializer.Deserialize<AiExtractionResponse>(jsonStr, JsonOptions);

            if (parsed == null)
            {
                return AmazonExtractionResult.Failed("Failed to parse AI response as JSON.") with { RawResponse = response };
            }

            if (!parsed.Success)
            {
                return AmazonExtractionResult.Failed(parsed.Errors?.ToArray() ?? ["Unknown error"]) with { RawResponse = response };
            }

            var invoices = parsed.Invoices?.Select(MapToInvoiceDto).ToList() ?? [];

            return new AmazonExtractionResult
            {
                Success = true,
                Invoices = invoices,
                Errors = parsed.Errors ?? [],
                RawResponse = response
            };
        }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Failed to parse AI response as JSON");
            return AmazonExtractionResult.Failed($"JSON parse error: {ex.Message}") with { RawResponse = response };
        }
    }

    private static ExtractedInvoiceDto MapToInvoiceDto(AiInvoice invoice)
    {
        return new ExtractedInvoiceDto
        {
            OrderId = invoice.OrderId ?? "",
            ShipmentId = invoice.ShipmentId,
            OrderDate = TryParseDate(invoice.OrderDate),
            InvoiceDate = TryParseDate(invoice.InvoiceDate),
            CardLast4 = invoice.CardLast4,
            Subtotal = invoice.Subtotal,
            ShippingCost = invoice.ShippingCost,
            Tax = invoice.Tax,
            TotalCharged = invoice.TotalCharged,
            ShippingAddress = invoice.ShippingAddress,
            Items = invoice.Items?.Select(MapToItemDto).ToList() ?? []
        };
    }

    private static ExtractedInvoiceItemDto MapToItemDto(AiInvoiceItem item)
    {
        return new ExtractedInvoiceItemDto
        {
            Description = item.Description ?? "",
            ASIN = item.Asin,
            Quantity = item.Quantity > 0 ? item.Quantity : 1,
            UnitPrice = item.UnitPrice,
            TotalPrice = item.TotalPrice,
            Seller = item.Seller
        };
    }

    private static DateOnly TryParseDate(string? dateStr)
    {
        if (string.IsNullOrWhiteSpace(dateStr))
        {
            return DateOnly.FromDateTime(DateTime.Today);
        }

        // Try parsing ISO format (YYYY-MM-DD) first
        if (DateOnly.TryParse(dateStr, out var result))
        {
            return result;
        }

        // Try parsing full datetime and extracting date
        if (DateTime.TryParse(dateStr, out var dateTime))
        {
            return DateOnly.FromDateTime(dateTime);
        }

        // Fallback to today
        return DateOnly.FromDateTime(DateTime.Today);
    }

    private class AiExtractionResponse
    {
        public bool Success { get; set; }
        public List<AiInvoice>? Invoices { get; set; }
        public List<string>? Errors { get; set; }
    }

    private class AiInvoice
    {
        public string? OrderId { get; set; }
        public string? ShipmentId { get; set; }
        public string? OrderDate { get; set; }
        public string? InvoiceDate { get; set; }
        public string? CardLast4 { get; set; }
        public decimal Subtotal { get; set; }
        public decimal ShippingCost { get; set; }
        public decimal Tax { get; set; }
        public decimal TotalCharged { get; set; }
        public string? ShippingAddress { get; set; }
        public List<AiInvoiceItem>? Items { get; set; }
    }

    private class AiInvoiceItem
    {
        public string? Description { get; set; }
        public string? Asin { get; set; }
        public int Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal TotalPrice { get; set; }
        public string? Seller { get; set; }
    }

    // Pre-compiled regex patterns using source generators for better performance
    [GeneratedRegex(@"<script\b[^<]*(?:(?!<\/script>)<[^<]*)*<\/script>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex ScriptRegex();

    [GeneratedRegex(@"<style\b[^<]*(?:(?!<\/style>)<[^<]*)*<\/style>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex StyleRegex();

    [GeneratedRegex(@"<svg\b[^<]*(?:(?!<\/svg>)<[^<]*)*<\/svg>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex SvgRegex();

    [GeneratedRegex(@"<!--.*?-->", RegexOptions.Singleline)]
    private static partial Regex CommentRegex();

    [GeneratedRegex(@"\s+data-[a-z\-]+=[""'][^""']*[""']", RegexOptions.IgnoreCase)]
    private static partial Regex DataAttributeRegex();

    [GeneratedRegex(@"[ \t]+")]
    private static partial Regex WhitespaceRegex();

    [GeneratedRegex(@"\n{3,}")]
    private static partial Regex NewlineRegex();

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };
}
