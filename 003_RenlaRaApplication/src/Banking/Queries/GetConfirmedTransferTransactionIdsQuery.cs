using RenlaRa.Application.Common;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;

namespace RenlaRa.Application.Banking.Queries;

/// <summary>
/// Query to get the set of transaction IDs that are part of confirmed transfers.
/// </summary>
/// <remarks>
/// If AccountIds is provided, only links involving those accounts are considered
/// (scoping the exclusion to the relevant account).
/// </remarks>
public record GetConfirmedTransferTransactionIdsQuery(
    IReadOnlyList<Guid>? AccountIds = null
) : IQuery<IReadOnlySet<Guid>>;

/// <summary>
/// Handler for getting transaction IDs involved in confirmed transfers.
/// </summary>
public class GetConfirmedTransferTransactionIdsQueryHandler : MediatR.IRequestHandler<GetConfirmedTransferTransactionIdsQuery, IReadOnlySet<Guid>>
{
    private readonly ITransferLinkRepository _transferLinkRepository;

    public GetConfirmedTransferTransactionIdsQueryHandler(ITransferLinkRepository transferLinkRepository)
    {
            _transferLinkRepository = transferLinkRepository;
    }

    public async Task<IReadOnlySet<Guid>> Handle(GetConfirmedTransferTransactionIdsQuery request, CancellationToken cancellationToken)
    {
        IEnumerable<AccountId>? accountIds = null;
        // Both null and an empty list mean no account filter; an empty list does not mean "no
        // accounts".
        if (request.AccountIds?.Count > 0)
        {
            // The projection is lazy and is only enumerated when the repository reads it.
            accountIds = request.AccountIds.Select(id => new AccountId(id));
        }

        var transactionIds = await _transferLinkRepository.GetConfirmedTransactionIdsByAccountsAsync(accountIds, cancellationToken);
        // ToHashSet removes any duplicate ids the repository returns.
        return transactionIds.Select(tid => tid.Value).ToHashSet();
    }
}
