// Stand-in for the Going.Plaid package, written from its callers in
// 010_RenlaRaInfrastructureBanking (PlaidAdapter, PlaidOptions); not the real library.
// Sends Plaid's public REST calls (POST, JSON snake_case, client_id/secret in the body) to the
// base URL the caller passes (PlaidOptions.BaseUrl), else to the address in the PLAID_BASE_URL
// environment variable when that is set (e.g. http://127.0.0.1:5181 for stubs/BankServer), else
// to the host of the chosen environment.
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Going.Plaid.Accounts;
using Going.Plaid.Entity;
using Going.Plaid.Institutions;
using Going.Plaid.Investments;
using Going.Plaid.Item;
using Going.Plaid.Link;
using Going.Plaid.Transactions;

namespace Going.Plaid;

/// <summary>Plaid environment; each maps to its API host.</summary>
public enum Environment
{
    Sandbox,
    Development,
    Production
}

/// <summary>Fields every request carries. The client fills ClientId and Secret.</summary>
public abstract class RequestBase
{
    public string? ClientId { get; set; }
    public string? Secret { get; set; }
    public string? AccessToken { get; set; }
}

/// <summary>Fields every response carries. Error is set when Plaid answered with an error body.</summary>
public abstract class ResponseBase
{
    public string? RequestId { get; init; }

    [JsonIgnore]
    public PlaidError? Error { get; set; }
}

public class PlaidClient
{
    /// <summary>Overrides the environment's host for every call when set.</summary>
    public const string BaseUrlVariable = "PLAID_BASE_URL";

    internal static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.SnakeCaseLower) }
    };

    private readonly HttpClient _http;
    private readonly string _clientId;
    private readonly string _secret;

    public PlaidClient(Environment environment, string clientId, string secret)
        : this(environment, clientId, secret, null)
    {
    }

    /// <summary>baseUrl, when set, is used before PLAID_BASE_URL and the environment's host.</summary>
    public PlaidClient(Environment environment, string clientId, string secret, string? baseUrl)
    {
        if (string.IsNullOrWhiteSpace(baseUrl))
            baseUrl = System.Environment.GetEnvironmentVariable(BaseUrlVariable);
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            baseUrl = environment switch
            {
                Environment.Production => "https://production.plaid.com",
                Environment.Development => "https://development.plaid.com",
                _ => "https://sandbox.plaid.com"
            };
        }

        _http = new HttpClient { BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/") };
        _clientId = clientId;
        _secret = secret;
    }

    public Task<LinkTokenCreateResponse> LinkTokenCreateAsync(LinkTokenCreateRequest request) =>
        PostAsync<LinkTokenCreateResponse>("link/token/create", request);

    public Task<ItemPublicTokenExchangeResponse> ItemPublicTokenExchangeAsync(ItemPublicTokenExchangeRequest request) =>
        PostAsync<ItemPublicTokenExchangeResponse>("item/public_token/exchange", request);

    public Task<AccountsGetResponse> AccountsGetAsync(AccountsGetRequest request) =>
        PostAsync<AccountsGetResponse>("accounts/get", request);

    public Task<TransactionsGetResponse> TransactionsGetAsync(TransactionsGetRequest request) =>
        PostAsync<TransactionsGetResponse>("transactions/get", request);

    public Task<InvestmentsHoldingsGetResponse> InvestmentsHoldingsGetAsync(InvestmentsHoldingsGetRequest request) =>
        PostAsync<InvestmentsHoldingsGetResponse>("investments/holdings/get", request);

    public Task<InvestmentsTransactionsGetResponse> InvestmentsTransactionsGetAsync(InvestmentsTransactionsGetRequest request) =>
        PostAsync<InvestmentsTransactionsGetResponse>("investments/transactions/get", request);

    public Task<InstitutionsGetByIdResponse> InstitutionsGetByIdAsync(InstitutionsGetByIdRequest request) =>
        PostAsync<InstitutionsGetByIdResponse>("institutions/get_by_id", request);

    private async Task<TResponse> PostAsync<TResponse>(string path, RequestBase request)
        where TResponse : ResponseBase, new()
    {
        request.ClientId = _clientId;
        request.Secret = _secret;

        using var response = await _http.PostAsync(path, JsonContent.Create(request, request.GetType(), options: Json));
        var body = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            // Plaid answers errors with a JSON error object; anything else is a transport failure.
            PlaidError? error = null;
            try { error = JsonSerializer.Deserialize<PlaidError>(body, Json); }
            catch (JsonException) { }

            if (error?.ErrorCode is null)
                throw new HttpRequestException($"Plaid {path} failed: {(int)response.StatusCode} {response.ReasonPhrase}", null, response.StatusCode);

            return new TResponse { Error = error };
        }

        return JsonSerializer.Deserialize<TResponse>(body, Json)
               ?? throw new JsonException($"Plaid {path} returned an empty body");
    }
}
