/*
 * Query for the summed transaction amounts of one account dated before a given day.
 */
using MediatR;
using RenlaRa.Application.Common;

namespace RenlaRa.Application.Transactions.Queries.GetAccountBalanceBeforeDate;

public record GetAccountBalanceBeforeDateQuery(
    Guid AccountId,
    DateOnly BeforeDate) : IQuery<decimal>;
