// Local stand-in server for the bank aggregators RenlaRa reaches (SimpleFIN Bridge, Plaid and the
// SnapTrade broker API), written from the requests 010_RenlaRaInfrastructureBanking/src/SimpleFin/
// SimpleFinAdapter.cs, src/SnapTrade/SnapTradeAdapter.cs and stubs/Going.Plaid send and the models
// they read. It is no aggregator: it answers from the institutions, accounts, transactions and
// holdings in bank-data.json, filtered by each request. Loopback addresses only.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

var url = args.FirstOrDefault(a => a.StartsWith("http", StringComparison.OrdinalIgnoreCase))
          ?? Environment.GetEnvironmentVariable("BANKSERVER_URL") ?? "http://127.0.0.1:5181";
var dataPath = args.FirstOrDefault(a => a.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
               ?? Environment.GetEnvironmentVariable("BANKSERVER_DATA")
               ?? Path.Combine(AppContext.BaseDirectory, "bank-data.json");
if (!new Uri(url).IsLoopback)
{
    Console.Error.WriteLine($"Refusing {url}: the bank stand-in listens on loopback addresses only.");
    return 1;
}

var fileOptions = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
var data = JsonSerializer.Deserialize<BankData>(File.ReadAllText(dataPath), fileOptions)
           ?? throw new InvalidDataException($"{dataPath} is empty");
// Every date here is counted back from today through DaysAgo, so each run shows recent activity
// instead of the fixed dated history a real bank feed would return.
var today = DateOnly.FromDateTime(DateTime.UtcNow);
var claimed = new HashSet<string>();

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls(url);
var app = builder.Build();

// ---------------- SimpleFIN: claim a setup token, then GET {access URL}/accounts ----------------

app.MapPost("/simplefin/claim/{token}", (string token, HttpRequest request) =>
{
    var bank = data.Institutions.FirstOrDefault(b => b.Simplefin?.ClaimToken == token);
    if (bank is null) return Results.NotFound();
    lock (claimed)
    {
        if (!claimed.Add(token)) return Results.StatusCode(StatusCodes.Status410Gone);
    }
    var login = bank.Simplefin!;
    return Results.Text($"{request.Scheme}://{login.Username}:{login.Password}@{request.Host}/simplefin", "text/plain");
});

app.MapGet("/simplefin/accounts", (HttpRequest request) =>
{
    var bank = SimpleFinLogin(request);
    if (bank is null) return Results.StatusCode(StatusCodes.Status403Forbidden);

    var q = request.Query;
    long? start = long.TryParse(q["start-date"], out var s) ? s : null;
    long? end = long.TryParse(q["end-date"], out var e) ? e : null;
    var wanted = q["account"].Where(a => !string.IsNullOrEmpty(a)).ToHashSet();
    var withPending = q["pending"] == "1";
    var balancesOnly = q["balances-only"] == "1";
    var org = new JsonObject
    {
        ["domain"] = bank.Domain,
        ["name"] = bank.Name,
        ["sfin-url"] = $"{request.Scheme}://{request.Host}/simplefin"
    };

    var accounts = new JsonArray();
    foreach (var account in bank.Accounts.Where(a => wanted.Count == 0 || wanted.Contains(a.Id)))
    {
        var transactions = new JsonArray();
        foreach (var t in bank.Transactions.Where(t => t.AccountId == account.Id && !balancesOnly && (withPending || !t.Pending)))
        {
            var at = UnixNoon(t.DaysAgo);
            if (at < start || at >= end) continue;
            var txn = new JsonObject
            {
                ["id"] = t.Id,
                ["posted"] = t.Pending ? 0 : at,
                ["amount"] = Money(t.Amount),
                ["description"] = t.Description,
                ["payee"] = t.Payee,
                ["memo"] = t.Memo,
                ["transacted_at"] = at
            };
            if (t.Pending) txn["pending"] = true;
            transactions.Add(txn);
        }

        // The balance-date is the moment of the request here, not the time the institution last
        // reported the balance.
        accounts.Add(new JsonObject
        {
            ["org"] = org.DeepClone(),
            ["id"] = account.Id,
            ["name"] = account.Name,
            ["currency"] = account.Currency,
            ["balance"] = Money(account.Balance),
            ["available-balance"] = Money(account.Available ?? account.Balance),
            ["balance-date"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["transactions"] = transactions
        });
    }

    // The errors list is always empty in this stub. SimpleFIN uses it to report problems such as
    // institutions it could not reach.
    return Json(new JsonObject { ["errors"] = new JsonArray(), ["accounts"] = accounts });
});

// ---------------- Plaid: POST, JSON body with client_id and secret ----------------

app.MapPost("/link/token/create", (HttpRequest request) => Plaid(request, body =>
{
    if (string.IsNullOrWhiteSpace((string?)body["client_name"]) || string.IsNullOrWhiteSpace((string?)body["user"]?["client_user_id"]))
        return PlaidError("INVALID_REQUEST", "MISSING_FIELDS", "client_name and user.client_user_id are required");
    if (body["country_codes"] is not JsonArray { Count: > 0 } || body["language"] is null)
        return PlaidError("INVALID_REQUEST", "MISSING_FIELDS", "country_codes and language are required");
    // Update mode names an existing item by access token and sends no products.
    if (body["access_token"] is not null)
    {
        if (ItemOf(body) is null) return InvalidAccessToken();
    }
    else if (body["products"] is not JsonArray { Count: > 0 })
    {
        return PlaidError("INVALID_REQUEST", "MISSING_FIELDS", "products is required when no access_token is given");
    }

    return Json(new JsonObject
    {
        ["link_token"] = $"link-local-{Guid.NewGuid():N}",
        ["expiration"] = DateTimeOffset.UtcNow.AddHours(4).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
        ["request_id"] = RequestId()
    });
}));

app.MapPost("/item/public_token/exchange", (HttpRequest request) => Plaid(request, body =>
{
    var token = (string?)body["public_token"];
    var bank = data.Institutions.FirstOrDefault(b => b.Plaid is not null && b.Plaid.PublicToken == token);
    // The same public token can be exchanged here as often as asked, and always for the fixed
    // access token in the data file. Plaid's public tokens expire 30 minutes after Link creates
    // them.
    if (bank is null) return PlaidError("INVALID_INPUT", "INVALID_PUBLIC_TOKEN", "provided public token is in an invalid format or does not exist");
    return Json(new JsonObject
    {
        ["access_token"] = bank.Plaid!.AccessToken,
        ["item_id"] = bank.Plaid.ItemId,
        ["request_id"] = RequestId()
    });
}));

app.MapPost("/accounts/get", (HttpRequest request) => Plaid(request, body =>
{
    var bank = ItemOf(body);
    if (bank is null) return InvalidAccessToken();
    var ids = AccountIds(body);
    return Json(new JsonObject
    {
        ["accounts"] = new JsonArray(bank.Accounts.Where(a => ids is null || ids.Contains(a.Id)).Select(PlaidAccount).ToArray<JsonNode?>()),
        ["item"] = PlaidItem(bank),
        ["request_id"] = RequestId()
    });
}));

app.MapPost("/transactions/get", (HttpRequest request) => Plaid(request, body =>
{
    var bank = ItemOf(body);
    if (bank is null) return InvalidAccessToken();
    if (DateRange(body) is not { } range) return PlaidError("INVALID_REQUEST", "INVALID_FIELD", "start_date and end_date are required, start_date not after end_date");
    var (from, to) = range;
    var ids = AccountIds(body);
    var (offset, count) = Page(body);

    var matching = bank.Transactions
        .Where(t => (ids is null || ids.Contains(t.AccountId)) && Date(t.DaysAgo) >= from && Date(t.DaysAgo) <= to)
        .OrderByDescending(t => Date(t.DaysAgo)).ThenBy(t => t.Id)
        .ToList();

    // Each transaction carries only the fields below, and personal_finance_category has only
    // primary. Plaid also sends detailed and confidence_level there, and many more transaction
    // fields.
    var page = matching.Skip(offset).Take(count).Select(t => (JsonNode?)new JsonObject
    {
        ["transaction_id"] = t.Id,
        ["account_id"] = t.AccountId,
        // Plaid counts money leaving the account as positive.
        ["amount"] = -t.Amount,
        ["iso_currency_code"] = bank.Accounts.FirstOrDefault(a => a.Id == t.AccountId)?.Currency,
        ["date"] = Date(t.DaysAgo).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
        ["name"] = t.Description,
        ["merchant_name"] = t.Merchant ?? t.Payee,
        ["pending"] = t.Pending,
        ["check_number"] = t.CheckNumber,
        ["personal_finance_category"] = t.Category is null ? null : new JsonObject { ["primary"] = t.Category }
    }).ToArray();

    return Json(new JsonObject
    {
        ["accounts"] = new JsonArray(bank.Accounts.Where(a => ids is null || ids.Contains(a.Id)).Select(PlaidAccount).ToArray<JsonNode?>()),
        ["transactions"] = new JsonArray(page),
        ["total_transactions"] = matching.Count,
        ["item"] = PlaidItem(bank),
        ["request_id"] = RequestId()
    });
}));

app.MapPost("/investments/holdings/get", (HttpRequest request) => Plaid(request, body =>
{
    var bank = ItemOf(body);
    if (bank is null) return InvalidAccessToken();
    var ids = AccountIds(body);
    var accounts = bank.Accounts.Where(a => a.Type == "investment" && (ids is null || ids.Contains(a.Id))).ToList();
    if (accounts.Count == 0) return PlaidError("ITEM_ERROR", "NO_INVESTMENT_ACCOUNTS", "no investment accounts on this item");
    var holdings = (bank.Holdings ?? []).Where(h => accounts.Any(a => a.Id == h.AccountId)).ToList();
    var currency = (string accountId) => accounts.First(a => a.Id == accountId).Currency;

    return Json(new JsonObject
    {
        ["accounts"] = new JsonArray(accounts.Select(PlaidAccount).ToArray<JsonNode?>()),
        ["holdings"] = new JsonArray(holdings.Select(h => (JsonNode?)new JsonObject
        {
            ["account_id"] = h.AccountId,
            ["security_id"] = h.SecurityId,
            ["quantity"] = h.Quantity,
            ["cost_basis"] = h.CostBasis,
            ["institution_price"] = h.InstitutionPrice,
            ["institution_value"] = Math.Round(h.Quantity * h.InstitutionPrice, 2),
            ["iso_currency_code"] = currency(h.AccountId)
        }).ToArray()),
        ["securities"] = Securities(bank, holdings.Select(h => h.SecurityId)),
        ["item"] = PlaidItem(bank),
        ["request_id"] = RequestId()
    });
}));

app.MapPost("/investments/transactions/get", (HttpRequest request) => Plaid(request, body =>
{
    var bank = ItemOf(body);
    if (bank is null) return InvalidAccessToken();
    if (DateRange(body) is not { } range) return PlaidError("INVALID_REQUEST", "INVALID_FIELD", "start_date and end_date are required, start_date not after end_date");
    var (from, to) = range;
    var ids = AccountIds(body);
    var accounts = bank.Accounts.Where(a => a.Type == "investment" && (ids is null || ids.Contains(a.Id))).ToList();
    var (offset, count) = Page(body);

    var matching = (bank.InvestmentTransactions ?? [])
        .Where(t => accounts.Any(a => a.Id == t.AccountId) && Date(t.DaysAgo) >= from && Date(t.DaysAgo) <= to)
        .OrderByDescending(t => Date(t.DaysAgo)).ThenBy(t => t.Id)
        .ToList();
    var page = matching.Skip(offset).Take(count).ToList();

    return Json(new JsonObject
    {
        ["accounts"] = new JsonArray(accounts.Select(PlaidAccount).ToArray<JsonNode?>()),
        ["investment_transactions"] = new JsonArray(page.Select(t => (JsonNode?)new JsonObject
        {
            ["investment_transaction_id"] = t.Id,
            ["account_id"] = t.AccountId,
            ["security_id"] = t.SecurityId,
            ["date"] = Date(t.DaysAgo).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            ["name"] = t.Name,
            ["type"] = t.Type,
            ["subtype"] = t.Subtype,
            ["quantity"] = t.Quantity,
            ["price"] = t.Price,
            ["amount"] = t.Amount,
            ["fees"] = t.Fees,
            ["iso_currency_code"] = accounts.First(a => a.Id == t.AccountId).Currency
        }).ToArray()),
        ["securities"] = Securities(bank, page.Select(t => t.SecurityId).OfType<string>()),
        ["total_investment_transactions"] = matching.Count,
        ["item"] = PlaidItem(bank),
        ["request_id"] = RequestId()
    });
}));

app.MapPost("/institutions/get_by_id", (HttpRequest request) => Plaid(request, body =>
{
    // This stub does not check country_codes, which Plaid requires on this call. It reports US and
    // a URL built from the data file's domain for every institution, where Plaid reports each
    // institution's own countries.
    var id = (string?)body["institution_id"];
    var bank = data.Institutions.FirstOrDefault(b => b.InstitutionId == id);
    if (bank is null) return PlaidError("INVALID_INPUT", "INVALID_INSTITUTION", $"invalid institution_id provided: {id}");
    return Json(new JsonObject
    {
        ["institution"] = new JsonObject
        {
            ["institution_id"] = bank.InstitutionId,
            ["name"] = bank.Name,
            ["country_codes"] = new JsonArray("US"),
            ["url"] = $"https://{bank.Domain}"
        },
        ["request_id"] = RequestId()
    });
}));

// ---------------- SnapTrade: signed requests under /api/v1 (Banking:SnapTrade:BaseUrl) ----------------

// Registered users (id -> secret and the brokerages linked through the connection portal) and
// open portal sessions (session -> user); both live only as long as the server runs.
var snapUsers = new Dictionary<string, SnapUser>();
var portalSessions = new Dictionary<string, string>();
var brokerages = data.Institutions.Where(b => b.Accounts.Any(a => a.Type == "investment")).ToList();

app.MapPost("/api/v1/snapTrade/registerUser", (HttpRequest request) => SnapTrade(request, false, (body, _) =>
{
    var userId = (string?)body?["userId"];
    if (string.IsNullOrWhiteSpace(userId)) return SnapError(400, "userId is required");
    lock (snapUsers)
    {
        if (snapUsers.ContainsKey(userId)) return SnapError(400, "User already exist");
        snapUsers[userId] = new SnapUser(Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(), []);
        return Json(new JsonObject { ["userId"] = userId, ["userSecret"] = snapUsers[userId].Secret });
    }
}));

app.MapPost("/api/v1/snapTrade/login", (HttpRequest request) => SnapTrade(request, true, (_, user) =>
{
    var session = Guid.NewGuid().ToString("N");
    lock (portalSessions) portalSessions[session] = request.Query["userId"].ToString();
    return Json(new JsonObject
    {
        ["redirectURI"] = $"{request.Scheme}://{request.Host}/snaptrade/portal/{session}",
        ["sessionId"] = session
    });
}));

// The connection portal the login link opens in the browser: visiting it links the user's
// brokerages (the institutions with investment accounts). Each link answers once.
app.MapGet("/snaptrade/portal/{session}", (string session) =>
{
    string? userId;
    lock (portalSessions)
    {
        // Opening the portal link links every institution that has an investment account, without
        // choosing a brokerage or signing in to it as the SnapTrade connection portal requires. A
        // second visit to the same link gets 404.
        if (!portalSessions.Remove(session, out userId)) return Results.NotFound();
    }
    lock (snapUsers)
    {
        if (!snapUsers.TryGetValue(userId, out var user)) return Results.NotFound();
        foreach (var bank in brokerages) user.Brokerages.Add(bank.InstitutionId);
    }
    var names = string.Join(", ", brokerages.Select(b => b.Name));
    return Results.Content($"<html><body><p>Connected: {names}.</p><p>You can close this window and return to RenlaRa.</p></body></html>", "text/html");
});

app.MapGet("/api/v1/accounts", (HttpRequest request) => SnapTrade(request, true, (_, user) =>
    Json(new JsonArray(SnapAccounts(user!).Select(x => (JsonNode?)new JsonObject
    {
        ["id"] = x.Account.Id,
        ["name"] = x.Account.Name,
        ["number"] = x.Account.Mask,
        ["institution_name"] = x.Bank.Name,
        ["balance"] = SnapBalance(x.Bank, x.Account),
        ["meta"] = new JsonObject { ["type"] = x.Account.Subtype }
    }).ToArray()))));

app.MapGet("/api/v1/accounts/{accountId}/positions", (string accountId, HttpRequest request) => SnapTrade(request, true, (_, user) =>
{
    var (bank, account) = SnapAccounts(user!).FirstOrDefault(x => x.Account.Id == accountId);
    if (bank is null) return SnapError(404, "Account not found");
    // Cash is the account's cash balance, not a position.
    var positions = (bank.Holdings ?? []).Where(h => h.AccountId == account.Id)
        .Select(h => (Holding: h, Security: bank.Securities!.First(s => s.SecurityId == h.SecurityId)))
        .Where(x => !x.Security.IsCashEquivalent)
        .Select(x => (JsonNode?)new JsonObject
        {
            ["symbol"] = new JsonObject
            {
                ["symbol"] = new JsonObject
                {
                    ["symbol"] = x.Security.Ticker,
                    ["description"] = x.Security.Name,
                    ["type"] = new JsonObject { ["code"] = SecurityTypeCode(x.Security.Type) }
                }
            },
            ["units"] = x.Holding.Quantity,
            ["price"] = x.Holding.InstitutionPrice,
            ["average_purchase_price"] = x.Holding.Quantity == 0 ? null : Math.Round(x.Holding.CostBasis / x.Holding.Quantity, 4)
        });
    return Json(new JsonArray(positions.ToArray()));
}));

app.MapGet("/api/v1/accounts/{accountId}/balances", (string accountId, HttpRequest request) => SnapTrade(request, true, (_, user) =>
    SnapAccounts(user!).FirstOrDefault(x => x.Account.Id == accountId) is var (bank, account) && bank is not null
        ? Json(SnapBalance(bank, account))
        : SnapError(404, "Account not found")));

app.MapPost("/api/v1/snapTrade/deleteUser", (HttpRequest request) => SnapTrade(request, true, (_, _) =>
{
    var userId = request.Query["userId"].ToString();
    lock (snapUsers) snapUsers.Remove(userId);
    return Json(new JsonObject { ["status"] = "deleted", ["detail"] = $"User {userId} deleted", ["userId"] = userId });
}));

foreach (var bank in data.Institutions)
{
    Console.WriteLine($"{bank.Name} ({bank.InstitutionId})");
    if (bank.Simplefin is { } login)
    {
        var claimUrl = $"{url.TrimEnd('/')}/simplefin/claim/{login.ClaimToken}";
        Console.WriteLine($"  SimpleFIN access URL:  {url.Replace("://", $"://{login.Username}:{login.Password}@").TrimEnd('/')}/simplefin");
        Console.WriteLine($"  SimpleFIN setup token: {Convert.ToBase64String(Encoding.UTF8.GetBytes(claimUrl))}");
    }
    if (bank.Plaid is { } item)
        Console.WriteLine($"  Plaid public token: {item.PublicToken}  access token: {item.AccessToken}");
}

if (data.Snaptrade is { } snapKeys)
    Console.WriteLine($"SnapTrade: BaseUrl {url.TrimEnd('/')}/api/v1  client id {snapKeys.ClientId}  consumer key {snapKeys.ConsumerKey}");

app.Run();
return 0;

// ---------------- helpers ----------------

DateOnly Date(int daysAgo) => today.AddDays(-daysAgo);

long UnixNoon(int daysAgo) => new DateTimeOffset(Date(daysAgo).ToDateTime(new TimeOnly(12, 0)), TimeSpan.Zero).ToUnixTimeSeconds();

string Money(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);

string RequestId() => Guid.NewGuid().ToString("N")[..12];

IResult Json(JsonNode node) => Results.Content(node.ToJsonString(), "application/json");

// Basic credentials of the access URL name the institution.
Institution? SimpleFinLogin(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
    string credentials;
    try { credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..].Trim())); }
    catch (FormatException) { return null; }
    return data.Institutions.FirstOrDefault(b => b.Simplefin is { } l && credentials == $"{l.Username}:{l.Password}");
}

