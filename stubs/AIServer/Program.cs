// Local stand-in server for the cloud AI providers RenlaRa reaches (Anthropic Messages, OpenAI
// Chat Completions, Google Gemini generateContent). It is NOT a language model: it reads the
// prompt the caller sends and builds the answer from it. For a categorization prompt
// (RenlaRa.Application.AI.Prompting.PromptFactory) it picks, from the categories the prompt
// offers, the one sharing the most words with each transaction's text and answers in the JSON
// the prompt asks for; for a statement parsing prompt it reads the dated rows and the balances
// out of the statement text; data questions are answered in DataQuestions.cs; any other prompt
// gets a plain text reply derived from the request. The payee research's web search call is
// answered from businesses.json (WebSearch.cs).
// Loopback addresses only.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

var url = args.FirstOrDefault(a => a.StartsWith("http", StringComparison.OrdinalIgnoreCase))
          ?? Environment.GetEnvironmentVariable("AISERVER_URL") ?? "http://127.0.0.1:5182";
if (!new Uri(url).IsLoopback)
{
    Console.Error.WriteLine($"Refusing {url}: the AI stand-in listens on loopback addresses only.");
    return 1;
}
// When set, callers must present exactly this key; otherwise any non-empty key is accepted.
var requiredKey = Environment.GetEnvironmentVariable("AISERVER_API_KEY");
const string ModelName = "renlara-local-standin";

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls(url);
var app = builder.Build();

// ---------------- Anthropic: POST /v1/messages ----------------

app.MapPost("/v1/messages", async (HttpRequest request) =>
{
    if (!KeyOk(request.Headers["x-api-key"]))
        return AnthropicError(401, "authentication_error", "invalid x-api-key");
    if (string.IsNullOrEmpty(request.Headers["anthropic-version"]))
        return AnthropicError(400, "invalid_request_error", "anthropic-version header is required");
    if (await ReadBody(request) is not { } body || body["messages"] is not JsonArray messages || body["max_tokens"] is null)
        return AnthropicError(400, "invalid_request_error", "model, max_tokens and messages are required");

    var system = Text(body["system"]);
    var userTexts = messages.Where(m => (string?)m?["role"] == "user").Select(m => Text(m!["content"])).ToList();
    var answer = Answer(system, userTexts);
    return Json(new JsonObject
    {
        ["id"] = $"msg_{Guid.NewGuid():N}",
        ["type"] = "message",
        ["role"] = "assistant",
        ["model"] = (string?)body["model"] ?? ModelName,
        ["content"] = new JsonArray(new JsonObject { ["type"] = "text", ["text"] = answer }),
        ["stop_reason"] = "end_turn",
        ["stop_sequence"] = null,
        ["usage"] = new JsonObject { ["input_tokens"] = Words(system) + userTexts.Sum(Words), ["output_tokens"] = Words(answer) }
    });
});

// ---------------- OpenAI: POST /v1/chat/completions ----------------

app.MapPost("/v1/chat/completions", async (HttpRequest request) =>
{
    if (!KeyOk(Bearer(request)))
        return OpenAIError(401, "invalid_api_key", "Incorrect API key provided.");
    if (await ReadBody(request) is not { } body || body["messages"] is not JsonArray messages)
        return OpenAIError(400, "invalid_request_error", "model and messages are required");

    var system = string.Join("\n", messages.Where(m => (string?)m?["role"] is "system" or "developer").Select(m => Text(m!["content"])));
    var userTexts = messages.Where(m => (string?)m?["role"] == "user").Select(m => Text(m!["content"])).ToList();
    var answer = Answer(system, userTexts);
    var promptTokens = Words(system) + userTexts.Sum(Words);
    return Json(new JsonObject
    {
        ["id"] = $"chatcmpl-{Guid.NewGuid():N}",
        ["object"] = "chat.completion",
        ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
        ["model"] = (string?)body["model"] ?? ModelName,
        ["choices"] = new JsonArray(new JsonObject
        {
            ["index"] = 0,
            ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = answer },
            ["finish_reason"] = "stop"
        }),
        ["usage"] = new JsonObject
        {
            ["prompt_tokens"] = promptTokens,
            ["completion_tokens"] = Words(answer),
            ["total_tokens"] = promptTokens + Words(answer)
        }
    });
});

