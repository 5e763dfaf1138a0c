/*
 * Publishes and looks up shared parser scripts over plain HTTP against Azure Blob Storage.
 * UploadParserAsync PUTs the script and sends its details as metadata headers. DownloadParserAsync
 * and ParserExistsAsync both go through FetchAsync, which sends a GET or a HEAD and maps the
 * response headers back into an AzureParserCheckResult. Every request address is built by
 * SignedUrl from the same sanitized blob name, so a given fingerprint always maps to the same
 * blob.
 */
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.StatementExtractor.DTOs;
using RenlaRa.Application.StatementExtractor.Services;

namespace RenlaRa.Infrastructure.AI.Azure;

/// <summary>
/// Stores and fetches shared statement parser scripts as block blobs named {fingerprint}.py in
/// the container AzureBlobSettings.ContainerUrl names, through the Blob service REST API. The
/// parser's details travel as blob metadata (x-ms-meta-bank_name, account_type, confidence,
/// version, generated_by, published_at).
/// </summary>
public partial class AzureParserBlobService : IParserBlobService
{
    /// <summary>
    /// Sent as x-ms-version on each request, fixing which Blob service behaviour the headers and
    /// responses follow.
    /// </summary>
    private const string ApiVersion = "2021-08-06";

    private readonly HttpClient _httpClient;
    private readonly AzureBlobSettings _settings;
    private readonly ILogger<AzureParserBlobService> _logger;

    public AzureParserBlobService(
        IHttpClientFactory httpClientFactory,
        IOptions<AzureBlobSettings> settings,
        ILogger<AzureParserBlobService> logger)
    {
        _httpClient = httpClientFactory.CreateClient(nameof(AzureParserBlobService));
        _settings = settings.Value;
        _logger = logger;
        // Applies to every request this client sends, uploads included.
        _httpClient.Timeout = TimeSpan.FromSeconds(_settings.TimeoutSeconds);
    }

    public Task<bool> IsConfiguredAsync(CancellationToken ct = default)
        => Task.FromResult(!string.IsNullOrWhiteSpace(_settings.ContainerUrl));

    public async Task<string> UploadParserAsync(
        string fingerprint,
        string scriptContent,
        Dictionary<string, string> metadata,
        CancellationToken ct = default)
    {
        // Writes need a signature. Reads can go without one, in which case SignedUrl sends the
        // bare address.
        if (string.IsNullOrWhiteSpace(_settings.SasToken))
            throw new InvalidOperationException("Uploading parsers needs AzureParserBlob:SasToken.");

        using var request = new HttpRequestMessage(HttpMethod.Put, SignedUrl(fingerprint));
        request.Headers.Add("x-ms-version", ApiVersion);
        // A single PUT of a BlockBlob creates the blob, or replaces an existing one under the same
        // fingerprint together with its metadata.
        request.Headers.Add("x-ms-blob-type", "BlockBlob");
        // Keys are sanitized before they become header names; values are sent as given.
        foreach (var (key, value) in metadata)
            request.Headers.Add("x-ms-meta-" + MetadataName(key), value);
        request.Content = new StringContent(scriptContent, Encoding.UTF8, "text/x-python");

        using var response = await _httpClient.SendAsync(request, ct);
        if (!response.IsSuccessStatusCode)
        {
            var body = await response.Content.ReadAsStringAsync(ct);
            throw new HttpRequestException($"Parser upload failed ({(int)response.StatusCode}): {body}", null, response.StatusCode);
        }

        _logger.LogInformation("Published parser {Fingerprint}", fingerprint);
        // The returned address carries no SAS query, so the signature is not passed on to callers.
        return BlobUrl(fingerprint);
    }

    public Task<AzureParserCheckResult> DownloadParserAsync(string fingerprint, CancellationToken ct = default)
        => FetchAsync(fingerprint, HttpMethod.Get, ct);

    public Task<AzureParserCheckResult> ParserExistsAsync(string fingerprint, CancellationToken ct = default)
        => FetchAsync(fingerprint, HttpMethod.Head, ct);

    private async Task<AzureParserCheckResult> FetchAsync(string fingerprint, HttpMethod method, CancellationToken ct)
    {
        // With sharing turned off, the lookup reads as "no parser" and no request is sent.
        if (string.IsNullOrWhiteSpace(_settings.ContainerUrl))
            return new AzureParserCheckResult { Exists = false };

        using var request = new HttpRequestMessage(method, SignedUrl(fingerprint));
        request.Headers.Add("x-ms-version", ApiVersion);
        using var response = await _httpClient.SendAsync(request, ct);

        // A missing blob is a normal answer. Every other non-success status throws, with the
        // status code attached.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return new AzureParserCheckResult { Exists = false };
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"Parser lookup failed ({(int)response.StatusCode})", null, response.StatusCode);

        // Metadata comes back as x-ms-meta-* response headers on both GET and HEAD, so
        // ParserExistsAsync gets the same details as a download but no script text.
        string? Meta(string name) => response.Headers.TryGetValues("x-ms-meta-" + name, out var values) ? values.FirstOrDefault() : null;

        // Numbers parse with the invariant culture, so a confidence of "0.85" reads as 0.85 on any
        // machine. A missing or unreadable value becomes null instead of failing the lookup.
        return new AzureParserCheckResult
        {
            Exists = true,
            BlobUrl = BlobUrl(fingerprint),
            ScriptContent = method == HttpMethod.Get ? await response.Content.ReadAsStringAsync(ct) : null,
            BankName = Meta("bank_name"),
            AccountType = Meta("account_type"),
            Confidence = double.TryParse(Meta("confidence"), NumberStyles.Float, CultureInfo.InvariantCulture, out var confidence) ? confidence : null,
            Version = int.TryParse(Meta("version"), out var version) ? version : null,
            GeneratedBy = Meta("generated_by"),
            PublishedAt = DateTime.TryParse(Meta("published_at"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var published) ? published : null
        };
    }

    /// <summary>
    /// Example: with a ContainerUrl ending in "/parsers/" and the fingerprint "ab/c d", the
    /// trailing slash is dropped and disallowed characters become "_", giving a blob at
    /// "/parsers/ab_c_d.py".
    /// </summary>
    private string BlobUrl(string fingerprint)
        => $"{_settings.ContainerUrl.TrimEnd('/')}/{Uri.EscapeDataString(BlobName().Replace(fingerprint, "_"))}.py";

    private string SignedUrl(string fingerprint)
    {
        // A leading "?" in the setting is dropped so the address never ends up with two.
        var sas = _settings.SasToken.TrimStart('?');
        return string.IsNullOrEmpty(sas) ? BlobUrl(fingerprint) : $"{BlobUrl(fingerprint)}?{sas}";
    }

    /// <summary>Metadata names must be C# identifiers: anything else becomes '_'.</summary>
    private static string MetadataName(string key) => MetadataChars().Replace(key, "_");

    [GeneratedRegex(@"[^A-Za-z0-9_.\-]")]
    private static partial Regex BlobName();

    /// <summary>
    /// Example: the key "bank-name" is sent as x-ms-meta-bank_name, the name FetchAsync reads back.
    /// </summary>
    [GeneratedRegex(@"[^A-Za-z0-9_]")]
    private static partial Regex MetadataChars();
}
