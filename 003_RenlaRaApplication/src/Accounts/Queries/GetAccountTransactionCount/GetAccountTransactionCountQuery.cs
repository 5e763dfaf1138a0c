using RenlaRa.Application.Common;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Transactions;
using MediatR;

namespace RenlaRa.Application.Accounts.Queries.GetAccountTransactionCount;

/// <summary>
/// Query to get the transaction count for an account.
/// </summary>
public record GetAccountTransactionCountQuery(Guid AccountId) : IRequest<int>;

/// <summary>
/// Handler for GetAccountTransactionCountQuery.
/// </summary>
public class GetAccountTransactionCountQueryHandler : IRequestHandler<GetAccountTransactionCountQuery, int>
{
    /// <summary>
    /// Counts transactions against an account; the count is meant to cover every transaction so an
    /// account is not treated as unused while ignored ones still point at it.
    /// </summary>
    private readonly ITransactionRepository _transactionRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetAccountTransactionCountQueryHandler"/> class.
    /// </summary>
    /// <param name="transactionRepository">Repository used to count transactions.</param>
    public GetAccountTransactionCountQueryHandler(ITransactionRepository transactionRepository)
    {
        _transactionRepository = transactionRepository;
    }

    /// <summary>
    /// Handles the query and returns the transaction count for the specified account.
    /// </summary>
    /// <param name="request">The query request.</param>
    /// <param name="cancellationToken">A token to cancel the operation.</param>
    /// <returns>The transaction count.</returns>
    public async Task<int> Handle(GetAccountTransactionCountQuery request, CancellationToken cancellationToken)
    {
        // Wraps the raw Guid in the domain AccountId the repository expects. Returns zero or more;
        // an unknown account id is passed through unchanged.
        var accountId = new AccountId(request.AccountId);
        // Count all transactions, including ignored ones, to prevent accidental orphans.
        return await _transactionRepository.GetCountByAccountAsync(accountId, activeOnly: false, cancellationToken);
    }
}
