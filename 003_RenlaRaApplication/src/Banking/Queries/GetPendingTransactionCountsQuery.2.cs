using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Banking.Queries;

/// <summary>
/// Query to get pending transaction counts by status for an account
/// </summary>
public record GetPendingTransactionCountsQuery(Guid AccountId) : IQuery<PendingTransactionCountsDto>;
