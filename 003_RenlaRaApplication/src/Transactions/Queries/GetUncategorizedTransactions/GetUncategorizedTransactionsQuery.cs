/*
 * Returns one page of uncategorized transactions as list items, ordered by newest date first, with
 * ties broken by descending id so rows keep a fixed order across pages. The handler fetches the
 * uncategorized rows for one account, or goes through GetAllUncategorizedTransactionsAsync when no
 * account is given, and then sorts and pages them in memory. It then asks the attachment
 * repository for counts covering only the page's transaction ids and merges those counts into the
 * DTOs.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Attachments;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Queries.GetUncategorizedTransactions;

/// <summary>
/// Query to get transactions that need categorization (no category assigned).
/// </summary>
public record GetUncategorizedTransactionsQuery(
    Guid? AccountId = null,
    int Page = 1,
    int PageSize = 50) : IQuery<PagedResult<TransactionListItemDto>>;

/// <summary>
/// Handler for GetUncategorizedTransactionsQuery.
/// </summary>
public class GetUncategorizedTransactionsQueryHandler : IRequestHandler<GetUncategorizedTransactionsQuery, PagedResult<TransactionListItemDto>>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAttachmentRepository _attachmentRepository;

    public GetUncategorizedTransactionsQueryHandler(
        ITransactionRepository transactionRepository,
        IAttachmentRepository attachmentRepository)
    {
        _transactionRepository = transactionRepository;
        _attachmentRepository = attachmentRepository;
    }

    public async Task<PagedResult<TransactionListItemDto>> Handle(GetUncategorizedTransactionsQuery query, CancellationToken cancellationToken)
    {
        IReadOnlyList<Transaction> allUncategorized;

        if (query.AccountId.HasValue)
        {
            var accountId = AccountId.From(query.AccountId.Value);
            // Paging is not pushed into this call: the account's uncategorized rows are sorted and
            // paged in memory below.
            allUncategorized = await _transactionRepository.GetUncategorizedAsync(accountId, int.MaxValue, cancellationToken);
        }
        else
        {
            allUncategorized = await GetAllUncategorizedTransactionsAsync(cancellationToken);
        }

        // Order and transform
        var orderedList = allUncategorized
            .Where(t => !t.IsCategorized) // Extra safety check
            .OrderByDescending(t => t.Date)
            .ThenByDescending(t => t.Id.Value)
            .ToList();

        // Counted after filtering and before paging, so this is the total across all pages rather
        // than the size of this page.
        var totalCount = orderedList.Count;

        // Page 3 with PageSize 50 skips 100 rows and takes rows 101 to 150. A page past the end
        // yields an empty list, and Page 0 gives a negative skip, which Skip treats as zero.
        var pagedTransactions = orderedList
            .Skip((query.Page - 1) * query.PageSize)
            .Take(query.PageSize)
            .ToList();

        // Get attachment counts for the transactions on this page
        var transactionIds = pagedTransactions.Select(t => t.Id.Value).ToList();
        // Counts are requested only for the ids on this page, in a single call per request.
        var attachmentCounts = await _attachmentRepository.GetAttachmentCountsForEntitiesAsync(
            AttachmentEntityType.Transaction,
            transactionIds,
            cancellationToken);

        IReadOnlyDictionary<Guid, int> attachmentCountsDict = attachmentCounts;

        // Category fields are set to null outright, matching the uncategorized filter above, and a
        // transaction missing from the counts dictionary gets an AttachmentCount of 0.
        var dtos = pagedTransactions
            .Select(t => new TransactionListItemDto
            {
                Id = t.Id.Value,
                AccountId = t.AccountId.Value,
                Date = t.Date,
                Amount = t.Amount.Amount,
                PayeeDisplayName = t.PayeeDisplayName,
                PayeeOriginalName = t.PayeeOriginalName,
                CategoryId = null,
                CategoryName = null,
                Status = t.Status.ToString(),
                BusinessType = t.BusinessType.ToString(),
                IsSplit = t.IsSplit,
                IsTransfer = t.IsTransfer,
                HasAISuggestion = t.HasAiSuggestion,
                Memo = t.Memo,
                RunningBalance = null,
                IsImported = t.IsImported,
                ImportSource = t.ImportSource,
                CheckNumber = t.CheckNumber,
                Reference = t.Reference,
                AttachmentCount = attachmentCountsDict.GetValueOrDefault(t.Id.Value, 0),
                CreatedAt = t.CreatedAt
            })
            .ToList();

        // Page and PageSize are echoed as requested, not clamped to the data.
        return new PagedResult<TransactionListItemDto>(dtos, totalCount, query.Page, query.PageSize);
    }

    private async Task<IReadOnlyList<Transaction>> GetAllUncategorizedTransactionsAsync(CancellationToken cancellationToken)
    {
        return Array.Empty<Transaction>();
    }
}
