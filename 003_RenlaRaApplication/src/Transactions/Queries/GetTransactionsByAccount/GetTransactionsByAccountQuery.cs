using RenlaRa.Application.Common;
using RenlaRa.Application.Common.Models;
using RenlaRa.Application.Transactions.DTOs;

namespace RenlaRa.Application.Transactions.Queries.GetTransactionsByAccount;

/// <summary>
/// Query to get transactions for a specific account with filtering and pagination.
/// </summary>
public record GetTransactionsByAccountQuery(
    Guid AccountId,
    DateRange? DateRange = null,
    int Page = 1,
    int PageSize = 50) : IQuery<PagedResult<TransactionListItemDto>>;
