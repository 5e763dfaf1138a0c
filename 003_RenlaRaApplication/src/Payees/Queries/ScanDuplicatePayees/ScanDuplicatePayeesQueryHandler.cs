/*
 * Finds groups of visible payees that look like duplicates and returns them as DTOs, highest
 * confidence first. Three passes run in order over payees not yet claimed: exact normalized-name
 * matches at confidence 0.95, fuzzy clusters by edit distance, then clusters sharing a
 * five-character prefix at 0.6. A shared set of grouped payee ids keeps each payee in at most one
 * group, so earlier passes win. Each group's members are then ordered by usage count and given a
 * transaction count and their default category name.
 */
using MediatR;
using RenlaRa.Application.Payees.DTOs;
using RenlaRa.Domain.Categorization;

namespace RenlaRa.Application.Payees.Queries.ScanDuplicatePayees;

public class ScanDuplicatePayeesQueryHandler : IRequestHandler<ScanDuplicatePayeesQuery, IReadOnlyList<PayeeDuplicateGroupDto>>
{
    private readonly IPayeeMasterRepository _payeeRepository;
    private readonly Domain.Transactions.ITransactionRepository _transactionRepository;
    private readonly ICategoryRepository _categoryRepository;

    public ScanDuplicatePayeesQueryHandler(
        IPayeeMasterRepository payeeRepository,
        Domain.Transactions.ITransactionRepository transactionRepository,
        ICategoryRepository categoryRepository)
    {
        _payeeRepository = payeeRepository;
        _transactionRepository = transactionRepository;
        _categoryRepository = categoryRepository;
    }

