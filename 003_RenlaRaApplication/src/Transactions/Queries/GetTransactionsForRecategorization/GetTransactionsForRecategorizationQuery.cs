/*
 * Loads the transactions for a bulk recategorization, either from one account or from GetAllAsync
 * when no account is given, then narrows them in memory to an optional inclusive start and end
 * date. Either bound may be set alone, and with neither the whole loaded set is returned.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Transactions.Queries.GetTransactionsForRecategorization;

/// <summary>
/// Query to get transactions for bulk recategorization.
/// </summary>
public record GetTransactionsForRecategorizationQuery(
    Guid? AccountId = null,
    DateTime? StartDate = null,
    DateTime? EndDate = null) : IQuery<IReadOnlyList<Transaction>>;

/// <summary>
/// Handler for GetTransactionsForRecategorizationQuery.
/// </summary>
public class GetTransactionsForRecategorizationQueryHandler : IRequestHandler<GetTransactionsForRecategorizationQuery, IReadOnlyList<Transaction>>
{
    private readonly ITransactionRepository _transactionRepository;

    public GetTransactionsForRecategorizationQueryHandler(ITransactionRepository transactionRepository)
    {
        _transactionRepository = transactionRepository;
    }

    public async Task<IReadOnlyList<Transaction>> Handle(GetTransactionsForRecategorizationQuery query, CancellationToken ct)
    {
        IEnumerable<Transaction> transactions;

        if (query.AccountId.HasValue)
        {
            transactions = await _transactionRepository.GetByAccountAsync(AccountId.From(query.AccountId.Value), true, ct);
        }
        else
        {
            // With no account, every transaction from GetAllAsync is held in memory before the
            // date filters narrow it.
            transactions = await _transactionRepository.GetAllAsync(int.MaxValue, true, ct);
        }

        var transactionsQuery = transactions.AsEnumerable();

        if (query.StartDate.HasValue)
        {
            // DateOnly.FromDateTime drops the time of day, so a StartDate late in the evening
            // still keeps transactions dated that same day, and the same holds for EndDate below.
            var startDate = DateOnly.FromDateTime(query.StartDate.Value);
            transactionsQuery = transactionsQuery.Where(t => t.Date >= startDate);
        }

        if (query.EndDate.HasValue)
        {
            var endDate = DateOnly.FromDateTime(query.EndDate.Value);
            transactionsQuery = transactionsQuery.Where(t => t.Date <= endDate);
        }

        return transactionsQuery.ToList();
    }
}
