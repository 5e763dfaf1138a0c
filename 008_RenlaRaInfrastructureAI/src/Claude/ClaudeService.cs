/*
 * Sends prompts to Anthropic's Messages API as a single user message and returns the joined text
 * blocks of the reply. ApiKey and Model are looked up on every use, preferring values from
 * IChatAISettingsProvider over the bound ClaudeSettings, so a key or model changed in settings
 * applies to the next call. CreateRequest adds the key and API version headers to each request.
 * GenerateAsync reports token usage to the optional tracker under the feature currently set in
 * AIUsageTracker.CurrentFeature.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Infrastructure.AI.Services;

namespace RenlaRa.Infrastructure.AI.Claude;

/// <summary>
/// Calls Anthropic's Messages API at {BaseUrl}/v1/messages.
/// </summary>
public class ClaudeService : IClaudeService
{
    private readonly HttpClient _httpClient;
    private readonly ClaudeSettings _settings;
    private readonly ILogger<ClaudeService> _logger;
    private readonly IChatAISettingsProvider? _settingsProvider;
    private readonly IAIUsageTracker? _usageTracker;

    public ClaudeService(
        HttpClient httpClient,
        IOptions<ClaudeSettings> settings,
        ILogger<ClaudeService> logger,
        IChatAISettingsProvider? settingsProvider = null,
        IAIUsageTracker? usageTracker = null)
    {
        _httpClient = httpClient;
        _settings = settings.Value;
        _logger = logger;
        _settingsProvider = settingsProvider;
        _usageTracker = usageTracker;
        // The timeout covers every request this client sends; SendAsync turns its expiry into a
        // TimeoutException.
        _httpClient.Timeout = TimeSpan.FromSeconds(_settings.TimeoutSeconds);
    }

    /// <summary>
    /// Example: a settings key of "   " counts as unset, so the key from ClaudeSettings is used
    /// instead.
    /// </summary>
    private string ApiKey => FirstSet(_settingsProvider?.ClaudeApiKey, _settings.ApiKey);

    private string Model => FirstSet(_settingsProvider?.ClaudeModel, _settings.Model);

    /// <summary>
    /// Trailing slashes are removed because every path appended to it starts with "/".
    /// </summary>
    private string BaseUrl => _settings.BaseUrl.TrimEnd('/');

    public bool IsConfigured => !string.IsNullOrWhiteSpace(ApiKey);

    public async Task<bool> TestConnectionAsync(CancellationToken ct = default)
    {
        if (!IsConfigured)
            return false;

        try
        {
            // Listing models checks the key and the headers without sending a prompt.
            using var request = CreateRequest(HttpMethod.Get, "/v1/models");
            using var response = await _httpClient.SendAsync(request, ct);
            if (!response.IsSuccessStatusCode)
                _logger.LogWarning("Claude connection test failed: {Status}", (int)response.StatusCode);
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            // Because TaskCanceledException is caught, a cancelled or timed-out test also returns
            // false instead of throwing.
            _logger.LogWarning(ex, "Claude connection test failed");
            return false;
        }
    }

    public async Task<string> GenerateAsync(string systemPrompt, string userPrompt, CancellationToken ct = default)
    {
        if (!IsConfigured)
            throw new InvalidOperationException("Claude API key is not configured.");

        // Read once, so the tracked model name is the one actually sent even if settings change
        // during the call.
        var model = Model;
        var body = new JsonObject
        {
            ["model"] = model,
            ["max_tokens"] = _settings.MaxTokens,
            ["system"] = systemPrompt,
            ["messages"] = new JsonArray(new JsonObject { ["role"] = "user", ["content"] = userPrompt })
        };

        using var request = CreateRequest(HttpMethod.Post, "/v1/messages");
        request.Content = JsonContent.Create(body);

        using var response = await SendAsync(request, ct);
        var json = await response.Content.ReadAsStringAsync(ct);
        // The error body is reduced by CloudAIResponse.ErrorMessage, and the status code is kept
        // on the exception.
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(
                $"Claude request failed ({(int)response.StatusCode}): {CloudAIResponse.ErrorMessage(json)}",
                null, response.StatusCode);

        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;
        // Only blocks typed "text" are joined, in order. A reply with none yields an empty string,
        // which ChatAIService reports as an empty answer.
        var text = string.Concat(root.GetProperty("content").EnumerateArray()
            .Where(block => block.TryGetProperty("type", out var type) && type.GetString() == "text")
            .Select(block => block.GetProperty("text").GetString()));

        // Usage is recorded only when the response includes it. The feature label comes from the
        // caller, for example Chat when the call goes through ChatAIService.
        if (root.TryGetProperty("usage", out var usage))
        {
            _usageTracker?.TrackUsage("Claude", model, AIUsageTracker.CurrentFeature.Value,
                CloudAIResponse.Int(usage, "input_tokens"), CloudAIResponse.Int(usage, "output_tokens"));
        }

        return text;
    }

    private HttpRequestMessage CreateRequest(HttpMethod method, string path)
    {
        var request = new HttpRequestMessage(method, BaseUrl + path);
        request.Headers.Add("x-api-key", ApiKey);
        request.Headers.Add("anthropic-version", _settings.ApiVersion);
        return request;
    }

    private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        try
        {
            return await _httpClient.SendAsync(request, ct);
        }
        catch (TaskCanceledException ex) when (!ct.IsCancellationRequested)
        {
            // A TaskCanceledException without the caller's cancellation comes from the HttpClient
            // timeout, so it is reported as a timeout. The caller's own cancellation passes
            // through unchanged.
            throw new TimeoutException($"Claude did not answer within {_settings.TimeoutSeconds}s", ex);
        }
    }

    private static string FirstSet(string? preferred, string fallback)
        => string.IsNullOrWhiteSpace(preferred) ? fallback : preferred;
}
