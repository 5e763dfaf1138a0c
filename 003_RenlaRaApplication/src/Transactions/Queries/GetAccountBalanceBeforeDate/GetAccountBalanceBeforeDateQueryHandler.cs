/*
 * Returns an account's balance before a day by asking the transaction repository to sum amounts
 * from the earliest possible date up to the day before.
 */
using MediatR;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Queries.GetAccountBalanceBeforeDate;

public class GetAccountBalanceBeforeDateQueryHandler : IRequestHandler<GetAccountBalanceBeforeDateQuery, decimal>
{
    private readonly ITransactionRepository _transactionRepository;

    public GetAccountBalanceBeforeDateQueryHandler(ITransactionRepository transactionRepository)
    {
        _transactionRepository = transactionRepository;
    }

    public async Task<decimal> Handle(GetAccountBalanceBeforeDateQuery request, CancellationToken cancellationToken)
    {
        // AddDays(-1) on DateOnly.MinValue would throw, and no earlier day exists, so the balance
        // is zero.
        if (request.BeforeDate <= DateOnly.MinValue)
            return 0m;

        // Moves the end back one day, so the range passed ends on the day before BeforeDate.
        var beforeDate = request.BeforeDate.AddDays(-1);
        
        var sum = await _transactionRepository.GetSumByAccountAndDateRangeAsync(
            AccountId.From(request.AccountId),
            DateOnly.MinValue,
            beforeDate,
            cancellationToken);

        return sum;
    }
}
