// A stand-in for the RenlaRa license server, written from its client
// (005_RenlaRaInfrastructureLicensing/src/Services/LicenseApiClient.cs). It issues no licenses:
// every activation, check-in and deactivation is refused with HTTP 403 in the JSON shape the
// client reads. URL: first argument, else LICENSE_SERVER_URL, else http://127.0.0.1:5089/.
using System.Net;
using System.Text;
using System.Text.Json;

var url = args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("LICENSE_SERVER_URL") ?? "http://127.0.0.1:5089/";
if (!url.EndsWith('/'))
    url += "/";

using var listener = new HttpListener();
listener.Prefixes.Add(url);
listener.Start();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; listener.Stop(); };
Console.WriteLine($"License server stand-in on {url}: refuses every license. Ctrl+C stops it.");

while (listener.IsListening)
{
    HttpListenerContext context;
    try
    {
        context = await listener.GetContextAsync();
    }
    catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException)
    {
        break;
    }

    _ = Task.Run(() => AnswerAsync(context));
}

static async Task AnswerAsync(HttpListenerContext context)
{
    var request = context.Request;
    var path = request.Url!.AbsolutePath.TrimEnd('/');
    var (status, body) = (request.HttpMethod, path) switch
    {
        ("GET", _) when path.EndsWith("/api/health") => (200, (object)new { status = "ok" }),
        ("POST", _) when path.EndsWith("/api/licenses/activate") => Refuse(await ReadKeyAsync(request), "activation"),
        ("POST", _) when path.EndsWith("/api/licenses/checkin") => Refuse(await ReadKeyAsync(request), "check-in"),
        ("POST", _) when path.EndsWith("/api/licenses/deactivate") => Refuse(await ReadKeyAsync(request), "deactivation"),
        _ => (404, new { success = false, errorCode = "NOT_FOUND", message = $"No endpoint {request.HttpMethod} {path}." })
    };

    Console.WriteLine($"{request.HttpMethod} {path} -> {status}");
    var bytes = JsonSerializer.SerializeToUtf8Bytes(body, body.GetType());
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/json";
    context.Response.ContentLength64 = bytes.Length;
    await context.Response.OutputStream.WriteAsync(bytes);
    context.Response.Close();
}

// A refusal: unreadable requests get 400, everything else 403. revoked stays false, so a check-in
// is simply not confirmed.
static (int, object) Refuse(string? licenseKey, string operation) => licenseKey is null
    ? (400, new { success = false, revoked = false, errorCode = "BAD_REQUEST", message = $"The {operation} request carries no license key." })
    : (403, new { success = false, revoked = false, errorCode = "LICENSE_REFUSED", message = $"This license server does not recognise the license key; {operation} refused." });

static async Task<string?> ReadKeyAsync(HttpListenerRequest request)
{
    try
    {
        using var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8);
        using var json = JsonDocument.Parse(await reader.ReadToEndAsync());
        return json.RootElement.TryGetProperty("licenseKey", out var key) && key.ValueKind == JsonValueKind.String
            ? key.GetString()
            : null;
    }
    catch (JsonException)
    {
        return null;
    }
}
