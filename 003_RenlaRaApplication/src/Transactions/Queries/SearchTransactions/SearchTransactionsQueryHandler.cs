/*
 * Answers a paged transaction search. It picks one of four repository queries from the filters,
 * narrows the rows in memory with whatever the repository did not apply, sorts them newest first,
 * sums their amounts and cuts out the requested page. The chosen path sets serverFiltersApplied,
 * which tells the in-memory predicate which checks it can skip. A separate count query supplies
 * the total when no filter narrows the rows. The page is then mapped either directly or with
 * category names, transfer partner accounts, tag names and attachment counts, each loaded only for
 * the page's transactions.
 */
using MediatR;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Attachments;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Queries.SearchTransactions;

/// <summary>
/// Handles SearchTransactionsQuery through MediatR. It returns one page of list DTOs, the total
/// count, and the signed sum of amounts over every matching row.
/// </summary>
public class SearchTransactionsQueryHandler : IRequestHandler<SearchTransactionsQuery, PagedResult<TransactionListItemDto>>
{
    /// <summary>
    /// These repositories are set by the constructor. The handler keeps no other state, so each
    /// Handle call depends only on its query and these lookups.
    /// </summary>
    private readonly ITransactionRepository _transactionRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IAttachmentRepository _attachmentRepository;
    private readonly ITagRepository _tagRepository;

    public SearchTransactionsQueryHandler(
        ITransactionRepository transactionRepository,
        ICategoryRepository categoryRepository,
        IAccountRepository accountRepository,
        IAttachmentRepository attachmentRepository,
        ITagRepository tagRepository)
    {
        _transactionRepository = transactionRepository;
        _categoryRepository = categoryRepository;
        _accountRepository = accountRepository;
        _attachmentRepository = attachmentRepository;
        _tagRepository = tagRepository;
    }

