// Local stand-in for the PDF extraction service RenlaRa reaches at PdfExtraction:ServiceUrl, written
// from the requests 008_RenlaRaInfrastructureAI/src/PdfExtraction/PdfExtractionClient.cs sends (the
// PDF as the multipart field "file") and the snake_case replies it reads. It has no bank parsers of
// its own: it reads each page's text with PdfPig, answers the text and fingerprint requests from it,
// and runs a generated parser script (POST /extract/custom, def extract(pdf_bytes)) with python3 over
// that text through runner.py. Loopback addresses only.
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UglyToad.PdfPig;

var url = args.FirstOrDefault(a => a.StartsWith("http", StringComparison.OrdinalIgnoreCase))
          ?? Environment.GetEnvironmentVariable("PDFEXTRACTION_URL") ?? "http://127.0.0.1:8100";
var python = Environment.GetEnvironmentVariable("PDFEXTRACTION_PYTHON") ?? "python3";
var runner = Path.Combine(AppContext.BaseDirectory, "runner.py");
if (!new Uri(url).IsLoopback)
{
    Console.Error.WriteLine($"Refusing {url}: the PDF extraction stand-in listens on loopback addresses only.");
    return 1;
}

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls(url);
var app = builder.Build();

app.MapGet("/health", () => Results.Json(new { status = "ok" }));

app.MapGet("/extractors", () => Results.Json(new { extractors = new[] { "pdfpig-text", "custom-script" } }));

// Full text (pages joined by a blank line), for a language model to read; max_pages limits the pages.
app.MapPost("/extract/raw", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var started = Stopwatch.StartNew();
    var (pages, error) = await ReadPdfAsync(form, int.TryParse(form["max_pages"], out var max) ? max : null);
    if (error is not null) return error;
    var fullText = string.Join("\n\n", pages!.Select(p => p.Text));
    return Json(new JsonObject
    {
        ["success"] = fullText.Trim().Length > 0,
        ["error_message"] = fullText.Trim().Length > 0 ? null : "The PDF has no text layer (scanned pages are not read).",
        ["extractor_used"] = "pdfpig-text",
        ["full_text"] = fullText,
        ["tables"] = new JsonArray(),
        ["metadata"] = new JsonObject(),
        ["llm_prompt_hint"] = "",
        ["processing_time_ms"] = (int)started.ElapsedMilliseconds
    });
});

// Which bank and account type the first page names, and a fingerprint of that layout: the same
// statement layout gives the same fingerprint, so a parser saved for it is found again.
app.MapPost("/fingerprint", async (HttpRequest request) =>
{
    var (pages, error) = await ReadPdfAsync(await request.ReadFormAsync(), 1);
    if (error is not null) return error;
    var text = pages!.FirstOrDefault()?.Text ?? "";
    var lines = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
    var bank = lines.FirstOrDefault(l => !l.Any(char.IsDigit)) ?? "";
    var lowered = text.ToLowerInvariant();
    // The account type is read from the heading, the lines above the first dated row.
    var heading = string.Join(" ", lines.TakeWhile(l => !Regex.IsMatch(l, @"^\d{1,2}/\d{1,2}"))).ToLowerInvariant();
    var accountType = heading.Contains("credit card") ? "credit_card"
        : heading.Contains("checking") || heading.Contains("chequing") ? "checking"
        : heading.Contains("savings") ? "savings"
        : heading.Contains("mortgage") || heading.Contains("loan") ? "loan"
        : "unknown";
    var markers = Markers.Where(m => lowered.Contains(m.ToLowerInvariant())).ToList();
    var fingerprint = bank.Length == 0 ? "" : $"{Slug(bank)}-{accountType}-{Hash(bank + "|" + accountType + "|" + string.Join("|", markers))}";
    return Json(new JsonObject
    {
        ["fingerprint"] = fingerprint,
        ["bank_name"] = bank,
        ["account_type"] = accountType,
        ["markers_found"] = new JsonArray(markers.Select(m => (JsonNode)m).ToArray()),
        ["confidence"] = bank.Length == 0 ? 0 : Math.Round(0.4 + 0.6 * markers.Count / Markers.Length, 2)
    });
});