// Model lists, for connection tests: Anthropic's shape when x-api-key is sent, else OpenAI's.
app.MapGet("/v1/models", (HttpRequest request) =>
{
    if (!string.IsNullOrEmpty(request.Headers["x-api-key"]))
    {
        if (!KeyOk(request.Headers["x-api-key"])) return AnthropicError(401, "authentication_error", "invalid x-api-key");
        return Json(new JsonObject
        {
            ["data"] = new JsonArray(new JsonObject { ["type"] = "model", ["id"] = ModelName, ["display_name"] = ModelName, ["created_at"] = "2025-01-01T00:00:00Z" }),
            ["has_more"] = false,
            ["first_id"] = ModelName,
            ["last_id"] = ModelName
        });
    }
    if (!KeyOk(Bearer(request))) return OpenAIError(401, "invalid_api_key", "Incorrect API key provided.");
    return Json(new JsonObject
    {
        ["object"] = "list",
        ["data"] = new JsonArray(new JsonObject { ["id"] = ModelName, ["object"] = "model", ["created"] = 1735689600, ["owned_by"] = "local" })
    });
});

// ---------------- Gemini: POST /{version}/models/{model}:generateContent ----------------

app.MapPost("/{version}/models/{modelAction}", async (string modelAction, HttpRequest request) =>
{
    var parts = modelAction.Split(':', 2);
    if (parts.Length != 2 || parts[1] != "generateContent")
        return GeminiError(404, "NOT_FOUND", $"method {modelAction} is not served by this stand-in");
    if (!KeyOk(GeminiKey(request)))
        return GeminiError(403, "PERMISSION_DENIED", "API key not valid. Please pass a valid API key.");
    if (await ReadBody(request) is not { } body || body["contents"] is not JsonArray contents)
        return GeminiError(400, "INVALID_ARGUMENT", "contents is required");

    var system = Text((body["systemInstruction"] ?? body["system_instruction"])?["parts"]);
    var userContents = contents.Where(c => (string?)c?["role"] is null or "user").ToList();
    var userTexts = userContents.Select(c => Text(c!["parts"])).ToList();
    var attachments = userContents.Sum(c => (c!["parts"] as JsonArray)?.Count(p => p?["inlineData"] is not null || p?["inline_data"] is not null) ?? 0);
    var answer = Answer(system, userTexts, attachments);
    return Json(new JsonObject
    {
        ["candidates"] = new JsonArray(new JsonObject
        {
            ["content"] = new JsonObject { ["parts"] = new JsonArray(new JsonObject { ["text"] = answer }), ["role"] = "model" },
            ["finishReason"] = "STOP",
            ["index"] = 0
        }),
        ["usageMetadata"] = new JsonObject
        {
            ["promptTokenCount"] = Words(system) + userTexts.Sum(Words),
            ["candidatesTokenCount"] = Words(answer),
            ["totalTokenCount"] = Words(system) + userTexts.Sum(Words) + Words(answer)
        },
        ["modelVersion"] = parts[0]
    });
});

app.MapGet("/{version}/models", (HttpRequest request) =>
    !KeyOk(GeminiKey(request))
        ? GeminiError(403, "PERMISSION_DENIED", "API key not valid. Please pass a valid API key.")
        : Json(new JsonObject { ["models"] = new JsonArray(GeminiModel(ModelName)) }));

app.MapGet("/{version}/models/{model}", (string model, HttpRequest request) =>
    !KeyOk(GeminiKey(request))
        ? GeminiError(403, "PERMISSION_DENIED", "API key not valid. Please pass a valid API key.")
        : Json(GeminiModel(model)));

// ---------------- Web search: GET /?q=...&format=json (WebSearch.cs) ----------------