    /// <summary>
    /// The order of steps matters. The fetch sets serverFiltersApplied and may cap the rows. The
    /// count and the category set must exist before filtering. Pagination runs before enrichment so
    /// that the per-item lookups cover only the page.
    /// </summary>
    public async Task<PagedResult<TransactionListItemDto>> Handle(
        SearchTransactionsQuery query,
        CancellationToken cancellationToken)
    {
        // Fetch relevant transactions based on filters
        IEnumerable<Transaction> transactions;
        // A non-blank SearchText takes the text branch ahead of the AccountId and payee branches,
        // and its results are later returned without paging.
        bool isServerSearch = !string.IsNullOrWhiteSpace(query.SearchText);
        // This flag stays false for the text and payee branches, so the in-memory predicate
        // reapplies the date, amount, status, flag and category-method filters for those branches.
        var serverFiltersApplied = false;

        // When filtering by status, include Excluded and Void transactions from the repository query
        var activeOnly = query.Status is not (TransactionStatus.Excluded or TransactionStatus.Void);

        // activeOnly is false only when Status asks for Excluded or Void. A null Status matches
        // neither, so activeOnly stays true and the repository returns active rows only.
        if (isServerSearch)
        {
            // The text search is capped at PageSize rows. With PageSize 50, at most 50 rows reach
            // the filters, the sorting and the amount sum.
            var accountId = query.AccountId.HasValue
                ? AccountId.From(query.AccountId.Value)
                : null;
            // For server-side search, take a reasonable batch to filter client-side
            transactions = await _transactionRepository.SearchByTextAsync(query.SearchText!, accountId, query.PageSize, activeOnly, cancellationToken);
        }
        else if (query.AccountId.HasValue)
        {
            // The account branch hands the date, amount, flag, category-method and status filters
            // to the repository with no row limit. Category, business type, payee, memo, tag and
            // attachment filters still run in memory.
            var accountId = AccountId.From(query.AccountId.Value);
            // Each boolean flag is passed as true or null, so an unset flag means no filter rather
            // than a filter for false.
            transactions = await _transactionRepository.GetByAccountFilteredAsync(
                accountId,
                query.DateRange?.Start,
                query.DateRange?.End,
                query.UncategorizedOnly ? true : null,
                query.HasAISuggestionOnly ? true : null,
                query.IsIncomeOnly ? true : null,
                query.IsExpenseOnly ? true : null,
                query.MinAmount,
                query.MaxAmount,
                query.CategoryMethod,
                query.Status,
                activeOnly,
                limit: int.MaxValue,
                cancellationToken: cancellationToken);
            serverFiltersApplied = true;
        }
        else if (!string.IsNullOrWhiteSpace(query.PayeeContains))
        {
            // Use payee-based search instead of text search when PayeeContains is specified
            var accountId = query.AccountId.HasValue
                ? AccountId.From(query.AccountId.Value)
                : null;
            // The payee branch fetches without a limit and leaves serverFiltersApplied false. The
            // predicate therefore repeats the payee match and also applies the date, amount,
            // status and flag filters.
            transactions = await _transactionRepository.SearchByPayeeNameAsync(query.PayeeContains, accountId, int.MaxValue, activeOnly, cancellationToken);
        }
        else
        {
            // Global search - filter by date range and other criteria
            // When complex filters are present, fetch all and filter client-side
            var requiresClientFiltering =
                query.CategoryId.HasValue
                || query.BusinessType.HasValue
                || !string.IsNullOrWhiteSpace(query.MemoContains)
                || !string.IsNullOrWhiteSpace(query.PayeeContains)
                || query.HasAttachmentsOnly
                || query.DateRange is not null
                || query.MinAmount.HasValue
                || query.MaxAmount.HasValue
                || query.UncategorizedOnly
                || query.HasAISuggestionOnly
                || query.IsIncomeOnly
                || query.IsExpenseOnly
                || query.Status.HasValue
                || !string.IsNullOrWhiteSpace(query.CategoryMethod)
                || query.TagIds is { Count: > 0 };
            // Without in-memory filters, only the rows up to the end of the requested page are
            // fetched. Page 3 with PageSize 50 fetches 150 rows, enough to skip 100 and take 50.
            // Any in-memory filter needs every row, because rows it drops would otherwise leave
            // the page short.
            var dataEnd = requiresClientFiltering
                ? int.MaxValue  // Fetch all when complex filters present
                : query.PageSize * query.Page;  // Otherwise pass the end page

            // As in the account branch, date, amount, flags, category method and status go to the
            // repository, which is why serverFiltersApplied is set below.
            transactions = await _transactionRepository.GetAllFilteredAsync(
                query.DateRange?.Start,
                query.DateRange?.End,
                query.UncategorizedOnly ? true : null,
                query.HasAISuggestionOnly ? true : null,
                query.IsIncomeOnly ? true : null,
                query.IsExpenseOnly ? true : null,
                query.MinAmount,
                query.MaxAmount,
                query.CategoryMethod,
                query.Status,
                activeOnly,
                dataEnd,
                cancellationToken);
            serverFiltersApplied = true;
        }

        // Compute the true total count from the database, independent of pagination limits.
        // This allows pagination controls to show accurate record counts (e.g., "23960 records").
        int? trueTotalCount = null;

        // Only use SQL COUNT when no complex filters require base-query row fetching
        if (!isServerSearch)
        {
            // With no filter at all, the fetched list may be capped at Page*PageSize rows, so its
            // length could undercount. The repository count supplies the full total instead.
            if (!query.AccountId.HasValue
                && string.IsNullOrWhiteSpace(query.PayeeContains)
                && query.DateRange is null
                && !query.MinAmount.HasValue
                && !query.MaxAmount.HasValue
                && !query.CategoryId.HasValue
                && !query.BusinessType.HasValue
                && !query.Status.HasValue
                && string.IsNullOrWhiteSpace(query.MemoContains)
                && !query.UncategorizedOnly
                && !query.HasAISuggestionOnly
                && !query.IsIncomeOnly
                && !query.IsExpenseOnly
                && string.IsNullOrWhiteSpace(query.CategoryMethod)
                && !query.HasAttachmentsOnly
                && query.TagIds is not { Count: > 0 })
            {
                trueTotalCount = await _transactionRepository.GetTotalCountAsync(activeOnly, cancellationToken);
            }
            else if (query.AccountId.HasValue
                && query.DateRange is null
                && string.IsNullOrWhiteSpace(query.PayeeContains)
                && !query.MinAmount.HasValue
                && !query.MaxAmount.HasValue
                && !query.CategoryId.HasValue
                && !query.BusinessType.HasValue
                && !query.Status.HasValue
                && string.IsNullOrWhiteSpace(query.MemoContains)
                && !query.UncategorizedOnly
                && !query.HasAISuggestionOnly
                && !query.IsIncomeOnly
                && !query.IsExpenseOnly
                && string.IsNullOrWhiteSpace(query.CategoryMethod)
                && !query.HasAttachmentsOnly
                && query.TagIds is not { Count: > 0 })
            {
                // When AccountId alone narrows the rows, a per-account count is used. Any other
                // filter leaves trueTotalCount null, and the in-memory count is used later.
                trueTotalCount = await _transactionRepository.GetCountByAccountAsync(
                    AccountId.From(query.AccountId.Value), activeOnly, cancellationToken);
            }
        }

        // Get category IDs including subcategories if requested
        HashSet<Guid>? categoryIds = null;
        if (query.CategoryId.HasValue)
        {
            // The selected category is always in the set. With IncludeSubcategories its
            // descendants are added, so choosing a parent also matches transactions filed under
            // its children.
            categoryIds = new HashSet<Guid> { query.CategoryId.Value };

            if (query.IncludeSubcategories)
            {
                var descendants = await _categoryRepository.GetDescendantsAsync(
                    CategoryId.From(query.CategoryId.Value), cancellationToken);
                foreach (var cat in descendants)
                {
                    categoryIds.Add(cat.Id.Value);
                }
            }
        }

        // Apply filters (only those not already applied by the repository)
        var filtered = transactions.Where(t =>
        {
            // Date range filter (skip if already filtered by repository)
            if (!serverFiltersApplied && query.DateRange is not null)
            {
                // Both date bounds are inclusive: a transaction dated exactly on Start or End is
                // kept.
                if (t.Date < query.DateRange.Start || t.Date > query.DateRange.End)
                    return false;
            }

            // Amount range filter (skip if already filtered by repository)
            if (!serverFiltersApplied)
            {
                // Amounts are compared by absolute value. MinAmount 10 drops -5 and 5 but keeps
                // -20 and 20.
                if (query.MinAmount.HasValue && Math.Abs(t.Amount.Amount) < query.MinAmount.Value)
                    return false;

                if (query.MaxAmount.HasValue && Math.Abs(t.Amount.Amount) > query.MaxAmount.Value)
                    return false;
            }

            // Payee contains filter (case-insensitive)
            if (!string.IsNullOrWhiteSpace(query.PayeeContains))
            {
                // A match on either the display name or the original payee name keeps the row.
                var matchesPayee = t.PayeeDisplayName.Contains(query.PayeeContains, StringComparison.OrdinalIgnoreCase) ||
                                  t.PayeeOriginalName.Contains(query.PayeeContains, StringComparison.OrdinalIgnoreCase);
                if (!matchesPayee)
                    return false;
            }

            // Memo contains filter (case-insensitive)
            if (!string.IsNullOrWhiteSpace(query.MemoContains))
            {
                // A null memo fails whenever MemoContains is set.
                if (t.Memo is null || !t.Memo.Contains(query.MemoContains, StringComparison.OrdinalIgnoreCase))
                    return false;
            }

            // Category filter
            if (categoryIds is not null)
            {
                // An uncategorized transaction fails any category filter. A split transaction is
                // matched only by its own CategoryId, not by the categories of its splits.
                if (t.CategoryId is null || !categoryIds.Contains(t.CategoryId.Value))
                    return false;
            }

            // Business type filter
            if (query.BusinessType.HasValue)
            {
                if (t.BusinessType != query.BusinessType.Value)
                    return false;
            }

            // Status filter (skip if already filtered by repository)
            if (!serverFiltersApplied && query.Status.HasValue)
            {
                if (t.Status != query.Status.Value)
                    return false;
            }

            // Uncategorized filter (skip if already filtered by repository)
            if (!serverFiltersApplied && query.UncategorizedOnly)
            {
                // Exclude transfers - they don't need categorization (money moved between accounts)
                if (t.IsTransfer || t.IsCategorized)
                    return false;
            }

            // AI suggestion filter (skip if already filtered by repository)
            if (!serverFiltersApplied && query.HasAISuggestionOnly && !t.HasAiSuggestion)
                return false;

            // Income only filter (skip if already filtered by repository)
            if (!serverFiltersApplied && query.IsIncomeOnly && t.Amount.Amount <= 0)
                return false;

            // Expense only filter (skip if already filtered by repository)
            if (!serverFiltersApplied && query.IsExpenseOnly && t.Amount.Amount >= 0)
                return false;

            // Category method filter (skip if already filtered by repository)
            if (!serverFiltersApplied && !string.IsNullOrWhiteSpace(query.CategoryMethod))
            {
                // CategoryMethod is matched as a case-insensitive substring, not as an exact
                // value.
                if (t.CategoryMethod is null || !t.CategoryMethod.Contains(query.CategoryMethod, StringComparison.OrdinalIgnoreCase))
                    return false;
            }

            // Tag filter: show transactions that have ANY of the specified tags
            if (query.TagIds is { Count: > 0 })
            {
                // The check uses the transaction's own Tags collection. One shared tag id is
                // enough to keep the row, and a transaction with no tags fails.
                var tagIdSet = new HashSet<Guid>(query.TagIds!);
                if (!t.Tags.Any(tagId => tagIdSet.Contains(tagId.Value)))
                    return false;
            }

            // Reaching this line means every active filter passed. filtered stays a lazy query
            // until something enumerates it.
            return true;
        });

        // Filter by attachment presence if requested
        if (query.HasAttachmentsOnly)
        {
            // Because filtered is lazy, the predicate runs over the fetched rows here and runs
            // again when the ordered list is built below.
            var allTxIds = filtered.Select(t => t.Id.Value).ToList();
            var attachmentCountMap = await _attachmentRepository.GetAttachmentCountsForEntitiesAsync(
                AttachmentEntityType.Transaction, allTxIds, cancellationToken);
            // Only ids that appear as keys in the count map survive, so a transaction absent from
            // the map is dropped.
            var idsWithAttachments = new HashSet<Guid>(attachmentCountMap.Keys);
            filtered = filtered.Where(t => idsWithAttachments.Contains(t.Id.Value));
        }

        // Order by date descending, then by transaction ID descending for deterministic ordering
        var ordered = filtered
            .OrderByDescending(t => t.Date)
            .ThenByDescending(t => t.Id.Value)
            .ToList();

        // Calculate total amount over all filtered transactions, before pagination
        var totalAmount = ordered.Sum(t => t.Amount.Amount);

        // Calculate total count
        var totalCount = ordered.Count;
        
        // Apply pagination BEFORE enrichment to avoid N+1 queries
        // For search results, use all (already limited by repository)
        List<Transaction> pagedTransactions;
        // Text search results are not paged. All rows up to the PageSize cap are returned, and the
        // total is the number of those rows left after filtering.
        if (isServerSearch)
        {
            pagedTransactions = ordered; // Already limited by repository
            trueTotalCount = totalCount; // Search results don't paginate at repository level
        }
        else
        {
            // Page is one-based. Page 2 with PageSize 25 skips 25 rows and takes the next 25, and
            // a page past the end yields an empty list.
            pagedTransactions = ordered
                .Skip((query.Page - 1) * query.PageSize)
                .Take(query.PageSize)
                .ToList();
        }

        // Skip enrichment when caller only needs the total count
        if (query.SkipEnrichment)
        {
            // This mapping leaves out category names, transfer partner data, memo, tags and
            // attachment counts, so none of the lookups below run. Splits are still ordered by
            // DisplayOrder.
            var dtoItems = pagedTransactions.Select(t => new TransactionListItemDto
            {
                Id = t.Id.Value,
                AccountId = t.AccountId.Value,
                Date = t.Date,
                Amount = t.Amount.Amount,
                PayeeDisplayName = t.PayeeDisplayName,
                CategoryId = t.CategoryId?.Value,
                CategorySource = t.CategorySource.ToString(),
                CategoryMethod = t.CategoryMethod,
                CategoryConfidence = t.CategoryConfidence,
                Status = t.Status.ToString(),
                BusinessType = t.BusinessType.ToString(),
                IsSplit = t.IsSplit,
                Splits = t.IsSplit ? t.Splits
                    .OrderBy(s => s.DisplayOrder)
                    .Select(s => new TransactionSplitDto
                    {
                        Id = s.Id.Value,
                        Amount = s.Amount.Amount,
                        CategoryId = s.CategoryId?.Value,
                        Memo = s.Memo,
                        BusinessType = s.BusinessType.ToString()
                    }).ToList() : null,
                HasAISuggestion = t.HasAiSuggestion,
                IsTransfer = t.IsTransfer,
                IsImported = t.IsImported,
                ImportSource = t.ImportSource,
                CreatedAt = t.CreatedAt
            }).ToList();

            // The count and amount sum match what the enriched path returns, so callers that read
            // only those values get the same numbers either way.
            var skipResult = new PagedResult<TransactionListItemDto>(
                dtoItems,
                trueTotalCount ?? totalCount,
                query.Page,
                query.PageSize);
            skipResult.TotalAmount = totalAmount;
            return skipResult;
        }

        // Batch-fetch category data for paged transactions only
        var categoryIdsToFetch = pagedTransactions
            .Where(t => t.CategoryId is not null)
            .Select(t => t.CategoryId!)
            .Distinct()
            .ToList();

        // Also get split category IDs
        foreach (var t in pagedTransactions.Where(x => x.IsSplit))
        {
            // Split categories are merged in with a list check, so each id is fetched once even
            // when a transaction and its splits share it.
            foreach (var split in t.Splits.Where(s => s.CategoryId is not null))
            {
                if (!categoryIdsToFetch.Contains(split.CategoryId!))
                    categoryIdsToFetch.Add(split.CategoryId!);
            }
        }

        // Fetch all categories in paged set
        var categoryNames = new Dictionary<Guid, string>();
        var categoryTypes = new Dictionary<Guid, string>();
        var categoryUsageTypes = new Dictionary<Guid, string>();
        // Cache parent names to avoid repeated fetches for categories sharing the same parent
        var parentNameCache = new Dictionary<Guid, string>();
        // Categories are looked up one at a time. A category that is not found gets no entries, so
        // its DTOs carry a null name, type and usage type.
        foreach (var catId in categoryIdsToFetch)
        {
            var category = await _categoryRepository.GetByIdAsync(catId, cancellationToken);
            if (category is not null)
            {
                categoryTypes[catId.Value] = category.Type.ToString();
                categoryUsageTypes[catId.Value] = category.UsageType.ToString();
                if (category.ParentId is not null)
                {
                    // Names go one parent level deep, as Parent:Child. A found parent's name is
                    // cached after the first lookup. A missing parent is not cached, so it is
                    // looked up again for each child and the bare category name is used.
                    if (!parentNameCache.TryGetValue(category.ParentId.Value, out var parentName))
                    {
                        var parent = await _categoryRepository.GetByIdAsync(category.ParentId, cancellationToken);
                        parentName = parent?.Name;
                        if (parentName is not null)
                            parentNameCache[category.ParentId.Value] = parentName;
                    }
                    categoryNames[catId.Value] = parentName is not null
                        ? $"{parentName}:{category.Name}"
                        : category.Name;
                }
                else
                {
                    categoryNames[catId.Value] = category.Name;
                }
            }
        }

        // Fetch transfer account names and check if linked transaction is broken (excluded/rejected)
        var transferAccountNames = new Dictionary<Guid, string>();
        var transferAccountIds = new Dictionary<Guid, Guid>();
        var brokenTransferPairIds = new HashSet<Guid>();
        // Each distinct partner transaction is loaded once, even when several rows on the page
        // point at it.
        var transferPairIds = pagedTransactions
            .Where(t => t.IsTransfer && t.TransferPairId is not null)
            .Select(t => t.TransferPairId!)
            .Distinct()
            .ToList();
        foreach (var transferPairId in transferPairIds)
        {
            var pairTx = await _transactionRepository.GetByIdAsync(transferPairId, cancellationToken);
            if (pairTx is not null)
            {
                // A pair that is Excluded or Void is marked broken and gets no account name.
                if (pairTx.Status is TransactionStatus.Excluded or TransactionStatus.Void)
                {
                    // The broken mark is keyed by the partner id, so every row on the page linked
                    // to that partner shows HasBrokenTransferLink.
                    brokenTransferPairIds.Add(transferPairId.Value);
                }
                else
                {
                    // An active partner supplies its account's name and id. If that account is not
                    // found, the link is neither named nor marked broken.
                    var pairAccount = await _accountRepository.GetByIdAsync(pairTx.AccountId, cancellationToken);
                    if (pairAccount is not null)
                    {
                        transferAccountNames[transferPairId.Value] = pairAccount.Name;
                        transferAccountIds[transferPairId.Value] = pairAccount.Id.Value;
                    }
                }
            }
            else
            {
                // A partner id that no longer resolves to a transaction counts as a broken link.
                brokenTransferPairIds.Add(transferPairId.Value);
            }
        }

        // Fetch tag IDs for paged transactions (batch-loaded from junction table)
        var pagedTransactionIds = pagedTransactions.Select(t => t.Id.Value).ToList();
        // Tag ids for the page come from this batch call, not from the Tags collection that the
        // filter above used.
        var transactionTagMap = await _transactionRepository.GetTagIdsForTransactionsAsync(pagedTransactionIds, cancellationToken);

        // Get all tag IDs referenced in the paged transactions
        var allTagGuids = transactionTagMap.Values.SelectMany(ids => ids).Distinct().ToList();
        var tagNames = new Dictionary<Guid, string>();
        foreach (var tagGuid in allTagGuids)
        {
            // Tags are fetched one at a time. A tag that is not found gets no name, so TagNames
            // can be shorter than TagIds.
            var tag = await _tagRepository.GetByIdAsync(TagId.From(tagGuid), cancellationToken);
            if (tag is not null)
                tagNames[tagGuid] = tag.Name;
        }

        // Fetch attachment counts for the paged transactions
        var attachmentCounts = await _attachmentRepository.GetAttachmentCountsForEntitiesAsync(
            AttachmentEntityType.Transaction, pagedTransactionIds, cancellationToken);

        // Map to DTOs
        var items = pagedTransactions.Select(t =>
        {
            // Each lookup falls back to null, an empty list, false or zero when the earlier steps
            // found nothing. RunningBalance is always left null here.
            return new TransactionListItemDto
            {
                Id = t.Id.Value,
                AccountId = t.AccountId.Value,
                Date = t.Date,
                Amount = t.Amount.Amount,
                PayeeDisplayName = t.PayeeDisplayName,
                CategoryId = t.CategoryId?.Value,
                CategoryName = t.CategoryId is not null && categoryNames.TryGetValue(t.CategoryId.Value, out var cn) ? cn : null,
                CategoryType = t.CategoryId is not null && categoryTypes.TryGetValue(t.CategoryId.Value, out var ct) ? ct : null,
                CategoryUsageType = t.CategoryId is not null && categoryUsageTypes.TryGetValue(t.CategoryId.Value, out var cu) ? cu : null,
                CategorySource = t.CategorySource.ToString(),
                CategoryMethod = t.CategoryMethod,
                CategoryConfidence = t.CategoryConfidence,
                Status = t.Status.ToString(),
                BusinessType = t.BusinessType.ToString(),
                IsSplit = t.IsSplit,
                Splits = t.IsSplit ? t.Splits
                    .OrderBy(s => s.DisplayOrder)
                    .Select(s => new TransactionSplitDto
                    {
                        Id = s.Id.Value,
                        Amount = s.Amount.Amount,
                        CategoryId = s.CategoryId?.Value,
                        CategoryName = s.CategoryId is not null && categoryNames.TryGetValue(s.CategoryId.Value, out var scn) ? scn : null,
                        CategoryType = s.CategoryId is not null && categoryTypes.TryGetValue(s.CategoryId.Value, out var sct) ? sct : null,
                        CategoryUsageType = s.CategoryId is not null && categoryUsageTypes.TryGetValue(s.CategoryId.Value, out var scu) ? scu : null,
                        Memo = s.Memo,
                        BusinessType = s.BusinessType.ToString()
                    }).ToList() : null,
                HasAISuggestion = t.HasAiSuggestion,
                RunningBalance = null, // Will be set by paging handler if needed
                IsTransfer = t.IsTransfer,
                TransferPairId = t.TransferPairId?.Value,
                TransferAccountId = t.IsTransfer && t.TransferPairId is not null && transferAccountIds.TryGetValue(t.TransferPairId.Value, out var taid) ? taid : null,
                TransferAccountName = t.IsTransfer && t.TransferPairId is not null && transferAccountNames.TryGetValue(t.TransferPairId.Value, out var tan) ? tan : null,
                HasBrokenTransferLink = t.IsTransfer && t.TransferPairId is not null && brokenTransferPairIds.Contains(t.TransferPairId.Value),
                IsImported = t.IsImported,
                ImportSource = t.ImportSource,
                Memo = t.Memo,
                CheckNumber = t.CheckNumber,
                Reference = t.Reference,
                TagIds = transactionTagMap.TryGetValue(t.Id.Value, out var tagIds) ? tagIds : [],
                TagNames = transactionTagMap.TryGetValue(t.Id.Value, out var tags) ? tags.Where(tid => tagNames.ContainsKey(tid)).Select(tid => tagNames[tid]).ToList() : [],
                AttachmentCount = attachmentCounts.GetValueOrDefault(t.Id.Value, 0),
                CreatedAt = t.CreatedAt
            };
        }).ToList();

        // The repository count is used when one was taken; otherwise the count is the number of
        // rows left after every filter, before paging.
        var result = new PagedResult<TransactionListItemDto>(
            items,
            trueTotalCount ?? totalCount,
            query.Page,
            query.PageSize);
        // TotalAmount sums the signed amounts of every matched row, not just those on the page.
        // Rows of +100 and -40 on different pages give 60.
        result.TotalAmount = totalAmount;

        return result;
    }
}