IResult PlaidError(string type, string code, string message, int status = StatusCodes.Status400BadRequest) =>
    Results.Content(new JsonObject
    {
        ["error_type"] = type,
        ["error_code"] = code,
        ["error_message"] = message,
        ["display_message"] = null,
        ["request_id"] = RequestId()
    }.ToJsonString(), "application/json", statusCode: status);

IResult InvalidAccessToken() =>
    PlaidError("INVALID_INPUT", "INVALID_ACCESS_TOKEN", "provided access token is in an invalid format or does not exist");

async Task<IResult> Plaid(HttpRequest request, Func<JsonObject, IResult> handle)
{
    JsonObject body;
    try
    {
        body = (await JsonNode.ParseAsync(request.Body))?.AsObject() ?? throw new JsonException();
    }
    catch (Exception ex) when (ex is JsonException or InvalidOperationException)
    {
        return PlaidError("INVALID_REQUEST", "INVALID_BODY", "body could not be parsed as a JSON object");
    }
    if ((string?)body["client_id"] != data.Plaid.ClientId || (string?)body["secret"] != data.Plaid.Secret)
        return PlaidError("INVALID_INPUT", "INVALID_API_KEYS", "invalid client_id or secret provided");
    return handle(body);
}

Institution? ItemOf(JsonObject body)
{
    var token = (string?)body["access_token"];
    return data.Institutions.FirstOrDefault(b => b.Plaid is not null && b.Plaid.AccessToken == token);
}

