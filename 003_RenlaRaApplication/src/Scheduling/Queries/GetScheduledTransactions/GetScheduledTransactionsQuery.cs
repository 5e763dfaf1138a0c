/*
 * Requests scheduled transaction DTOs; inactive schedules are included by default, and AccountId,
 * when set, narrows the results to one account.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Application.Scheduling.DTOs;

namespace RenlaRa.Application.Scheduling.Queries.GetScheduledTransactions;

public record GetScheduledTransactionsQuery(
    bool IncludeInactive = true,
    Guid? AccountId = null) : IQuery<IReadOnlyList<ScheduledTransactionDto>>;
