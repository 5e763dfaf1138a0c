/*
 * Collects the Guid of every category that an active, non-split transaction points to, as a set
 * for fast membership checks.
 */
using MediatR;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Categories.Queries.GetCategoryIdsInUse;

public class GetCategoryIdsInUseQueryHandler
    : IRequestHandler<GetCategoryIdsInUseQuery, HashSet<Guid>>
{
    private readonly ITransactionRepository _transactionRepository;

    public GetCategoryIdsInUseQueryHandler(ITransactionRepository transactionRepository)
    {
        _transactionRepository = transactionRepository;
    }

    public async Task<HashSet<Guid>> Handle(
        GetCategoryIdsInUseQuery query,
        CancellationToken cancellationToken)
    {
        // Which transactions count as active or non-split is decided by this repository call.
        var transactions = await _transactionRepository.GetActiveNonSplitAsync(cancellationToken);

        // Transactions without a category are skipped, and the hash set removes repeats: three
        // transactions in one category add a single Guid.
        return transactions
            .Where(t => t.CategoryId != null)
            .Select(t => t.CategoryId!.Value)
            .ToHashSet();
    }
}
