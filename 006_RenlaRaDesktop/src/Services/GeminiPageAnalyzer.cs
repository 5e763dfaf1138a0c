using System.Text.Json;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Statements.Services;
using RenlaRa.Infrastructure.AI.Gemini;

namespace RenlaRa.Desktop.Services;

/// <summary>
/// Asks Gemini for CSS selectors in a bank page's HTML when the built-in patterns find nothing.
/// Every answer is requested as JSON; an answer that cannot be read gives no selectors (null or an
/// empty list), so the caller falls back to its own heuristics.
/// </summary>
public class GeminiPageAnalyzer : IGeminiPageAnalyzer
{
    private const string SystemPrompt =
        "You analyze the HTML of online banking pages for a browser automation tool. " +
        "Answer with JSON only, no prose and no code fences. " +
        "Every selector must be a CSS selector that matches exactly one element of the given HTML.";

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    private readonly IGeminiService _geminiService;
    private readonly ILogger<GeminiPageAnalyzer> _logger;

    public GeminiPageAnalyzer(IGeminiService geminiService, ILogger<GeminiPageAnalyzer> logger)
    {
        _geminiService = geminiService;
        _logger = logger;
    }

    public bool IsAvailable => _geminiService.IsConfigured;

    public async Task<LoginFormSelectors?> FindLoginSelectorsAsync(string pageHtml, CancellationToken ct = default)
    {
        var answer = await AskAsync(
            "Find the login form in this page. Return {\"usernameSelector\": ..., \"passwordSelector\": ..., " +
            "\"submitSelector\": ..., \"rememberMeSelector\": ...}; use null for a field the page does not have.",
            pageHtml, ct);
        var selectors = Deserialize<LoginAnswer>(answer);
        if (selectors == null || (selectors.UsernameSelector == null && selectors.PasswordSelector == null))
        {
            return null;
        }

        return new LoginFormSelectors(
            selectors.UsernameSelector,
            selectors.PasswordSelector,
            selectors.SubmitSelector,
            selectors.RememberMeSelector);
    }

    public async Task<List<StatementNavLink>> FindStatementNavigationAsync(string pageHtml, CancellationToken ct = default)
    {
        var answer = await AskAsync(
            "Find the links or buttons that lead to account statements or eStatements/documents. " +
            "Return a JSON array of {\"selector\": ..., \"text\": ..., \"confidence\": \"high\"|\"medium\"|\"low\"}, " +
            "best first; return [] if there are none.",
            pageHtml, ct);
        return (Deserialize<List<NavAnswer>>(answer) ?? [])
            .Where(l => !string.IsNullOrWhiteSpace(l.Selector))
            .Select(l => new StatementNavLink(l.Selector!, l.Text, l.Confidence))
            .ToList();
    }

    public async Task<List<StatementDownloadLink>> FindDownloadLinksAsync(string pageHtml, CancellationToken ct = default)
    {
        var answer = await AskAsync(
            "Find the links or buttons that download a statement file (PDF, CSV, QFX/OFX). " +
            "Return a JSON array of {\"selector\": ..., \"date\": the statement date or period shown next to it, " +
            "\"type\": \"pdf\"|\"csv\"|\"ofx\"|\"display\"}, where \"display\" marks a link that only shows the " +
            "statement in the page; return [] if there are none.",
            pageHtml, ct);
        return (Deserialize<List<DownloadAnswer>>(answer) ?? [])
            .Where(l => !string.IsNullOrWhiteSpace(l.Selector))
            .Select(l => new StatementDownloadLink(l.Selector!, l.Date, l.Type ?? string.Empty))
            .ToList();
    }

    private async Task<string?> AskAsync(string instruction, string pageHtml, CancellationToken ct)
    {
        if (!IsAvailable)
        {
            return null;
        }

        try
        {
            return await _geminiService.GenerateAsync(SystemPrompt, instruction + "\n\nHTML:\n" + pageHtml, ct);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Gemini page analysis failed");
            return null;
        }
    }

    private T? Deserialize<T>(string? answer) where T : class
    {
        if (string.IsNullOrWhiteSpace(answer))
        {
            return null;
        }

        // Models sometimes wrap JSON in a ```json fence despite being asked not to.
        var json = answer.Trim();
        if (json.StartsWith("```"))
        {
            var firstLineEnd = json.IndexOf('\n');
            var closingFence = json.LastIndexOf("```", StringComparison.Ordinal);
            if (firstLineEnd > 0 && closingFence > firstLineEnd)
            {
                json = json[(firstLineEnd + 1)..closingFence].Trim();
            }
        }

        try
        {
            return JsonSerializer.Deserialize<T>(json, JsonOptions);
        }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Gemini page analysis answer was not the expected JSON");
            return null;
        }
    }

    private sealed class LoginAnswer
    {
        public string? UsernameSelector { get; set; }
        public string? PasswordSelector { get; set; }
        public string? SubmitSelector { get; set; }
        public string? RememberMeSelector { get; set; }
    }

    private sealed class NavAnswer
    {
        public string? Selector { get; set; }
        public string? Text { get; set; }
        public string? Confidence { get; set; }
    }

    private sealed class DownloadAnswer
    {
        public string? Selector { get; set; }
        public string? Date { get; set; }
        public string? Type { get; set; }
    }
}
