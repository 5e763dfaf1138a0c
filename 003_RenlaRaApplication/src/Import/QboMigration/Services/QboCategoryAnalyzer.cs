using Microsoft.Extensions.Logging;
using RenlaRa.Application.Import.QboMigration.DTOs;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Import.QboMigration.Services;

/// <summary>
/// Service for analyzing QBO categories and creating mappings
/// </summary>
public class QboCategoryAnalyzer
{
    private readonly ILogger<QboCategoryAnalyzer>? _logger;

    public QboCategoryAnalyzer(ILogger<QboCategoryAnalyzer>? logger = null)
    {
        _logger = logger;
    }

    /// <summary>
    /// Infer the category type from the category name
    /// </summary>
    /// <param name="categoryName">Category name or account name</param>
    /// <returns>Suggested category type</returns>
    public CategoryType InferCategoryType(string categoryName)
    {
        return QboCategoryTypeInferrer.Infer(categoryName);
    }

    /// <summary>
    /// Infer the category type using both category name and QB Account Type hint
    /// </summary>
    public CategoryType InferCategoryType(string categoryName, string? qboAccountType)
    {
        // First, try to use QB Account Type if available (most reliable)
        if (!string.IsNullOrWhiteSpace(qboAccountType))
        {
            // A null result means the column value was not recognised, so the name-based inference
            // still runs.
            var typeFromQbo = QboCategoryTypeInferrer.InferFromQboAccountType(qboAccountType);
            if (typeFromQbo.HasValue)
            {
                _logger?.LogDebug("[CATEGORY ANALYZER] Category '{Name}' type from QB Account Type column '{QboType}': {Type}",
                    categoryName, qboAccountType, typeFromQbo.Value);
                return typeFromQbo.Value;
            }
        }

        // Fall back to name-based inference
        return QboCategoryTypeInferrer.Infer(categoryName);
    }

    /// <summary>
    /// Create category mappings from QBO categories to existing categories
    /// </summary>
    /// <param name="qboCategories">QBO categories from AccountListing</param>
    /// <param name="existingCategories">Existing categories in the organization</param>
    /// <returns>List of mappings</returns>
    public IReadOnlyList<CategoryMappingDto> CreateMappings(
        IReadOnlyList<QboCategoryInfo> qboCategories,
        IReadOnlyList<ExistingCategoryDto> existingCategories)
    {
        _logger?.LogInformation("[CATEGORY MAPPING] Creating mappings for {Count} QBO categories against {ExistingCount} existing categories",
            qboCategories.Count, existingCategories.Count);

        var mappings = new List<CategoryMappingDto>();
        var hierarchicalCount = 0;

        foreach (var qboCategory in qboCategories)
        {
            // A colon marks a sub-account path; it only feeds the count in the summary log, and
            // the full path is kept as the new name.
            var hasHierarchy = qboCategory.QboCategoryName.Contains(':');
            if (hasHierarchy)
            {
                hierarchicalCount++;
            }

            // Every input yields exactly one mapping, in input order, and the new name and type
            // are filled even when an existing match is later found.
            var mapping = new CategoryMappingDto
            {
                QboCategoryName = qboCategory.QboCategoryName,
                CategoryInfo = qboCategory,
                NewCategoryName = qboCategory.QboCategoryName,
                NewCategoryType = qboCategory.InferredType
            };

            // Log the full hierarchical path being preserved
            _logger?.LogInformation("[CATEGORY MAPPING] Input: QboCategoryName='{QboName}', DisplayName='{DisplayName}', NewCategoryName='{NewName}', HasHierarchy={HasHierarchy}",
                qboCategory.QboCategoryName, qboCategory.DisplayName, mapping.NewCategoryName, hasHierarchy);

            // Auto-match to existing categories
            var matchedCategory = FindBestMatch(qboCategory, existingCategories);

            // A match sets Action to MapToExisting, and IsAutoMatched records that the choice was
            // made here, not by the user.
            if (matchedCategory != null)
            {
                mapping.Action = CategoryMappingAction.MapToExisting;
                mapping.ExistingCategoryId = matchedCategory.Id;
                mapping.ExistingCategoryName = matchedCategory.Name;
                mapping.IsAutoMatched = true;

                _logger?.LogInformation("[CATEGORY MAPPING] -> Matched to existing: '{ExistingName}' (Id={Id})",
                    matchedCategory.Name, matchedCategory.Id);
            }
            else
            {
                // No match on any rule means the category is created under its full
                // colon-separated name.
                mapping.Action = CategoryMappingAction.CreateNew;
                _logger?.LogInformation("[CATEGORY MAPPING] -> Will create new: '{NewName}' (Type={Type})",
                    mapping.NewCategoryName, mapping.NewCategoryType);
            }

            mappings.Add(mapping);
        }

        _logger?.LogInformation("[CATEGORY MAPPING] Summary: {Total} total, {Hierarchical} hierarchical (with ':'), {CreateNew} to create, {MapExisting} matched to existing",
            mappings.Count, hierarchicalCount,
            mappings.Count(m => m.Action == CategoryMappingAction.CreateNew),
            mappings.Count(m => m.Action == CategoryMappingAction.MapToExisting));

        return mappings;
    }

