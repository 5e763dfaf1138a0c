/*
 * Builds and keeps the merchant catalogue from name-suggestion-index brand JSON. The data is
 * loaded from a local file at start and replaced after a successful download. InitializeAsync
 * prefers the per-user cache over the bundled copy, takes the file's write time as the last
 * refresh, and downloads when nothing loaded or the data is older than the interval. RefreshAsync
 * parses a download before writing it to the cache, so a failing or empty download leaves both the
 * file and the in-memory list as they were. Parse maps each brand tree's tag to a category and
 * deduplicates brands by normalized name.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;

namespace RenlaRa.Infrastructure.AI.NSI;

/// <summary>
/// Holds the merchant catalogue built from the name-suggestion-index (NSI) brand data. The data
/// file is kept under AppData/RenlaRa/NSI/nsi.json (a copy shipped in Assets/NSI/nsi.json is used
/// when there is none yet) and downloaded again from NSISettings.DataUrl once it is older than
/// RefreshIntervalDays. Each NSI brand becomes one entry whose tax category comes from the brand's
/// OpenStreetMap tag (shop=supermarket, amenity=fast_food, ...).
/// </summary>
public class NSIDataService : INSIDataService
{
    private readonly HttpClient _httpClient;
    private readonly NSISettings _settings;
    private readonly ILogger<NSIDataService> _logger;
    private readonly SemaphoreSlim _loadLock = new(1, 1);
    /// <summary>
    /// Replaced as a whole list and never edited in place, so GetAllMerchants callers keep a
    /// consistent snapshot; it stays empty until a load succeeds.
    /// </summary>
    private IReadOnlyList<NSIMerchantEntry> _merchants = Array.Empty<NSIMerchantEntry>();

    /// <summary>OSM tag value → category path; keys are "key/value" as NSI names its trees.</summary>
    private static readonly Dictionary<string, string> CategoryByTag = new(StringComparer.OrdinalIgnoreCase)
    {
        ["shop/supermarket"] = "Food & Dining:Groceries",
        ["shop/convenience"] = "Food & Dining:Groceries",
        ["shop/greengrocer"] = "Food & Dining:Groceries",
        ["shop/bakery"] = "Food & Dining:Groceries",
        ["shop/butcher"] = "Food & Dining:Groceries",
        ["shop/alcohol"] = "Food & Dining:Alcohol & Bars",
        ["amenity/bar"] = "Food & Dining:Alcohol & Bars",
        ["amenity/pub"] = "Food & Dining:Alcohol & Bars",
        ["amenity/fast_food"] = "Food & Dining:Fast Food",
        ["amenity/restaurant"] = "Food & Dining:Restaurants",
        ["amenity/cafe"] = "Food & Dining:Coffee Shops",
        ["amenity/ice_cream"] = "Food & Dining:Restaurants",
        ["amenity/fuel"] = "Auto & Transport:Gas & Fuel",
        ["amenity/charging_station"] = "Auto & Transport:Gas & Fuel",
        ["shop/car_repair"] = "Auto & Transport:Service & Parts",
        ["shop/car_parts"] = "Auto & Transport:Service & Parts",
        ["shop/tyres"] = "Auto & Transport:Service & Parts",
        ["amenity/car_rental"] = "Auto & Transport:Car Rental",
        ["amenity/parking"] = "Auto & Transport:Parking",
        ["amenity/pharmacy"] = "Health & Fitness:Pharmacy",
        ["shop/chemist"] = "Health & Fitness:Pharmacy",
        ["shop/optician"] = "Health & Fitness:Eyecare",
        ["amenity/dentist"] = "Health & Fitness:Dentist",
        ["amenity/doctors"] = "Health & Fitness:Doctor",
        ["amenity/clinic"] = "Health & Fitness:Doctor",
        ["leisure/fitness_centre"] = "Health & Fitness:Gym",
        ["amenity/bank"] = "Financial:Bank Fees",
        ["amenity/atm"] = "Financial:Bank Fees",
        ["shop/mobile_phone"] = "Bills & Utilities:Mobile Phone",
        ["shop/electronics"] = "Shopping:Electronics",
        ["shop/computer"] = "Shopping:Electronics",
        ["shop/clothes"] = "Shopping:Clothing",
        ["shop/shoes"] = "Shopping:Clothing",
        ["shop/department_store"] = "Shopping:General Merchandise",
        ["shop/variety_store"] = "Shopping:General Merchandise",
        ["shop/general"] = "Shopping:General Merchandise",
        ["shop/doityourself"] = "Home:Home Improvement",
        ["shop/hardware"] = "Home:Home Improvement",
        ["shop/furniture"] = "Home:Furnishings",
        ["shop/pet"] = "Pets:Pet Supplies",
        ["amenity/veterinary"] = "Pets:Veterinary",
        ["shop/books"] = "Shopping:Books",
        ["shop/sports"] = "Shopping:Sporting Goods",
        ["shop/toys"] = "Shopping:Toys",
        ["shop/hairdresser"] = "Personal Care:Hair",
        ["shop/beauty"] = "Personal Care:Beauty",
        ["shop/cosmetics"] = "Personal Care:Beauty",
        ["tourism/hotel"] = "Travel:Hotel",
        ["tourism/motel"] = "Travel:Hotel",
        ["amenity/cinema"] = "Entertainment:Movies",
        ["amenity/post_office"] = "Business Services:Shipping",
        ["office/courier"] = "Business Services:Shipping",
        ["office/insurance"] = "Financial:Insurance",
    };

    public NSIDataService(
        IHttpClientFactory httpClientFactory,
        IOptions<NSISettings> settings,
        ILogger<NSIDataService> logger)
    {
        // The named client AddNSIMerchantLookup configures (user agent and timeout).
        _httpClient = httpClientFactory.CreateClient(nameof(NSIDataService));
        _settings = settings.Value;
        _logger = logger;
    }

    /// <summary>
    /// Loaded means at least one brand parsed. A file that parses to nothing leaves this false,
    /// which makes InitializeAsync force a download.
    /// </summary>
    public bool IsLoaded => _merchants.Count > 0;

    /// <summary>
    /// Set from the data file's write time on load, or to the current time after a download; null
    /// until one of these happens.
    /// </summary>
    public DateTime? LastRefreshed { get; private set; }

    internal static string CacheFilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RenlaRa", "NSI", "nsi.json");

    private static string BundledFilePath => Path.Combine(AppContext.BaseDirectory, "Assets", "NSI", "nsi.json");

    public async Task InitializeAsync(CancellationToken ct = default)
    {
        if (!_settings.Enabled)
            return;

        // The per-user cache wins over the copy shipped with the app; with neither file present,
        // only a download can fill the catalogue.
        var file = File.Exists(CacheFilePath) ? CacheFilePath : File.Exists(BundledFilePath) ? BundledFilePath : null;
        if (file is not null)
        {
            await LoadFileAsync(file, ct);
            // Set even when the file could not be parsed; the empty catalogue still forces a
            // download below.
            LastRefreshed = File.GetLastWriteTimeUtc(file);
        }

        // Example: with RefreshIntervalDays 7 and a file written 10 days ago, the data is stale
        // and a normal refresh runs; with nothing loaded, the download is forced.
        if (!IsLoaded || LastRefreshed < DateTime.UtcNow.AddDays(-_settings.RefreshIntervalDays))
            await RefreshAsync(force: !IsLoaded, ct);
    }

    public async Task<bool> RefreshAsync(bool force = false, CancellationToken ct = default)
    {
        // Skips the download while the last refresh is within the interval. A null LastRefreshed
        // fails this comparison, so the download goes ahead.
        if (!force && LastRefreshed > DateTime.UtcNow.AddDays(-_settings.RefreshIntervalDays))
            return false;

        try
        {
            _logger.LogInformation("[NSI] Downloading brand data from {Url}", _settings.DataUrl);
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // HttpTimeoutSeconds caps the download on top of whatever the caller's token allows.
            timeout.CancelAfter(TimeSpan.FromSeconds(_settings.HttpTimeoutSeconds));
            var json = await _httpClient.GetStringAsync(_settings.DataUrl, timeout.Token);

            // Parsing before writing means malformed JSON throws before the cache file is touched.
            var merchants = Parse(json);
            // An empty result is not cached, so a valid file with no brands never replaces a
            // working catalogue.
            if (merchants.Count == 0)
            {
                _logger.LogWarning("[NSI] Downloaded data held no brands; keeping the current catalogue");
                return false;
            }

            // The cache holds the raw downloaded JSON, which later starts read back through the
            // same Parse.
            Directory.CreateDirectory(Path.GetDirectoryName(CacheFilePath)!);
            await File.WriteAllTextAsync(CacheFilePath, json, ct);
            await SetMerchantsAsync(merchants, ct);
            LastRefreshed = DateTime.UtcNow;
            return true;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException or IOException)
        {
            // Only these four exception kinds are logged and turned into false; any other
            // exception reaches the caller.
            _logger.LogWarning(ex, "[NSI] Refresh failed");
            return false;
        }
    }

    public IReadOnlyList<NSIMerchantEntry> GetAllMerchants() => _merchants;

    private async Task LoadFileAsync(string file, CancellationToken ct)
    {
        try
        {
            // A read or parse failure is logged and leaves the catalogue unchanged, so
            // InitializeAsync can still fall through to a download.
            var merchants = Parse(await File.ReadAllTextAsync(file, ct));
            await SetMerchantsAsync(merchants, ct);
            _logger.LogInformation("[NSI] Loaded {Count} merchants from {File}", merchants.Count, file);
        }
        catch (Exception ex) when (ex is JsonException or IOException)
        {
            _logger.LogWarning(ex, "[NSI] Could not read {File}", file);
        }
    }

    private async Task SetMerchantsAsync(IReadOnlyList<NSIMerchantEntry> merchants, CancellationToken ct)
    {
        // The lock orders only writers. Readers take the field without it and see either the old
        // list or the new one.
        await _loadLock.WaitAsync(ct);
        try
        {
            _merchants = merchants;
        }
        finally
        {
            _loadLock.Release();
        }
    }

    /// <summary>
    /// Reads NSI's dist file: {"nsi": {"brands/shop/supermarket": {"items": [{"displayName",
    /// "matchNames", "tags": {"brand", "brand:wikidata", ...}}]}}}. Only the "brands/" trees are
    /// used; brands are kept once per normalized name, the first tree naming them wins.
    /// </summary>
    internal static IReadOnlyList<NSIMerchantEntry> Parse(string json)
    {
        using var doc = JsonDocument.Parse(json);
        // Accepts either the full dist file with its "nsi" wrapper or the inner object alone.
        var root = doc.RootElement.TryGetProperty("nsi", out var nsi) ? nsi : doc.RootElement;
        var merchants = new List<NSIMerchantEntry>();
        var seen = new HashSet<string>(StringComparer.Ordinal);

        foreach (var tree in root.EnumerateObject())
        {
            // Trees outside "brands/" and trees without an items array are skipped.
            if (!tree.Name.StartsWith("brands/", StringComparison.Ordinal)
                || !tree.Value.TryGetProperty("items", out var items)
                || items.ValueKind != JsonValueKind.Array)
                continue;

            // Example: "brands/shop/florist" gives the tag shop/florist. That tag is not in the
            // table, so the shop/ prefix makes it Shopping:General Merchandise, while an unmapped
            // amenity/ tag becomes Uncategorized.
            var tag = tree.Name["brands/".Length..];
            var category = CategoryByTag.GetValueOrDefault(tag)
                ?? (tag.StartsWith("shop/", StringComparison.Ordinal) ? "Shopping:General Merchandise" : "Uncategorized");

            foreach (var item in items.EnumerateArray())
            {
                // With no tags the element stays default, of undefined kind, which Str treats as
                // having no properties.
                var tags = item.TryGetProperty("tags", out var t) ? t : default;
                // The name comes from displayName, then the brand tag, then the name tag; items
                // with none of these are dropped.
                var displayName = Str(item, "displayName") ?? Str(tags, "brand") ?? Str(tags, "name");
                if (string.IsNullOrWhiteSpace(displayName))
                    continue;

                var normalized = NSIMerchantLookupService.NormalizeName(displayName);
                // seen is shared across all trees, so a brand listed under several tags keeps only
                // the category of the first tree enumerated.
                if (normalized.Length == 0 || !seen.Add(normalized))
                    continue;

                var aliases = new List<string>();
                if (item.TryGetProperty("matchNames", out var matchNames) && matchNames.ValueKind == JsonValueKind.Array)
                {
                    // Aliases are the normalized match names, leaving out empty results and the
                    // brand's own normalized name.
                    aliases.AddRange(matchNames.EnumerateArray()
                        .Select(m => NSIMerchantLookupService.NormalizeName(m.GetString() ?? string.Empty))
                        .Where(a => a.Length > 0 && a != normalized));
                }
                // The brand and name tags are added as aliases too, but only when they normalize
                // to something new.
                foreach (var extra in new[] { Str(tags, "brand"), Str(tags, "name") })
                {
                    var alias = NSIMerchantLookupService.NormalizeName(extra ?? string.Empty);
                    if (alias.Length > 0 && alias != normalized && !aliases.Contains(alias))
                        aliases.Add(alias);
                }

                merchants.Add(new NSIMerchantEntry
                {
                    DisplayName = displayName,
                    NormalizedName = normalized,
                    Aliases = aliases,
                    TaxCategory = category,
                    SourceFile = tree.Name,
                    WikidataId = Str(tags, "brand:wikidata")
                });
            }
        }

        return merchants;
    }

    /// <summary>
    /// Returns a value only for a string property of a JSON object; missing, non-string or
    /// non-object input gives null.
    /// </summary>
    private static string? Str(JsonElement element, string name)
        => element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;
}
