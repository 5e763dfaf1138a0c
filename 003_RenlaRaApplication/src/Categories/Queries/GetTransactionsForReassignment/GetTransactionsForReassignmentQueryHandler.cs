using MediatR;
using RenlaRa.Application.Categories.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Categories.Queries.GetTransactionsForReassignment;

/// <summary>
/// Filtering runs in memory over every active non-split transaction, so the cost grows with the
/// whole ledger, not with the result size.
/// </summary>
public class GetTransactionsForReassignmentQueryHandler
    : IRequestHandler<GetTransactionsForReassignmentQuery, TransactionsForReassignmentDto>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly ICategoryRepository _categoryRepository;

    public GetTransactionsForReassignmentQueryHandler(
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository,
        ICategoryRepository categoryRepository)
    {
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
        _categoryRepository = categoryRepository;
    }

    public async Task<TransactionsForReassignmentDto> Handle(
        GetTransactionsForReassignmentQuery query, CancellationToken cancellationToken)
    {
        // Get active non-split transactions. Normally we filter by CategoryId, but when
        // NormalizedPayeeName is supplied (by-payee mode) we instead match against transaction
        // payee names, so we need the unfiltered candidate set first.
        var allTransactions = await _transactionRepository.GetActiveNonSplitAsync(cancellationToken);

        // Only active accounts are looked up, so a transaction on any other account is shown with
        // the name "Unknown".
        var accounts = await _accountRepository.GetActiveAccountsAsync(cancellationToken);
        var accountLookup = accounts.ToDictionary(a => a.Id, a => a.Name);

        // By-payee mode: match against PayeeOriginalName stored on the transaction itself. This is
        // load-bearing — the transaction is the source of truth for the payee identity. Matching
        // against any other table (Payee master, CategoryRule.Name, etc.) is a category of bugs
        // where the anchor drifts and silently rewrites the wrong transactions.
        if (!string.IsNullOrWhiteSpace(query.NormalizedPayeeName))
        {
            return await HandleNormalizedPayeeMatch(query, allTransactions, accountLookup, cancellationToken);
        }

        // Apply the category / payee / account / date filters in memory.
        IEnumerable<Transaction> candidates = allTransactions;

        // Filters stack with AND. A null FromCategoryId keeps every category, including
        // uncategorized transactions.
        if (query.FromCategoryId.HasValue)
        {
            var categoryId = new CategoryId(query.FromCategoryId.Value);
            candidates = candidates.Where(t => t.CategoryId == categoryId);
        }

        if (!string.IsNullOrWhiteSpace(query.PayeeSearch))
        {
            // The search is trimmed and lower-cased, and it matches if either the display name or
            // the original name contains it. A null name counts as no match.
            var search = query.PayeeSearch.Trim().ToLower();
            candidates = candidates.Where(t =>
                (t.PayeeDisplayName?.ToLower().Contains(search) ?? false) ||
                (t.PayeeOriginalName?.ToLower().Contains(search) ?? false));
        }

        if (query.AccountId.HasValue)
        {
            var accountId = new AccountId(query.AccountId.Value);
            candidates = candidates.Where(t => t.AccountId == accountId);
        }

        if (query.StartDate.HasValue)
        {
            // Both date bounds are inclusive, so a StartDate equal to the EndDate returns that
            // single day.
            candidates = candidates.Where(t => t.Date >= query.StartDate.Value);
        }

        if (query.EndDate.HasValue)
        {
            candidates = candidates.Where(t => t.Date <= query.EndDate.Value);
        }

        // Materialize once so the total count and the page come from the same filtered set instead
        // of running the filter chain twice.
        var matching = candidates.ToList();
        var totalCount = matching.Count;

        // The total count comes before Take, so it reports every match, not just the page.
        // Example: 700 matches with Limit 500 gives 500 rows and a count of 700.
        var transactions = matching
            .OrderByDescending(t => t.Date)
            .Take(query.Limit)
            .Select(t => new TransactionForReassignmentDto
            {
                Id = t.Id.Value,
                Date = t.Date,
                PayeeDisplayName = t.PayeeDisplayName,
                Amount = t.Amount.Amount,
                CurrentCategoryId = t.CategoryId?.Value,
                CurrentCategoryName = null, // Will be resolved below
                AccountName = accountLookup.TryGetValue(t.AccountId, out var name) ? name : "Unknown",
            })
            .ToList();

        // Resolve category names
        await PopulateCategoryNames(transactions, cancellationToken);

        return new TransactionsForReassignmentDto
        {
            TotalMatchingCount = totalCount,
            Transactions = transactions,
        };
    }

    // By-payee mode: a transaction belongs to this group iff its stored PayeeOriginalName normalizes
    // to the supplied NormalizedPayeeName. The other filters are skipped because the group itself
    // defines the set.
    private async Task<TransactionsForReassignmentDto> HandleNormalizedPayeeMatch(
        GetTransactionsForReassignmentQuery query,
        IReadOnlyList<Transaction> allTransactions,
        Dictionary<AccountId, string> accountLookup,
        CancellationToken cancellationToken)
    {
        // The comparison is exact and case-sensitive, so the caller must send the name already
        // passed through PayeeMaster.NormalizeName or nothing will match.
        var matching = allTransactions
            .Where(t => PayeeMaster.NormalizeName(t.PayeeOriginalName) == query.NormalizedPayeeName)
            .ToList();

        var totalCount = matching.Count;

        var transactions = matching
            .OrderByDescending(t => t.Date)
            .Take(query.Limit)
            .Select(t => new TransactionForReassignmentDto
            {
                Id = t.Id.Value,
                Date = t.Date,
                PayeeDisplayName = t.PayeeDisplayName,
                Amount = t.Amount.Amount,
                CurrentCategoryId = t.CategoryId?.Value,
                CurrentCategoryName = null, // Will be resolved below
                AccountName = accountLookup.TryGetValue(t.AccountId, out var name) ? name : "Unknown",
            })
            .ToList();

        await PopulateCategoryNames(transactions, cancellationToken);

        return new TransactionsForReassignmentDto
        {
            TotalMatchingCount = totalCount,
            Transactions = transactions,
        };
    }

    private async Task PopulateCategoryNames(
        List<TransactionForReassignmentDto> transactions, CancellationToken cancellationToken)
    {
        var categoryIds = transactions
            .Where(t => t.CurrentCategoryId.HasValue)
            .Select(t => t.CurrentCategoryId!.Value)
            .Distinct()
            .ToHashSet();

        // If no row has a category, the category hierarchy is not loaded at all.
        if (categoryIds.Count == 0) return;

        // The category names come from the full hierarchy, not only root categories, so
        // subcategory names resolve too.
        var allCategories = await _categoryRepository.GetHierarchyAsync(true, cancellationToken);
        var categoryLookup = allCategories.ToDictionary(c => c.Id.Value, c => c.Name);

        for (var i = 0; i < transactions.Count; i++)
        {
            var t = transactions[i];
            if (t.CurrentCategoryId.HasValue && categoryLookup.TryGetValue(t.CurrentCategoryId.Value, out var catName))
            {
                // The DTOs are records, so each one is replaced with a copy that has the name set.
                // A category missing from the lookup leaves the name null.
                transactions[i] = t with { CurrentCategoryName = catName };
            }
        }
    }
}
