/*
 * Finds subcategories whose names repeat, ignoring case, and for each repeated name picks one
 * canonical category and lists the rest for remapping. FindDuplicateSubcategoriesAsync builds the
 * groups from one full load of categories. CleanupDuplicateCategoriesAsync loads the categories
 * again, calls it, and picks the canonical entry with the static CanonicalParentMappings table
 * (name to expected parent), then falls back to a system category and then to the first entry. The
 * remapping here only logs, counts and writes detail lines, and the dryRun flag decides whether
 * notes are added and changes are saved. StandardParentNames backs the separate
 * IsNonStandardParent check.
 */
using Microsoft.Extensions.Logging;

using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Categorization.Services;

/// <summary>
/// Service for cleaning up duplicate categories and standardizing the category hierarchy.
/// </summary>
public class CategoryCleanupService : ICategoryCleanupService
{
    private readonly ICategoryRepository _categoryRepository;
    /// <summary>
    /// Used only to save at the end of a cleanup that is not a dry run.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<CategoryCleanupService> _logger;

    /// <summary>
    /// Map of duplicate category names to their correct parent categories.
    /// These are redundant subcategories that exist under different parents.
    /// </summary>
    public static readonly Dictionary<string, string> CanonicalParentMappings = new(StringComparer.OrdinalIgnoreCase)
    {
        // Redundant charity categories -> Gifts & Donations
        { "Charitable Donations", "Gifts & Donations" },
        { "Personal Gifts", "Gifts & Donations" },
        { "Religious Contributions", "Gifts & Donations" },

        // Insurance categories -> specific parents
        { "Auto Insurance", "Transportation" },
        { "Home Insurance", "Housing" },
        { "Health Insurance Premiums", "Healthcare" },

        // Business insurance -> Business Insurance
        { "General Liability Insurance", "Business Insurance" },
        { "Professional Liability Insurance", "Business Insurance" },
        { "Workers Compensation", "Business Insurance" },

        // Bank/Financial fees -> Financial
        { "Bank Fees", "Financial" },
        { "ATM Fees", "Financial" },
        { "Credit Card Interest", "Financial" },
        { "Late Fees", "Financial" },
        { "Investment Fees", "Financial" },
        { "Payment Processing Fees", "Financial" },

        // Professional services
        { "Legal Fees", "Professional Services" },
        { "Accounting Fees", "Professional Services" },

        // Office expenses subcategories
        { "Office Supplies", "Office Expenses" },
        { "Business Software", "Office Expenses" },
        { "Office Equipment", "Office Expenses" },
        { "Postage & Shipping", "Office Expenses" },
        { "Printing Costs", "Office Expenses" },

        // Food & Dining subcategories
        { "Groceries", "Food & Dining" },
        { "Restaurants", "Food & Dining" },
        { "Fast Food", "Food & Dining" },
        { "Coffee Shops", "Food & Dining" },
        { "Bars & Alcohol", "Food & Dining" },
        { "Food Delivery", "Food & Dining" },

        // Travel subcategories
        { "Airfare", "Travel" },
        { "Hotels", "Travel" },
        { "Rental Cars", "Travel" },

        // Entertainment subcategories
        { "Streaming Services", "Entertainment" },
        { "Movies & Theater", "Entertainment" },
        { "Music Services", "Entertainment" },
        { "Games & Apps", "Entertainment" },
        { "Sports Events", "Entertainment" },

        // Transportation subcategories
        { "Gas & Fuel", "Transportation" },
        { "Auto Maintenance", "Transportation" },
        { "Auto Repairs", "Transportation" },
        { "Parking Fees", "Transportation" },
        { "Tolls", "Transportation" },
        { "Public Transit", "Transportation" },
        { "Rideshare", "Transportation" },
        { "Auto Payment", "Transportation" },

        // Housing subcategories
        { "Mortgage Payment", "Housing" },
        { "Rent Payment", "Housing" },
        { "Property Tax", "Housing" },
        { "Electric", "Housing" },
        { "Natural Gas", "Housing" },
        { "Water & Sewer", "Housing" },
        { "Internet Service", "Housing" },
        { "Phone Service", "Housing" },
        { "Home Maintenance", "Housing" },
        { "Home Improvement", "Housing" },
        { "Lawn Care", "Housing" },
        { "HOA Fees", "Housing" },

        // Meals and Entertainment (business tax category)
        { "Meals and Entertainment", "Food & Dining" }
    };

