using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Transactions.DTOs;

namespace RenlaRa.Application.Transactions.Queries.GetTransactionsByCategory;

/// <summary>
/// Query to get transactions by category, optionally including subcategories.
/// </summary>
public record GetTransactionsByCategoryQuery(
    Guid CategoryId,
    DateRange DateRange,
    bool IncludeSubcategories = true,
    int Page = 1,
    int PageSize = 50) : IQuery<PagedResult<TransactionListItemDto>>;