app.MapGet("/", (string? q) => Json(InstantAnswer(q ?? "")));

app.Run();
return 0;

// ---------------- answering ----------------

// Builds the reply from the prompt: categorization prompts get JSON in the shape they ask for,
// anything else a plain text reply.
static string Answer(string system, IReadOnlyList<string> userTexts, int attachments = 0)
{
    system = system.Replace("\r\n", "\n");
    var user = string.Join("\n", userTexts).Replace("\r\n", "\n");
    var prompt = system + "\n" + user;
    // Data questions: the SQL prompt and the follow-up with the result rows (DataQuestions.cs).
    if (AnswerDataQuestion(prompt) is { } dataAnswer)
        return dataAnswer;
    if (AnswerStatementExtractor(system, user) is { } extractorReply) return extractorReply;
    var categories = OfferedCategories(prompt);
    if (categories.Count > 0)
    {
        var key = prompt.Contains("\"categoryName\"") || !prompt.Contains("\"category\"") ? "categoryName" : "category";
        var hints = PayeeHints(system);

        var rows = Regex.Matches(user, @"^\[(\d+)\] Payee: (.*?)(?: \| Amount:.*)?$((?:\n {2,}.*)*)", RegexOptions.Multiline);
        if (rows.Count > 0)
        {
            var array = new JsonArray();
            foreach (Match row in rows)
            {
                var item = Categorize(row.Groups[2].Value + " " + row.Groups[3].Value, categories, hints, key);
                item.Insert(0, "index", int.Parse(row.Groups[1].Value));
                array.Add(item);
            }
            return array.ToJsonString(Relaxed);
        }

        var fields = Regex.Matches(user, @"^(?:Payee|Original|Memo|Business|Business Type|Type|Industry|Description): (.*)$", RegexOptions.Multiline);
        if (fields.Count > 0)
            return Categorize(string.Join(" ", fields.Select(f => f.Groups[1].Value)), categories, hints, key).ToJsonString(Relaxed);
    }

    // Statement parsing prompts (the statement's text between ---BEGIN STATEMENT--- and
    // ---END STATEMENT---): the rows and balances read from the text, in the JSON asked for.
    var statement = Regex.Match(user, @"---BEGIN STATEMENT---(.*)---END STATEMENT---", RegexOptions.Singleline);
    if (statement.Success && prompt.Contains("\"transactions\""))
        return ReadStatement(statement.Groups[1].Value).ToJsonString(Relaxed);

    var firstLine = userTexts.LastOrDefault()?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0) ?? "";
    if (firstLine.Length > 200) firstLine = firstLine[..200] + "…";
    var attached = attachments > 0 ? $" {attachments} attached file(s) were not read." : "";
    return $"Local stand-in, not a language model: it reads no meaning into this request. Your request begins: \"{firstLine}\".{attached}";
}

