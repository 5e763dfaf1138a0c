using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Banking.Queries;

/// <summary>
/// Query to get pending (unmatched) bank transactions
/// </summary>
public record GetPendingTransactionsQuery(
    Guid? AccountId = null,
    string? Status = null) : IQuery<IReadOnlyList<PendingTransactionDto>>;