    /// <summary>
    /// Standard parent category names that should exist.
    /// </summary>
    public static readonly HashSet<string> StandardParentNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "Gifts & Donations", "Transportation", "Housing", "Healthcare",
        "Business Insurance", "Financial", "Professional Services", "Office Expenses",
        "Food & Dining", "Travel", "Entertainment", "Income", "Personal Care",
        "Shopping", "Education", "Children", "Pets", "Marketing & Sales", "Taxes",
        "Miscellaneous", "Transfers", "Auto & Transport", "Bills & Utilities",
        "Software & Subscriptions"
    };

    public CategoryCleanupService(
        ICategoryRepository categoryRepository,
        IUnitOfWork unitOfWork,
        ILogger<CategoryCleanupService> logger)
    {
        _categoryRepository = categoryRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<Dictionary<string, List<CategoryDuplicateInfo>>> FindDuplicateSubcategoriesAsync(
        CancellationToken ct = default)
    {
        // All categories are loaded once, and each parent is then found by a linear search of this
        // list.
        var allCategories = await _categoryRepository.GetAllAsync(ct);
        var categoryList = allCategories.ToList();

        // Find subcategories (have a parent) that share names with other categories
        var duplicateGroups = categoryList
            .Where(c => c.ParentId != null) // Only subcategories
            .GroupBy(c => c.Name, StringComparer.OrdinalIgnoreCase)
            .Where(g => g.Count() > 1)
            .ToDictionary(
                g => g.Key,
                g => g.Select(c =>
                {
                    // A parent missing from the loaded list gives a null parent name and a
                    // FullPath that is just the bare name, e.g. "Groceries" instead of "Food &
                    // Dining:Groceries".
                    var parent = categoryList.FirstOrDefault(p => p.Id == c.ParentId);
                    return new CategoryDuplicateInfo(
                        c.Id,
                        c.Name,
                        parent?.Name,
                        parent != null ? $"{parent.Name}:{c.Name}" : c.Name,
                        0
                    );
                }).ToList(),
                StringComparer.OrdinalIgnoreCase);

        // Keys compare without case, so "groceries" and "Groceries" fall in one group. Top-level
        // categories never appear, and the result is empty when no subcategory name repeats.
        return duplicateGroups;
    }

    /// <inheritdoc />
    public async Task<CategoryCleanupResult> CleanupDuplicateCategoriesAsync(
        bool dryRun = false,
        CancellationToken ct = default)
    {
        // Collects readable lines for the result, in the order the decisions are made.
        var details = new List<string>();
        var categoriesRemapped = 0;
        var transactionsUpdated = 0;

        // Get all categories
        var allCategories = (await _categoryRepository.GetAllAsync(ct)).ToList();

        // Find duplicates
        var duplicates = await FindDuplicateSubcategoriesAsync(ct);

        // With no groups the method returns early, so nothing is saved even outside a dry run.
        if (duplicates.Count == 0)
        {
            details.Add("No duplicate subcategories found.");
            return new CategoryCleanupResult(0, 0, 0, details);
        }

        _logger.LogInformation("Found {Count} duplicate subcategory names", duplicates.Count);
        details.Add($"Found {duplicates.Count} duplicate subcategory name groups");

        foreach (var (categoryName, dupes) in duplicates)
        {
            // Determine which category is the canonical one
            string? canonicalParentName = null;
            // A name without a mapping gets no parent preference, so only the system-flag rule and
            // the first-entry rule below can pick its canonical category.
            if (CanonicalParentMappings.TryGetValue(categoryName, out var mappedParent))
            {
                canonicalParentName = mappedParent;
            }

            Category? canonical = null;
            var toRemap = new List<Category>();

            // Entries are taken in group order, and a match on the mapped parent always wins. For
            // example, with "Groceries" under "Shopping" (a system category) and then under "Food
            // & Dining", the first becomes canonical by the system rule. The second then replaces
            // it, and the Shopping one is queued for remapping.
            foreach (var dupe in dupes)
            {
                var category = allCategories.FirstOrDefault(c => c.Id == dupe.CategoryId);
                // An id missing from this second load is skipped, so it is neither canonical nor
                // remapped.
                if (category is null) continue;

                var parent = allCategories.FirstOrDefault(p => p.Id == category.ParentId);

                // Check if this is the canonical one (under the correct parent or a standard category)
                if (canonicalParentName != null && parent?.Name.Equals(canonicalParentName, StringComparison.OrdinalIgnoreCase) == true)
                {
                    // When several entries sit under the mapped parent, the last one stays
                    // canonical and each earlier one is moved to the remap list. Its path is
                    // looked up again in dupes because only the Category was kept.
                    if (canonical is not null)
                    {
                        var previous = canonical;
                        toRemap.Add(previous);
                        details.Add($"  Duplicate: {dupes.First(d => d.CategoryId == previous.Id).FullPath} -> will be remapped");
                    }
                    canonical = category;
                    details.Add($"  Canonical: {dupe.FullPath}");
                }
                else if (canonical is null && category.IsSystem)
                {
                    // Only the first system category seen is taken here. Later system categories
                    // go to the remap branch unless they sit under the mapped parent.
                    canonical = category;
                    details.Add($"  Canonical: {dupe.FullPath}");
                }
                else
                {
                    // Anything not chosen is queued for remapping, including entries seen before
                    // any canonical one was found.
                    toRemap.Add(category);
                    details.Add($"  Duplicate: {dupe.FullPath} -> will be remapped");
                }
            }

            // If no canonical found yet, pick the first one
            if (canonical is null && dupes.Count > 0)
            {
                // Reached only when no entry sat under the mapped parent and none was a system
                // category, so every loaded entry is in toRemap. The first is promoted and removed
                // from the list so it is not remapped onto itself.
                var first = allCategories.FirstOrDefault(c => c.Id == dupes[0].CategoryId);
                if (first is not null)
                {
                    canonical = first;
                    toRemap.Remove(first); // Remove if it was added
                    details.Add($"  Selected first as canonical: {dupes[0].FullPath}");
                }
            }

            // Nothing is moved here. Each queued category is counted and logged as going to the
            // canonical id, in dry runs too.
            if (canonical is not null && toRemap.Count > 0)
            {
                foreach (var oldCategory in toRemap)
                {
                    categoriesRemapped++;
                    _logger.LogInformation(
                        "Category {OldCategory} ({OldId}) will be remapped to {NewCategory} ({NewId})",
                        oldCategory.Name, oldCategory.Id.Value,
                        canonical.Name, canonical.Id.Value);

                    // Outside a dry run, one note per category records that transactions still
                    // carry the old id.
                    if (!dryRun)
                    {
                        details.Add($"  NOTE: Transactions must be manually updated from {oldCategory.Id.Value} to {canonical.Id.Value}");
                    }
                }
            }
        }

        // A dry run never calls SaveChangesAsync.
        if (!dryRun)
        {
            await _unitOfWork.SaveChangesAsync(ct);
        }

        // The first count is the number of duplicate name groups, not of categories. The second
        // counts every queued category in both modes.
        return new CategoryCleanupResult(duplicates.Count, categoriesRemapped, transactionsUpdated, details);
    }

    /// <summary>
    /// Checks if a category name is a non-standard parent that should be removed.
    /// </summary>
    public static bool IsNonStandardParent(string parentName)
    {
        // The check ignores case, so "food & dining" returns false while "Groceries" returns true.
        return !StandardParentNames.Contains(parentName);
    }
}