HashSet<string>? AccountIds(JsonObject body) =>
    body["options"]?["account_ids"] is JsonArray ids ? ids.Select(i => (string?)i).OfType<string>().ToHashSet() : null;

(DateOnly, DateOnly)? DateRange(JsonObject body)
{
    if (!DateOnly.TryParseExact((string?)body["start_date"], "yyyy-MM-dd", out var from) ||
        !DateOnly.TryParseExact((string?)body["end_date"], "yyyy-MM-dd", out var to) || from > to)
        return null;
    return (from, to);
}

// Plaid pages with options.offset (default 0) and options.count (default 100, at most 500).
(int Offset, int Count) Page(JsonObject body)
{
    var options = body["options"];
    var offset = options?["offset"] is JsonValue o && o.TryGetValue<int>(out var ov) ? Math.Max(0, ov) : 0;
    var count = options?["count"] is JsonValue c && c.TryGetValue<int>(out var cv) ? Math.Clamp(cv, 1, 500) : 100;
    return (offset, count);
}

JsonNode? PlaidItem(Institution bank) =>
    new JsonObject { ["item_id"] = bank.Plaid!.ItemId, ["institution_id"] = bank.InstitutionId };

// The data file keeps bank signs (money owed is negative); Plaid reports a credit or loan
// balance as the positive amount owed.
JsonNode? PlaidAccount(Account a) => new JsonObject
{
    ["account_id"] = a.Id,
    ["name"] = a.Name,
    ["mask"] = a.Mask,
    ["type"] = a.Type,
    ["subtype"] = a.Subtype,
    ["balances"] = new JsonObject
    {
        ["current"] = a.Type is "credit" or "loan" ? -a.Balance : a.Balance,
        ["available"] = a.Available,
        ["iso_currency_code"] = a.Currency
    }
};

