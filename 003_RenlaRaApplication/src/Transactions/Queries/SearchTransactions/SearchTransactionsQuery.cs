using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Queries.SearchTransactions;

/// <summary>
/// Query: Search transactions with filters + pagination.
/// </summary>
public record SearchTransactionsQuery(
    Guid? AccountId = null,
    DateRange? DateRange = null,
    decimal? MinAmount = null,
    decimal? MaxAmount = null,
    string? PayeeContains = null,
    string? MemoContains = null,
    Guid? CategoryId = null,
    BusinessType? BusinessType = null,
    TransactionStatus? Status = null,
    bool IncludeSubcategories = true,
    string? SearchText = null,
    bool UncategorizedOnly = false,
    bool HasAISuggestionOnly = false,
    bool IsIncomeOnly = false,
    bool IsExpenseOnly = false,
    string? CategoryMethod = null,
    IReadOnlyList<Guid>? TagIds = null,
    bool HasAttachmentsOnly = false,
    bool SkipEnrichment = false,
    int Page = 1,
    int PageSize = 50)
    : IQuery<PagedResult<TransactionListItemDto>>;
