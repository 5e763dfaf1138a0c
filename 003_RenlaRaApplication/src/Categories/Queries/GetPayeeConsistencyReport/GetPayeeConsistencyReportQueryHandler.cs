/*
 * Builds a report of payees whose transactions fall into more than one category. Active non-split
 * transactions are loaded, transfers are dropped, and each remaining one is cut down to its payee
 * names and a category id, with Guid.Empty standing for uncategorized. Transactions are grouped by
 * PayeeMaster.NormalizeName of the original payee name, and blank keys are dropped. Groups that
 * meet the minimum count and hold two or more distinct category ids become entries with a
 * per-category breakdown. Entries are ordered by their total transactions.
 */
using MediatR;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Categories.Queries.GetPayeeConsistencyReport;

/// <summary>
/// Handler for GetPayeeConsistencyReportQuery.
/// </summary>
public class GetPayeeConsistencyReportQueryHandler : IRequestHandler<GetPayeeConsistencyReportQuery, PayeeConsistencyReportDto>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly ICategoryRepository _categoryRepository;

    public GetPayeeConsistencyReportQueryHandler(
        ITransactionRepository transactionRepository,
        ICategoryRepository categoryRepository)
    {
        _transactionRepository = transactionRepository;
        _categoryRepository = categoryRepository;
    }

    public async Task<PayeeConsistencyReportDto> Handle(GetPayeeConsistencyReportQuery query, CancellationToken cancellationToken)
    {
        // Get all non-split, non-transfer transactions
        var allTransactions = await _transactionRepository.GetActiveNonSplitAsync(cancellationToken);

        // Mapping a null CategoryId to Guid.Empty puts uncategorized transactions in their own
        // bucket, where they count as a distinct category. A payee with some categorized and some
        // uncategorized rows is therefore reported.
        var transactions = allTransactions
            .Where(t => !t.IsTransfer)
            .Select(t => new
            {
                t.PayeeOriginalName,
                t.PayeeDisplayName,
                CategoryId = t.CategoryId?.Value ?? Guid.Empty
            })
            .ToList();

        // Load category names for lookup
        var categories = await _categoryRepository.GetHierarchyAsync(true, cancellationToken);
        // ToDictionary throws on a duplicate key, so the hierarchy must list each category once.
        var categoryLookup = categories.ToDictionary(
            c => c.Id.Value,
            c => new { c.Name, c.Icon });

        // Group by normalized payee
        var grouped = transactions
            .GroupBy(t => PayeeMaster.NormalizeName(t.PayeeOriginalName!))
            .Where(g => !string.IsNullOrWhiteSpace(g.Key))
            .ToList();

        // Counts every payee with a non-blank normalized name, including those below the
        // threshold, so this can exceed the number of inconsistent payees.
        var totalPayeesAnalyzed = grouped.Count;

        // Filter to inconsistent payees (2+ distinct categories AND meets threshold)
        var inconsistent = grouped
            .Where(g => g.Count() >= query.MinTransactionsPerPayee)
            .Where(g => g.Select(t => t.CategoryId).Distinct().Count() >= 2)
            .ToList();

        var inconsistentPayees = new List<InconsistentPayeeDto>();

        foreach (var group in inconsistent)
        {
            var totalCount = group.Count();

            // Most common display name in the group
            var displayName = group
                .GroupBy(t => t.PayeeDisplayName)
                .OrderByDescending(g => g.Count())
                .First().Key;

            var breakdown = group
                .GroupBy(t => t.CategoryId)
                .Select(cg =>
                {
                    var catId = cg.Key;
                    var count = cg.Count();
                    var isUncategorized = catId == Guid.Empty;

                    // For Guid.Empty, or an id missing from the lookup, catInfo stays null. The
                    // name then becomes "(Uncategorized)" or "Unknown" respectively.
                    categoryLookup.TryGetValue(catId, out var catInfo);

                    // Percentage is rounded to one decimal place. For example, 2 of 3 transactions
                    // gives 66.666…, which becomes 66.7.
                    return new PayeeCategoryBreakdownDto
                    {
                        CategoryId = catId,
                        CategoryName = isUncategorized ? "(Uncategorized)" : (catInfo?.Name ?? "Unknown"),
                        CategoryIcon = isUncategorized ? null : catInfo?.Icon,
                        TransactionCount = count,
                        Percentage = Math.Round((decimal)count / totalCount * 100, 1),
                        IsMostCommon = false
                    };
                })
                .OrderByDescending(b => b.TransactionCount)
                .ToList();

            // Mark the most common category
            if (breakdown.Count > 0)
            {
                // The breakdown is already sorted by count, so the first entry is the most common.
                // On a tie, the stable OrderByDescending keeps GroupBy's first-appearance order,
                // so the category seen first wins.
                breakdown[0] = breakdown[0] with { IsMostCommon = true };
            }

            inconsistentPayees.Add(new InconsistentPayeeDto
            {
                NormalizedPayee = group.Key,
                DisplayPayee = displayName,
                TotalTransactionCount = totalCount,
                Categories = breakdown
            });
        }

        // Sort by transaction count descending
        inconsistentPayees = [.. inconsistentPayees.OrderByDescending(p => p.TotalTransactionCount)];

        // AffectedTransactionCount sums the transactions of inconsistent payees only.
        return new PayeeConsistencyReportDto
        {
            TotalPayeesAnalyzed = totalPayeesAnalyzed,
            InconsistentPayeeCount = inconsistentPayees.Count,
            AffectedTransactionCount = inconsistentPayees.Sum(p => p.TotalTransactionCount),
            InconsistentPayees = inconsistentPayees
        };
    }
}
