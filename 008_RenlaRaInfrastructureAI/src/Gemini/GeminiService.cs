/*
 * Sends prompts to Gemini's generateContent endpoint and returns the reply text. GenerateAsync
 * first checks the offline cache and offers each fresh reply back to it, while
 * GenerateFromPdfAsync does not use the cache. Both build a JSON body for SendAsync, which adds
 * generationConfig, posts through CreateRequest, turns timeouts and error statuses into
 * exceptions, joins the first candidate's text and reports token usage. The key and model are read
 * on every request, so changes in the settings provider apply at once.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Application.Interfaces;
using RenlaRa.Infrastructure.AI.Services;

namespace RenlaRa.Infrastructure.AI.Gemini;

/// <summary>
/// Calls Gemini's generateContent API at {BaseUrl}/models/{model}:generateContent. Text requests
/// are answered from the offline cache when it is in offline mode, and saved to it when asked.
/// </summary>
public class GeminiService : IGeminiService
{
    private readonly HttpClient _httpClient;
    private readonly GeminiSettings _settings;
    private readonly ILogger<GeminiService> _logger;
    private readonly IGeminiOfflineCache? _offlineCache;
    private readonly IChatAISettingsProvider? _settingsProvider;
    private readonly IAIUsageTracker? _usageTracker;

    public GeminiService(
        HttpClient httpClient,
        IOptions<GeminiSettings> settings,
        ILogger<GeminiService> logger,
        IGeminiOfflineCache? offlineCache = null,
        IChatAISettingsProvider? settingsProvider = null,
        IAIUsageTracker? usageTracker = null)
    {
        _httpClient = httpClient;
        _settings = settings.Value;
        _logger = logger;
        _offlineCache = offlineCache;
        _settingsProvider = settingsProvider;
        _usageTracker = usageTracker;
        // This client timeout is what SendAsync reports as a TimeoutException.
        _httpClient.Timeout = TimeSpan.FromSeconds(_settings.TimeoutSeconds);
    }

    /// <summary>
    /// A non-blank value from the settings provider wins; otherwise the configured key is used.
    /// </summary>
    private string ApiKey => FirstSet(_settingsProvider?.GeminiApiKey, _settings.ApiKey);

    /// <summary>
    /// A model given as "models/name" is reduced to "name" because the request paths add the
    /// "/models/" segment themselves.
    /// </summary>
    private string Model => FirstSet(_settingsProvider?.GeminiModel, _settings.Model).Replace("models/", "");

    /// <summary>
    /// The trailing slash is removed so that BaseUrl + "/models/..." never holds a double slash.
    /// </summary>
    private string BaseUrl => _settings.BaseUrl.TrimEnd('/');

    public bool IsConfigured => !string.IsNullOrWhiteSpace(ApiKey);

    public async Task<bool> TestConnectionAsync(CancellationToken ct = default)
    {
        if (!IsConfigured)
            return false;
        // In offline mode a configured service reports success without touching the network.
        if (_offlineCache?.IsOfflineMode == true)
            return true;

        try
        {
            using var request = CreateRequest(HttpMethod.Get, $"/models/{Model}");
            using var response = await _httpClient.SendAsync(request, ct);
            if (!response.IsSuccessStatusCode)
                _logger.LogWarning("Gemini connection test failed: {Status}", (int)response.StatusCode);
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            _logger.LogWarning(ex, "Gemini connection test failed");
            return false;
        }
    }

    public async Task<string> GenerateAsync(string systemPrompt, string userPrompt, CancellationToken ct = default)
    {
        // A cache hit returns before SendAsync checks the key, so cached answers work even without
        // one.
        if (_offlineCache != null && _offlineCache.TryGetCachedResponse(systemPrompt, userPrompt, out var cached))
            return cached;

        var body = new JsonObject
        {
            ["systemInstruction"] = new JsonObject
            {
                ["parts"] = new JsonArray(new JsonObject { ["text"] = systemPrompt })
            },
            ["contents"] = new JsonArray(new JsonObject
            {
                ["role"] = "user",
                ["parts"] = new JsonArray(new JsonObject { ["text"] = userPrompt })
            })
        };

        var text = await SendAsync(body, ct);
        // Reached only after a successful call; whether the reply is kept is up to the cache.
        _offlineCache?.SaveResponse(systemPrompt, userPrompt, text);
        return text;
    }

    public Task<string> GenerateFromPdfAsync(byte[] pdfBytes, string prompt, CancellationToken ct = default)
    {
        // No system instruction and no cache here. The PDF goes base64-encoded as an inline part
        // ahead of the prompt text.
        var body = new JsonObject
        {
            ["contents"] = new JsonArray(new JsonObject
            {
                ["role"] = "user",
                ["parts"] = new JsonArray(
                    new JsonObject
                    {
                        ["inline_data"] = new JsonObject
                        {
                            ["mime_type"] = "application/pdf",
                            ["data"] = Convert.ToBase64String(pdfBytes)
                        }
                    },
                    new JsonObject { ["text"] = prompt })
            })
        };
        return SendAsync(body, ct);
    }

    private async Task<string> SendAsync(JsonObject body, CancellationToken ct)
    {
        if (!IsConfigured)
            throw new InvalidOperationException("Gemini API key is not configured.");

        var model = Model;
        // The caller's body is changed in place by adding generationConfig. Temperature is left
        // out for models that GeminiModelCapabilities marks as using their default.
        var generationConfig = new JsonObject { ["maxOutputTokens"] = _settings.MaxOutputTokens };
        if (!GeminiModelCapabilities.UsesDefaultTemperature(model))
            generationConfig["temperature"] = _settings.Temperature;
        body["generationConfig"] = generationConfig;

        using var request = CreateRequest(HttpMethod.Post, $"/models/{model}:generateContent");
        request.Content = JsonContent.Create(body);

        HttpResponseMessage response;
        try
        {
            // A TaskCanceledException while the caller's token is not cancelled means the client
            // timeout ran out, so it becomes a TimeoutException. A real cancellation passes
            // through unchanged.
            response = await _httpClient.SendAsync(request, ct);
        }
        catch (TaskCanceledException ex) when (!ct.IsCancellationRequested)
        {
            throw new TimeoutException($"Gemini did not answer within {_settings.TimeoutSeconds}s", ex);
        }

        using (response)
        {
            // The body is read before the status check so that an error response's message can go
            // into the HttpRequestException together with the status code.
            var json = await response.Content.ReadAsStringAsync(ct);
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException(
                    $"Gemini request failed ({(int)response.StatusCode}): {CloudAIResponse.ErrorMessage(json)}",
                    null, response.StatusCode);

            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            var text = string.Empty;
            // Only the first candidate is used. Its parts that carry text are joined in order and
            // other parts are skipped. A reply without candidates or parts yields an empty string,
            // not an error.
            if (root.TryGetProperty("candidates", out var candidates) && candidates.GetArrayLength() > 0
                && candidates[0].TryGetProperty("content", out var content)
                && content.TryGetProperty("parts", out var parts))
            {
                text = string.Concat(parts.EnumerateArray()
                    .Where(p => p.TryGetProperty("text", out _))
                    .Select(p => p.GetProperty("text").GetString()));
            }

            if (root.TryGetProperty("usageMetadata", out var usage))
            {
                // Usage is recorded only when the response has usageMetadata, under the model name
                // actually sent and the current feature.
                _usageTracker?.TrackUsage("Gemini", model, AIUsageTracker.CurrentFeature.Value,
                    CloudAIResponse.Int(usage, "promptTokenCount"), CloudAIResponse.Int(usage, "candidatesTokenCount"));
            }

            return text;
        }
    }

    private HttpRequestMessage CreateRequest(HttpMethod method, string path)
    {
        var request = new HttpRequestMessage(method, BaseUrl + path);
        // The key travels in a header rather than in the URL.
        request.Headers.Add("x-goog-api-key", ApiKey);
        return request;
    }

    private static string FirstSet(string? preferred, string fallback)
        => string.IsNullOrWhiteSpace(preferred) ? fallback : preferred;
}
