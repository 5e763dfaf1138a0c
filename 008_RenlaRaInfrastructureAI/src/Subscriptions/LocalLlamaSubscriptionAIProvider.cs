/*
 * Classifies a recurring payee as a subscription by prompting an on-device model through the local
 * Llama service and mapping its JSON reply to a SubscriptionAIResult. IsEnabled checks settings or
 * model presence, IsAvailableAsync then reuses a ready model or initializes one, and ClassifyAsync
 * sends a compact system prompt plus a one-line list of facts. ParseResponse is more lenient than
 * a strict JSON read, cutting away fences and any text around the object, and caps confidence at
 * 0.90.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Subscriptions.AI;
using RenlaRa.Infrastructure.AI.LocalLlama;

namespace RenlaRa.Infrastructure.AI.Subscriptions;

/// <summary>
/// Local LLM AI provider.
/// No cloud dependency — runs entirely on-device.
/// </summary>
public class LocalLlamaSubscriptionAIProvider : ISubscriptionAIProvider
{
    private readonly ILocalLlamaService _llamaService;
    private readonly IChatAISettingsProvider? _settingsProvider;
    private readonly ILogger<LocalLlamaSubscriptionAIProvider> _logger;

    public LocalLlamaSubscriptionAIProvider(
        ILocalLlamaService llamaService,
        ILogger<LocalLlamaSubscriptionAIProvider> logger,
        IChatAISettingsProvider? settingsProvider = null)
    {
        _llamaService = llamaService;
        _logger = logger;
        _settingsProvider = settingsProvider;
    }

    public string Name => "Local LLM";

    /// <summary>
    /// &amp;&amp; binds tighter than ||: with a settings provider, both its enabled and available
    /// flags must be true and ModelExists is ignored; ModelExists matters only when no provider was
    /// injected.
    /// </summary>
    public bool IsEnabled => _settingsProvider?.IsLocalLlamaEnabled == true && _settingsProvider?.IsLocalLlamaAvailable == true
        || _settingsProvider == null && _llamaService.ModelExists;

    public async Task<bool> IsAvailableAsync(CancellationToken ct = default)
    {
        if (!IsEnabled)
            return false;

        // An already ready model returns at once; otherwise the result of InitializeAsync decides
        // availability.
        if (_llamaService.IsReady)
            return true;

        return await _llamaService.InitializeAsync(ct);
    }

    public async Task<SubscriptionAIResult> ClassifyAsync(SubscriptionAIContext context, CancellationToken ct = default)
    {
        var systemPrompt = BuildSystemPrompt();
        var userPrompt = BuildUserPrompt(context);

        // Errors from GenerateAsync are not caught here and propagate to the caller.
        var response = await _llamaService.GenerateAsync(systemPrompt, userPrompt, ct);
        return ParseResponse(response, context);
    }

    private static string BuildSystemPrompt()
    {
        return """
            You classify bank transaction payees as subscriptions. Respond ONLY with JSON.
            Format: {"merchantName":"Name","isSubscription":true,"confidence":0.9,"suggestedCategory":"Category"}

            merchantName: Clean business name, null if unknown.
            isSubscription: true for recurring (subscriptions, memberships, utilities, streaming, insurance).
            confidence: 0.0-1.0.
            suggestedCategory: Entertainment, Software, Utilities, Insurance, Fitness, etc.
            """;
    }

    private static string BuildUserPrompt(SubscriptionAIContext context)
    {
        // Normalized payee and account type are left out, and the parts are joined with ", " into
        // one line, e.g. "Payee: X, Amount: 9.99 USD, Occurrences: 3, Interval: 30 days".
        var parts = new List<string>
        {
            $"Payee: {context.RawPayee}",
            $"Amount: {context.Amount:F2} {context.CurrencyCode}",
            $"Occurrences: {context.OccurrenceCount}",
            $"Interval: {context.AverageIntervalDays} days",
        };

        if (context.Category != null)
            parts.Add($"Category: {context.Category}");

        return string.Join(", ", parts);
    }

    private SubscriptionAIResult ParseResponse(string response, SubscriptionAIContext context)
    {
        try
        {
            // Strip markdown code blocks if present
            var json = response.Trim();
            // Same fence handling as the Gemini provider: drop the first line, then a trailing
            // fence, then whitespace.
            if (json.StartsWith("```"))
            {
                var startIdx = json.IndexOf('\n');
                if (startIdx > 0)
                    json = json[(startIdx + 1)..];
                if (json.EndsWith("```"))
                    json = json[..^3];
                json = json.Trim();
            }

            // Try to extract JSON if there's surrounding text
            var firstBrace = json.IndexOf('{');
            var lastBrace = json.LastIndexOf('}');
            // Keeps the span from the first '{' to the last '}', so "Sure: {...} Hope this helps"
            // becomes "{...}"; with no such pair the text stays as is and deserialization throws
            // into the catch below.
            if (firstBrace >= 0 && lastBrace > firstBrace)
                json = json[firstBrace..(lastBrace + 1)];

            var parsed = JsonSerializer.Deserialize<SubscriptionAIJsonResponse>(json, JsonOptions);
            if (parsed == null)
            {
                _logger.LogWarning("Local LLM subscription AI returned null for {Payee}", context.RawPayee);
                return new SubscriptionAIResult(null, false, 0m, null);
            }

            // Clamped to 0..1 and then capped at 0.90: 0.97 becomes 0.90, 1.4 becomes 0.90, and
            // -0.2 becomes 0.
            var confidence = Math.Min(Math.Clamp(parsed.Confidence, 0m, 1.0m), 0.90m);
            return new SubscriptionAIResult(
                parsed.MerchantName,
                parsed.IsSubscription,
                confidence,
                parsed.SuggestedCategory);
        }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Failed to parse Local LLM subscription response for {Payee}: {Response}",
                context.RawPayee, response);
            // A parse failure gives a not-a-subscription, zero-confidence result after the raw
            // reply is logged.
            return new SubscriptionAIResult(null, false, 0m, null);
        }
    }

    /// <summary>
    /// Lets camelCase keys from the model match the record's PascalCase parameters.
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