JsonArray Securities(Institution bank, IEnumerable<string> ids)
{
    var wanted = ids.ToHashSet();
    return new JsonArray((bank.Securities ?? []).Where(s => wanted.Contains(s.SecurityId)).Select(s => (JsonNode?)new JsonObject
    {
        // The close_price_as_of is always today here, whatever date the close price in the data
        // file belongs to.
        ["security_id"] = s.SecurityId,
        ["name"] = s.Name,
        ["ticker_symbol"] = s.Ticker,
        ["isin"] = s.Isin,
        ["cusip"] = s.Cusip,
        ["sedol"] = s.Sedol,
        ["type"] = s.Type,
        ["close_price"] = s.ClosePrice,
        ["close_price_as_of"] = today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
        ["iso_currency_code"] = s.Currency,
        ["is_cash_equivalent"] = s.IsCashEquivalent
    }).ToArray());
}

IResult SnapError(int status, string detail) =>
    Results.Content(new JsonObject { ["detail"] = detail, ["status_code"] = status }.ToJsonString(), "application/json", statusCode: status);

// Every SnapTrade call carries clientId and timestamp in the query and a Signature header: the
// Base64 HMAC-SHA256, keyed with the consumer key, of {"content":body,"path":path,"query":query}
// (keys sorted, body keys sorted, compact). Per-user calls also carry userId and userSecret.
async Task<IResult> SnapTrade(HttpRequest request, bool perUser, Func<JsonNode?, SnapUser?, IResult> handle)
{
    if (data.Snaptrade is not { } keys || request.Query["clientId"] != keys.ClientId)
        return SnapError(401, "Invalid clientId");
    JsonNode? body = null;
    if (request.ContentLength > 0 || request.ContentType is not null)
    {
        try { body = await JsonNode.ParseAsync(request.Body); }
        catch (JsonException) { return SnapError(400, "Body is not JSON"); }
    }
    var signed = new JsonObject
    {
        ["content"] = Sorted(body),
        ["path"] = request.Path.Value,
        ["query"] = request.QueryString.Value?.TrimStart('?') ?? ""
    }.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
    using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(keys.ConsumerKey));
    var expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(signed)));
    if (request.Headers["Signature"] != expected) return SnapError(401, "Unable to verify signature sent");

    SnapUser? user = null;
    if (perUser)
    {
        lock (snapUsers)
        {
            if (!snapUsers.TryGetValue(request.Query["userId"].ToString(), out user) || user.Secret != request.Query["userSecret"])
                return SnapError(401, "Invalid userId or userSecret");
        }
    }
    return handle(body, user);
}