// Reads a statement's text (as a PDF text extractor gives it, lines possibly run together):
// each date followed by a description and an amount is a row; amounts keep the sign as printed
// ("(12.00)", "12.00-" and "12.00 CR" are negative); a second number right after the amount is
// the running balance and is skipped. Beginning/ending balances and the statement period come
// from their labels.
static JsonObject ReadStatement(string text)
{
    const string Date = @"\d{1,2}/\d{1,2}/\d{4}|\d{4}-\d{2}-\d{2}";
    const string Amount = @"\(?-?\$?\d[\d,]*\.\d{2}\)?-?(?:\s?CR\b)?";
    var rows = new JsonArray();
    foreach (Match row in Regex.Matches(text, $@"(?<date>{Date})\s*(?<desc>[^\d$(\-\s][^$]*?)\s*(?<amount>{Amount})"))
    {
        var description = Regex.Replace(row.Groups["desc"].Value, @"\s+", " ").Trim();
        if (description.Contains("balance", StringComparison.OrdinalIgnoreCase) || description.Contains("period", StringComparison.OrdinalIgnoreCase))
            continue;
        rows.Add(new JsonObject
        {
            ["date"] = IsoDate(row.Groups["date"].Value),
            ["description"] = description,
            ["amount"] = SignedAmount(row.Groups["amount"].Value)
        });
    }

    var period = Regex.Match(text, $@"(?:Statement Period|Period)\s*:?\s*(?<from>{Date})\s*(?:-|to|through)\s*(?<to>{Date})", RegexOptions.IgnoreCase);
    var opening = Regex.Match(text, $@"(?:Beginning|Opening|Previous) Balance\s*:?\s*(?<v>{Amount})", RegexOptions.IgnoreCase);
    var closing = Regex.Match(text, $@"(?:Ending|Closing|New) Balance\s*:?\s*(?<v>{Amount})", RegexOptions.IgnoreCase);
    return new JsonObject
    {
        ["statementStartDate"] = period.Success ? IsoDate(period.Groups["from"].Value) : null,
        ["statementEndDate"] = period.Success ? IsoDate(period.Groups["to"].Value) : null,
        ["beginningBalance"] = opening.Success ? SignedAmount(opening.Groups["v"].Value) : null,
        ["endingBalance"] = closing.Success ? SignedAmount(closing.Groups["v"].Value) : null,
        ["bankName"] = null,
        ["accountNumber"] = Regex.Match(text, @"Account(?: Number)?\s*:?\s*[*xX]*(\d{4})\b") is { Success: true } acct ? acct.Groups[1].Value : null,
        ["accountType"] = null,
        ["transactions"] = rows,
        ["confidence"] = rows.Count > 0 ? 0.8 : 0.1
    };
}

