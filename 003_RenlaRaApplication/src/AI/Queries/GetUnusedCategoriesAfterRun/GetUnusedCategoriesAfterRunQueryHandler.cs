/*
 * Finds categories a recategorization run emptied: it reads the run's snapshots, keeps the old
 * categories of moves that still stand, then drops any that still have transactions, no longer
 * exist, are system categories or fall under an excluded path prefix.
 */
using MediatR;
using RenlaRa.Application.AI.DTOs;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.AI.Queries.GetUnusedCategoriesAfterRun;

/// <summary>
/// Identifies categories left without transactions after the specified recategorization run.
/// See <see cref="GetUnusedCategoriesAfterRunQuery"/>.
/// </summary>
public class GetUnusedCategoriesAfterRunQueryHandler
    : IRequestHandler<GetUnusedCategoriesAfterRunQuery, IReadOnlyList<UnusedCategoryDto>>
{
    private readonly IRecategorizationRepository _recatRepository;
    private readonly ICategoryRepository _categoryRepository;

    public GetUnusedCategoriesAfterRunQueryHandler(
        IRecategorizationRepository recatRepository,
        ICategoryRepository categoryRepository)
    {
        _recatRepository = recatRepository;
        _categoryRepository = categoryRepository;
    }

    public async Task<IReadOnlyList<UnusedCategoryDto>> Handle(
        GetUnusedCategoriesAfterRunQuery query,
        CancellationToken ct)
    {
        var snapshots = await _recatRepository.GetSnapshotsByRunAsync(
            RecategorizationRunId.From(query.RunId), ct);

        // For example, snapshots A→B and A→C plus a reverted D→E yield just [A]. A snapshot with
        // no previous category, or one that kept the same category, moved nothing.
        var autoAssignedIds = snapshots
            .Where(s => !s.WasReverted
                && s.PreviousCategoryId is not null
                && s.NewCategoryId != s.PreviousCategoryId)
            .Select(s => s.PreviousCategoryId!)
            .Distinct()
            .ToList();

        // A category loaded alone knows only its own name, so the excluded prefixes are checked
        // against the full paths the hierarchy builds.
        var fullPaths = query.ExcludedPrefixes is { Count: > 0 }
            ? (await _categoryRepository.GetHierarchyAsync(true, ct)).ToDictionary(c => c.Id, c => c.GetFullPath())
            : new Dictionary<CategoryId, string>();

        var unused = new List<UnusedCategoryDto>();

        // With no excluded prefixes the path map is empty, so the prefix test fails at TryGetValue
        // before ExcludedPrefixes is dereferenced.
        foreach (var categoryId in autoAssignedIds)
        {
            ct.ThrowIfCancellationRequested();

            // This check runs before the load, so categories still in use are never fetched.
            if (await _categoryRepository.HasTransactionsAsync(categoryId, ct))
                continue;

            var category = await _categoryRepository.GetByIdAsync(categoryId, ct);
            // A category deleted since the run comes back null, and like a system category it is
            // never reported.
            if (category is null || category.IsSystem)
                continue;

            // An excluded prefix matches a whole path segment: "Split" skips "Split" and
            // "Split:Food" but not "Splitwise".
            if (fullPaths.TryGetValue(categoryId, out var fullPath) && query.ExcludedPrefixes!.Any(p =>
                    fullPath.Equals(p, StringComparison.OrdinalIgnoreCase)
                    || fullPath.StartsWith(p + ":", StringComparison.OrdinalIgnoreCase)))
                continue;

            unused.Add(new UnusedCategoryDto
            {
                CategoryId = categoryId.Value,
                Name = category.Name,
                FullPath = category.GetFullPath(),
                Type = category.Type.ToString()
            });
        }

        // Results follow the order in which categories first appear in the snapshots. The list is
        // empty when nothing qualifies.
        return unused;
    }
}