    /// <summary>
    /// Find the best matching existing category
    /// </summary>
    private ExistingCategoryDto? FindBestMatch(
        QboCategoryInfo qboCategory,
        IReadOnlyList<ExistingCategoryDto> existingCategories)
    {
        // Rules run from strictest to loosest, and each returns the first hit in list order, so
        // the order of existingCategories decides ties.
        var displayName = qboCategory.DisplayName;
        var fullName = qboCategory.QboCategoryName;

        // Exact match on display name first
        var exactMatch = existingCategories.FirstOrDefault(c =>
            string.Equals(c.Name, displayName, StringComparison.OrdinalIgnoreCase));
        if (exactMatch != null)
            return exactMatch;

        // Exact match on full name
        exactMatch = existingCategories.FirstOrDefault(c =>
            string.Equals(c.Name, fullName, StringComparison.OrdinalIgnoreCase));
        // This catches existing categories that were saved with the full "Parent:Child" path.
        if (exactMatch != null)
            return exactMatch;

        // Fuzzy match - check if display name contains or is contained in existing name
        var fuzzyMatch = existingCategories.FirstOrDefault(c =>
            displayName.Contains(c.Name, StringComparison.OrdinalIgnoreCase) ||
            c.Name.Contains(displayName, StringComparison.OrdinalIgnoreCase));
        // Containment is tested both ways, so a short existing name such as "Office" matches
        // "Office Supplies". An empty display name is contained in every name and matches the
        // first existing category.
        if (fuzzyMatch != null)
            return fuzzyMatch;

        // Try common synonyms
        var synonymMatch = TryMatchSynonyms(displayName, existingCategories);
        // Synonyms are reached only after containment fails, so a loose containment hit beats a
        // listed synonym.
        if (synonymMatch != null)
            return synonymMatch;

        return null;
    }

    /// <summary>
    /// Try to match using known synonyms
    /// </summary>
    private static ExistingCategoryDto? TryMatchSynonyms(string displayName, IReadOnlyList<ExistingCategoryDto> existingCategories)
    {
        // Common QBO category to RenlaRa category synonyms
        var synonyms = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["Meals and Entertainment"] = new[] { "Dining", "Food", "Meals", "Entertainment" },
            ["Meals"] = new[] { "Dining", "Food", "Restaurants" },
            ["Office Supplies"] = new[] { "Office", "Supplies", "Office Expenses" },
            ["Computer Software"] = new[] { "Software", "Subscriptions", "Technology" },
            ["Professional Fees"] = new[] { "Professional Services", "Consulting", "Legal" },
            ["Advertising"] = new[] { "Marketing", "Advertising & Marketing" },
            ["Bank Charges"] = new[] { "Bank Fees", "Service Charges" },
            ["Telephone"] = new[] { "Phone", "Communications" },
            ["Travel"] = new[] { "Travel Expenses", "Business Travel" },
            ["Insurance"] = new[] { "Insurance Expense", "Business Insurance" },
            ["Rent"] = new[] { "Rent Expense", "Office Rent" }
        };

        // The display name must equal a key exactly, apart from case; a name like "Meals &
        // Entertainment" finds no synonyms.
        if (synonyms.TryGetValue(displayName, out var alternatives))
        {
            // Alternatives are tried in array order, so the earlier synonym wins when several
            // exist.
            foreach (var alt in alternatives)
            {
                var match = existingCategories.FirstOrDefault(c =>
                    string.Equals(c.Name, alt, StringComparison.OrdinalIgnoreCase));
                if (match != null)
                    return match;
            }
        }

        return null;
    }
}
