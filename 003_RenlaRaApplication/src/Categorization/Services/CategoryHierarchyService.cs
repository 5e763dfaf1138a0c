using Microsoft.Extensions.Logging;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Categorization.Services;

/// <summary>
/// Service for managing category hierarchies with smart parent-child inference.
/// Auto-creates parent categories and organizes orphan categories.
/// </summary>
public class CategoryHierarchyService : ICategoryHierarchyService
{
    private readonly ICategoryRepository _categoryRepository;
    private readonly ILogger<CategoryHierarchyService> _logger;

    public CategoryHierarchyService(
        ICategoryRepository categoryRepository,
        ILogger<CategoryHierarchyService> logger)
    {
        _categoryRepository = categoryRepository;
        _logger = logger;
    }

    /// <summary>
    /// Returns null only for a blank path or when no root can be found or created; otherwise the id
    /// of an existing, matched, moved or newly added category.
    /// </summary>
    public async Task<CategoryId?> ResolveOrCreateAsync(
        string categoryPath,
        CategorySetPreference categorySet,
        CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(categoryPath))
        {
            return null;
        }

        // Parse path: "Parent:Child" or just "Child"
        var parts = categoryPath.Split(':', 2, StringSplitOptions.TrimEntries);

        string parentName;
        string childName;

        if (parts.Length == 2)
        {
            // Has explicit parent
            parentName = parts[0];
            childName = parts[1];
        }
        else
        {
            var singleName = parts[0];

            // Guard rail: Check if this is a known child category name given without ':'
            // If it is, place it under its canonical parent instead of creating a new root
            if (CategoryCleanupService.CanonicalParentMappings.TryGetValue(singleName, out var canonicalParent))
            {
                parentName = canonicalParent;
                childName = singleName;
            }
            else
            {
                // Single-level path: resolve to an existing root or create a new one
                var rootId = await FindOrCreateRootAsync(singleName, categorySet, ct);
                if (rootId is null)
                {
                    return null;
                }

                // If this root has children, find the "General" catchall child
                // This prevents creating top-level orphans for parents that have subcategories
                var children = (await _categoryRepository.GetChildrenAsync(rootId, ct)).ToList();
                // A root with children is not returned as a leaf while a General or Other child
                // exists, which keeps transactions off parents that already have subcategories.
                if (children.Count > 0)
                {
                    // Prefer "General" or "Other" catchall child
                    var catchall = children.FirstOrDefault(c =>
                        c.Name.Equals("General", StringComparison.OrdinalIgnoreCase) ||
                        c.Name.Equals("Other", StringComparison.OrdinalIgnoreCase));

                    if (catchall is not null)
                    {
                        _logger.LogInformation(
                            "Resolved parent-only name '{Name}' to leaf '{ChildName}'",
                            singleName, catchall.Name);
                        return catchall.Id;
                    }

                    // No catchall child found — log warning and return the root
                    _logger.LogWarning(
                        "AI suggested parent category '{Name}' which has {Count} children but no General/Other child",
                        singleName, children.Count);
                }

                return rootId;
            }
        }

        // Ensure parent exists
        var resolvedParentId = await FindOrCreateRootAsync(parentName, categorySet, ct);
        if (resolvedParentId is null)
        {
            return null;
        }

