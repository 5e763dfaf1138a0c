using MediatR;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Accounts.Queries.GetAccountLastTransactionDate;

/// <summary>
/// Handler for getting the last transaction date for an account
/// </summary>
public class GetAccountLastTransactionDateQueryHandler : IRequestHandler<GetAccountLastTransactionDateQuery, DateTime?>
{
    private readonly ITransactionRepository _transactionRepository;

    public GetAccountLastTransactionDateQueryHandler(ITransactionRepository transactionRepository)
    {
        _transactionRepository = transactionRepository;
    }

    /// <summary>
    /// A null result means the account has no transactions in range; it is passed through unchanged
    /// rather than replaced with a default date.
    /// </summary>
    public async Task<DateTime?> Handle(
        GetAccountLastTransactionDateQuery request,
        CancellationToken cancellationToken)
    {
        var accountId = new AccountId(request.AccountId);

        // Get the last transaction date of the account's active transactions
        var lastTransactionDate = await _transactionRepository.GetLastTransactionDateByAccountAsync(
            accountId,
            cancellationToken: cancellationToken);

        return lastTransactionDate;
    }
}
