/*
 * Builds one page of an account's transactions as list items, each with a running balance,
 * category labels, transfer details, tags and an attachment count. It loads every transaction for
 * the account, optionally limited to a date range, and sorts them newest first. Running balances
 * are computed over that whole set before paging, so a row's balance does not depend on which page
 * it is on. Only after paging does it resolve categories, transfer counterparts, attachment counts
 * and tags, and only for the rows on the page. Each of these is gathered into a Guid-keyed
 * dictionary that the final projection reads. The result carries the total count of every loaded
 * transaction.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Attachments;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Queries.GetTransactionsByAccount;

public class GetTransactionsByAccountQueryHandler : IRequestHandler<GetTransactionsByAccountQuery, PagedResult<TransactionListItemDto>>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IAttachmentRepository _attachmentRepository;
    private readonly ITagRepository _tagRepository;
    private readonly ILogger<GetTransactionsByAccountQueryHandler> _logger;

    public GetTransactionsByAccountQueryHandler(
        ITransactionRepository transactionRepository,
        ICategoryRepository categoryRepository,
        IAccountRepository accountRepository,
        IAttachmentRepository attachmentRepository,
        ITagRepository tagRepository,
        ILogger<GetTransactionsByAccountQueryHandler> logger)
    {
        _transactionRepository = transactionRepository;
        _categoryRepository = categoryRepository;
        _accountRepository = accountRepository;
        _attachmentRepository = attachmentRepository;
        _tagRepository = tagRepository;
        _logger = logger;
    }

    public async Task<PagedResult<TransactionListItemDto>> Handle(
        GetTransactionsByAccountQuery query,
        CancellationToken cancellationToken)
    {
        // The raw Guid from the query is wrapped in the domain AccountId type that the
        // repositories expect.
        var accountId = AccountId.From(query.AccountId);

        // Get transactions with optional date filter
        IReadOnlyList<Domain.Transactions.Transaction> allTransactions;
        // With a date range, only transactions inside it are loaded, so both the balances and the
        // total count cover just that range.
        if (query.DateRange != null)
        {
            allTransactions = await _transactionRepository.GetByAccountAndDateRangeAsync(
                accountId,
                query.DateRange.Start,
                query.DateRange.End,
                cancellationToken: cancellationToken);
        }
        else
        {
            allTransactions = await _transactionRepository.GetByAccountAsync(
                accountId,
                cancellationToken: cancellationToken);
        }

        // Sort by date descending for running balance calculation
        var sortedByDateDesc = allTransactions
            .OrderByDescending(t => t.Date)
            .ThenByDescending(t => t.Id.Value)
            .ToList();

        // Calculate running balances (balance after each transaction, chronologically)
        // Reverse to get chronological order for balance calculation
        var chronologicalOrder = sortedByDateDesc.AsEnumerable().Reverse().ToList();
        // Holds the balance after each transaction, keyed by transaction Guid, for every loaded
        // transaction and not just the current page.
        var runningBalances = new Dictionary<Guid, decimal>();
        // The balance starts at zero and sums only the loaded transactions, so any amount before a
        // date filter's start is not included.
        decimal runningBalance = 0m;

        // The walk is oldest first, and ties on date are ordered by ascending Id. For amounts 100,
        // -30 and 50 in that order, the stored balances are 100, 70 and 120.
        foreach (var transaction in chronologicalOrder)
        {
            runningBalance += transaction.Amount.Amount;
            runningBalances[transaction.Id.Value] = runningBalance;
        }

        // Paginate after calculating balances
        var totalCount = sortedByDateDesc.Count;
        // Page is 1-based. For Page 3 and PageSize 25, the first 50 rows are skipped and rows 51
        // to 75 are taken, newest first.
        var pagedTransactions = sortedByDateDesc
            .Skip((query.Page - 1) * query.PageSize)
            .Take(query.PageSize)
            .ToList();

        // Collect unique category IDs from the current page
        var categoryIds = pagedTransactions
            .Where(t => t.CategoryId != null)
            .Select(t => t.CategoryId!)
            .Distinct()
            .ToList();

        // Also collect from splits
        foreach (var t in pagedTransactions.Where(t => t.IsSplit))
        {
            // Split categories are merged into the same list, and the Contains check stops an id
            // already collected from a transaction or another split from being fetched twice.
            foreach (var split in t.Splits.Where(s => s.CategoryId != null))
            {
                if (!categoryIds.Contains(split.CategoryId!))
                    categoryIds.Add(split.CategoryId!);
            }
        }

        // Build category name and usage type dictionaries
        var categoryNames = new Dictionary<Guid, string>();
        // Stores the category's UsageType enum as a string, keyed by category Guid.
        var categoryUsageTypes = new Dictionary<Guid, string>();
        // Only parents that resolve to a name are cached. A missing parent is looked up again for
        // each child that points to it.
        var parentNameCache = new Dictionary<Guid, string?>();
        // Each distinct category costs one repository call, plus one for its parent if that parent
        // is not yet cached.
        foreach (var categoryId in categoryIds)
        {
            var category = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);
            if (category != null)
            {
                // Usage type is recorded whenever the category exists, whether or not it has a
                // parent.
                categoryUsageTypes[categoryId.Value] = category.UsageType.ToString();
                if (category.ParentId != null)
                {
                    if (!parentNameCache.TryGetValue(category.ParentId.Value, out var parentName))
                    {
                        var parent = await _categoryRepository.GetByIdAsync(category.ParentId, cancellationToken);
                        parentName = parent?.Name;
                        if (parentName != null)
                            parentNameCache[category.ParentId.Value] = parentName;
                    }
                    // The label goes up one level only. A child "Groceries" under "Food" becomes
                    // "Food:Groceries", and any grandparent is not shown. If the parent can't be
                    // found, the bare name is used.
                    categoryNames[categoryId.Value] = parentName != null ? $"{parentName}:{category.Name}" : category.Name;
                }
                else
                {
                    categoryNames[categoryId.Value] = category.Name;
                }
            }
        }

        // Build transfer account name dictionary for transfer transactions on the current page
        var transferAccountNames = new Dictionary<Guid, string>();
        // Both dictionaries are keyed by the pair transaction's Guid, not by the row's own id, so
        // rows that share a pair share the entry.
        var transferAccountIds = new Dictionary<Guid, Guid>();
        // Pair ids flagged here make HasBrokenTransferLink true for every row that points at them.
        var brokenTransferPairIds = new HashSet<Guid>();
        var transferPairIds = pagedTransactions
            .Where(t => t.IsTransfer && t.TransferPairId != null)
            .Select(t => t.TransferPairId!)
            .Distinct()
            .ToList();

        foreach (var transferPairId in transferPairIds)
        {
            var pairNullable = await _transactionRepository.GetByIdAsync(transferPairId, cancellationToken);
            if (pairNullable is not null)
            {
                // A void or excluded counterpart counts as broken, and its account is not looked
                // up.
                if (pairNullable.Status == TransactionStatus.Void || pairNullable.Status == TransactionStatus.Excluded)
                {
                    // Linked transaction exists but is voided/excluded — treat as broken link
                    brokenTransferPairIds.Add(transferPairId.Value);
                }
                else
                {
                    var pairAccount = await _accountRepository.GetByIdAsync(pairNullable.AccountId, cancellationToken);
                    // A pair whose account is missing is not marked broken. The row just gets null
                    // for the transfer account id and name.
                    if (pairAccount is not null)
                    {
                        transferAccountNames[transferPairId.Value] = pairAccount.Name;
                        transferAccountIds[transferPairId.Value] = pairAccount.Id.Value;
                    }
                }
            }
            else
            {
                // Linked transaction no longer exists — broken link
                brokenTransferPairIds.Add(transferPairId.Value);
            }
        }

        // These page ids feed both batch lookups below, one for attachments and one for tags.
        var pagedTransactionIds = pagedTransactions.Select(t => t.Id.Value).ToList();

        // Load attachment counts for the current page of transactions
        var attachmentCounts = await _attachmentRepository.GetAttachmentCountsForEntitiesAsync(
            AttachmentEntityType.Transaction, pagedTransactionIds, cancellationToken);

        // Load tag IDs for the current page of transactions
        var transactionTagMap = await _transactionRepository.GetTagIdsForTransactionsAsync(
            pagedTransactionIds, cancellationToken);

        // Collect unique tag IDs and resolve tag names
        var allTagIds = transactionTagMap.Values.SelectMany(ids => ids).Distinct().ToList();
        var tagNames = new Dictionary<Guid, string>();
        // Each distinct tag costs one repository call. Tags that no longer exist get no name
        // entry.
        foreach (var tagGuid in allTagIds)
        {
            var tagById = await _tagRepository.GetByIdAsync(TagId.From(tagGuid), cancellationToken);
            if (tagById != null)
                tagNames[tagGuid] = tagById.Name;
        }

        // The projection reads only the dictionaries built above. A missing entry gives null for
        // names and ids, false for the broken flag, and 0 for the balance or attachment count.
        var items = pagedTransactions.Select(t =>
        {
            // One debug log entry is written for each row on the page.
            _logger.LogDebug("[AMOUNT DEBUG] GetByAccount: {Payee} Amount={Amount:F2}", t.PayeeDisplayName, t.Amount.Amount);

            // TagIds lists every linked tag id, but TagNames drops tags that could not be
            // resolved, so the two lists can differ in length. Splits are ordered by DisplayOrder.
            return new TransactionListItemDto
        {
            Id = t.Id.Value,
            AccountId = t.AccountId.Value,
            Date = t.Date,
            Amount = t.Amount.Amount,
            PayeeDisplayName = t.PayeeDisplayName,
            CategoryId = t.CategoryId?.Value,
            CategoryName = t.CategoryId != null && categoryNames.TryGetValue(t.CategoryId.Value, out var name) ? name : null,
            CategoryUsageType = t.CategoryId != null && categoryUsageTypes.TryGetValue(t.CategoryId.Value, out var usageType) ? usageType : null,
            CategorySource = t.CategorySource.ToString(),
            CategoryMethod = t.CategoryMethod,
            CategoryConfidence = t.CategoryConfidence,
            Status = t.Status.ToString(),
            BusinessType = t.BusinessType.ToString(),
            IsSplit = t.IsSplit,
            Splits = t.IsSplit
                ? t.Splits.OrderBy(s => s.DisplayOrder)
                    .Select(s => new TransactionSplitDto
                    {
                        Id = s.Id.Value,
                        Amount = s.Amount.Amount,
                        CategoryId = s.CategoryId?.Value,
                        CategoryName = s.CategoryId != null && categoryNames.TryGetValue(s.CategoryId.Value, out var sName) ? sName : null,
                        CategoryUsageType = s.CategoryId != null && categoryUsageTypes.TryGetValue(s.CategoryId.Value, out var sUsageType) ? sUsageType : null,
                        Memo = s.Memo,
                        BusinessType = s.BusinessType.ToString()
                    }).ToList()
                : null,
            HasAISuggestion = t.HasAiSuggestion,
            RunningBalance = runningBalances.GetValueOrDefault(t.Id.Value),
            IsTransfer = t.IsTransfer,
            TransferPairId = t.TransferPairId?.Value,
            TransferAccountId = t.IsTransfer && t.TransferPairId != null && transferAccountIds.TryGetValue(t.TransferPairId.Value, out var taid) ? taid : null,
            TransferAccountName = t.IsTransfer && t.TransferPairId != null && transferAccountNames.TryGetValue(t.TransferPairId.Value, out var transferAccName) ? transferAccName : null,
            HasBrokenTransferLink = t.IsTransfer && t.TransferPairId != null && brokenTransferPairIds.Contains(t.TransferPairId.Value),
            IsImported = t.IsImported,
            ImportSource = t.ImportSource,
            CheckNumber = t.CheckNumber,
            Reference = t.Reference,
            Memo = t.Memo,
            TagIds = transactionTagMap.TryGetValue(t.Id.Value, out var tags) ? tags : new List<Guid>(),
            TagNames = transactionTagMap.TryGetValue(t.Id.Value, out var tagIds)
                ? tagIds.Where(tid => tagNames.ContainsKey(tid)).Select(tid => tagNames[tid]).ToList()
                : new List<string>(),
            AttachmentCount = attachmentCounts.GetValueOrDefault(t.Id.Value, 0),
            CreatedAt = t.CreatedAt
        };
        }).ToList();

        // totalCount counts every loaded transaction, not just this page, so callers can work out
        // the page count.
        return new PagedResult<TransactionListItemDto>(items, totalCount, query.Page, query.PageSize);
    }
}