        // Ensure child exists under parent
        return await FindOrCreateChildAsync(childName, resolvedParentId, parentName, categorySet, ct);
    }

    public async Task<int> ReorganizeOrphanCategoriesAsync(
        CategorySetPreference categorySet,
        CancellationToken ct)
    {
        var allCategories = (await _categoryRepository.GetAllAsync(ct)).ToList();
        var movedCount = 0;

        // Find orphan categories (ParentId is null, but they should have a parent)
        var orphanCategories = allCategories
            .Where(c => c.ParentId == null && CategoryCleanupService.CanonicalParentMappings.ContainsKey(c.Name))
            .ToList();

        foreach (var orphan in orphanCategories)
        {
            var canonicalParentName = CategoryCleanupService.CanonicalParentMappings[orphan.Name];

            // Find or create the canonical parent
            var parent = allCategories.FirstOrDefault(c =>
                c.ParentId == null &&
                c.Name.Equals(canonicalParentName, StringComparison.OrdinalIgnoreCase));

            if (parent is null)
            {
                // Create the parent category with proper type inference
                var type = InferCategoryType(canonicalParentName);
                var usageType = InferUsageType(canonicalParentName, categorySet);
                parent = Category.CreateRoot(canonicalParentName, type, usageType);
                await _categoryRepository.AddAsync(parent, ct);
                // Adding the new parent to the in-memory list lets later orphans with the same
                // canonical parent find it instead of creating a second one.
                allCategories.Add(parent);

                _logger.LogInformation(
                    "Created parent category '{ParentName}' for orphan '{OrphanName}'",
                    canonicalParentName, orphan.Name);
            }

            // Check if a child with the same name already exists under this parent (deduplication guard)
            var existingChild = allCategories.FirstOrDefault(c =>
                c.ParentId == parent.Id &&
                c.Name.Equals(orphan.Name, StringComparison.OrdinalIgnoreCase));

            // A same-named child already under the parent leaves the orphan at the root untouched,
            // so it is neither moved nor counted.
            if (existingChild is not null)
            {
                // Skip — child already exists, don't duplicate
                _logger.LogDebug(
                    "Skipped orphan '{OrphanName}' — child already exists under '{ParentName}'",
                    orphan.Name, canonicalParentName);
                continue;
            }

            // Move orphan under correct parent
            orphan.Move(parent.Id);
            movedCount++;

            _logger.LogInformation(
                "Moved orphan category '{OrphanName}' under '{ParentName}'",
                orphan.Name, canonicalParentName);
        }

        // Counts moved orphans only; created parents and skipped duplicates are not included.
        return movedCount;
    }

    /// <summary>
    /// Finds an existing root category by name, or creates a new one if not found.
    /// </summary>
    private async Task<CategoryId?> FindOrCreateRootAsync(
        string name,
        CategorySetPreference categorySet,
        CancellationToken ct)
    {
        // First check for exact match by name
        var existing = await _categoryRepository.GetByNameAsync(name, ct);
        if (existing is not null)
        {
            return existing.Id;
        }

        // Then check for exact match by full path
        existing = await _categoryRepository.GetByPathAsync(name, ct);
        if (existing is not null)
        {
            return existing.Id;
        }

        // Check for very similar existing categories (to avoid duplicates like "Saitama" vs "Saitamu")
        // This catches AI typos and minor variations
        var allRootCategories = await _categoryRepository.GetRootCategoriesAsync(ct);
        // Only root categories are compared, and at 0.85 or above the closest one is reused
        // instead of creating a new root; ties keep the first one returned by the repository.
        var similarCategory = allRootCategories
            .Select(c => new { Category = c, Similarity = ComputeJaroWinklerSimilarity(c.Name, name) })
            .Where(x => x.Similarity >= 0.85m)  // High similarity threshold for near-duplicates
            .OrderByDescending(x => x.Similarity)
            .FirstOrDefault();

        if (similarCategory is not null)
        {
            _logger.LogInformation(
                "Using similar existing category '{ExistingName}' instead of creating '{NewName}' (similarity: {Similarity:P0})",
                similarCategory.Category.Name, name, similarCategory.Similarity);
            return similarCategory.Category.Id;
        }

        // Create new root category with type inference
        var categoryType = InferCategoryType(name);
        var usageType = InferUsageType(name, categorySet);
        var category = Category.CreateRoot(name, categoryType, usageType);
        await _categoryRepository.AddAsync(category, ct);

        _logger.LogInformation(
            "Created root category '{Name}' (Type={Type}, Usage={Usage})",
            name, categoryType, usageType);

        return category.Id;
    }

    /// <summary>
    /// Finds an existing child category under a parent, or creates a new one.
    /// Also checks for orphan categories with matching name that should be moved under the parent.
    /// </summary>
    private async Task<CategoryId?> FindOrCreateChildAsync(
        string childName,
        CategoryId parentId,
        string parentName,
        CategorySetPreference categorySet,
        CancellationToken ct)
    {
        // First check if child already exists under this parent
        var children = await _categoryRepository.GetChildrenAsync(parentId, ct);
        var existing = children.FirstOrDefault(c =>
            c.Name.Equals(childName, StringComparison.OrdinalIgnoreCase));

        if (existing is not null)
        {
            return existing.Id;
        }

        // Check for orphan categories with same name that should be moved under this parent
        var allCategories = await _categoryRepository.GetAllAsync(ct);
        // Any other root with the child's name is moved under the requested parent, which can detach it
        // from its current place as a top-level category.
        var orphanMatch = allCategories.FirstOrDefault(c =>
            c.ParentId == null &&
            c.Id != parentId &&
            c.Name.Equals(childName, StringComparison.OrdinalIgnoreCase));

        if (orphanMatch is not null)
        {
            // Move the orphan under the correct parent
            orphanMatch.Move(parentId);
            _logger.LogInformation(
                "Moved orphan '{ChildName}' under parent '{ParentName}'",
                childName, parentName);
            return orphanMatch.Id;
        }

        // Get parent type for inheritance
        var parent = await _categoryRepository.GetByIdAsync(parentId, ct);
        // A new child inherits the parent's type; the name-based inference is used only when the
        // parent can't be loaded.
        var categoryType = parent?.Type ?? InferCategoryType(parentName);

        // Create new child category
        var usageType = InferUsageType(childName, categorySet);
        var child = Category.CreateChild(childName, parentId, categoryType, usageType);
        await _categoryRepository.AddAsync(child, ct);

        _logger.LogInformation(
            "Created child category '{ParentName}:{ChildName}'",
            parentName, childName);

        return child.Id;
    }

    /// <summary>
    /// Infers CategoryType from category name keywords.
    /// </summary>
    private static CategoryType InferCategoryType(string name)
    {
        // Income categories
        if (name.Equals("Income", StringComparison.OrdinalIgnoreCase) ||
            name.StartsWith("Income", StringComparison.OrdinalIgnoreCase))
        {
            return CategoryType.Income;
        }

        // Transfer categories
        if (name.Equals("Transfers", StringComparison.OrdinalIgnoreCase) ||
            name.Equals("Transfer", StringComparison.OrdinalIgnoreCase))
        {
            return CategoryType.Transfer;
        }

        // All other categories default to Expense
        return CategoryType.Expense;
    }

    /// <summary>
    /// Infers CategoryUsageType based on name and category set preference.
    /// </summary>
    private static CategoryUsageType InferUsageType(string name, CategorySetPreference pref)
    {
        // Always use the user's chosen preference
        return pref switch
        {
            CategorySetPreference.Personal => CategoryUsageType.Personal,
            CategorySetPreference.Business => CategoryUsageType.Business,
            _ => CategoryUsageType.Either
        };
    }

    /// <summary>
    /// Computes Jaro-Winkler similarity between two strings.
    /// Returns a value between 0 (completely different) and 1 (identical).
    /// </summary>
    private static decimal ComputeJaroWinklerSimilarity(string s1, string s2)
    {
        // Either side empty scores 0, so a blank name never counts as similar; this runs before
        // trimming, so whitespace-only names can still reach the Jaro step.
        if (string.IsNullOrEmpty(s1) || string.IsNullOrEmpty(s2))
        {
            return 0m;
        }

        // Normalize to lowercase and trim
        s1 = s1.ToLowerInvariant().Trim();
        s2 = s2.ToLowerInvariant().Trim();

        if (s1 == s2)
        {
            return 1.0m;
        }

        // Compute Jaro similarity
        var jaroSimilarity = ComputeJaroSimilarity(s1, s2);

        // Winkler modification: boost score if strings have common prefix
        var prefixLength = 0;
        // Capped at 4 and at the shorter length, so the boost never exceeds 0.4 × (1 - Jaro) and
        // indexing stays in range.
        var maxPrefixLength = Math.Min(4, Math.Min(s1.Length, s2.Length));
        for (int i = 0; i < maxPrefixLength; i++)
        {
            if (s1[i] == s2[i])
            {
                prefixLength++;
            }
            else
            {
                break;
            }
        }

        // Winkler boost: 0.1 * prefixLength * (1 - jaroSimilarity)
        return jaroSimilarity + (prefixLength * 0.1m * (1 - jaroSimilarity));
    }

    /// <summary>
    /// Computes Jaro similarity between two strings.
    /// Based on edit distance with adjustment for transpositions.
    /// </summary>
    private static decimal ComputeJaroSimilarity(string s1, string s2)
    {
        if (s1.Length == 0 && s2.Length == 0)
        {
            return 1.0m;
        }

        // Jaro match window is half the longer length minus one; for two 4-character strings it is
        // 4/2-1 = 1, so characters may match at most one position apart.
        var matchWindow = Math.Max(s1.Length, s2.Length) / 2 - 1;
        // Strings of length 0 or 1 give -1 here, so the window is clamped to 0 and only
        // same-position characters can match.
        if (matchWindow < 0)
        {
            matchWindow = 0;
        }

        var s1Matches = new bool[s1.Length];
        var s2Matches = new bool[s2.Length];
        var matches = 0;
        var transpositions = 0;

        // Count matches
        for (int i = 0; i < s1.Length; i++)
        {
            var start = Math.Max(0, i - matchWindow);
            var end = Math.Min(i + matchWindow + 1, s2.Length);

            for (int j = start; j < end; j++)
            {
                if (s2Matches[j])
                {
                    continue;
                }

                if (s1[i] != s2[j])
                {
                    continue;
                }

                s1Matches[i] = true;
                s2Matches[j] = true;
                matches++;
                break;
            }
        }

        if (matches == 0)
        {
            return 0m;
        }

        // Count transpositions
        var k = 0;
        for (int i = 0; i < s1.Length; i++)
        {
            if (!s1Matches[i])
            {
                continue;
            }

            // k walks s2 in step with the matched characters of s1; the counts of matched flags
            // are equal on both sides, so k never runs past s2.
            while (!s2Matches[k])
            {
                k++;
            }

            if (s1[i] != s2[k])
            {
                transpositions++;
            }

            k++;
        }

        // Jaro similarity formula:
        // (matches/s1.len + matches/s2.len + (matches - transpositions/2)/matches) / 3
        var m = (decimal)matches;
        // transpositions counts mismatched pairs, so it is halved. Example: "martha" vs "marhta"
        // gives 6 matches, 2 mismatched pairs, so (1 + 1 + (6-1)/6) / 3 ≈ 0.944.
        return (m / s1.Length + m / s2.Length + (m - transpositions / 2.0m) / m) / 3.0m;
    }
}
