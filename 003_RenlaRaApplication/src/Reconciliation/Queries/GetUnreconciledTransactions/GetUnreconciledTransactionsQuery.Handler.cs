/*
 * Lists an account's transactions that are not yet Reconciled, voided ones included, sorted by
 * date. The handler fetches every transaction of the account and filters in memory. It then
 * resolves each distinct category id to a name with one awaited repository call per id. Last, it
 * maps the rows to DTOs, letting GetCategoryDisplay pick the category label.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Reconciliation.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Reconciliation.Queries.GetUnreconciledTransactions;

// GetUnreconciledTransactionsQuery: the copy built is GetUnreconciledTransactionsQuery.cs.

public class GetUnreconciledTransactionsQueryHandler
    : IRequestHandler<GetUnreconciledTransactionsQuery, IReadOnlyList<ReconciliationTransactionDto>>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly ICategoryRepository _categoryRepository;

    public GetUnreconciledTransactionsQueryHandler(
        ITransactionRepository transactionRepository,
        ICategoryRepository categoryRepository)
    {
        _transactionRepository = transactionRepository;
        _categoryRepository = categoryRepository;
    }

    public async Task<IReadOnlyList<ReconciliationTransactionDto>> Handle(
        GetUnreconciledTransactionsQuery query, CancellationToken cancellationToken)
    {
        var accountId = AccountId.From(query.AccountId);

        // Get all transactions for the account, including voided ones
        var transactions = await _transactionRepository.GetByAccountAsync(accountId, activeOnly: false, cancellationToken);

        // Filter in-memory: exclude Reconciled
        var filtered = transactions
            .Where(t => t.Status != TransactionStatus.Reconciled)
            .ToList();

        // Load each distinct category name once
        var categoryIds = filtered
            .Where(t => t.CategoryId is not null)
            .Select(t => t.CategoryId!)
            .Distinct()
            .ToList();

        // Filled one awaited lookup at a time; ids whose category is not found are simply absent.
        var categoryLookup = new Dictionary<CategoryId, string>();
        foreach (var catId in categoryIds)
        {
            var category = await _categoryRepository.GetByIdAsync(catId, cancellationToken);
            if (category is not null)
                categoryLookup[catId] = category.Name;
        }

        // IsReconciled can be fixed to false because Reconciled rows were removed above; IsCleared
        // is true only for status Cleared.
        return filtered
            .OrderBy(t => t.Date)
            .Select(t => new ReconciliationTransactionDto
            {
                Id = t.Id.Value,
                Date = t.Date,
                ClearedDate = t.ClearedDate,
                Payee = t.PayeeDisplayName,
                PayeeOriginalName = t.PayeeOriginalName,
                Amount = t.Amount.Amount,
                CategoryName = GetCategoryDisplay(t, categoryLookup),
                Memo = t.Memo,
                TransactionType = t.TransactionCode.ToString(),
                CheckNumber = t.CheckNumber,
                Status = t.Status.ToString(),
                IsCleared = t.Status == TransactionStatus.Cleared,
                IsReconciled = false,
                IsTransfer = t.IsTransfer,
                TransferPairId = t.TransferPairId?.Value
            })
            .ToList();
    }

    /// <summary>
    /// Applies a precedence: a split shows "--Split--" even if it is also a transfer, then a
    /// transfer shows "[Transfer]", then the looked-up name. Otherwise it returns null, as for an
    /// uncategorized transaction or one whose category was not found.
    /// </summary>
    private static string? GetCategoryDisplay(
        Transaction t,
        Dictionary<CategoryId, string> categoryLookup)
    {
        if (t.IsSplit)
            return "--Split--";
        if (t.IsTransfer)
            return "[Transfer]";
        if (t.CategoryId is not null && categoryLookup.TryGetValue(t.CategoryId, out var name))
            return name;
        return null;
    }
}