JsonNode? Sorted(JsonNode? node) => node switch
{
    JsonObject o => new JsonObject(o.OrderBy(p => p.Key, StringComparer.Ordinal)
        .Select(p => KeyValuePair.Create(p.Key, Sorted(p.Value)))),
    _ => node?.DeepClone()
};

// The investment accounts of the brokerages the user linked in the portal.
List<(Institution Bank, Account Account)> SnapAccounts(SnapUser user)
{
    lock (snapUsers)
    {
        return brokerages.Where(b => user.Brokerages.Contains(b.InstitutionId))
            .SelectMany(b => b.Accounts.Where(a => a.Type == "investment").Select(a => (b, a))).ToList();
    }
}

// Total is the account's balance; cash is the value of its cash-equivalent holdings.
JsonObject SnapBalance(Institution bank, Account account)
{
    var cash = (bank.Holdings ?? []).Where(h => h.AccountId == account.Id &&
            (bank.Securities ?? []).Any(s => s.SecurityId == h.SecurityId && s.IsCashEquivalent))
        .Sum(h => h.Quantity * h.InstitutionPrice);
    return new JsonObject
    {
        ["total"] = new JsonObject { ["amount"] = account.Balance, ["currency"] = account.Currency },
        ["cash"] = new JsonObject { ["amount"] = Math.Round(cash, 2), ["currency"] = account.Currency }
    };
}

