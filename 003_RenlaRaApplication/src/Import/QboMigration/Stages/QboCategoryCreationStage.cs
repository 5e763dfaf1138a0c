using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Categories.Commands.CreateCategory;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Categories.Queries.GetAllCategories;
using RenlaRa.Application.Common.Exceptions;
using RenlaRa.Application.Import.QboMigration.DTOs;
using RenlaRa.Application.Import.QboMigration.Services;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Import.QboMigration.Stages;

/// <summary>
/// Creates categories in the database from QBO category mappings.
/// </summary>
public class QboCategoryCreationStage : IQboCategoryCreationStage
{
    private readonly IMediator _mediator;
    private readonly ILogger<QboCategoryCreationStage> _logger;

    public QboCategoryCreationStage(
        IMediator mediator,
        ILogger<QboCategoryCreationStage> logger)
    {
        _mediator = mediator;
        _logger = logger;
    }

    public async Task<QboCategoryCreationResult> CreateCategoriesAsync(
        IReadOnlyList<CategoryMappingDto> mappings,
        IProgress<MigrationProgressDto>? progress = null,
        CancellationToken ct = default)
    {
        // Keys are QBO names compared without regard to case. Two names that differ only in case
        // share one entry, and the one written last wins.
        Dictionary<string, Guid> categoryIdMap = new(StringComparer.OrdinalIgnoreCase);
        List<CreatedCategoryDto> created = [];

        // Filter to only mappings that need creation
        List<CategoryMappingDto> toCreate = mappings
            .Where(m => m.Action == CategoryMappingAction.CreateNew)
            .ToList();

        int processed = 0;

        _logger.LogInformation(
            "[CATEGORY STAGE] Starting category creation. Total mappings={Total}, ToCreate={ToCreate}, MapToExisting={MapExisting}",
            mappings.Count,
            toCreate.Count,
            mappings.Count(m => m.Action == CategoryMappingAction.MapToExisting));

        // Log all mappings for debugging
        foreach (CategoryMappingDto m in mappings)
        {
            _logger.LogInformation(
                "[CATEGORY STAGE] Mapping: QboName='{QboName}', NewCategoryName='{NewName}', Action={Action}, Type={Type}",
                m.QboCategoryName,
                m.NewCategoryName,
                m.Action,
                m.NewCategoryType);
        }

        // When nothing needs creating but some names map to existing categories, execution falls
        // through instead of returning early. The created-path loops then do no work, and the
        // MapToExisting loop still fills the map.
        if (toCreate.Count == 0)
        {
            // Even if nothing to create, we still need to map existing categories
            if (!mappings.Any(m => m.Action == CategoryMappingAction.MapToExisting))
            {
                _logger.LogInformation("[CATEGORY STAGE] No categories to create or map, returning empty result");
                return new QboCategoryCreationResult { CategoryIdMap = categoryIdMap, CategoriesCreated = created };
            }
        }

        // Load existing categories once to avoid N+1 queries
        IReadOnlyList<ExistingCategoryDto> existingCategoriesFlat = await GetExistingCategoriesAsync(ct);
        _logger.LogInformation("[CATEGORY STAGE] Found {Count} existing categories in database", existingCategoriesFlat.Count);

        // Build lookup by full path (handles duplicate names in different hierarchies)
        Dictionary<string, ExistingCategoryDto> existingByFullPath = existingCategoriesFlat
            .GroupBy(c => BuildFullPath(c), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        // Also build lookup by leaf name for fallback matching
        Dictionary<string, ExistingCategoryDto> existingByName = existingCategoriesFlat
            .GroupBy(c => c.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        // Track created categories by their FULL PATH (e.g., "Vehicles:Gas")
        // Pre-populate with existing categories first - these MUST be found before creating new ones
        Dictionary<string, (Guid Id, CategoryType Type)> createdByPath = new(StringComparer.OrdinalIgnoreCase);

        // Sort to create ancestors before descendants
        List<CategoryMappingDto> sortedToCreate = toCreate
            .OrderBy(m => m.NewCategoryName.Count(c => c == ':'))
            .ToList();

        // Build set of all paths we need (including intermediate ancestors)
        HashSet<string> pathsToCreate = new(StringComparer.OrdinalIgnoreCase);
        foreach (CategoryMappingDto m in sortedToCreate)
        {
            string fullPath = m.NewCategoryName;
            pathsToCreate.Add(fullPath);

            // Also need intermediate ancestors
            string[] segments = fullPath.Split(':');
            // This adds every proper prefix of the path as its own entry. "A:B:C" adds "A" and
            // "A:B" even when the user mapped only the leaf, so the chain can be built. The loop
            // stops before i == Length, so the full path is not added a second time.
            for (int i = 1; i < segments.Length; i++)
            {
                string ancestorPath = string.Join(":", segments.Take(i));
                pathsToCreate.Add(ancestorPath);
            }
        }

        _logger.LogInformation("[CATEGORY STAGE] Pre-populating from existing categories for {Count} paths", pathsToCreate.Count);

        // Pre-populate createdByPath with existing categories that match any path we need
        // FIRST try full path match, THEN fall back to leaf-name match for root paths only.
        // Leaf-name-only matching is dangerous because categories like "Loans:Roof Line" would match
        // an existing top-level "Roof Line" category, losing hierarchy.
        foreach (string path in pathsToCreate)
        {
            // A full-path match wins over a leaf-name match. "Loans:Roof Line" binds only to an
            // existing "Loans:Roof Line". A root path such as "Roof Line" falls back to any
            // category named "Roof Line" when there is no full-path match.
            if (existingByFullPath.TryGetValue(path, out ExistingCategoryDto? existingByFull))
            {
                createdByPath[path] = (existingByFull.Id, existingByFull.Type);
                _logger.LogInformation(
                    "[CATEGORY STAGE] Pre-mapped by FULL PATH: '{Path}' -> existing '{Name}' (Id={Id})",
                    path, existingByFull.Name, existingByFull.Id);
            }
            else if (!path.Contains(':') && existingByName.TryGetValue(path.Split(':').Last(), out ExistingCategoryDto? existingByLeaf))
            {
                // Only use leaf-name match if no full-path match exists
                // Log a warning since this may cause hierarchy issues
                createdByPath[path] = (existingByLeaf.Id, existingByLeaf.Type);
                _logger.LogInformation(
                    "[CATEGORY STAGE] Pre-mapped by LEAF NAME: '{Path}' -> existing '{Name}' (Id={Id}) [WARNING: leaf-name match, may lose hierarchy]",
                    path, existingByLeaf.Name, existingByLeaf.Id);
            }
        }

        // Find which paths need to be created (not already matched)
        List<string> pathsToCreateSorted = pathsToCreate
            .Where(p => !createdByPath.ContainsKey(p))
            .OrderBy(p => p.Count(c => c == ':')) // Create ancestors first
            .ToList();

        _logger.LogInformation("[CATEGORY STAGE] Paths to create: {Count} (already exist: {ExistingCount})",
            pathsToCreateSorted.Count, pathsToCreate.Count - pathsToCreateSorted.Count);
        foreach (string path in pathsToCreateSorted)
        {
            _logger.LogInformation("[CATEGORY STAGE]   Will create path: '{Path}'", path);
        }

        // Create all missing categories (ancestors + descendants)
        foreach (string fullPath in pathsToCreateSorted)
        {
            ct.ThrowIfCancellationRequested();

            string[] pathSegments = fullPath.Split(':');
            string leafName = pathSegments.Last();
            // Categories are created one segment at a time, so only the last segment becomes the
            // new name. For "Vehicles:Gas" the leaf is "Gas" and the parent path is "Vehicles". A
            // path with no colon gets a null parent and is created at the root.
            string? parentPath = pathSegments.Length > 1
                ? string.Join(":", pathSegments.Take(pathSegments.Length - 1))
                : null;

            _logger.LogInformation(
                "[CATEGORY STAGE] Processing path: '{FullPath}' -> leafName='{LeafName}', parentPath='{ParentPath}'",
                fullPath, leafName, parentPath ?? "(root)");

            // Skip if already created in this batch
            if (createdByPath.ContainsKey(fullPath))
            {
                _logger.LogInformation("[CATEGORY STAGE]   SKIP: Already created in batch for path '{Path}'", fullPath);
                continue;
            }

            // Check if a category with this name already exists
            // NOTE: This leaf-name match applies only to root paths, so a nested path
            // (e.g., "Loans:Roof Line") never binds to a category under another parent
            if (parentPath is null && existingByName.TryGetValue(leafName, out ExistingCategoryDto? byLeafName))
            {
                _logger.LogInformation(
                    "[CATEGORY STAGE]   SKIP: Leaf name '{LeafName}' already exists as '{ExistingName}' (Id={Id}). Mapping path '{FullPath}' to existing. [WARNING: may lose parent-child link]",
                    leafName, byLeafName.Name, byLeafName.Id, fullPath);
                createdByPath[fullPath] = (byLeafName.Id, byLeafName.Type);
                continue;
            }

            // Determine parent ID
            Guid? parentId = null;
            if (parentPath is not null)
            {
                // First check if we just created/mapped the parent
                if (createdByPath.TryGetValue(parentPath, out (Guid Id, CategoryType Type) createdParent))
                {
                    parentId = createdParent.Id;
                    _logger.LogInformation("[CATEGORY STAGE]   Parent resolved from batch: '{ParentPath}' -> Id={ParentId}", parentPath, parentId);
                }
                // Then check existing database categories by full path first (exact match)
                else if (existingByFullPath.TryGetValue(parentPath, out ExistingCategoryDto? existingParentByPath))
                {
                    parentId = existingParentByPath.Id;
                    _logger.LogInformation("[CATEGORY STAGE]   Parent resolved from existing (full path): '{ParentPath}' -> Id={ParentId}", parentPath, parentId);
                }
                // Fall back to leaf-name match (less reliable but better than nothing)
                else if (existingByName.TryGetValue(parentPath.Split(':').Last(), out ExistingCategoryDto? existingParent))
                {
                    parentId = existingParent.Id;
                    _logger.LogInformation("[CATEGORY STAGE]   Parent resolved from existing (leaf name): '{ParentPath}' -> '{ParentName}' Id={ParentId}",
                        parentPath, existingParent.Name, parentId);
                }
                else
                {
                    _logger.LogWarning(
                        "[CATEGORY STAGE]   WARNING: Could not find parent for path '{FullPath}' (parent path '{ParentPath}'). Creating as root!",
                        fullPath, parentPath);
                }
            }

            // Resolve type
            CategoryMappingDto? mapping = sortedToCreate.FirstOrDefault(m =>
                m.NewCategoryName.Equals(fullPath, StringComparison.OrdinalIgnoreCase));

            // A type given on this path's own mapping is used first. Expense is the default for a
            // path with no mapping, such as an ancestor that was added only to build the chain.
            CategoryType categoryType = mapping?.NewCategoryType ?? CategoryType.Expense;

            // A child always takes its resolved parent's type, even when its own mapping asks for
            // a different type, so a subtree never mixes types. This applies only when the parent
            // is in createdByPath. A parent found through the existing-category fallbacks leaves
            // the mapping's type in place.
            if (parentId.HasValue &&
                parentPath is not null &&
                createdByPath.TryGetValue(parentPath, out (Guid Id, CategoryType Type) parentInfo))
            {
                categoryType = parentInfo.Type;
            }
            else if (mapping is null && parentPath is null)
            {
                // A root that was added only as an ancestor has no mapping, so it borrows the type
                // of the first mapped descendant. sortedToCreate is ordered by depth, so that
                // descendant is the shallowest one, with ties kept in input order.
                CategoryMappingDto? childMapping = sortedToCreate.FirstOrDefault(m =>
                    m.NewCategoryName.StartsWith(fullPath + ":", StringComparison.OrdinalIgnoreCase));

                if (childMapping is not null)
                {
                    categoryType = childMapping.NewCategoryType;
                }
            }

            CreateCategoryRequest request = new()
            {
                Name = leafName,
                Type = categoryType,
                ParentId = parentId
            };

            try
            {
                Guid newCategoryId = await _mediator.Send(new CreateCategoryCommand(request), ct);
                createdByPath[fullPath] = (newCategoryId, categoryType);
                _logger.LogInformation(
                    "[CATEGORY STAGE] CREATED: '{LeafName}' | FullPath='{FullPath}' | ParentId={ParentId} | Id={Id} | Type={Type}",
                    leafName, fullPath, parentId?.ToString() ?? "(root)", newCategoryId, categoryType);
                created.Add(new CreatedCategoryDto
                {
                    CategoryId = newCategoryId,
                    Name = leafName,
                    CategoryType = categoryType
                });
            }
            catch (ValidationException vex)
            {
                string errorDetails = string.Join("; ", vex.Errors.SelectMany(e => e.Value));
                _logger.LogWarning(
                    "[CATEGORY STAGE] VALIDATION FAILED for '{LeafName}' (path '{FullPath}'): {Details}",
                    leafName, fullPath, errorDetails);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[CATEGORY STAGE] FAILED to create '{LeafName}' (path '{FullPath}')", leafName, fullPath);
            }

            // processed counts every path handled, including the skip branches and failed
            // creations. Progress therefore still reaches total when some categories fail.
            processed++;
            ReportProgress(progress, processed, pathsToCreateSorted.Count);
        }

        // Map all QBO names to their category IDs
        foreach (CategoryMappingDto mapping in toCreate)
        {
            // First check our batch-created categories by full path
            if (createdByPath.TryGetValue(mapping.NewCategoryName, out (Guid Id, CategoryType Type) createdEntry))
            {
                categoryIdMap[mapping.QboCategoryName] = createdEntry.Id;
            }
            // Then check pre-existing categories by full path
            else if (existingByFullPath.TryGetValue(mapping.NewCategoryName, out ExistingCategoryDto? existingByFull))
            {
                categoryIdMap[mapping.QboCategoryName] = existingByFull.Id;
            }
            // Fall back to leaf-name matching
            else if (existingByName.TryGetValue(mapping.NewCategoryName.Split(':').Last(), out ExistingCategoryDto? existing))
            {
                categoryIdMap[mapping.QboCategoryName] = existing.Id;
            }
            else
            {
                _logger.LogWarning("Could not find created category for QBO name '{QboName}'", mapping.QboCategoryName);
            }
        }

        // Also handle the existing categories mapping
        foreach (CategoryMappingDto mapping in mappings.Where(m => m.Action == CategoryMappingAction.MapToExisting && m.ExistingCategoryId.HasValue))
        {
            categoryIdMap[mapping.QboCategoryName] = mapping.ExistingCategoryId!.Value;
            _logger.LogDebug("Mapped '{QboName}' to existing category {Id}", mapping.QboCategoryName, mapping.ExistingCategoryId);
        }

        _logger.LogInformation("[CATEGORY STAGE] === FINAL CATEGORY ID MAP ({Count} entries) ===", categoryIdMap.Count);
        foreach (System.Collections.Generic.KeyValuePair<string, Guid> kvp in categoryIdMap.OrderBy(k => k.Key))
        {
            _logger.LogInformation("[CATEGORY STAGE]   '{QboName}' -> {CategoryId}", kvp.Key, kvp.Value);
        }
        _logger.LogInformation("[CATEGORY STAGE] === CREATED {Count} new categories ===", created.Count);
        foreach (CreatedCategoryDto c in created)
        {
            _logger.LogInformation("[CATEGORY STAGE]   Created: '{Name}' (Type={Type}, Id={Id})", c.Name, c.CategoryType, c.CategoryId);
        }

        return new QboCategoryCreationResult
        {
            CategoryIdMap = categoryIdMap,
            CategoriesCreated = created
        };
    }

    public async Task<IReadOnlyList<ExistingCategoryDto>> GetExistingCategoriesAsync(CancellationToken ct = default)
    {
        IReadOnlyList<CategorySummaryDto> result = await _mediator.Send(
            new GetAllCategoriesQuery(IncludeHidden: false),
            ct);

        return result.Select(c =>
        {
            string? parentName = null;
            // The parent is everything before the last colon of FullPath. For "Vehicles:Fuel:Gas"
            // the parent is "Vehicles:Fuel". BuildFullPath then rebuilds the full path from that
            // parent, so lookups compare whole paths.
            if (!string.IsNullOrEmpty(c.FullPath) && c.FullPath.Contains(':'))
            {
                int lastColon = c.FullPath.LastIndexOf(':');
                if (lastColon > 0)
                {
                    parentName = c.FullPath[..lastColon];
                }
            }

            return new ExistingCategoryDto
            {
                Id = c.Id,
                Name = c.Name,
                Type = Enum.TryParse<CategoryType>(c.Type, true, out CategoryType t) ? t : CategoryType.Expense,
                ParentName = parentName
            };
        }).ToList();
    }

    private static void ReportProgress(IProgress<MigrationProgressDto>? progress, int processed, int total)
    {
        progress?.Report(new MigrationProgressDto
        {
            Phase = MigrationPhase.CreatingCategories,
            OverallProgress = 20 + (10 * processed / Math.Max(1, total)),
            CurrentOperation = $"Creating categories... ({processed}/{total})",
            ItemsProcessed = processed,
            TotalItems = total
        });
    }

    internal static string BuildFullPath(ExistingCategoryDto c)
    {
        // A root category's full path is just its name. A child's full path is its parent path,
        // then a colon, then its name, which matches the colon-separated form of NewCategoryName.
        return string.IsNullOrEmpty(c.ParentName) ? c.Name : c.ParentName + ":" + c.Name;
    }
}
