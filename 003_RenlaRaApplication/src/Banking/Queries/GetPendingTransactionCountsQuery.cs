using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.AI;
using RenlaRa.Domain.Banking;
using RenlaRa.Application.Common;
using RenlaRa.Application.Banking.DTOs;

namespace RenlaRa.Application.Banking.Queries;

/// <summary>
/// Query to get counts of transactions needing attention in an account.
/// </summary>
public record GetPendingTransactionCountsQuery(Guid AccountId)
    : IQuery<PendingTransactionCountsDto>;