// Security type codes as the broker API names them.
string SecurityTypeCode(string type) => type switch
{
    "equity" => "EQUITY",
    "etf" => "ETF",
    "mutual fund" => "MF",
    "fixed income" => "BOND",
    "cryptocurrency" => "CRYPTO",
    "cash" => "CASH",
    _ => type.ToUpperInvariant()
};

// ---------------- bank-data.json ----------------

record BankData(PlaidKeys Plaid, SnapTradeKeys? Snaptrade, List<Institution> Institutions);
record PlaidKeys(string ClientId, string Secret);
record SnapTradeKeys(string ClientId, string ConsumerKey);
record SnapUser(string Secret, HashSet<string> Brokerages);
record SimpleFinKeys(string Username, string Password, string ClaimToken);
record PlaidKeysForItem(string PublicToken, string AccessToken, string ItemId);
record Institution(string InstitutionId, string Name, string Domain, SimpleFinKeys? Simplefin, PlaidKeysForItem? Plaid,
    List<Account> Accounts, List<Transaction> Transactions, List<Security>? Securities, List<Holding>? Holdings,
    List<InvestmentTransaction>? InvestmentTransactions);
record Account(string Id, string Name, string Type, string? Subtype, string? Mask, string Currency, decimal Balance, decimal? Available);
record Transaction(string Id, string AccountId, int DaysAgo, decimal Amount, string Description, string? Payee, string? Memo,
    string? Merchant, string? Category, bool Pending, string? CheckNumber);
record Security(string SecurityId, string Name, string? Ticker, string? Isin, string? Cusip, string? Sedol, string Type,
    decimal ClosePrice, string Currency, bool IsCashEquivalent);
record Holding(string AccountId, string SecurityId, decimal Quantity, decimal CostBasis, decimal InstitutionPrice);
record InvestmentTransaction(string Id, string AccountId, string? SecurityId, int DaysAgo, string Name, string Type, string Subtype,
    decimal Quantity, decimal Price, decimal Amount, decimal? Fees);
