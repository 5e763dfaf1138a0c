/*
 * Calls the SnapTrade REST API to register and delete users, get a connection portal link, and
 * read accounts, positions and balances. Each public method checks its arguments and has
 * CreateSignedRequest build a URL with a sorted, escaped query and an HMAC-SHA256 Signature
 * header. It then sends the request, lets EnsureSuccessAsync turn a failure status into an
 * HttpRequestException, and parses the body with ReadAndDeserializeAsync. The client id and
 * signing secret come from options unless ConfigureCredentials has set non-blank values on this
 * instance; those values then apply to every later request it signs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Domain.Entities;

namespace RenlaRa.Infrastructure.Banking.SnapTrade;

public class SnapTradeAdapter
{
    private readonly HttpClient _httpClient;
    private readonly SnapTradeOptions _options;
    private readonly ILogger<SnapTradeAdapter> _logger;
    /// <summary>
    /// Set only by ConfigureCredentials; null or whitespace makes the Effective properties fall
    /// back to the configured options.
    /// </summary>
    private string? _runtimeClientId;
    private string? _runtimeConsumerSecret;

    private string EffectiveClientId => string.IsNullOrWhiteSpace(_runtimeClientId) ? _options.ClientId : _runtimeClientId;
    private string EffectiveConsumerSecret => string.IsNullOrWhiteSpace(_runtimeConsumerSecret) ? _options.ConsumerSecret : _runtimeConsumerSecret;

    public SnapTradeAdapter(
        HttpClient httpClient,
        IOptions<SnapTradeOptions> options,
        ILogger<SnapTradeAdapter> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Replaces both overrides at once; passing null or blank for either restores that option
    /// value, e.g. ("X", null) signs with client id X and the configured consumer secret.
    /// </summary>
    public void ConfigureCredentials(string? clientId, string? consumerSecret)
    {
        _runtimeClientId = clientId;
        _runtimeConsumerSecret = consumerSecret;
    }

    public async Task<SnapTradeRegisterUserResponse> RegisterUserAsync(
        string internalUserId,
        CancellationToken ct = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(internalUserId, nameof(internalUserId));

        // The SnapTrade user id is the internal id with a fixed prefix, e.g. "42" becomes
        // "renlara-42"; the userId and userSecret that come back are what every later user call
        // needs.
        var snapTradeUserId = $"renlara-{internalUserId}";
        var endpoint = "/snapTrade/registerUser";

        _logger.LogInformation("Registering SnapTrade user: {UserId}", snapTradeUserId);

        var body = new Dictionary<string, object> { ["userId"] = snapTradeUserId };
        using var request = CreateSignedRequest(HttpMethod.Post, endpoint, body: body);
        var response = await _httpClient.SendAsync(request, ct);

        await EnsureSuccessAsync(response, operation: "register user", ct);

        var result = await ReadAndDeserializeAsync<SnapTradeRegisterUserResponse>(response, "register user", ct);
        _logger.LogInformation("SnapTrade user registered successfully");
        // A body of JSON null deserializes to null and is turned into an exception here rather
        // than returned.
        return result ?? throw new InvalidOperationException("SnapTrade returned empty response");
    }

    public async Task<string> GetConnectionPortalUrlAsync(
        string userId,
        string userSecret,
        CancellationToken ct = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(userId, nameof(userId));
        ArgumentException.ThrowIfNullOrWhiteSpace(userSecret, nameof(userSecret));

        var endpoint = "/snapTrade/login";

        _logger.LogInformation("Getting SnapTrade connection portal URL for user: {UserId}", userId);

        var queryParams = new Dictionary<string, string>
        {
            ["userId"] = userId,
            ["userSecret"] = userSecret
        };

        // The login call has no body, so the user credentials travel in the signed query and the
        // signature's content is null.
        using var request = CreateSignedRequest(HttpMethod.Post, endpoint, extraQueryParams: queryParams);
        var response = await _httpClient.SendAsync(request, ct);

        await EnsureSuccessAsync(response, operation: "get portal URL", ct);

        var result = await ReadAndDeserializeAsync<SnapTradeLoginResponse>(response, "get portal URL", ct);
        // A null result and a blank RedirectUri end in the same exception, so the returned string
        // is never empty.
        if (string.IsNullOrWhiteSpace(result?.RedirectUri))
            throw new InvalidOperationException("SnapTrade returned empty portal URL");

        _logger.LogInformation("SnapTrade portal URL generated successfully");
        return result.RedirectUri;
    }

    public async Task<IReadOnlyList<SnapTradeAccount>> GetAccountsAsync(
        string userId,
        string userSecret,
        CancellationToken ct = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(userId, nameof(userId));
        ArgumentException.ThrowIfNullOrWhiteSpace(userSecret, nameof(userSecret));

        var endpoint = "/accounts";

        _logger.LogDebug("Fetching SnapTrade accounts for user: {UserId}", userId);

        var queryParams = BuildUserQueryParams(userId, userSecret);
        using var request = CreateSignedRequest(HttpMethod.Get, endpoint, extraQueryParams: queryParams);
        var response = await _httpClient.SendAsync(request, ct);

        await EnsureSuccessAsync(response, operation: "get accounts", ct);

        var result = await ReadAndDeserializeAsync<List<SnapTradeAccount>>(response, "get accounts", ct);
        _logger.LogInformation("SnapTrade returned {Count} account(s)", result?.Count ?? 0);
        // A null parse result becomes an empty list, so callers can count without null checks.
        return result ?? new List<SnapTradeAccount>();
    }

    public async Task<IReadOnlyList<SnapTradePosition>> GetPositionsAsync(
        string userId,
        string userSecret,
        string accountId,
        CancellationToken ct = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(userId, nameof(userId));
        ArgumentException.ThrowIfNullOrWhiteSpace(userSecret, nameof(userSecret));
        ArgumentException.ThrowIfNullOrWhiteSpace(accountId, nameof(accountId));

        // The account id is part of both the request URL and the signed path.
        var endpoint = $"/accounts/{accountId}/positions";

        _logger.LogDebug("Fetching SnapTrade positions for account: {AccountId}", accountId);

        var queryParams = BuildUserQueryParams(userId, userSecret);
        using var request = CreateSignedRequest(HttpMethod.Get, endpoint, extraQueryParams: queryParams);
        var response = await _httpClient.SendAsync(request, ct);

        await EnsureSuccessAsync(response, operation: "get positions", ct);

        var result = await ReadAndDeserializeAsync<List<SnapTradePosition>>(response, "get positions", ct);
        _logger.LogInformation("SnapTrade returned {Count} position(s) for account {AccountId}", result?.Count ?? 0, accountId);
        return result ?? new List<SnapTradePosition>();
    }

    public async Task<SnapTradeBalance> GetAccountBalanceAsync(
        string userId,
        string userSecret,
        string accountId,
        CancellationToken ct = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(userId, nameof(userId));
        ArgumentException.ThrowIfNullOrWhiteSpace(userSecret, nameof(userSecret));
        ArgumentException.ThrowIfNullOrWhiteSpace(accountId, nameof(accountId));

        var endpoint = $"/accounts/{accountId}/balances";

        _logger.LogDebug("Fetching SnapTrade balance for account: {AccountId}", accountId);

        var queryParams = BuildUserQueryParams(userId, userSecret);
        using var request = CreateSignedRequest(HttpMethod.Get, endpoint, extraQueryParams: queryParams);
        var response = await _httpClient.SendAsync(request, ct);

        await EnsureSuccessAsync(response, operation: "get balance", ct);

        return await ReadAndDeserializeAsync<SnapTradeBalance>(response, "get balance", ct);
    }

    public async Task<bool> TestConnectionAsync(
        string userId,
        string userSecret,
        CancellationToken ct = default)
    {
        try
        {
            var accounts = await GetAccountsAsync(userId, userSecret, ct);
            // Success requires at least one account, so a valid user with no linked accounts
            // yields false. Any exception, including invalid arguments and cancellation, is logged
            // and swallowed and also yields false.
            return accounts.Count > 0;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "SnapTrade connection test failed");
            return false;
        }
    }

    public async Task DeleteUserAsync(
        string userId,
        string userSecret,
        CancellationToken ct = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(userId, nameof(userId));
        ArgumentException.ThrowIfNullOrWhiteSpace(userSecret, nameof(userSecret));

        var endpoint = "/snapTrade/deleteUser";

        _logger.LogInformation("Deleting SnapTrade user: {UserId}", userId);

        // The user id is sent in the body and again in the query next to the user secret, and both
        // are covered by the signature.
        var body = new Dictionary<string, object> { ["userId"] = userId };
        var queryParams = BuildUserQueryParams(userId, userSecret);

        using var request = CreateSignedRequest(HttpMethod.Post, endpoint, body, queryParams);
        var response = await _httpClient.SendAsync(request, ct);

        await EnsureSuccessAsync(response, operation: "delete user", ct);
        _logger.LogInformation("SnapTrade user deleted successfully");
    }

    private static Dictionary<string, string> BuildUserQueryParams(string userId, string userSecret)
    {
        return new Dictionary<string, string>
        {
            ["userId"] = userId,
            ["userSecret"] = userSecret
        };
    }

    /// <summary>
    /// Builds and signs the request in one step, with the timestamp taken as Unix seconds when it
    /// is built. The URL is BaseUrl with trailing slashes trimmed plus endpoint, while the signed
    /// path always adds /api/v1, so the two agree only when BaseUrl ends in /api/v1. For example, a
    /// BaseUrl ending in "/api/v1/" with endpoint "/accounts" gives "/api/v1/accounts" for both.
    /// </summary>
    private HttpRequestMessage CreateSignedRequest(
        HttpMethod method,
        string endpoint,
        Dictionary<string, object>? body = null,
        Dictionary<string, string>? extraQueryParams = null)
    {
        var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        var baseUrl = _options.BaseUrl.TrimEnd('/');
        var requestPath = $"/api/v1{endpoint}";

        // Sorted keys give a deterministic order, e.g.
        // clientId=A&timestamp=T&userId=U&userSecret=S. Extra parameters with the same key
        // overwrite clientId or timestamp.
        var queryParams = new SortedDictionary<string, string>
        {
            ["clientId"] = EffectiveClientId,
            ["timestamp"] = timestamp
        };

        if (extraQueryParams is not null)
        {
            foreach (var param in extraQueryParams)
                queryParams[param.Key] = param.Value;
        }

        // Keys and values are escaped with Uri.EscapeDataString, and this exact string is both
        // appended to the URL and passed to ComputeSignature.
        var queryString = string.Join("&", queryParams
            .Select(kvp => $"{Uri.EscapeDataString(kvp.Key)}={Uri.EscapeDataString(kvp.Value)}"));

        var fullUrl = $"{baseUrl}{endpoint}?{queryString}";
        var request = new HttpRequestMessage(method, fullUrl);

        string? bodyJson = null;
        if (body is not null)
        {
            // The body is sent in insertion order but signed as a key-sorted copy; both callers
            // pass a one-key body, so the two orders coincide.
            bodyJson = JsonSerializer.Serialize(body, SigJsonOptions);
            request.Content = new StringContent(bodyJson, Encoding.UTF8, "application/json");
        }

        var signature = ComputeSignature(requestPath, queryString, body);
        request.Headers.Add("Signature", signature);

        return request;
    }

    private string ComputeSignature(string path, string queryString, Dictionary<string, object>? body)
    {
        var contentForSig = body is not null ? ToSortedObject(body) : null;
        // The signed text is compact JSON with keys content, path and query in that order; for a
        // GET of /accounts it reads
        // {"content":null,"path":"/api/v1/accounts","query":"clientId=...&timestamp=...&userId=...&userSecret=..."}.
        var sigObject = new SortedDictionary<string, object?>
        {
            ["content"] = contentForSig,
            ["path"] = path,
            ["query"] = queryString
        };

        var sigContent = JsonSerializer.Serialize(sigObject, SigJsonOptions);

        _logger.LogTrace("SnapTrade signature computed for path: {Path}", path);

        // The key is the UTF-8 bytes of the effective consumer secret, and the 32-byte digest
        // becomes a 44-character Base64 string.
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(EffectiveConsumerSecret));
        var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(sigContent));
        return Convert.ToBase64String(hash);
    }

    /// <summary>
    /// Recursively replaces every IDictionary&lt;string, object&gt; with a key-sorted copy so
    /// nested objects sign in a fixed order; values of any other type, lists included, pass through
    /// unchanged.
    /// </summary>
    private static object? ToSortedObject(object value)
    {
        if (value is IDictionary<string, object> dict)
        {
            var sorted = new SortedDictionary<string, object?>();
            foreach (var kvp in dict)
            {
                sorted[kvp.Key] = kvp.Value is not null ? ToSortedObject(kvp.Value) : null;
            }
            return sorted;
        }
        return value;
    }

    /// <summary>
    /// Uses default serializer options, which match property names case-sensitively, so the result
    /// types rely on their JsonPropertyName attributes. A JsonException is rethrown as
    /// InvalidOperationException with the raw body in the message.
    /// </summary>
    private async Task<T?> ReadAndDeserializeAsync<T>(HttpResponseMessage response, string operation, CancellationToken ct)
    {
        var json = await response.Content.ReadAsStringAsync(ct);

        _logger.LogDebug("SnapTrade {Operation} response received ({Length} chars)", operation, json.Length);

        try
        {
            return JsonSerializer.Deserialize<T>(json);
        }
        catch (JsonException ex)
        {
            throw new InvalidOperationException(
                $"SnapTrade {operation} response deserialization failed. Raw JSON: {json}", ex);
        }
    }

    /// <summary>
    /// Runs after the retry and circuit-breaker handlers set up for this client, so a 429 or 5xx
    /// seen here is what remained after retrying. The status-code message is kept unless the body
    /// parses as a SnapTradeErrorResponse with a non-blank ErrorMessage. Any failure while reading
    /// or parsing is ignored, and an HttpRequestException carrying the status code is always
    /// thrown.
    /// </summary>
    private async Task EnsureSuccessAsync(HttpResponseMessage response, string operation, CancellationToken ct)
    {
        if (response.IsSuccessStatusCode) return;

        var errorMessage = $"SnapTrade {operation} failed: {response.StatusCode}";

        try
        {
            var body = await response.Content.ReadAsStringAsync(ct);
            _logger.LogWarning("SnapTrade error response: {StatusCode} - {Body}", response.StatusCode, body);

            var errorResponse = JsonSerializer.Deserialize<SnapTradeErrorResponse>(body);
            if (errorResponse is not null && !string.IsNullOrWhiteSpace(errorResponse.ErrorMessage))
            {
                errorMessage = $"SnapTrade {operation} failed: {errorResponse.ErrorMessage}";
            }
        }
        catch
        {
        }

        throw new HttpRequestException(errorMessage, null, response.StatusCode);
    }

    /// <summary>
    /// Shared by body serialization and signing, so both write the same compact, relaxed-escaped
    /// JSON.
    /// </summary>
    private static readonly JsonSerializerOptions SigJsonOptions = new()
    {
        WriteIndented = false,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };
}

/// <summary>
/// Both values default to empty strings when absent from the JSON, so a null check alone won't
/// reveal a missing field.
/// </summary>
public record SnapTradeRegisterUserResponse
{
    [JsonPropertyName("userId")]
    public string UserId { get; init; } = string.Empty;

    [JsonPropertyName("userSecret")]
    public string UserSecret { get; init; } = string.Empty;
}
