using System.Text.Json;
using System.Text.RegularExpressions;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Validation;

/// <summary>
/// Validates LLM categorization responses.
/// </summary>
public class CategorizationValidator : ICategorizationValidator
{
    /// <summary>
    /// Minimum confidence threshold. Responses below this are considered unreliable
    /// and rejected entirely (no categorization).
    /// </summary>
    private const decimal ConfidenceFloor = 0.70m;

    private const double FuzzyMatchThreshold = 0.80; // 80% similarity threshold

    /// <summary>
    /// Common merchant-to-category synonym dictionary. Maps common merchant keywords
    /// or category references to their likely chart-of-account names.
    /// Used as a fallback when no exact or fuzzy match exists in the allowed category list.
    /// </summary>
    private static readonly Dictionary<string, string[]> CategorySynonyms =
        new(StringComparer.OrdinalIgnoreCase)
        {
            // Telecom / Internet
            { "Internet", new[] { "Internet & Phone", "Software & Subscriptions", "Utilities", "Internet Service", "Phone & Internet" } },
            { "Phone", new[] { "Internet & Phone", "Phone & Internet", "Mobile Phone", "Cell Phone" } },
            { "Tech", new[] { "Electronics", "Software & Subscriptions", "Technology" } },
            { "Software", new[] { "Software & Subscriptions", "Apps", "Technology" } },
            { "Subscription", new[] { "Software & Subscriptions", "Streaming Services", "Memberships", "Subscriptions" } },
            { "Subscriptions", new[] { "Software & Subscriptions", "Streaming Services", "Memberships" } },

            // Food (plural / singular handling)
            { "Food", new[] { "Groceries", "Fast Food", "Dining Out", "Food & Dining", "Restaurants", "Meals" } },
            { "Restaurant", new[] { "Dining Out", "Restaurants", "Fast Food", "Meals & Entertainment" } },
            { "Restaurants", new[] { "Dining Out", "Restaurants", "Fast Food", "Meals & Entertainment" } },
            { "Dining", new[] { "Dining Out", "Restaurants", "Meals & Entertainment" } },
            { "Meals", new[] { "Meals & Entertainment", "Dining Out", "Fast Food", "Restaurants" } },
            { "Cafe", new[] { "Coffee & Cafes", "Dining Out", "Fast Food" } },
            { "Coffee", new[] { "Coffee & Cafes", "Dining Out" } },

            // Transportation / Auto
            { "Gas", new[] { "Gas & Fuel", "Auto & Transport", "Fuel", "Auto" } },
            { "Fuel", new[] { "Gas & Fuel", "Auto & Transport", "Auto" } },
            { "Auto", new[] { "Auto & Transport", "Auto Maintenance", "Gas & Fuel", "Car" } },
            { "Car", new[] { "Auto & Transport", "Auto Maintenance", "Gas & Fuel" } },
            { "Transportation", new[] { "Auto & Transport", "Public Transit", "Rideshare/Taxi" } },
            { "Transit", new[] { "Public Transit", "Auto & Transport", "Rideshare/Taxi" } },

            // Utilities
            { "Utilities", new[] { "Electric", "Water & Sewer", "Internet & Phone", "Gas & Electric", "Utility" } },
            { "Utility", new[] { "Electric", "Water & Sewer", "Internet & Phone", "Utilities" } },
            { "Electric", new[] { "Electric", "Utilities", "Gas & Electric" } },
            { "Water", new[] { "Water & Sewer", "Utilities" } },

            // Entertainment
            { "Entertainment", new[] { "Streaming Services", "Games & Apps", "Movies & Shows", "Hobbies", "Meals & Entertainment" } },
            { "Streaming", new[] { "Streaming Services", "Software & Subscriptions", "Entertainment" } },
            { "Games", new[] { "Games & Apps", "Entertainment", "Hobbies" } },
            { "Gaming", new[] { "Games & Apps", "Entertainment", "Hobbies" } },

            // Shopping
            { "Shopping", new[] { "General Merchandise", "Clothing", "Home Goods", "Online Shopping", "Retail" } },
            { "Retail", new[] { "Shopping", "General Merchandise", "Clothing" } },
            { "Store", new[] { "Shopping", "General Merchandise", "Retail" } },
            { "Online", new[] { "Online Shopping", "Shopping", "General Merchandise" } },

            // Healthcare
            { "Medical", new[] { "Doctor", "Pharmacy", "Health & Medical", "Healthcare", "Medical" } },
            { "Healthcare", new[] { "Health & Medical", "Doctor", "Pharmacy", "Medical" } },
            { "Health", new[] { "Health & Medical", "Doctor", "Pharmacy", "Health Insurance" } },
            { "Pharmacy", new[] { "Pharmacy", "Health & Medical", "Medical" } },
            { "Doctor", new[] { "Doctor", "Health & Medical", "Medical" } },

            // Insurance
            { "Insurance", new[] { "Health Insurance", "Auto Insurance", "Life Insurance", "Home Insurance", "Insurance" } },

            // Financial
            { "Bank", new[] { "Bank Fees", "Financial", "Banking" } },
            { "Banking", new[] { "Bank Fees", "Financial", "Bank" } },
            { "Finance", new[] { "Financial", "Bank Fees", "Investment" } },
            { "Financial", new[] { "Financial", "Bank Fees", "Investment" } },
            { "Investment", new[] { "Investment", "Financial", "Stocks" } },
            { "Transfer", new[] { "Transfer Between Accounts", "Bank Transfer", "Transfer" } },

            // Housing
            { "Home", new[] { "Home Goods", "Home Improvement", "Mortgage/Rent", "Home Maintenance" } },
            { "Rent", new[] { "Mortgage/Rent", "Housing", "Rent" } },
            { "Mortgage", new[] { "Mortgage/Rent", "Housing" } },
            { "Housing", new[] { "Mortgage/Rent", "Housing", "Home" } },

            // Personal care
            { "Personal", new[] { "Personal Care", "Self Care", "Personal" } },

            // Fitness
            { "Fitness", new[] { "Fitness & Gym", "Health & Fitness", "Gym" } },
            { "Gym", new[] { "Fitness & Gym", "Health & Fitness" } },

            // Pets
            { "Pet", new[] { "Pet Supplies", "Pets", "Veterinary" } },
            { "Pets", new[] { "Pet Supplies", "Pets", "Veterinary" } },

            // Travel
            { "Travel", new[] { "Travel", "Hotels", "Airfare", "Vacation" } },
            { "Hotel", new[] { "Hotels", "Travel", "Lodging" } },
            { "Hotels", new[] { "Hotels", "Travel", "Lodging" } },
            { "Flight", new[] { "Airfare", "Travel", "Flights" } },
            { "Airfare", new[] { "Airfare", "Travel", "Flights" } }
        };

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        AllowTrailingCommas = true,
        ReadCommentHandling = JsonCommentHandling.Skip
    };

    public ValidationResult Validate(string rawResponse,
        IReadOnlyList<string> allowedCategories,
        IReadOnlyList<string> allowedAccounts,
        string providerName,
        int providerTier)
    {
        if (string.IsNullOrWhiteSpace(rawResponse))
            return new ValidationResult(false, null, "Empty response");

        try
        {
            // Extract JSON from potential markdown code blocks
            var json = ExtractJson(rawResponse);
            if (string.IsNullOrEmpty(json))
                return new ValidationResult(false, null, "No JSON found in response");

            // Sanitize common LLM formatting issues
            json = SanitizeJson(json);

            // Parse the response
            var parsed = JsonSerializer.Deserialize<LlmCategorizationResponse>(json, JsonOptions);
            if (parsed == null)
                return new ValidationResult(false, null, "Failed to parse JSON");

            return BuildSuggestionFromParsed(parsed, allowedCategories, allowedAccounts, providerName, providerTier);
        }
        catch (JsonException ex)
        {
            return new ValidationResult(false, null, $"JSON parse error: {ex.Message}");
        }
        catch (Exception ex)
        {
            return new ValidationResult(false, null, $"Validation error: {ex.Message}");
        }
    }

    public ValidationResult[] ValidateBatch(
        string rawResponse,
        int expectedCount,
        IReadOnlyList<string> allowedCategories,
        IReadOnlyList<string> allowedAccounts,
        string providerName,
        int providerTier)
    {
        var results = new ValidationResult[expectedCount];

        // Initialize all to failed
        for (int i = 0; i < expectedCount; i++)
        {
            results[i] = new ValidationResult(false, CategorizationSuggestionDto.Empty, "Not processed");
        }

        if (string.IsNullOrWhiteSpace(rawResponse))
            return results;

        try
        {
            var json = ExtractJsonArray(rawResponse);
            if (string.IsNullOrEmpty(json))
            {
                // No array wrapper found, fall back to individual object parsing
                return ParseIndividualObjects(rawResponse, expectedCount, allowedCategories, allowedAccounts, providerName, providerTier);
            }

            json = SanitizeJson(json);

            List<LlmBatchCategorizationResponse>? parsed;
            try
            {
                parsed = JsonSerializer.Deserialize<List<LlmBatchCategorizationResponse>>(json, JsonOptions);
            }
            catch (JsonException)
            {
                // Array parsing failed (unescaped quotes, malformed JSON), try individual objects
                return ParseIndividualObjects(json, expectedCount, allowedCategories, allowedAccounts, providerName, providerTier);
            }

            if (parsed == null)
                return results;

            foreach (var item in parsed)
            {
                var index = item.Index;
                if (index < 0 || index >= expectedCount)
                    continue;

                var validation = BuildSuggestionFromParsed(
                    new LlmCategorizationResponse
                    {
                        Category = item.Category,
                        CategoryName = item.CategoryName,
                        Confidence = item.Confidence,
                        Reasoning = item.Reasoning,
                        IsTransfer = item.IsTransfer,
                        TransferAccountName = item.TransferAccountName,
                        IsNewCategory = item.IsNewCategory
                    },
                    allowedCategories, allowedAccounts, providerName, providerTier);
                results[index] = validation;
            }
        }
        catch (Exception)
        {
            // Return the results collected so far if parsing fails
        }

        return results;
    }

    /// <summary>
    /// Fallback: parse individual {...} JSON objects from text response.
    /// Handles models that output objects separated by newlines instead of an array.
    /// Also unescapes quotes that the model double-escaped.
    /// </summary>
    private ValidationResult[] ParseIndividualObjects(
        string rawResponse,
        int expectedCount,
        IReadOnlyList<string> allowedCategories,
        IReadOnlyList<string> allowedAccounts,
        string providerName,
        int providerTier)
    {
        var results = new ValidationResult[expectedCount];
        for (int i = 0; i < expectedCount; i++)
        {
            results[i] = new ValidationResult(false, CategorizationSuggestionDto.Empty, "Not processed");
        }

        // Match flat { ... } objects that contain an "index" field.
        var objectPattern = new Regex(
            @"\{[^{}]*""index""\s*:\s*(\d+)[^{}]*\}",
            RegexOptions.Singleline);
        var matches = objectPattern.Matches(rawResponse);
        foreach (Match match in matches)
        {
            try
            {
                var objJson = match.Value;
                // Unescape quotes that the LLM may have double-escaped
                if (objJson.Contains("\\\""))
                {
                    objJson = objJson.Replace("\\\"", "\"").Replace("\\\\", "\\");
                }

                var parsed = JsonSerializer.Deserialize<LlmBatchCategorizationResponse>(objJson, JsonOptions);
                if (parsed == null) continue;
                var index = parsed.Index;
                if (index < 0 || index >= expectedCount) continue;
                var validation = BuildSuggestionFromParsed(
                    new LlmCategorizationResponse
                    {
                        Category = parsed.Category,
                        CategoryName = parsed.CategoryName,
                        Confidence = parsed.Confidence,
                        Reasoning = parsed.Reasoning,
                        IsTransfer = parsed.IsTransfer,
                        TransferAccountName = parsed.TransferAccountName,
                        IsNewCategory = parsed.IsNewCategory
                    },
                    allowedCategories, allowedAccounts, providerName, providerTier);
                results[index] = validation;
            }
            catch
            {
                // Skip malformed objects
            }
        }

        return results;
    }

    private ValidationResult BuildSuggestionFromParsed(
        LlmCategorizationResponse parsed,
        IReadOnlyList<string> allowedCategories,
        IReadOnlyList<string> allowedAccounts,
        string providerName,
        int providerTier)
    {
        // Check for transfer
        if (parsed.IsTransfer)
        {
            return BuildTransferSuggestion(parsed, allowedAccounts, providerName, providerTier);
        }

        // Check confidence threshold
        if (parsed.Confidence < ConfidenceFloor)
        {
            return new ValidationResult(true, CategorizationSuggestionDto.Empty,
                "Below confidence threshold");
        }

        var categoryName = parsed.ResolvedCategory;
        if (string.IsNullOrWhiteSpace(categoryName))
        {
            return new ValidationResult(true, CategorizationSuggestionDto.Empty, "No category suggested");
        }

        // Normalize and validate category against allowed list
        var matchedCategory = FindOrMatchCategory(categoryName, allowedCategories);
        if (matchedCategory == null)
        {
            // Category not in allowed list - could be a new category suggestion
            if (parsed.IsNewCategory)
            {
                return BuildNewCategorySuggestion(parsed, providerName, providerTier);
            }
            return new ValidationResult(true, CategorizationSuggestionDto.Empty,
                $"Unknown category: {categoryName}");
        }

        // Apply tier-based confidence cap: Tier 3 is capped at 0.9,
        // Tier 4 at 0.92, all other tiers at 0.95.
        // This ensures no single model is treated as infallible.
        var tierCap = providerTier switch
        {
            3 => 0.90m,
            4 => 0.92m,
            _ => 0.95m
        };

        var dto = new CategorizationSuggestionDto
        {
            SuggestedCategoryName = GetCategoryName(matchedCategory),
            SuggestedCategoryFullPath = matchedCategory,
            Confidence = Math.Min(parsed.Confidence, tierCap),
            Reasoning = parsed.Reasoning ?? "AI suggestion",
            ProviderName = providerName,
            ProviderTier = providerTier,
            SuggestedBusinessType = BusinessType.Personal,
            IsNewCategorySuggestion = false,
            IsTransferSuggestion = false
        };

        return new ValidationResult(true, dto);
    }

    private ValidationResult BuildTransferSuggestion(
        LlmCategorizationResponse parsed,
        IReadOnlyList<string> allowedAccounts,
        string providerName,
        int providerTier)
    {
        if (parsed.Confidence < ConfidenceFloor)
        {
            return new ValidationResult(true, CategorizationSuggestionDto.Empty,
                "Transfer confidence below threshold");
        }

        // Try to match the account
        var matchedAccount = FindOrMatchAccount(parsed.TransferAccountName, allowedAccounts);

        var dto = new CategorizationSuggestionDto
        {
            SuggestedCategoryName = "Transfer",
            SuggestedCategoryFullPath = "Transfer",
            Confidence = Math.Min(parsed.Confidence, 0.85m), // Transfers are harder to detect, cap lower
            Reasoning = parsed.Reasoning ?? "Transfer detected",
            ProviderName = providerName,
            ProviderTier = providerTier,
            SuggestedBusinessType = BusinessType.Personal,
            IsNewCategorySuggestion = false,
            IsTransferSuggestion = true,
            TransferAccountName = matchedAccount ?? parsed.TransferAccountName
        };

        return new ValidationResult(true, dto);
    }

    private static ValidationResult BuildNewCategorySuggestion(
        LlmCategorizationResponse parsed,
        string providerName,
        int providerTier)
    {
        var categoryName = parsed.ResolvedCategory;

        // Parse the category path
        var segments = categoryName.Split(':');
        string? parentName = segments.Length > 1 ? segments[0] : null;
        string leafName = segments.Length > 1 ? segments[1] : categoryName;

        var dto = new CategorizationSuggestionDto
        {
            SuggestedCategoryName = leafName,
            SuggestedCategoryFullPath = categoryName,
            SuggestedParentCategoryName = parentName,
            Confidence = Math.Min(parsed.Confidence, 0.90m), // New categories capped lower
            Reasoning = parsed.Reasoning ?? "New category suggestion",
            ProviderName = providerName,
            ProviderTier = providerTier,
            SuggestedBusinessType = BusinessType.Personal,
            IsNewCategorySuggestion = true,
            IsTransferSuggestion = false
        };

        return new ValidationResult(true, dto);
    }

    // Internal nullable response models
    private class LlmCategorizationResponse
    {
        public string? Category { get; set; }
        public string? CategoryName { get; set; } // Handle either field
        /// <summary>Resolves the category from either the Category or CategoryName field.</summary>
        public string? ResolvedCategory => Category ?? CategoryName;
        public decimal Confidence { get; set; }
        public string? Reasoning { get; set; }
        public bool IsTransfer { get; set; }
        public string? TransferAccountName { get; set; }
        public bool IsNewCategory { get; set; }
    }

    private class LlmBatchCategorizationResponse
    {
        public int Index { get; set; }
        public string? Category { get; set; }
        public string? CategoryName { get; set; } // Handle either field
        /// <summary>Resolves the category from either the Category or CategoryName field.</summary>
        public string? ResolvedCategory => Category ?? CategoryName;
        public decimal Confidence { get; set; }
        public string? Reasoning { get; set; }
        public bool IsTransfer { get; set; }
        public string? TransferAccountName { get; set; }
        public bool IsNewCategory { get; set; }
    }

    /// <summary>
    /// Find the best matching category from the allowed list using multi-tier fuzzy matching:
    /// 1. Exact match (case-insensitive)
    /// 2. Leaf match (any segment of an allowed path matches the last segment of the input)
    /// 3. Synonym/phonetic alias lookup (e.g., "Internet" -> "Internet & Phone")
    /// 4. Best fuzzy match via token overlap (≥80% similarity)
    /// 5. EndsWith branch path match (e.g., "Utilities:Phone" -> "Utilities:Phone & ISP")
    /// </summary>
    private string? FindOrMatchCategory(string categoryName, IReadOnlyList<string> allowedCategories)
    {
        if (allowedCategories.Count == 0)
            return null;

        // Reject parent-only categories — model should always suggest leaf subcategories
        if (IsParentCategory(categoryName, allowedCategories))
            return null;

        // 1. Exact match - case insensitive
        var exactMatch = allowedCategories.FirstOrDefault(c =>
            c.Equals(categoryName, StringComparison.OrdinalIgnoreCase));
        if (exactMatch != null)
            return exactMatch;

        // 2. Leaf match - compare last segment
        var segments = categoryName.Split(':');
        var lastSegment = segments.Last().Trim();
        var leafMatch = allowedCategories.FirstOrDefault(c =>
            c.Split(':').Any(s => s.Equals(lastSegment, StringComparison.OrdinalIgnoreCase)));
        if (leafMatch != null)
            return leafMatch;

        // 3. Synonym/phonetic alias lookup for common merchant categories
        var synonymMatch = FindBySynonym(categoryName, allowedCategories);
        if (synonymMatch != null)
            return synonymMatch;

        // 4. Fuzzy match - try to find best match by similarity score
        var bestMatch = FindBestFuzzyMatch(categoryName, allowedCategories);
        if (bestMatch != null && allowedCategories.Contains(bestMatch, StringComparer.OrdinalIgnoreCase))
            return bestMatch;

        // 5. Also try: segment-wise partial match (e.g. "Utilities:Phone" -> "Utilities:Phone & ISP")
        var endsWithMatch = allowedCategories.FirstOrDefault(c =>
            c.EndsWith(":" + categoryName, StringComparison.OrdinalIgnoreCase));
        if (endsWithMatch != null)
            return endsWithMatch;

        return null;
    }

    /// <summary>
    /// Look up common synonyms and merchant aliases against the allowed categories.
    /// Handles common terms like "Internet" -> "Internet & Phone", "restaurant" -> "Dining Out".
    /// </summary>
    private static string? FindBySynonym(string categoryName, IReadOnlyList<string> allowedCategories)
    {
        var key = categoryName.Trim();
        if (!CategorySynonyms.TryGetValue(key, out var synonyms))
            return null;

        // Check synonyms in order of preference (more general terms last)
        foreach (var synonym in synonyms)
        {
            // Exact match of synonym to allowed category
            var exact = allowedCategories.FirstOrDefault(c =>
                c.Equals(synonym, StringComparison.OrdinalIgnoreCase));
            if (exact != null)
                return exact;

            // EndsWith branch match
            var endsWith = allowedCategories.FirstOrDefault(c =>
                c.EndsWith(":" + synonym, StringComparison.OrdinalIgnoreCase));
            if (endsWith != null)
                return endsWith;

            // Leaf segment match
            var segmentMatch = allowedCategories.FirstOrDefault(c =>
                c.Split(':').Any(s => s.Equals(synonym, StringComparison.OrdinalIgnoreCase)));
            if (segmentMatch != null)
                return segmentMatch;
        }

        return null;
    }

    /// <summary>
    /// Determines if a category name is a parent category (has sub-categories in the allowed list),
    /// meaning the model should suggest a more specific sub-category instead.
    /// </summary>
    private static bool IsParentCategory(string categoryName, IReadOnlyList<string> allowedCategories)
    {
        if (string.IsNullOrWhiteSpace(categoryName))
            return false;

        var normalizedName = categoryName.Trim();

        // Check if this exact name exists AND has children (meaning it acts as a parent node)
        var prefix = normalizedName + ":";
        var hasChildren = allowedCategories.Any(c =>
            c.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));

        // Also check: if the name does not have a colon path separator, it might be a folder name.
        // If the name is not in the list exactly (as a leaf) but there ARE deeper paths with this
        // as the parent folder, treat it as a parent.
        if (!allowedCategories.Any(c =>
            c.Equals(normalizedName, StringComparison.OrdinalIgnoreCase))
            && !normalizedName.Contains(':'))
        {
            var isFolderPrefix = allowedCategories.Any(c =>
            {
                var segments = c.Split(':');
                return segments.Length > 1 && segments[0].Equals(normalizedName, StringComparison.OrdinalIgnoreCase);
            });
            if (isFolderPrefix)
                return true;
        }

        return hasChildren;
    }

    private string? FindBestFuzzyMatch(string input, IReadOnlyList<string> candidates)
    {
        string? best = null;
        double bestScore = 0;

        foreach (var candidate in candidates)
        {
            var score = CalculateSimilarity(input, candidate);
            if (score > bestScore && score >= FuzzyMatchThreshold)
            {
                bestScore = score;
                best = candidate;
            }
        }

        return best;
    }

    private static double CalculateSimilarity(string a, string b)
    {
        if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
            return 0;

        a = a.ToLowerInvariant();
        b = b.ToLowerInvariant();

        if (a == b)
            return 1.0;

        // Tokenize both strings on colons, spaces, ampersands, hyphens, slashes
        var tokensA = TokenizeCategory(a);
        var tokensB = TokenizeCategory(b);

        // If any token from one set exactly matches any token from the other,
        // that's a very strong signal (e.g. "Gas" appears in both "Gas" and
        // "Gas & Fuel" — likely the same category). Force a high score floor
        // when every token of one side is matched.
        bool anyExactTokenMatch = tokensA.Any(ta =>
            tokensB.Any(tb => ta.Equals(tb, StringComparison.OrdinalIgnoreCase)));

        if (anyExactTokenMatch)
        {
            // When all tokens of one side match, guarantee a floor score of 0.82
            // (just above FuzzyMatchThreshold of 0.8), then factor in the
            // ratio of shared tokens to total to differentiate degree of match.
            var exactTokenMatches = tokensA.Count(ta =>
                tokensB.Any(tb => ta.Equals(tb, StringComparison.OrdinalIgnoreCase)));
            var tokenOverlapRatio = (double)exactTokenMatches / Math.Max(tokensA.Count, tokensB.Count);
            bool oneSideFullyMatched = exactTokenMatches == tokensA.Count ||
                tokensB.All(tb => tokensA.Any(ta => ta.Equals(tb, StringComparison.OrdinalIgnoreCase)));
            return oneSideFullyMatched ? Math.Max(0.82, tokenOverlapRatio) : tokenOverlapRatio;
        }

        // Check containment later — exact token matches take priority
        // (e.g. "Gas" fuzzy-matching "Gas & Fuel" via containment should not
        // override "Auto & Transport:Gas" via exact token match)

        // If one is a substring of the other (containment), score high
        // A lenient containment match is more valuable than no match at all
        if (b.Contains(a))
        {
            var ratio = (double)a.Length / b.Length;
            // High containment score - factor length but floor at 0.75
            return Math.Max(0.75, ratio * 0.9);
        }
        if (a.Contains(b))
        {
            var ratio = (double)b.Length / a.Length;
            return Math.Max(0.70, ratio * 0.85);
        }

        // Token overlap (Jaccard-like similarity)
        if (tokensA.Count == 0 || tokensB.Count == 0)
            return 0;

        var intersection = tokensA.Intersect(tokensB, StringComparer.OrdinalIgnoreCase).Count();
        var union = Math.Max(tokensA.Count, tokensB.Count);

        return (double)intersection / union;
    }

    private static List<string> TokenizeCategory(string category)
    {
        return Regex.Split(category, @"[\s:&\-/]+")
            .Where(t => !string.IsNullOrWhiteSpace(t) && t.Length > 1)
            .ToList();
    }

    private static string GetCategoryName(string fullPath)
    {
        var parts = fullPath.Split(':');
        return parts.Last().Trim();
    }

    private static string? FindOrMatchAccount(string? accountName, IReadOnlyList<string> allowedAccounts)
    {
        if (string.IsNullOrWhiteSpace(accountName) || allowedAccounts.Count == 0)
            return null;

        // Exact match
        var exactMatch = allowedAccounts.FirstOrDefault(a =>
            a.Equals(accountName, StringComparison.OrdinalIgnoreCase));
        if (exactMatch != null)
            return exactMatch;

        // Partial match
        var partialMatch = allowedAccounts.FirstOrDefault(a =>
            a.Contains(accountName, StringComparison.OrdinalIgnoreCase) ||
            accountName.Contains(a, StringComparison.OrdinalIgnoreCase));
        if (partialMatch != null)
            return partialMatch;

        return null;
    }

    // JSON extraction helpers - improved to handle markdown-wrapped JSON and nested objects
    private static string StripCodeFences(string response)
    {
        var match = Regex.Match(response, @"```(?:json)?\s*([\s\S]*?)\s*```", RegexOptions.Singleline);
        if (match.Success)
        {
            return match.Groups[1].Value;
        }
        return response;
    }

    private static string? ExtractJson(string response)
    {
        // First strip markdown code fences
        response = StripCodeFences(response);

        // Find the first opening brace
        var startIndex = response.IndexOf('{');
        if (startIndex < 0)
            return null;

        int braceCount = 0;
        bool inString = false;
        bool escapeNext = false;

        // Walk through the string counting braces, respecting string literals
        for (int i = startIndex; i < response.Length; i++)
        {
            var currentChar = response[i];

            if (escapeNext)
            {
                escapeNext = false;
                continue;
            }

            if (currentChar == '\\' && inString)
            {
                escapeNext = true;
                continue;
            }

            if (currentChar == '"')
            {
                inString = !inString;
                continue;
            }

            if (inString)
                continue;

            if (currentChar == '{')
            {
                braceCount++;
            }
            else if (currentChar == '}')
            {
                braceCount--;
                if (braceCount == 0)
                {
                    return response.Substring(startIndex, i - startIndex + 1);
                }
            }
        }

        // Fallback: regex match as last resort (handles minor issues like trailing whitespace in braces)
        var regexMatch = Regex.Match(response, @"\{[^{}]*(?:\{[^{}]*\}[^{}]*)*\}", RegexOptions.Singleline);
        return regexMatch.Success ? regexMatch.Value : null;
    }

    private static string? ExtractJsonArray(string response)
    {
        // First strip markdown code fences
        response = StripCodeFences(response);

        // Find the first opening bracket
        var startIndex = response.IndexOf('[');
        if (startIndex < 0)
            return null;

        int bracketCount = 0;
        bool inString = false;
        bool escapeNext = false;

        // Walk through the string counting brackets, respecting string literals
        for (int i = startIndex; i < response.Length; i++)
        {
            var currentChar = response[i];

            if (escapeNext)
            {
                escapeNext = false;
                continue;
            }

            if (currentChar == '\\' && inString)
            {
                escapeNext = true;
                continue;
            }

            if (currentChar == '"')
            {
                inString = !inString;
                continue;
            }

            if (inString)
                continue;

            if (currentChar == '[')
            {
                bracketCount++;
            }
            else if (currentChar == ']')
            {
                bracketCount--;
                if (bracketCount == 0)
                {
                    return response.Substring(startIndex, i - startIndex + 1);
                }
            }
        }

        // Fallback: regex match
        var regexMatch = Regex.Match(response, @"\[[\s\S]*\]", RegexOptions.Singleline);
        return regexMatch.Success ? regexMatch.Value : null;
    }

    // Sanitize common LLM formatting mistakes
    private static string SanitizeJson(string json)
    {
        // Fix trailing commas
        json = Regex.Replace(json, @",\s*([}\]])", "$1");

        // Normalize null literals (e.g. NULL or Null)
        json = Regex.Replace(json, @":\s*null\b", ": null", RegexOptions.IgnoreCase);

        // Fix quoted numbers in confidence (if model outputs "confidence": "0.95" with quotes)
        json = Regex.Replace(json, @"""confidence"":\s*""?(\d+\.?\d*)""?", @"""confidence"": $1");

        // Escape stray quotes that appear inside string values and break parsing
        json = FixUnescapedQuotes(json);

        return json;
    }

    /// <summary>
    /// Escapes stray quotes (") that appear inside JSON string values where they break parsing.
    /// Uses a state machine to walk through JSON char-by-char, tracking whether we're inside
    /// a string literal. A quote inside a string that is not followed by a structural character
    /// is escaped when the string is a value (opened after a colon); otherwise it ends the string.
    /// </summary>
    private static string FixUnescapedQuotes(string json)
    {
        var sb = new System.Text.StringBuilder(json.Length);
        bool inString = false;        // tracking double-quote string state
        bool afterColon = false;      // true after we see a colon outside string
        bool escapeNext = false;      // next char is escaped
        bool isValueString = false;   // current string was opened after a colon

        for (int i = 0; i < json.Length; i++)
        {
            var c = json[i];

            if (escapeNext)
            {
                escapeNext = false;
                sb.Append(c);
                continue;
            }

            if (c == '\\' && inString)
            {
                escapeNext = true;
                sb.Append(c);
                continue;
            }

            if (c == '"')
            {
                if (inString)
                {
                    // We're closing a string (or this is a quote within a string)
                    // Look ahead: if immediately after is ',' '}' ']' or ':' or end, we're closing the string
                    // Otherwise, this quote should have been escaped — add \ before it
                    int j = i + 1;
                    // Skip whitespace
                    while (j < json.Length && (json[j] == ' ' || json[j] == '\t' || json[j] == '\r' || json[j] == '\n'))
                        j++;
                    if (j >= json.Length || json[j] == ',' || json[j] == '}' || json[j] == ']' || json[j] == ':' || json[j] == '"')
                    {
                        // End of string
                        inString = false;
                        afterColon = false;
                        sb.Append(c);
                    }
                    else
                    {
                        // Inner quote that should be escaped
                        if (isValueString)
                        {
                            // We're in a value string after a colon — escape the inner quote
                            sb.Append('\\');
                            sb.Append('"');
                        }
                        else
                        {
                            // We're not after a colon (e.g., within an array like ["None"])
                            // Assume the quote ends the current string
                            inString = false;
                            sb.Append(c);
                        }
                    }
                }
                else
                {
                    // Opening a new string
                    inString = true;
                    isValueString = afterColon;
                    sb.Append(c);
                }
            }
            else
            {
                if (!inString && c == ':')
                {
                    afterColon = true;
                }
                else if (!inString && (c == ','  || c == '{' || c == '['))
                {
                    afterColon = false;
                }
                sb.Append(c);
            }
        }

        return sb.ToString();
    }
}
