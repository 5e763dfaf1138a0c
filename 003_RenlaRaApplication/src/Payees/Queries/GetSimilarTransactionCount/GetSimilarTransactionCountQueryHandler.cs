/*
 * Counts transactions whose payee matches a normalized form of the original payee name. It can
 * leave one transaction out of the count, and all counting is delegated to the transaction
 * repository.
 */
using MediatR;
using RenlaRa.Domain.Categorization;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Payees.Queries.GetSimilarTransactionCount;
public class GetSimilarTransactionCountQueryHandler : IRequestHandler<GetSimilarTransactionCountQuery, int>
{
    private readonly ITransactionRepository _transactionRepository;

    public GetSimilarTransactionCountQueryHandler(ITransactionRepository transactionRepository)
    {
        _transactionRepository = transactionRepository;
    }

    public async Task<int> Handle(
        GetSimilarTransactionCountQuery query,
        CancellationToken cancellationToken)
    {
        // Blank names short-circuit to zero without touching the repository.
        if (string.IsNullOrWhiteSpace(query.OriginalPayeeName))
        {
            return 0;
        }

        var normalizedName = PayeeMaster.NormalizeName(query.OriginalPayeeName);
        // A missing ExcludeTransactionId is passed on as null, and a present one is wrapped as a
        // TransactionId.
        var excludeId = query.ExcludeTransactionId.HasValue
            ? new TransactionId(query.ExcludeTransactionId.Value)
            : null;

        return await _transactionRepository.CountSimilarPayeesAsync(normalizedName, excludeId, cancellationToken);
    }
}
