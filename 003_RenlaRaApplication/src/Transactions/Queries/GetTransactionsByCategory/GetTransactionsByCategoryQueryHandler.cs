/*
 * Lists one page of transactions filed under a category and, optionally, under all its
 * descendants. Handle first looks up the category and builds a map from category id to display
 * name. It then fetches transactions for each collected category id, merges and orders them in
 * memory, and cuts out the requested page. Attachment counts are looked up for that page only, and
 * the final projection reads the name map to fill CategoryName.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Attachments;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Queries.GetTransactionsByCategory;

/// <summary>
/// Handler for GetTransactionsByCategoryQuery.
/// </summary>
public class GetTransactionsByCategoryQueryHandler
    : IRequestHandler<GetTransactionsByCategoryQuery, PagedResult<TransactionListItemDto>>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly ICategoryRepository _categoryRepository;
    private readonly IAttachmentRepository _attachmentRepository;

    public GetTransactionsByCategoryQueryHandler(
        ITransactionRepository transactionRepository,
        ICategoryRepository categoryRepository,
        IAttachmentRepository attachmentRepository)
    {
        _transactionRepository = transactionRepository;
        _categoryRepository = categoryRepository;
        _attachmentRepository = attachmentRepository;
    }

    public async Task<PagedResult<TransactionListItemDto>> Handle(
        GetTransactionsByCategoryQuery query,
        CancellationToken cancellationToken)
    {
        var categoryId = CategoryId.From(query.CategoryId);
        // The requested id stays in this list even when the category lookup below finds nothing,
        // so its transactions are still fetched, just without a display name.
        var categoryIds = new List<CategoryId> { categoryId };

        // Build category name lookup for hierarchical display (e.g., "Parent:Child")
        var categoryNames = new Dictionary<Guid, string>();
        // Maps a category id to the name that its children use as a prefix.
        var parentNameCache = new Dictionary<Guid, string>();

        // Get the target category name and its parent (if any)
        var category = await _categoryRepository.GetByIdAsync(categoryId, cancellationToken);
        if (category is not null)
        {
            if (category.ParentId != null)
            {
                var parent = await _categoryRepository.GetByIdAsync(category.ParentId, cancellationToken);
                if (parent is not null)
                {
                    parentNameCache[category.ParentId.Value] = parent.Name;
                    categoryNames[categoryId.Value] = $"{parent.Name}:{category.Name}";
                }
                else
                {
                    categoryNames[categoryId.Value] = category.Name;
                }
            }
            else
            {
                categoryNames[categoryId.Value] = category.Name;
                // Caching a root target under its own id lets its direct children be shown as
                // "Target:Child".
                parentNameCache[categoryId.Value] = category.Name;
            }

            if (query.IncludeSubcategories)
            {
                var descendants = await _categoryRepository.GetDescendantsAsync(categoryId, cancellationToken);
                foreach (var desc in descendants)
                {
                    categoryIds.Add(desc.Id);
                    // Only a descendant whose parent is in the cache gets a prefix. With root
                    // target Food, child Groceries becomes Food:Groceries, while a grandchild
                    // keeps its bare name because descendants are never added to the cache.
                    if (desc.ParentId != null && parentNameCache.TryGetValue(desc.ParentId.Value, out var parentName))
                    {
                        categoryNames[desc.Id.Value] = $"{parentName}:{desc.Name}";
                    }
                    else
                    {
                        categoryNames[desc.Id.Value] = desc.Name;
                    }
                }
            }
        }

        // Get all transactions for the category and subcategories
        var allTransactions = new List<Transaction>();
        // Makes one repository call per category id, awaited in turn, so N descendants mean N+1
        // queries before any paging.
        foreach (var catId in categoryIds)
        {
            var transactions = await _transactionRepository.GetByCategoryAsync(
                catId,
                query.DateRange.Start,
                query.DateRange.End,
                true, // include split parents
                cancellationToken);
            allTransactions.AddRange(transactions);
        }

        // Deduplicate and sort
        var uniqueTransactions = allTransactions
            .DistinctBy(t => t.Id.Value)
            .OrderByDescending(t => t.Date)
            .ThenByDescending(t => t.Id.Value)
            .ToList();

        // Counted after deduplication and before paging, so it covers every matching transaction
        // across all pages. Ordering by date and then by id gives equal dates a fixed order, so
        // page boundaries fall in the same place on each request.
        var totalCount = uniqueTransactions.Count;
        // Paging is done in memory. For Page 3 with PageSize 50, this skips 100 items and takes
        // items 101 to 150; a page past the end yields an empty list.
        var pagedTransactions = uniqueTransactions
            .Skip((query.Page - 1) * query.PageSize)
            .Take(query.PageSize)
            .ToList();

        // Get attachment counts
        var transactionIds = pagedTransactions.Select(t => t.Id.Value).ToList();
        // Only ids on the current page are looked up. An id missing from the result gets a count
        // of 0 in the projection.
        var attachmentCounts = await _attachmentRepository.GetAttachmentCountsForEntitiesAsync(
            AttachmentEntityType.Transaction, transactionIds, cancellationToken);

        var items = pagedTransactions.Select(t =>
        {
            // Null when the transaction has no category or its category id is not in the map, for
            // example when the target category was not found.
            var categoryName = t.CategoryId != null && categoryNames.TryGetValue(t.CategoryId.Value, out var name)
                ? name
                : null;

            return new TransactionListItemDto
            {
                Id = t.Id.Value,
                AccountId = t.AccountId.Value,
                Date = t.Date,
                Amount = t.Amount.Amount,
                PayeeDisplayName = t.PayeeDisplayName,
                CategoryId = t.CategoryId?.Value,
                CategoryName = categoryName,
                Status = t.Status.ToString(),
                BusinessType = t.BusinessType.ToString(),
                IsSplit = t.IsSplit,
                HasAISuggestion = t.HasAiSuggestion,
                RunningBalance = null,
                IsImported = t.IsImported,
                ImportSource = t.ImportSource,
                CheckNumber = t.CheckNumber,
                Reference = t.Reference,
                Memo = t.Memo,
                AttachmentCount = attachmentCounts.GetValueOrDefault(t.Id.Value, 0),
                CreatedAt = t.CreatedAt
            };
        }).ToList();

        return new PagedResult<TransactionListItemDto>(items, totalCount, query.Page, query.PageSize);
    }
}
