/*
 * Builds a list of confirmed transfer links, optionally limited to one account and a date range,
 * for display. The repository supplies the confirmed links; each link then needs two transaction
 * lookups and up to two account lookups. Links whose transactions cannot be found are dropped.
 * Account names are reused through a cache that lives only for one call, and the finished list is
 * sorted newest first by the outgoing side's date.
 */
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Transactions;
using RenlaRa.Application.Banking.DTOs;
using MediatR;

namespace RenlaRa.Application.Banking.Queries;

/// <summary>
/// Query to get confirmed transfer links for a specific account (or all accounts)
/// </summary>
public record GetConfirmedTransferLinksQuery(
    Guid? AccountId = null,
    DateOnly? StartDate = null,
    DateOnly? EndDate = null
) : IRequest<IReadOnlyList<TransferLinkDto>>;

/// <summary>
/// Handler for getting confirmed transfer links
/// </summary>
public class GetConfirmedTransferLinksQueryHandler : IRequestHandler<GetConfirmedTransferLinksQuery, IReadOnlyList<TransferLinkDto>>
{
    private readonly ITransferLinkRepository _transferLinkRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;

    public GetConfirmedTransferLinksQueryHandler(
        ITransferLinkRepository transferLinkRepository,
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository)
    {
            _transferLinkRepository = transferLinkRepository;
            _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
    }

    public async Task<IReadOnlyList<TransferLinkDto>> Handle(GetConfirmedTransferLinksQuery request, CancellationToken cancellationToken)
    {
        // A null account ID asks the repository for confirmed links across all accounts.
        var accountId = request.AccountId.HasValue ? new AccountId(request.AccountId.Value) : null;
        var links = await _transferLinkRepository.GetConfirmedAsync(accountId, cancellationToken);

        var results = new List<TransferLinkDto>();
        // Only accounts that were found are cached. A missing account is looked up again each time
        // it appears and shows as "Unknown".
        var accountCache = new Dictionary<AccountId, Account>();

        foreach (var link in links)
        {
            // Load both transactions
            var outgoingTxn = await _transactionRepository.GetByIdAsync(link.OutgoingTransactionId, cancellationToken);
            var incomingTxn = await _transactionRepository.GetByIdAsync(link.IncomingTransactionId, cancellationToken);

            // If either transaction no longer exists, the link is skipped silently instead of
            // returning half a transfer.
            if (outgoingTxn == null || incomingTxn == null)
                continue;

            // Filter by date range if specified
            if (request.StartDate.HasValue &&
                outgoingTxn.Date < request.StartDate.Value &&
                incomingTxn.Date < request.StartDate.Value)
                continue;

            // As with the start bound, a link is dropped only when both of its dates fall outside
            // the bound, so a transfer that straddles a bound is kept. For example, with EndDate
            // March 31, an outgoing date of March 31 and an incoming date of April 1 stays in the
            // list.
            if (request.EndDate.HasValue &&
                outgoingTxn.Date > request.EndDate.Value &&
                incomingTxn.Date > request.EndDate.Value)
                continue;

            // Get account names (with caching)
            if (!accountCache.TryGetValue(outgoingTxn.AccountId, out var outgoingAccount))
            {
                // On a cache miss the account is loaded; a null result leaves outgoingAccount
                // null, and the DTO then uses "Unknown".
                outgoingAccount = await _accountRepository.GetByIdAsync(outgoingTxn.AccountId, cancellationToken);
                if (outgoingAccount != null)
                    accountCache[outgoingTxn.AccountId] = outgoingAccount;
            }

            // When both sides of the transfer are in the same account, this lookup is served from
            // the entry the outgoing side just cached.
            if (!accountCache.TryGetValue(incomingTxn.AccountId, out var incomingAccount))
            {
                incomingAccount = await _accountRepository.GetByIdAsync(incomingTxn.AccountId, cancellationToken);
                if (incomingAccount != null)
                    accountCache[incomingTxn.AccountId] = incomingAccount;
            }

            // Build result
            results.Add(new TransferLinkDto
            {
                Id = link.Id.Value,
                OutgoingTransaction = new TransferTransactionDto
                {
                    Id = outgoingTxn.Id.Value,
                    AccountId = outgoingTxn.AccountId.Value,
                    AccountName = outgoingAccount?.Name ?? "Unknown",
                    Date = outgoingTxn.Date,
                    Amount = outgoingTxn.Amount.Amount,
                    PayeeName = outgoingTxn.PayeeDisplayName ?? outgoingTxn.PayeeOriginalName ?? ""
                },
                IncomingTransaction = new TransferTransactionDto
                {
                    Id = incomingTxn.Id.Value,
                    AccountId = incomingTxn.AccountId.Value,
                    AccountName = incomingAccount?.Name ?? "Unknown",
                    Date = incomingTxn.Date,
                    Amount = incomingTxn.Amount.Amount,
                    PayeeName = incomingTxn.PayeeDisplayName ?? incomingTxn.PayeeOriginalName ?? ""
                },
                Amount = link.Amount,
                Confidence = link.MatchConfidence,
                MatchMethod = link.MatchMethod,
                IsConfirmed = link.IsConfirmed,
                CreatedAt = link.CreatedAt
            });
        }

        // Sorting happens in memory after all links are built, on the outgoing transaction's date,
        // newest first; the order among links with equal dates is not specified.
        return results
            .OrderByDescending(r => r.OutgoingTransaction.Date)
            .ToList();
    }
}