static string IsoDate(string date) =>
    DateTime.ParseExact(date, ["M/d/yyyy", "yyyy-MM-dd"], System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");

static decimal SignedAmount(string printed)
{
    var negative = printed.Contains('(') || printed.TrimEnd().EndsWith('-') || printed.Contains("CR") || printed.TrimStart('(', '$').StartsWith('-');
    var value = decimal.Parse(Regex.Replace(printed, @"[^\d.]", ""), System.Globalization.CultureInfo.InvariantCulture);
    return negative ? -value : value;
}

// The categories a prompt offers: the quoted list on the line after one that introduces the
// categories (cloud prompts), or the "- " lines of an "### ALLOWED CATEGORIES" section.
static List<string> OfferedCategories(string prompt)
{
    var lines = prompt.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
    for (var i = 0; i + 1 < lines.Length; i++)
    {
        if (lines[i].Contains("categories", StringComparison.OrdinalIgnoreCase) && lines[i + 1].TrimStart().StartsWith('['))
            return Regex.Matches(lines[i + 1], "\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToList();
    }

    var start = Array.FindIndex(lines, l => l.StartsWith("### ALLOWED CATEGORIES", StringComparison.OrdinalIgnoreCase));
    if (start < 0) return [];
    return lines.Skip(start + 1).TakeWhile(l => !l.StartsWith("###"))
        .Where(l => l.StartsWith("- ")).Select(l => l[2..].Trim()).ToList();
}

// "- Starbucks, Dunkin, coffee, cafe → Coffee & Cafes" lines: when a named payee appears in
// the transaction text, the words on the right count as the transaction's words too.
static List<(string[] Names, string Target)> PayeeHints(string system) =>
    Regex.Matches(system, @"^- (.+?) → (.+)$", RegexOptions.Multiline)
        .Select(m => (m.Groups[1].Value.Split(',').Select(n => n.Trim().ToLowerInvariant()).Where(n => n.Length > 1).ToArray(), m.Groups[2].Value))
        .ToList();

static JsonObject Categorize(string transactionText, List<string> categories, List<(string[] Names, string Target)> hints, string key)
{
    var lowered = transactionText.ToLowerInvariant();
    var words = Tokens(transactionText);
    foreach (var (names, target) in hints)
    {
        if (names.Any(n => Regex.IsMatch(lowered, $@"\b{Regex.Escape(n)}\b")))
            words.UnionWith(Tokens(target));
    }

    string? best = null;
    var bestScore = 0;
    var bestMatched = new List<string>();
    foreach (var category in categories)
    {
        // Words of the leaf count double, so "Food:Groceries" beats "Food:Fast Food" for a grocer.
        var segments = category.Split(':');
        var matched = new List<string>();
        var score = 0;
        for (var s = 0; s < segments.Length; s++)
        {
            foreach (var token in Tokens(segments[s]).Where(t => words.Any(w => SameWord(w, t))))
            {
                matched.Add(token);
                score += s == segments.Length - 1 ? 2 : 1;
            }
        }
        if (score > bestScore)
        {
            (best, bestScore, bestMatched) = (category, score, matched);
        }
    }

    return best is null
        ? new JsonObject { [key] = null, ["confidence"] = 0.0, ["reasoning"] = "No offered category shares a word with the transaction" }
        : new JsonObject
        {
            [key] = best,
            ["confidence"] = bestScore >= 2 ? 0.9 : 0.75,
            ["reasoning"] = $"Words shared with the transaction: {string.Join(", ", bestMatched.Distinct())}"
        };
}

static HashSet<string> Tokens(string text) =>
    Regex.Matches(text.ToLowerInvariant(), "[a-z0-9]+").Select(m => m.Value)
        .Where(w => w.Length >= 3 && !StopWords.Contains(w)).ToHashSet();

// Equal, or one is a prefix of the other (4+ letters), or a 5+ letter common stem:
// "grocery" and "groceries", "subscription" and "subscriptions".
static bool SameWord(string a, string b)
{
    if (a == b) return true;
    if (Math.Min(a.Length, b.Length) >= 4 && (a.StartsWith(b) || b.StartsWith(a))) return true;
    var common = 0;
    while (common < a.Length && common < b.Length && a[common] == b[common]) common++;
    return common >= 5;
}

static string Text(JsonNode? node) => node switch
{
    null => "",
    JsonValue v when v.TryGetValue<string>(out var s) => s,
    JsonArray a => string.Join("\n", a.Select(Text).Where(t => t.Length > 0)),
    JsonObject o => (string?)o["text"] ?? "",
    _ => ""
};

static int Words(string text) => text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;

static async Task<JsonObject?> ReadBody(HttpRequest request)
{
    try { return (await JsonNode.ParseAsync(request.Body)) as JsonObject; }
    catch (JsonException) { return null; }
}

static IResult Json(JsonNode node, int status = 200) => Results.Content(node.ToJsonString(Relaxed), "application/json", statusCode: status);

static IResult AnthropicError(int status, string type, string message) =>
    Json(new JsonObject { ["type"] = "error", ["error"] = new JsonObject { ["type"] = type, ["message"] = message } }, status);

static IResult OpenAIError(int status, string code, string message) =>
    Json(new JsonObject { ["error"] = new JsonObject { ["message"] = message, ["type"] = "invalid_request_error", ["code"] = code } }, status);

static IResult GeminiError(int status, string statusName, string message) =>
    Json(new JsonObject { ["error"] = new JsonObject { ["code"] = status, ["message"] = message, ["status"] = statusName } }, status);

static JsonObject GeminiModel(string model) => new()
{
    ["name"] = $"models/{model}",
    ["displayName"] = model,
    ["supportedGenerationMethods"] = new JsonArray("generateContent")
};

static string? Bearer(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : null;
}

static string? GeminiKey(HttpRequest request)
{
    string? key = request.Headers["x-goog-api-key"];
    return string.IsNullOrEmpty(key) ? request.Query["key"] : key;
}

bool KeyOk(string? key) => !string.IsNullOrWhiteSpace(key) && (string.IsNullOrEmpty(requiredKey) || key == requiredKey);

partial class Program
{
    // Words of bank descriptions that say nothing about the kind of spending.
    // The answer is JSON inside JSON; '&' and the like stay as they are.
    private static readonly JsonSerializerOptions Relaxed = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    private static readonly HashSet<string> StopWords = ["the", "and", "for", "inc", "llc", "com", "www", "pos", "debit", "purchase", "store"];
}
