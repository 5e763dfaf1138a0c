/*
 * Suggests a category for a bank transaction by matching text from its payee and memo, acting as a
 * tier-5 provider that always reports itself enabled and available. CategorizeAsync loads the
 * category list through a five-minute cache guarded by a semaphore and builds one lowercase search
 * string. It then tries three steps in order: a whole-word match on an existing category name,
 * then the longest built-in keyword whose table key appears in an existing category's name or full
 * path, then a proposal for a new category from a keyword of six or more characters. The first
 * step that yields a result wins; otherwise, and on any exception, a zero-confidence empty
 * suggestion comes back. Generic banking phrases in the text suppress short keywords and block
 * new-category proposals, and InvalidateCache forces the next call to reload categories.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Application.AI.Interfaces;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Providers;

/// <summary>
/// Fallback categorization provider using keyword matching.
/// </summary>
public class KeywordCategorizationProvider : IAICategorizationProvider
{
    /// <summary>
    /// Read only inside GetCategoriesAsync, through a single GetAllAsync call per cache refresh.
    /// </summary>
    private readonly ICategoryRepository _categoryRepository;
    private readonly ILogger<KeywordCategorizationProvider> _logger;

    // Cache categories to avoid repeated DB queries
    private IReadOnlyList<Category>? _categoriesCache;
    /// <summary>
    /// Starting at DateTime.MinValue makes the first call to GetCategoriesAsync always load from
    /// the repository; the value is compared against DateTime.UtcNow.
    /// </summary>
    private DateTime _cacheExpiry = DateTime.MinValue;
    /// <summary>
    /// A one-slot SemaphoreSlim lets the refresh wait asynchronously, which a lock statement cannot
    /// do across an await, so only one caller reloads the categories at a time.
    /// </summary>
    private readonly SemaphoreSlim _cacheLock = new(1, 1);

    /// <summary>
    /// Only stores the dependencies; no categories are loaded here, and the cache is first filled
    /// on the first categorization call.
    /// </summary>
    public KeywordCategorizationProvider(
        ICategoryRepository categoryRepository,
        ILogger<KeywordCategorizationProvider> logger)
    {
        _categoryRepository = categoryRepository;
        _logger = logger;
    }

    /// <inheritdoc />
    public string Name => "Keyword Matching";

    /// <inheritdoc />
    public int Tier => 5; // Last resort

    /// <inheritdoc />
    public bool IsEnabled => true; // Always enabled as fallback

    /// <inheritdoc />
    public bool SupportsBatchProcessing => false;

    /// <inheritdoc />
    public Task<bool> IsAvailableAsync(CancellationToken ct = default) => Task.FromResult(true);

    /// <summary>
    /// Invalidates the category cache, forcing a refresh on next categorization.
    /// Call this when categories are added or modified.
    /// </summary>
    public void InvalidateCache()
    {
        // Resetting the expiry and nulling the list each make the next GetCategoriesAsync miss its
        // fast path and reload. The semaphore is not taken here.
        _cacheExpiry = DateTime.MinValue;
        _categoriesCache = null;
        _logger.LogDebug("[KeywordProvider] Cache invalidated");
    }

    /// <summary>
    /// Excluded phrases that should NOT trigger category matches.
    /// These are generic bank transaction descriptors that format similar to merchant names.
    /// </summary>
    private static readonly HashSet<string> ExcludedPhrases = new(StringComparer.OrdinalIgnoreCase)
    {
        // Automatic payment indicators (common in bank transactions)
        "automatic",
        "automatic payment",
        "auto pay",
        "autopay",
        "auto-pay",
        "automatically",
        "automation",

        // Generic transaction types
        "internet transaction",
        "internet transfer",
        "ach deposit",
        "ach payment",
        "ach transfer",
        "ach credit",
        "ach debit",
        "wire transfer",
        "direct deposit",
        "online payment",
        "online transfer",
        "mobile deposit",
        "check deposit",
        "atm deposit",
        "atm withdrawal",
        "pos purchase",
        "pos debit",
        "preauthorized",
        "recurring payment",
        "bill pay",
        "billpay"
    };

    /// <summary>
    /// Common keywords mapped to category types/names.
    /// </summary>
    private static readonly Dictionary<string, string[]> CommonKeywords = new(StringComparer.OrdinalIgnoreCase)
    {
        // Groceries
        ["Groceries"] = new[] { "grocery", "supermarket", "market", "food", "safeway", "kroger", "walmart", "costco", "trader joe", "whole foods", "aldi", "publix", "wegmans", "heb", "lowe's foods", "lowes foods", "harris teeter", "food lion", "piggly wiggly" },

        // Food & Dining
        ["Fast Food"] = new[] { "mcdonald", "burger king", "wendys", "wendy's", "taco bell", "chick-fil-a", "chickfila", "sonic", "five guys", "arby's", "arbys", "jack in the box", "carl's jr", "hardee", "popeyes", "kfc", "bojangles", "zaxby", "cookout", "cook out", "culver", "whataburger", "in-n-out", "shake shack", "wingstop", "raising cane", "el pollo loco", "del taco", "checkers", "rally's", "white castle", "krystal", "captain d's", "long john silver" },
        ["Dining"] = new[] { "restaurant", "cafe", "coffee", "starbucks", "chipotle", "subway", "pizza", "diner", "grill", "kitchen", "eatery", "doordash", "ubereats", "grubhub", "dunkin", "panera", "waffle house", "ihop", "applebee", "chili's", "olive garden", "cracker barrel" },
        ["Food & Dining"] = new[] { "restaurant", "cafe", "coffee", "food", "dining", "eat", "meal" },

        // Gas & Fuel
        ["Gas & Fuel"] = new[] { "gas station", "fuel", "shell", "exxon", "chevron", "bp gas", "bp#", "bp ", "mobil", "speedway", "texaco", "76 gas", "sunoco", "marathon", "valero", "sheetz", "wawa", "quiktrip", "racetrac", "pilot", "loves", "circle k", "murphy usa", "murphyusa", "sams club gas", "costco gas", "buc-ee", "bucees" },
        ["Gas"] = new[] { "gas station", "fuel", "shell", "exxon", "chevron", "bp gas", "bp#", "bp ", "mobil", "speedway", "texaco" },

        // Auto Parts & Service
        ["Auto Parts"] = new[] { "autozone", "auto zone", "advance auto", "advanceauto", "oreilly", "o'reilly", "napa auto", "auto parts", "car parts", "carquest", "rockauto" },
        ["Parts"] = new[] { "autozone", "auto zone", "advance auto", "oreilly", "napa", "auto parts", "car parts" },
        ["Auto Service"] = new[] { "car wash", "jiffy lube", "tire", "mechanic", "auto repair", "auto service", "car repair", "oil change", "brake", "muffler", "midas", "firestone", "goodyear", "discount tire", "pep boys", "pepboys" },

        // Transportation
        ["Transportation"] = new[] { "uber", "lyft", "taxi", "parking", "toll", "transit", "metro", "bus", "train" },

        // Shopping
        ["Shopping"] = new[] { "amazon", "target", "walmart", "best buy", "home depot", "lowes", "ikea", "marshalls", "tjmaxx", "ross", "kohl", "jcpenney", "macy", "nordstrom" },
        ["Clothing"] = new[] { "clothing", "apparel", "shoes", "nike", "adidas", "gap", "old navy", "h&m", "zara", "uniqlo", "aeropostale", "american eagle", "ae.com", "hollister", "abercrombie", "express", "forever 21", "shein", "fashion nova", "urban outfitters", "pacsun", "buckle", "rue21", "charlotte russe", "torrid", "lane bryant", "burlington", "bealls", "belk", "dillard", "von maur", "talbots", "chico's", "ann taylor", "loft", "j crew", "banana republic", "anthropologie", "free people" },

        // Utilities
        ["Utilities"] = new[] { "electric", "power", "water", "gas company", "utility", "pge", "duke energy", "xcel", "conedison", "sewer" },
        ["Internet"] = new[] { "internet", "comcast", "xfinity", "spectrum", "verizon fios", "att fiber", "century link", "frontier", "cox" },
        ["Phone"] = new[] { "verizon wireless", "att wireless", "at&t wireless", "t-mobile", "sprint", "cricket", "metro pcs", "cell phone", "mobile phone", "wireless", "at&t bill", "att* bill", "att bill" },
        ["Utilities:Phone"] = new[] { "verizon", "att", "at&t", "t-mobile", "sprint", "cricket", "metro pcs", "boost mobile", "visible", "mint mobile", "us cellular" },

        // Entertainment (includes podcasts/media that sound like software subscriptions)
        ["Entertainment"] = new[] { "netflix", "hulu.com", "hulu llc", "hulu", "disney", "spotify", "apple music", "youtube", "hbo", "paramount", "peacock", "amazon prime", "audible", "playstation", "psn", "sony entertainment", "xbox", "nintendo", "steam", "gaming", "siriusxm", "sirius xm", "sirius", "tucker carlson", "tcn network", "streaming" },
        ["Gaming"] = new[] { "playstation", "psn", "sony entertainment", "xbox", "nintendo", "steam", "epic games", "battle.net", "blizzard", "ea play", "origin", "ubisoft", "roblox", "twitch" },
        ["Streaming"] = new[] { "netflix", "hulu.com", "hulu llc", "hulu", "disney+", "disney plus", "spotify", "apple music", "youtube premium", "hbo max", "paramount+", "peacock", "amazon prime video", "audible", "siriusxm", "sirius xm", "pandora", "tidal", "deezer" },

        // Subscriptions (general software/services)
        ["Subscriptions"] = new[] { "subscription", "membership", "monthly", "annual fee", "google one", "google storage", "icloud", "dropbox", "adobe", "microsoft 365", "openai", "chatgpt", "anthropic", "claude", "gemini", "copilot" },
        ["Software & Subscriptions"] = new[] { "openai", "chatgpt", "anthropic", "claude", "gemini", "copilot", "github", "gitlab", "notion", "evernote", "todoist", "1password", "lastpass", "dashlane", "vpn", "nordvpn", "expressvpn" },

        // Healthcare
        ["Healthcare"] = new[] { "pharmacy", "cvs", "walgreens", "doctor", "hospital", "medical", "dental", "vision", "clinic", "health", "urgent care", "quest diagnostics", "labcorp", "medicine", "vitamin", "supplement", "omeprazole", "ibuprofen", "tylenol", "advil", "motrin", "allegra", "zyrtec", "claritin", "pepto", "tums", "prilosec", "nexium", "basic care", "allergy", "allergist", "dermatology", "dermatologist", "optometrist", "ophthalmology", "pediatric", "orthopedic", "chiropractor", "physical therapy", "rite aid", "careplus", "minuteclinic", "teladoc", "zocdoc", "one medical", "kaiser", "blue cross", "aetna", "cigna", "humana", "anthem" },

        // Household Supplies
        ["Household"] = new[] { "toilet paper", "paper towel", "tissue", "napkin", "cleaning", "detergent", "laundry", "dish soap", "dishwasher", "sponge", "trash bag", "garbage bag", "air freshener", "candle", "light bulb", "battery", "scott", "charmin", "bounty", "lysol", "clorox", "dawn", "tide", "gain", "cascade", "finish" },

        // Pets
        ["Pets"] = new[] { "pet", "dog", "cat", "puppy", "kitten", "pet food", "kibble", "treats", "leash", "collar", "litter", "pee pad", "chew toy", "chewy.com", "chewy" },

        // Financial
        ["Insurance"] = new[] { "insurance", "geico", "progressive", "state farm", "allstate", "liberty mutual", "farmers", "usaa", "nationwide" },
        ["Rent"] = new[] { "rent", "apartment", "lease", "landlord", "property management" },
        ["Mortgage"] = new[] { "mortgage", "home loan" },
        ["Salary"] = new[] { "payroll", "salary", "direct deposit", "wages", "paycheck" },
        ["Interest"] = new[] { "interest", "dividend", "yield" },
        ["Refund"] = new[] { "refund", "rebate", "cashback", "return" },
        ["Transfer"] = new[] { "transfer", "venmo", "zelle", "paypal", "cash app", "wire" },

        // Office & Software
        ["Office Supplies"] = new[] { "office", "staples", "office depot", "office max" },
        ["Software"] = new[] { "software", "adobe", "microsoft", "google", "dropbox", "zoom", "slack", "twilio", "sendgrid", "mailchimp", "hubspot", "salesforce", "aws", "azure", "heroku", "digitalocean", "cloudflare" },
        ["Advertising"] = new[] { "advertising", "ad spend", "facebook ads", "google ads", "marketing" },

        // SaaS & Business (more specific)
        ["Business Services"] = new[] { "twilio", "sendgrid", "stripe", "square", "quickbooks", "intuit", "xero", "freshbooks", "gusto", "paychex", "adp" },

        // Charity & Donations
        ["Donations"] = new[] { "donation", "donate", "charity", "charitable", "nonprofit", "non-profit", "salvation army", "salv army", "goodwill", "red cross", "united way", "habitat for humanity", "st jude", "wounded warrior", "make a wish", "toys for tots", "feeding america", "world vision", "unicef", "amnesty", "greenpeace", "sierra club", "aspca", "humane society", "go fund me", "gofundme" },
        ["Charity"] = new[] { "salvation army", "salv army", "goodwill", "red cross", "united way", "habitat humanity", "st jude", "wounded warrior", "toys for tots" },

        // Shopping & Retail
        ["Discount Stores"] = new[] { "dollar tree", "dollar general", "family dollar", "five below", "big lots", "99 cents", "99 cent", "bargain", "discount", "closeout", "ollie's", "ollies", "tuesday morning", "dd's discounts", "rainbow shops" },
        ["Alcohol & Bars"] = new[] { "wine", "liquor", "beer", "bar", "pub", "brewery", "spirits", "tavern", "lounge", "cocktail", "total wine", "abc store", "bevmo", "binny's", "spec's", "goody goody" },

        // Fitness
        ["Fitness"] = new[] { "gym", "fitness", "planet fitness", "la fitness", "anytime fitness", "24 hour fitness", "gold's gym", "crossfit", "orangetheory", "f45", "equinox", "lifetime fitness", "ymca", "ywca", "peloton", "beachbody", "rising tide fitness" },
        ["Gym"] = new[] { "gym", "fitness center", "planet fitness", "la fitness", "anytime fitness", "gold's gym", "ymca" },

        // Education
        ["Education"] = new[] { "tuition", "school", "college", "university", "textbook", "chegg", "coursera", "udemy", "skillshare", "masterclass", "linkedin learning", "brilliant.org", "khan academy", "duolingo" },

        // Travel
        ["Travel"] = new[] { "hotel", "motel", "airbnb", "vrbo", "booking.com", "expedia", "hotels.com", "marriott", "hilton", "hyatt", "ihg", "wyndham", "best western", "holiday inn", "hampton inn", "courtyard", "residence inn", "doubletree" },
        ["Airfare"] = new[] { "airline", "airlines", "flight", "delta", "united", "american airlines", "southwest", "jetblue", "spirit", "frontier", "alaska air", "hawaiian air" },

        // Home & Garden
        ["Home Improvement"] = new[] { "home depot", "menards", "ace hardware", "true value", "harbor freight", "northern tool", "tractor supply", "floor decor", "lumber", "sherwin williams", "benjamin moore", "ppg paints" },

        // Electronics
        ["Electronics"] = new[] { "best buy", "micro center", "newegg", "b&h photo", "apple store", "samsung", "gamestop", "radioshack" },

        // Health & Beauty
        ["Personal Care"] = new[] { "ulta", "sephora", "sally beauty", "bath body works", "the body shop", "lush", "salon", "spa", "hair", "nails", "manicure", "pedicure", "barber", "supercuts", "great clips", "sport clips" },

        // E-commerce
        ["Online Shopping"] = new[] { "amazon", "ebay", "etsy", "wayfair", "overstock", "wish.com", "aliexpress", "temu", "shein", "tiktok shop" }
    };

    /// <inheritdoc />
    public async Task<CategorizationSuggestionDto?> CategorizeAsync(
        CategorizationContextDto context,
        CancellationToken ct = default)
    {
        try
        {
            // Every return path in this method, including the catch, yields a non-null suggestion,
            // which CategorizeBatchAsync relies on when it fills its result array.
            _logger.LogDebug("[KeywordProvider] CategorizeAsync called for '{PayeeName}'", context.PayeeName);

            // Served from the cache while it is fresh; see GetCategoriesAsync for the five-minute
            // rule and for why an empty list is never kept.
            var categories = await GetCategoriesAsync(ct);
            _logger.LogDebug("[KeywordProvider] Loaded {Count} categories from database", categories.Count);

            // With no categories, neither matching step can produce an id, and no new-category
            // proposal is attempted either, even though that step does not need the list.
            if (categories.Count == 0)
            {
                _logger.LogWarning("[KeywordProvider] NO CATEGORIES AVAILABLE! Cannot perform keyword matching.");
                return CreateEmptySuggestion();
            }

            // Log first 5 categories to verify they're real
            var sampleCategories = categories.Take(5).Select(c => c.Name);
            _logger.LogDebug("[KeywordProvider] Sample categories: {Categories}", string.Join(", ", sampleCategories));

            // OriginalPayeeName is preferred when set, and PayeeName is used otherwise. A null
            // memo becomes an empty string, so for payee "Kroger #123" with no memo the text is
            // "kroger #123 " with a trailing space. All later comparisons are case-insensitive as
            // well, so lowercasing mainly keeps log output uniform.
            var payeeLower = (context.OriginalPayeeName ?? context.PayeeName).ToLowerInvariant();
            var memoLower = context.Memo?.ToLowerInvariant() ?? "";
            var searchText = $"{payeeLower} {memoLower}";

            _logger.LogDebug("[KeywordProvider] Search text: '{SearchText}'", searchText);

            // First try to match existing category names directly - THIS MUST TAKE PRIORITY
            _logger.LogDebug("[KeywordProvider] Trying direct category name match...");
            // A direct name hit returns at 0.75 confidence even when a keyword match would have
            // scored 0.80, because keyword matching is never reached once this step succeeds.
            var directMatch = FindDirectCategoryMatch(categories, searchText);
            if (directMatch != null)
            {
                _logger.LogDebug("[KeywordProvider] DIRECT MATCH found: '{Category}' (confidence: {Confidence:P0})",
                    directMatch.SuggestedCategoryName, directMatch.Confidence);
                return directMatch;
            }
            _logger.LogDebug("[KeywordProvider] No direct category match found");

            // Then try keyword-based matching
            _logger.LogDebug("[KeywordProvider] Trying keyword-based matching...");
            // The amount is passed along, but the outcome is decided by the search text alone.
            var keywordMatch = FindKeywordMatch(categories, searchText, context.Amount);
            if (keywordMatch != null)
            {
                _logger.LogDebug("[KeywordProvider] KEYWORD MATCH found: '{Category}' (confidence: {Confidence:P0})",
                    keywordMatch.SuggestedCategoryName, keywordMatch.Confidence);
                return keywordMatch;
            }
            _logger.LogDebug("[KeywordProvider] No keyword match found");

            // If no match, try to suggest a new category based on known patterns
            _logger.LogDebug("[KeywordProvider] Trying new category suggestion...");
            // Reached only when no existing category could be tied to the text, so this proposal
            // never duplicates a match found above.
            var newCategorySuggestion = SuggestNewCategory(searchText, context.Amount);
            if (newCategorySuggestion != null)
            {
                _logger.LogDebug("[KeywordProvider] NEW CATEGORY suggestion: '{Category}' (confidence: {Confidence:P0})",
                    newCategorySuggestion.SuggestedCategoryName, newCategorySuggestion.Confidence);
                return newCategorySuggestion;
            }

            _logger.LogDebug(
                "[KeywordProvider] No match found for '{PayeeName}' - returning empty suggestion",
                context.PayeeName);

            // Falls through to here when the text has no keyword of six or more characters, or
            // when it contains an excluded banking phrase.
            return CreateEmptySuggestion();
        }
        catch (Exception ex)
        {
            // Failures from the repository, regex matching or cancellation inside the try are
            // logged as warnings and converted into the empty suggestion rather than thrown to the
            // caller.
            _logger.LogWarning(ex, "Error during keyword categorization for '{Payee}'", context.PayeeName);
            return CreateEmptySuggestion();
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<CategorizationSuggestionDto>> CategorizeBatchAsync(
        IReadOnlyList<CategorizationContextDto> contexts,
        CancellationToken ct = default,
        IProgress<(int completed, int total, int retriesUsed)>? progress = null)
    {
        // Results keep the same index as their input contexts. An empty list returns an empty
        // array without any progress report.
        var results = new CategorizationSuggestionDto[contexts.Count];

        for (int i = 0; i < contexts.Count; i++)
        {
            // Cancellation is checked between items, so an item already in progress finishes
            // before the loop throws.
            ct.ThrowIfCancellationRequested();
            // Items are processed one at a time in order, each through the full single-item path,
            // sharing the same cached category list.
            results[i] = await CategorizeAsync(contexts[i], ct);
            // Reports after each item, so for three contexts the first two values go (1,3), (2,3),
            // (3,3); the third value is filled with the same i + 1.
            progress?.Report((i + 1, contexts.Count, i + 1));
        }

        return results;
    }

    /// <summary>
    /// Returns the first eligible category, in repository order, whose whole name appears as a word
    /// in the search text, or null when none does.
    /// </summary>
    private CategorizationSuggestionDto? FindDirectCategoryMatch(
        IReadOnlyList<Category> categories,
        string searchText)
    {
        // System categories, balance-sheet types and Transfer categories are never suggested by a
        // direct name match.
        foreach (var category in categories.Where(c => !c.IsSystem && !c.Type.IsBalanceSheet() && c.Type != CategoryType.Transfer))
        {
            // Names shorter than five characters, such as "Gas" or "Pets", are skipped, so short
            // generic names can only be reached through keyword matching.
            var categoryName = category.Name.ToLowerInvariant();

            // Require minimum length of 5 to avoid false positives
            if (categoryName.Length < 5)
                continue;

            // Match requires the category name to be a complete word in the search text
            // Use word boundary regex to prevent matching inside longer words
            var pattern = $@"\b{Regex.Escape(categoryName)}\b";
            // With the escaped name wrapped in \b, "coffee" matches "joe's coffee shop" but not
            // "coffeehouse". The whole-word effect holds only when the name starts and ends with a
            // letter, digit or underscore, since \b next to a symbol needs a word character on the
            // other side.
            if (Regex.IsMatch(searchText, pattern, RegexOptions.IgnoreCase))
            {
                _logger.LogDebug("Direct category match: '{SearchText}' contains '{Category}' (word boundary)",
                    searchText, category.Name);

                // The id, name and full path all come from the repository category, so the caller
                // can apply the result directly.
                return new CategorizationSuggestionDto
                {
                    SuggestedCategoryId = category.Id.Value,
                    SuggestedCategoryName = category.Name,
                    SuggestedCategoryFullPath = category.GetFullPath(),
                    SuggestedBusinessType = BusinessType.None,
                    Confidence = 0.75m, // High confidence for name match
                    Reasoning = $"Payee contains category name '{category.Name}'",
                    ProviderName = Name,
                    ProviderTier = Tier
                };
            }
        }

        return null;
    }

    private CategorizationSuggestionDto? FindKeywordMatch(
        IReadOnlyList<Category> categories,
        string searchText,
        decimal amount)
    {
        // Log any excluded phrase found in the search text
        foreach (var excluded in ExcludedPhrases)
        {
            // This loop only logs. The actual effect of excluded phrases happens per keyword
            // below, where keywords of five characters or fewer are skipped.
            if (searchText.Contains(excluded, StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogDebug("Skipping keyword match for '{SearchText}' - contains excluded phrase '{Excluded}'",
                    searchText, excluded);
            }
        }

        // Find best matching keyword
        CategorizationSuggestionDto? bestMatch = null;
        // The score is simply the length of the matched keyword, so the longest matching keyword
        // across all table entries wins.
        var bestScore = 0;
        var bestKeyword = "";

        // Entries are visited in the dictionary's enumeration order. Because the comparison below
        // uses a strict greater-than, equal-length matches keep the earlier entry.
        foreach (var (categoryType, keywords) in CommonKeywords)
        {
            foreach (var keyword in keywords)
            {
                // Skip short, generic keywords if the search text contains excluded phrases
                if (keyword.Length <= 5 && ContainsExcludedPhrase(searchText))
                {
                    // For text such as "automatic payment geico", "geico" (five characters) is
                    // skipped, while "progressive" (eleven characters) would still be tried.
                    // ContainsExcludedPhrase is re-evaluated for each short keyword.
                    continue;
                }

                // For short keywords (4 chars or less), require word boundary matching
                // For longer keywords, substring matching is acceptable
                var isMatch = MatchesKeyword(searchText, keyword);

                // A keyword hit alone is not enough; an existing category must also correspond to
                // the table key, or the hit is discarded.
                if (isMatch)
                {
                    // Picks the first non-balance-sheet, non-Transfer category whose name or full
                    // path contains the key as a substring, case-insensitively. The key "Gas"
                    // therefore also matches a category named "Gas & Fuel", and "Parts" matches
                    // "Auto Parts". Unlike the direct match, system categories are not excluded
                    // here.
                    var matchedCategory = categories.FirstOrDefault(c =>
                        !c.Type.IsBalanceSheet() &&
                        c.Type != CategoryType.Transfer &&
                        (c.Name.Contains(categoryType, StringComparison.OrdinalIgnoreCase) ||
                         c.GetFullPath().Contains(categoryType, StringComparison.OrdinalIgnoreCase)));

                    // A longer keyword replaces the current best only when it also resolved to a
                    // category, so a long keyword with no matching category cannot displace a
                    // shorter one that did.
                    if (matchedCategory != null && keyword.Length > bestScore)
                    {
                        bestScore = keyword.Length;
                        bestKeyword = keyword;
                        // Confidence tiers by keyword length: 10 or more characters gives 0.80
                        // (for example "trader joe"), 6 to 9 gives 0.70 ("kroger"), 4 or 5 gives
                        // 0.60 ("aldi"), and shorter keywords give 0.55 ("heb").
                        bestMatch = new CategorizationSuggestionDto
                        {
                            SuggestedCategoryId = matchedCategory.Id.Value,
                            SuggestedCategoryName = matchedCategory.Name,
                            SuggestedCategoryFullPath = matchedCategory.GetFullPath(),
                            SuggestedBusinessType = BusinessType.None,
                            Confidence = keyword.Length >= 10 ? 0.80m :
                                        keyword.Length >= 6 ? 0.70m :
                                        keyword.Length >= 4 ? 0.60m : 0.55m,
                            Reasoning = $"Keyword '{keyword}' matches category type",
                            ProviderName = Name,
                            ProviderTier = Tier
                        };
                    }
                }
            }
        }

        // Logged once for the final winner rather than for every intermediate improvement.
        if (bestMatch != null)
        {
            _logger.LogDebug("Keyword match: '{Keyword}' -> '{Category}' (score: {Score}, confidence: {Confidence})",
                bestKeyword, bestMatch.SuggestedCategoryName, bestScore, bestMatch.Confidence);
        }

        return bestMatch;
    }

    /// <summary>
    /// Checks if the search text contains any excluded phrase.
    /// </summary>
    private static bool ContainsExcludedPhrase(string searchText)
    {
        // Uses substring containment, so "automatic" also fires inside "automatically". The method
        // returns true at the first phrase found.
        foreach (var excluded in ExcludedPhrases)
        {
            if (searchText.Contains(excluded, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks if a keyword matches the search text with appropriate matching strategy.
    /// Short keywords (4 chars or less) require word boundary matching to prevent
    /// false positives like "car" matching "carlson".
    /// </summary>
    private static bool MatchesKeyword(string searchText, string keyword)
    {
        // For short keywords, require word boundary matching
        // This prevents "car" from matching "carlson", "card", "careful", etc.
        if (keyword.Length <= 4)
        {
            // Keywords of four characters or fewer get escaped \b boundaries, so "bus" does not
            // fire inside "business" and "cat" does not fire inside "catering". Longer keywords
            // use plain containment, so "market" matches "supermarket". The five-character "shell"
            // also matches inside "shellfish".
            var pattern = $@"\b{Regex.Escape(keyword)}\b";
            return Regex.IsMatch(searchText, pattern, RegexOptions.IgnoreCase);
        }

        // For longer keywords, substring matching is acceptable
        return searchText.Contains(keyword, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Proposes a category that does not exist yet, named after the table key of the longest
    /// matching keyword. It returns null when the text has excluded phrases or no match reaches six
    /// characters.
    /// </summary>
    private CategorizationSuggestionDto? SuggestNewCategory(string searchText, decimal amount)
    {
        // Skip if contains excluded phrase
        if (ContainsExcludedPhrase(searchText))
        {
            // Any excluded phrase blocks a proposal outright. For example, "direct deposit acme"
            // would otherwise propose "Salary" from the fourteen-character keyword "direct
            // deposit".
            _logger.LogDebug("Skipping new category suggestion for '{SearchText}' - contains excluded phrase", searchText);
            return null;
        }

        // Check if transaction matches known patterns that don't have categories yet
        // Return structured data the UI can use to create the category easily

        // Suggested new category based on pattern matching
        string? suggestedCategoryType = null;
        string? suggestedParent = null;
        var bestMatchScore = 0;
        var matchedKeyword = "";

        // Only these three keys place the proposal under "Income"; every other key goes under
        // "Expenses".
        var incomeCategories = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Salary", "Interest", "Refund" };

        // The Transfer key is skipped here, so "venmo" or "zelle" never leads to a proposed
        // category. Keyword matching above still visits that key but filters out Transfer-type
        // categories.
        foreach (var (categoryType, keywords) in CommonKeywords)
        {
            // Skip Transfer category - payee names don't indicate transfers
            if (string.Equals(categoryType, "Transfer", StringComparison.OrdinalIgnoreCase))
                continue;

            foreach (var keyword in keywords)
            {
                var isMatch = MatchesKeyword(searchText, keyword);

                // Ties keep the first key enumerated. For "netflix.com", "netflix" (seven
                // characters) appears under both Entertainment and Streaming, and the earlier
                // entry is kept.
                if (isMatch && keyword.Length > bestMatchScore)
                {
                    bestMatchScore = keyword.Length;
                    matchedKeyword = keyword;
                    suggestedCategoryType = categoryType;
                }
            }
        }

        // Only suggest a new category if we found a strong match (6+ char keyword)
        if (bestMatchScore >= 6)
        {
            // A non-null key is guaranteed here, since a score of six or more is only ever set
            // together with the key.
            suggestedParent = incomeCategories.Contains(suggestedCategoryType) ? "Income" : "Expenses";

            _logger.LogDebug(
                "Suggesting new category: '{CategoryType}' under '{Parent}' (keyword: {Keyword})",
                suggestedCategoryType, suggestedParent, matchedKeyword);

            // The id stays null and IsNewCategorySuggestion is set, so the caller can create the
            // category from the name and parent. For "netflix.com" the result is "Entertainment"
            // with path "Expenses:Entertainment". A key containing a colon, such as
            // "Utilities:Phone", produces "Expenses:Utilities:Phone".
            return new CategorizationSuggestionDto
            {
                SuggestedCategoryId = null, // No existing category
                SuggestedCategoryName = suggestedCategoryType,
                SuggestedCategoryFullPath = $"{suggestedParent}:{suggestedCategoryType}",
                SuggestedParentCategoryName = suggestedParent,
                SuggestedBusinessType = BusinessType.None,
                Confidence = 0.60m,
                Reasoning = $"Keyword '{matchedKeyword}' suggests '{suggestedCategoryType}' category",
                ProviderName = Name,
                ProviderTier = Tier,
                IsNewCategorySuggestion = true
            };
        }

        return null;
    }

    private CategorizationSuggestionDto CreateEmptySuggestion()
    {
        // Zero confidence with a null name and id marks "no answer" while still naming this
        // provider and its tier. It is returned when there are no categories, when nothing
        // matches, or when an error occurs.
        return new CategorizationSuggestionDto
        {
            SuggestedCategoryId = null,
            SuggestedCategoryName = null,
            SuggestedCategoryFullPath = null,
            SuggestedBusinessType = BusinessType.None,
            Confidence = 0.0m,
            Reasoning = "No keyword match found",
            ProviderName = Name,
            ProviderTier = Tier
        };
    }

    /// <summary>
    /// Uses double-checked caching: a lock-free freshness check first, then the same check again
    /// under the semaphore so that concurrent callers who waited do not reload what another caller
    /// just loaded.
    /// </summary>
    private async Task<IReadOnlyList<Category>> GetCategoriesAsync(CancellationToken ct)
    {
        // Return cached categories if still valid
        if (_categoriesCache != null && DateTime.UtcNow < _cacheExpiry)
        {
            _logger.LogDebug(
                "[KeywordProvider] Using cached categories ({Count} categories, expires {Expiry})",
                _categoriesCache.Count, _cacheExpiry);
            return _categoriesCache;
        }

        _logger.LogDebug("[KeywordProvider] Cache miss/expired, loading categories from repository...");

        // If the token is cancelled while waiting, the resulting exception reaches
        // CategorizeAsync, whose catch turns it into an empty suggestion.
        await _cacheLock.WaitAsync(ct);
        try
        {
            // Double-check after acquiring lock
            if (_categoriesCache != null && DateTime.UtcNow < _cacheExpiry)
            {
                _logger.LogDebug("[KeywordProvider] Cache populated by another thread, using cached categories");
                return _categoriesCache;
            }

            // Materialized into a list so that later enumerations by the matching steps do not
            // repeat the repository query.
            _categoriesCache = (await _categoryRepository.GetAllAsync(ct)).ToList();

            // Only cache if we got a valid result (non-empty)
            // Don't lock in an empty result for 5 minutes
            if (_categoriesCache.Count == 0)
            {
                _logger.LogWarning(
                    "[KeywordProvider] CategoryRepository returned 0 categories - NOT caching (will retry)");
                // The empty list is still stored, but with the expiry at MinValue the next call
                // fails the freshness check and queries the repository again, instead of keeping
                // an empty result for five minutes.
                _cacheExpiry = DateTime.MinValue; // Don't cache empty results
            }
            else
            {
                // The lifetime is a fixed five minutes in UTC from load time. Category changes
                // made in that window are not seen unless InvalidateCache is called.
                _cacheExpiry = DateTime.UtcNow.AddMinutes(5);
                _logger.LogDebug("[KeywordProvider] Loaded {Count} categories from repository (cache expires {Expiry})",
                    _categoriesCache.Count, _cacheExpiry);
            }

            return _categoriesCache;
        }
        finally
        {
            // Released in finally, so a repository exception does not leave the semaphore held and
            // block every later refresh.
            _cacheLock.Release();
        }
    }
}
