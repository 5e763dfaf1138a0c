using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.Import.DTOs;
using RenlaRa.Application.Import.Templates.DTOs;
using RenlaRa.Application.Import.Templates.Interfaces;

namespace RenlaRa.Infrastructure.AI.PdfExtraction;

/// <summary>
/// Runs a saved bank statement template (its field mappings and transaction table layout) over a
/// PDF in the PDF extraction sidecar, and turns the sidecar's result into a parse result.
/// </summary>
public class TemplateExecutionService : ITemplateExecutionService
{
    private readonly HttpClient _httpClient;
    private readonly PdfExtractionSettings _settings;
    private readonly ILogger<TemplateExecutionService> _logger;

    public TemplateExecutionService(
        HttpClient httpClient,
        IOptions<PdfExtractionSettings> settings,
        ILogger<TemplateExecutionService> logger)
    {
        _httpClient = httpClient;
        _settings = settings.Value;
        _logger = logger;
        _httpClient.Timeout = TimeSpan.FromSeconds(_settings.TimeoutSeconds);
    }

    private string Url(string path) => _settings.ServiceUrl.TrimEnd('/') + path;

    public async Task<BankStatementParseResult> ExecuteTemplateAsync(
        byte[] pdfBytes,
        BankStatementTemplateDto template,
        CancellationToken ct = default)
    {
        try
        {
            using var content = new MultipartFormDataContent();
            content.Add(new ByteArrayContent(pdfBytes), "file", "statement.pdf");
            content.Add(new StringContent(template.BankName), "bank_name");
            content.Add(new StringContent(template.BankFingerprint), "bank_fingerprint");
            content.Add(new StringContent(template.FieldMappingsJson), "field_mappings");
            content.Add(new StringContent(template.TransactionTableConfigJson), "transaction_table_config");

            using var response = await _httpClient.PostAsync(Url("/templates/execute"), content, ct);
            var json = await response.Content.ReadAsStringAsync(ct);
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("Template {Template} failed in the PDF service: {Status}", template.Id, (int)response.StatusCode);
                return BankStatementParseResult.Failed($"Template execution failed ({(int)response.StatusCode}): {json}");
            }

            var result = JsonSerializer.Deserialize<PdfExtractionResult>(json, PdfExtractionClient.JsonOptions);
            if (result is null || !result.Success)
                return BankStatementParseResult.Failed(result?.ErrorMessage ?? "Template execution returned no result");

            return result.ToBankStatementParseResult(_logger);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
        {
            _logger.LogWarning(ex, "Template {Template} could not run", template.Id);
            return BankStatementParseResult.Failed($"Template execution failed: {ex.Message}");
        }
    }

    public async Task<bool> IsServiceAvailableAsync(CancellationToken ct = default)
    {
        if (!_settings.Enabled)
            return false;
        try
        {
            using var response = await _httpClient.GetAsync(Url("/health"), ct);
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            return false;
        }
    }
}
