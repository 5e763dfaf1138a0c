using MediatR;

namespace RenlaRa.Application.Accounts.Queries.GetAccountLastTransactionDate;

/// <summary>
/// Query to get the last transaction date for a specific account
/// </summary>
public record GetAccountLastTransactionDateQuery(Guid AccountId) : IRequest<DateTime?>;