    public async Task<IReadOnlyList<PayeeDuplicateGroupDto>> Handle(
        ScanDuplicatePayeesQuery request,
        CancellationToken cancellationToken)
    {
        var payees = await _payeeRepository.GetAllWithPatternsAsync(cancellationToken);
        var visiblePayees = payees.Where(p => !p.IsHidden).ToList();

        // Fewer than two visible payees cannot form a pair, so an empty list is returned before
        // categories are loaded.
        if (visiblePayees.Count < 2)
            return Array.Empty<PayeeDuplicateGroupDto>();

        // Hidden categories are loaded too, so a payee whose default category was hidden still
        // shows its name.
        var categories = await _categoryRepository.GetHierarchyAsync(includeHidden: true, cancellationToken);
        var categoryLookup = categories.ToDictionary(c => c.Id, c => c.Name);

        // Ids of payees already placed in a group; later passes skip them so no payee lands in two
        // groups.
        var grouped = new HashSet<Domain.Transactions.PayeeId>();

        var result = new List<(List<PayeeMaster> Payees, double Confidence, MatchAlgorithm Algorithm)>();

        // Grouping ignores case on the normalized name; only keys shared by two or more payees
        // count as duplicates.
        var duplicateGroups = visiblePayees
            .GroupBy(p => p.NormalizedName, StringComparer.OrdinalIgnoreCase)
            .Where(g => g.Count() > 1);

        foreach (var g in duplicateGroups)
        {
            var group = g.ToList();
            foreach (var p in group)
                grouped.Add(p.Id);

            result.Add((group, 0.95, MatchAlgorithm.NormalizedName));
        }

        var sortedList = visiblePayees.Where(p => !grouped.Contains(p.Id)).ToList();
        for (int i = 0; i < sortedList.Count; i++)
        {
            if (grouped.Contains(sortedList[i].Id)) continue;

            var cluster = new List<PayeeMaster> { sortedList[i] };
            for (int j = i + 1; j < sortedList.Count; j++)
            {
                if (grouped.Contains(sortedList[j].Id)) continue;

                var distance = LevenshteinDistance(sortedList[i].NormalizedName, sortedList[j].NormalizedName);
                var maxLen = Math.Max(sortedList[i].NormalizedName.Length, sortedList[j].NormalizedName.Length);

                // A payee joins the anchor's cluster only if it is at most 3 edits away and those
                // edits are under 30% of the longer name: 'acme' vs 'acne' gives 1/4 = 0.25 and
                // matches, 'abc' vs 'xyz' gives 3/3 and does not.
                if (distance <= 3 && maxLen > 0 && (double)distance / maxLen < 0.3)
                {
                    cluster.Add(sortedList[j]);
                }
            }

            if (cluster.Count > 1)
            {
                foreach (var p in cluster)
                    grouped.Add(p.Id);

                // Confidence drops 0.1 per average edit from the anchor, floored at 0.5: an
                // average distance of 2 gives 0.85 - 0.2 = 0.65.
                var avgDist = cluster.Skip(1).Average(p => LevenshteinDistance(cluster[0].NormalizedName, p.NormalizedName));
                var confidence = Math.Max(0.5, 0.85 - avgDist * 0.1);

                result.Add((cluster, confidence, MatchAlgorithm.FuzzyMatch));
            }
        }

        var prefixList = visiblePayees.Where(p => !grouped.Contains(p.Id)).ToList();
        for (int i = 0; i < prefixList.Count; i++)
        {
            if (grouped.Contains(prefixList[i].Id)) continue;
            // Names shorter than five characters have no five-character prefix and stay out of
            // this pass.
            if (prefixList[i].NormalizedName.Length < 5) continue;

            var cluster = new List<PayeeMaster> { prefixList[i] };
            var prefix = prefixList[i].NormalizedName.Substring(0, 5);

            for (int j = i + 1; j < prefixList.Count; j++)
            {
                if (grouped.Contains(prefixList[j].Id)) continue;
                if (prefixList[j].NormalizedName.Length < 5) continue;
                if (prefixList[j].NormalizedName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    cluster.Add(prefixList[j]);
                }
            }

            if (cluster.Count > 1)
            {
                foreach (var p in cluster)
                    grouped.Add(p.Id);
                result.Add((cluster, 0.6, MatchAlgorithm.CommonPrefix));
            }
        }

        var dtos = new List<PayeeDuplicateGroupDto>();
        int groupIndex = 0;

        // Groups are emitted in descending confidence, and GroupIndex numbers them in that order.
        foreach (var (matchedPayees, confidence, algorithm) in result.OrderByDescending(g => g.Confidence))
        {
            var items = new List<PayeeDuplicateItemDto>();

            foreach (var p in matchedPayees.OrderByDescending(p => p.UsageCount))
            {
                var txCount = await _transactionRepository.CountByPayeeAsync(p.Id, p.Name, cancellationToken);
                items.Add(new PayeeDuplicateItemDto
                {
                    Id = p.Id.Value,
                    Name = p.Name,
                    NormalizedName = p.NormalizedName,
                    UsageCount = p.UsageCount,
                    TransactionCount = txCount,
                    DefaultCategoryName = p.DefaultCategoryId != null && categoryLookup.TryGetValue(p.DefaultCategoryId, out var catName) ? catName : null,
                    DefaultCategoryId = p.DefaultCategoryId?.Value
                });
            }

            dtos.Add(new PayeeDuplicateGroupDto
            {
                GroupIndex = groupIndex++,
                Confidence = Math.Round(confidence * 100, 0),
                MatchAlgorithm = algorithm,
                Items = items
            });
        }

        return dtos;
    }

    /// <summary>
    /// Edit distance via a table where dp[i,j] is the cost of turning the first i characters of a
    /// into the first j of b, comparing characters case-insensitively; a null or empty input
    /// returns the other string's length, e.g. (null, "abc") gives 3.
    /// </summary>
    internal static int LevenshteinDistance(string? a, string? b)
    {
        if (string.IsNullOrEmpty(a)) return b?.Length ?? 0;
        if (string.IsNullOrEmpty(b)) return a.Length;

        var dp = new int[a.Length + 1, b.Length + 1];
        // The first column and row hold the cost of reaching each prefix by deletions or
        // insertions alone.
        for (int i = 0; i <= a.Length; i++) dp[i, 0] = i;
        for (int j = 0; j <= b.Length; j++) dp[0, j] = j;

        for (int i = 1; i <= a.Length; i++)
        {
            for (int j = 1; j <= b.Length; j++)
            {
                var cost = char.ToLowerInvariant(a[i - 1]) == char.ToLowerInvariant(b[j - 1]) ? 0 : 1;
                // Takes the cheapest of deletion, insertion or substitution, the last being free
                // when the characters match.
                dp[i, j] = Math.Min(
                    Math.Min(dp[i - 1, j] + 1, dp[i, j - 1] + 1),
                    dp[i - 1, j - 1] + cost);
            }
        }

        return dp[a.Length, b.Length];
    }
}
