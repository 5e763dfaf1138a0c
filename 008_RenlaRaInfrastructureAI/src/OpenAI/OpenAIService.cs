/*
 * Sends chat requests to an OpenAI-style API using a bearer key and a model, both of which the
 * app's settings provider can override. GenerateAsync posts one system and one user message to
 * /chat/completions. It turns a client timeout into TimeoutException and a non-success status into
 * HttpRequestException, and returns the first choice's content, recording token usage when the
 * response reports it. TestConnectionAsync only checks that GET /models succeeds.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Infrastructure.AI.Services;

namespace RenlaRa.Infrastructure.AI.OpenAI;

/// <summary>
/// Calls OpenAI's Chat Completions API at {BaseUrl}/chat/completions.
/// </summary>
public class OpenAIService : IOpenAIService
{
    private readonly HttpClient _httpClient;
    private readonly OpenAISettings _settings;
    private readonly ILogger<OpenAIService> _logger;
    private readonly IChatAISettingsProvider? _settingsProvider;
    private readonly IAIUsageTracker? _usageTracker;

    public OpenAIService(
        HttpClient httpClient,
        IOptions<OpenAISettings> settings,
        ILogger<OpenAIService> logger,
        IChatAISettingsProvider? settingsProvider = null,
        IAIUsageTracker? usageTracker = null)
    {
        _httpClient = httpClient;
        _settings = settings.Value;
        _logger = logger;
        _settingsProvider = settingsProvider;
        _usageTracker = usageTracker;
        // The timeout is set on the injected client itself, so it covers every request this
        // service sends through that client.
        _httpClient.Timeout = TimeSpan.FromSeconds(_settings.TimeoutSeconds);
    }

    /// <summary>
    /// A non-blank key from the settings provider wins; otherwise the configured key is used. Both
    /// are read again on each access.
    /// </summary>
    private string ApiKey => FirstSet(_settingsProvider?.OpenAIApiKey, _settings.ApiKey);

    private string Model => FirstSet(_settingsProvider?.OpenAIModel, _settings.Model);

    /// <summary>
    /// Trailing slashes are dropped so that "/v1/" plus "/models" does not produce a double slash.
    /// </summary>
    private string BaseUrl => _settings.BaseUrl.TrimEnd('/');

    public bool IsConfigured => !string.IsNullOrWhiteSpace(ApiKey);

    public async Task<bool> TestConnectionAsync(CancellationToken ct = default)
    {
        if (!IsConfigured)
            return false;

        try
        {
            using var request = CreateRequest(HttpMethod.Get, "/models");
            using var response = await _httpClient.SendAsync(request, ct);
            if (!response.IsSuccessStatusCode)
                _logger.LogWarning("OpenAI connection test failed: {Status}", (int)response.StatusCode);
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            _logger.LogWarning(ex, "OpenAI connection test failed");
            return false;
        }
    }

    public async Task<string> GenerateAsync(string systemPrompt, string userPrompt, CancellationToken ct = default)
    {
        if (!IsConfigured)
            throw new InvalidOperationException("OpenAI API key is not configured.");

        // The model is read once, so the request and the usage record name the same model even if
        // settings change in between.
        var model = Model;
        var body = new JsonObject
        {
            ["model"] = model,
            ["max_tokens"] = _settings.MaxTokens,
            ["temperature"] = _settings.Temperature,
            ["messages"] = new JsonArray(
                new JsonObject { ["role"] = "system", ["content"] = systemPrompt },
                new JsonObject { ["role"] = "user", ["content"] = userPrompt })
        };

        using var request = CreateRequest(HttpMethod.Post, "/chat/completions");
        request.Content = JsonContent.Create(body);

        HttpResponseMessage response;
        try
        {
            response = await _httpClient.SendAsync(request, ct);
        }
        catch (TaskCanceledException ex) when (!ct.IsCancellationRequested)
        {
            // HttpClient reports its own timeout as TaskCanceledException, so when the caller did
            // not cancel, this is treated as the timeout.
            throw new TimeoutException($"OpenAI did not answer within {_settings.TimeoutSeconds}s", ex);
        }

        using (response)
        {
            // The body is read before the status check so that an error response's message can go
            // into the exception.
            var json = await response.Content.ReadAsStringAsync(ct);
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException(
                    $"OpenAI request failed ({(int)response.StatusCode}): {CloudAIResponse.ErrorMessage(json)}",
                    null, response.StatusCode);

            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            // Only the first choice is read. A null content becomes an empty string, while a
            // missing property makes GetProperty throw.
            var text = root.GetProperty("choices")[0].GetProperty("message").GetProperty("content").GetString() ?? string.Empty;

            // Usage is recorded only when the response includes it and a tracker was supplied.
            if (root.TryGetProperty("usage", out var usage))
            {
                _usageTracker?.TrackUsage("OpenAI", model, AIUsageTracker.CurrentFeature.Value,
                    CloudAIResponse.Int(usage, "prompt_tokens"), CloudAIResponse.Int(usage, "completion_tokens"));
            }

            return text;
        }
    }

    private HttpRequestMessage CreateRequest(HttpMethod method, string path)
    {
        var request = new HttpRequestMessage(method, BaseUrl + path);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", ApiKey);
        return request;
    }

    private static string FirstSet(string? preferred, string fallback)
        => string.IsNullOrWhiteSpace(preferred) ? fallback : preferred;
}
