/*
 * Answers the pending-transfer-match query by loading pending transfer links, optionally scoped to
 * one account, and dropping those below the requested confidence. Each remaining link becomes a
 * suggestion that pairs its outgoing transaction with the incoming one it was matched to. Account
 * records are cached for the length of one call, so an account shared by many links is loaded
 * once.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Queries;

/// <summary>
/// Handles the query to get pending transfer match suggestions.
/// </summary>
public class GetPendingTransferMatchesQueryHandler
    : IRequestHandler<GetPendingTransferMatchesQuery, IReadOnlyList<TransferMatchSuggestionDto>>
{
    private readonly ITransferLinkRepository _transferLinkRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly ILogger<GetPendingTransferMatchesQueryHandler> _logger;

    public GetPendingTransferMatchesQueryHandler(
        ITransferLinkRepository transferLinkRepository,
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository,
        ILogger<GetPendingTransferMatchesQueryHandler> logger)
    {
        _transferLinkRepository = transferLinkRepository;
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
        _logger = logger;
    }

    /// <summary>
    /// Results are sorted by confidence, then by the outgoing transaction's date, both descending.
    /// For example, links scored 95 on day 3, 95 on day 5 and 80 come back as the day-5 95, then
    /// the day-3 95, then the 80.
    /// </summary>
    public async Task<IReadOnlyList<TransferMatchSuggestionDto>> Handle(
        GetPendingTransferMatchesQuery request,
        CancellationToken cancellationToken)
    {
        // Get pending transfer links
        var accountId = request.AccountId.HasValue ? new AccountId(request.AccountId.Value) : null;
        // When the query has no account, null is passed and scoping is left to GetPendingAsync.
        // With the default MinConfidence of 0, the filter that follows keeps every link scored 0
        // or above.
        var pendingLinks = await _transferLinkRepository.GetPendingAsync(accountId, cancellationToken);

        // Filter by minimum confidence if specified
        pendingLinks = pendingLinks.Where(l => l.MatchConfidence >= request.MinConfidence).ToList();

        var results = new List<TransferMatchSuggestionDto>();
        // Only accounts that were found are stored, so an account that is missing is queried again
        // for each link that references it.
        var accountCache = new Dictionary<AccountId, Domain.Accounts.Account>();

        foreach (var link in pendingLinks)
        {
            // Get the transactions
            var outgoingTxn = await _transactionRepository.GetByIdAsync(link.OutgoingTransactionId, cancellationToken);
            var incomingTxn = await _transactionRepository.GetByIdAsync(link.IncomingTransactionId, cancellationToken);

            // If either transaction of a link is gone, that link is logged and skipped instead of
            // failing the whole query. The result can therefore hold fewer entries than there were
            // pending links.
            if (outgoingTxn == null || incomingTxn == null)
            {
                _logger.LogWarning("Transfer link {LinkId} references missing transactions", link.Id.Value);
                continue;
            }

            // Get account names
            if (!accountCache.TryGetValue(outgoingTxn.AccountId, out var outgoingAccount))
            {
                outgoingAccount = await _accountRepository.GetByIdAsync(outgoingTxn.AccountId, cancellationToken);
                if (outgoingAccount != null)
                {
                    accountCache[outgoingTxn.AccountId] = outgoingAccount;
                }
            }

            // When both transactions belong to the same account, this lookup hits the entry cached
            // just above.
            if (!accountCache.TryGetValue(incomingTxn.AccountId, out var incomingAccount))
            {
                incomingAccount = await _accountRepository.GetByIdAsync(incomingTxn.AccountId, cancellationToken);
                if (incomingAccount != null)
                {
                    accountCache[incomingTxn.AccountId] = incomingAccount;
                }
            }

            // The outgoing transaction fills the top level and the incoming one becomes
            // SuggestedMatch. A missing account shows as "Unknown". The payee falls back from the
            // display name to the original name, then to an empty string.
            results.Add(new TransferMatchSuggestionDto
            {
                TransactionId = outgoingTxn.Id.Value,
                AccountId = outgoingTxn.AccountId.Value,
                AccountName = outgoingAccount?.Name ?? "Unknown",
                Date = outgoingTxn.Date,
                Amount = outgoingTxn.Amount.Amount,
                PayeeName = outgoingTxn.PayeeDisplayName ?? outgoingTxn.PayeeOriginalName ?? "",
                SuggestedMatch = new TransferMatchCandidateDto
                {
                    TransactionId = incomingTxn.Id.Value,
                    AccountId = incomingTxn.AccountId.Value,
                    AccountName = incomingAccount?.Name ?? "Unknown",
                    Date = incomingTxn.Date,
                    Amount = incomingTxn.Amount.Amount,
                    PayeeName = incomingTxn.PayeeDisplayName ?? incomingTxn.PayeeOriginalName ?? ""
                },
                Confidence = link.MatchConfidence,
                MatchMethod = link.MatchMethod,
                MatchReason = link.MatchReason
            });
        }

        // Sort by confidence descending, then by date descending
        return results
            .OrderByDescending(r => r.Confidence)
            .ThenByDescending(r => r.Date)
            .ToList();
    }
}
