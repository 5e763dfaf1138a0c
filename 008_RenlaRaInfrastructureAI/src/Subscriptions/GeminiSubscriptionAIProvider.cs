/*
 * Classifies a recurring payee as a subscription or not by sending a fixed instruction prompt and
 * a per-payee fact prompt to the Gemini service, then turning the model's JSON reply into a
 * SubscriptionAIResult. IsAvailableAsync runs the cheap configuration check before a live
 * connection test. ClassifyAsync builds both prompts, awaits the service and passes the raw text
 * to ParseResponse, which strips a markdown fence, deserializes case-insensitively and clamps
 * confidence. Unparseable replies become a not-a-subscription, zero-confidence result instead of
 * an exception.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Subscriptions.AI;
using RenlaRa.Infrastructure.AI.Gemini;

namespace RenlaRa.Infrastructure.AI.Subscriptions;

/// <summary>
/// Cloud-based AI provider using Google Gemini.
/// </summary>
public class GeminiSubscriptionAIProvider : ISubscriptionAIProvider
{
    private readonly IGeminiService _geminiService;
    private readonly IChatAISettingsProvider? _settingsProvider;
    private readonly ILogger<GeminiSubscriptionAIProvider> _logger;

    public GeminiSubscriptionAIProvider(
        IGeminiService geminiService,
        ILogger<GeminiSubscriptionAIProvider> logger,
        IChatAISettingsProvider? settingsProvider = null)
    {
        _geminiService = geminiService;
        _logger = logger;
        _settingsProvider = settingsProvider;
    }

    public string Name => "Gemini";

    /// <summary>
    /// The settings provider's flag decides when it yields a value; the service's IsConfigured is
    /// used only when that lookup yields null, which includes having no settings provider at all.
    /// </summary>
    public bool IsEnabled => _settingsProvider?.IsGeminiConfigured ?? _geminiService.IsConfigured;

    public async Task<bool> IsAvailableAsync(CancellationToken ct = default)
    {
        if (!IsEnabled)
            return false;

        return await _geminiService.TestConnectionAsync(ct);
    }

    public async Task<SubscriptionAIResult> ClassifyAsync(SubscriptionAIContext context, CancellationToken ct = default)
    {
        var systemPrompt = BuildSystemPrompt();
        var userPrompt = BuildUserPrompt(context);

        // Exceptions from the service are not caught here and reach the caller; only JSON parse
        // failures are absorbed in ParseResponse.
        var response = await _geminiService.GenerateAsync(systemPrompt, userPrompt, ct);
        return ParseResponse(response, context);
    }

    private static string BuildSystemPrompt()
    {
        // The example object's property names must stay in step with SubscriptionAIJsonResponse;
        // casing may differ because JsonOptions ignores it.
        return """
            You are a financial transaction classifier specializing in subscription detection.
            Given a transaction payee name and context, determine:
            1. The clean merchant name (e.g., "NFLX DIGITAL" → "Netflix")
            2. Whether this is a recurring subscription/membership
            3. Your confidence level (0.0 to 1.0)
            4. An optional spending category suggestion

            Respond ONLY with valid JSON in this exact format:
            {"merchantName":"Clean Name","isSubscription":true,"confidence":0.95,"suggestedCategory":"Entertainment"}

            Rules:
            - merchantName: The clean, human-readable business name. Null if you can't determine it.
            - isSubscription: true for recurring charges (subscriptions, memberships, utilities, insurance, streaming).
              false for one-time purchases, groceries, gas, restaurants, ATM withdrawals.
            - confidence: 0.0-1.0 reflecting your certainty. Higher if you recognize the merchant.
            - suggestedCategory: Optional category like "Entertainment", "Software", "Utilities", "Insurance", "Fitness", etc.
            """;
    }

    private static string BuildUserPrompt(SubscriptionAIContext context)
    {
        var parts = new List<string>
        {
            $"Payee: {context.RawPayee}",
            $"Normalized: {context.NormalizedPayee}",
            $"Amount: {context.Amount:F2} {context.CurrencyCode}",
            $"Occurrences: {context.OccurrenceCount} times",
            $"Average interval: {context.AverageIntervalDays} days",
        };

        // Optional facts are added only when present, so the model is not shown an empty label.
        if (context.Category != null)
            parts.Add($"Current category: {context.Category}");

        if (context.AccountType != null)
            parts.Add($"Account type: {context.AccountType}");

        return string.Join("\n", parts);
    }

    private SubscriptionAIResult ParseResponse(string response, SubscriptionAIContext context)
    {
        try
        {
            // Strip markdown code blocks if present
            var json = response.Trim();
            // A reply like "```json\n{...}\n```" loses its first line (fence and language tag),
            // then the closing fence, then whitespace, leaving "{...}"; a single-line fenced reply
            // keeps its opening fence and fails to parse.
            if (json.StartsWith("```"))
            {
                var startIdx = json.IndexOf('\n');
                if (startIdx > 0)
                    json = json[(startIdx + 1)..];
                if (json.EndsWith("```"))
                    json = json[..^3];
                json = json.Trim();
            }

            var parsed = JsonSerializer.Deserialize<SubscriptionAIJsonResponse>(json, JsonOptions);
            // Null comes back when the reply is the JSON literal null; keys missing from an object
            // just leave defaults such as false and 0.
            if (parsed == null)
            {
                _logger.LogWarning("Gemini subscription AI returned null response for {Payee}", context.RawPayee);
                return new SubscriptionAIResult(null, false, 0m, null);
            }

            // Clamping keeps confidence within 0..1, so a returned 1.3 becomes 1.0 and -0.2
            // becomes 0.
            return new SubscriptionAIResult(
                parsed.MerchantName,
                parsed.IsSubscription,
                Math.Clamp(parsed.Confidence, 0m, 1.0m),
                parsed.SuggestedCategory);
        }
        catch (JsonException ex)
        {
            // The raw reply is logged so malformed model output can be inspected.
            _logger.LogWarning(ex, "Failed to parse Gemini subscription AI response for {Payee}: {Response}",
                context.RawPayee, response);
            return new SubscriptionAIResult(null, false, 0m, null);
        }
    }

    /// <summary>
    /// Case-insensitive matching maps the prompt's camelCase keys onto the record's PascalCase
    /// parameters.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    private record SubscriptionAIJsonResponse(
        string? MerchantName,
        bool IsSubscription,
        decimal Confidence,
        string? SuggestedCategory);
}