// Runs the posted parser script over the PDF: the script's pdfplumber pages give PdfPig's text
// and words; its ExtractionResult comes back as the reply. A script that fails gives success false
// with its error, so the caller can have it revised.
app.MapPost("/extract/custom", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var script = form["script"].ToString();
    if (string.IsNullOrWhiteSpace(script)) return Results.BadRequest(new { detail = "the form field 'script' is required" });
    var (pages, error) = await ReadPdfAsync(form, null);
    if (error is not null) return error;

    var work = Directory.CreateTempSubdirectory("pdf-extraction-");
    try
    {
        await File.WriteAllTextAsync(Path.Combine(work.FullName, "pages.json"), JsonSerializer.Serialize(pages));
        await File.WriteAllTextAsync(Path.Combine(work.FullName, "script.py"), script);
        await File.WriteAllBytesAsync(Path.Combine(work.FullName, "document.pdf"), await PdfBytesAsync(form) ?? []);
        var start = new ProcessStartInfo(python) { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(runner);
        start.ArgumentList.Add(work.FullName);
        using var process = Process.Start(start)!;
        var stderr = process.StandardError.ReadToEndAsync();
        _ = process.StandardOutput.ReadToEndAsync();
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        try
        {
            await process.WaitForExitAsync(timeout.Token);
        }
        catch (OperationCanceledException)
        {
            process.Kill(true);
            return Json(Failed("The parser script ran longer than 60 seconds and was stopped."));
        }
        var result = Path.Combine(work.FullName, "result.json");
        return File.Exists(result)
            ? Results.Content(await File.ReadAllTextAsync(result), "application/json")
            : Json(Failed($"The parser script could not be run: {(await stderr).Trim()}"));
    }
    finally
    {
        work.Delete(true);
    }
});

// No bank parsers are registered here: nothing is detected, and the generic extraction finds none.
app.MapPost("/detect", () => Json(new JsonObject { ["detected"] = false, ["parser_key"] = "", ["display_name"] = "" }));
app.MapPost("/extract/statement", () => Json(Failed("No bank parser recognises this statement.")));
app.MapPost("/extract", () => Json(Failed("No built-in extractor here: a parser generated for this statement layout reads it (POST /extract/custom).")));

app.Run();
return 0;

// Reads the posted PDF's pages (at most maxPages): the text line by line, and the words with their
// boxes measured from the top of the page, as pdfplumber gives them.
static async Task<(List<PageText>? Pages, IResult? Error)> ReadPdfAsync(IFormCollection form, int? maxPages)
{
    var bytes = await PdfBytesAsync(form);
    if (bytes is null || bytes.Length == 0) return (null, Results.BadRequest(new { detail = "the form field 'file' (the PDF) is required" }));
    try
    {
        using var document = PdfDocument.Open(bytes);
        var pages = new List<PageText>();
        foreach (var page in document.GetPages().Take(maxPages is > 0 ? maxPages.Value : int.MaxValue))
        {
            var words = page.GetWords().Where(w => !string.IsNullOrWhiteSpace(w.Text)).ToList();
            var lines = new List<List<UglyToad.PdfPig.Content.Word>>();
            foreach (var word in words.OrderByDescending(w => w.BoundingBox.Bottom).ThenBy(w => w.BoundingBox.Left))
            {
                var line = lines.LastOrDefault();
                if (line is not null && Math.Abs(line[0].BoundingBox.Bottom - word.BoundingBox.Bottom) <= Math.Max(2, line[0].BoundingBox.Height / 2))
                    line.Add(word);
                else
                    lines.Add([word]);
            }
            var text = string.Join("\n", lines.Select(l => string.Join(" ", l.OrderBy(w => w.BoundingBox.Left).Select(w => w.Text))));
            pages.Add(new PageText(text, page.Width, page.Height, words.Select(w => new PageWord(
                w.Text, w.BoundingBox.Left, w.BoundingBox.Right, page.Height - w.BoundingBox.Top, page.Height - w.BoundingBox.Bottom)).ToList()));
        }
        return (pages, null);
    }
    catch (Exception ex)
    {
        return (null, Results.BadRequest(new { detail = $"not a readable PDF: {ex.Message}" }));
    }
}

static async Task<byte[]?> PdfBytesAsync(IFormCollection form)
{
    var file = form.Files.GetFile("file");
    if (file is null) return null;
    using var memory = new MemoryStream();
    await file.CopyToAsync(memory);
    return memory.ToArray();
}

static JsonObject Failed(string message) => new()
{
    ["success"] = false,
    ["error_message"] = message,
    ["extractor_used"] = "none",
    ["confidence"] = 0,
    ["metadata"] = new JsonObject(),
    ["transactions"] = new JsonArray()
};

static IResult Json(JsonNode node) => Results.Content(node.ToJsonString(), "application/json");

static string Slug(string text) => Regex.Replace(text.ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');

static string Hash(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)))[..8].ToLowerInvariant();

record PageWord(string text, double x0, double x1, double top, double bottom);

record PageText(string Text, double Width, double Height, List<PageWord> Words);

partial class Program
{
    // Labels a statement layout prints; which of them a first page shows is part of its fingerprint.
    private static readonly string[] Markers =
    [
        "Statement Period", "Account Number", "Beginning Balance", "Opening Balance", "Previous Balance",
        "Ending Balance", "Closing Balance", "New Balance", "Deposits", "Withdrawals", "Checks", "Fees",
        "Payments", "Purchases", "Credits", "Debits", "Minimum Payment", "Available Credit"
    ];
}
