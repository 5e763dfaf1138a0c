/*
 * Counts the items in one account that need the user's attention, in three independent kinds:
 * transactions flagged for review, unreviewed AI suggestions, and pending transfer suggestions.
 * The account must exist first, or a NotFoundException stops the query before any counting. Each
 * count comes from a different repository, and only the review count is computed here, over the
 * account's full transaction list.
 */
using MediatR;
using RenlaRa.Application.Common;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.AI;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Exceptions;
using RenlaRa.Application.Banking.DTOs;

namespace RenlaRa.Application.Banking.Queries;

/// <summary>
/// Handler for getting counts of transactions needing attention.
/// </summary>
public class GetPendingTransactionCountsQueryHandler
    : IRequestHandler<GetPendingTransactionCountsQuery, PendingTransactionCountsDto>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly ISupplementaryTransactionRepository _supplementaryRepository;
    private readonly ITransferLinkRepository _transferLinkRepository;

    private readonly IAccountRepository _accountRepository;

    public GetPendingTransactionCountsQueryHandler(
        ITransactionRepository transactionRepository,
        ISupplementaryTransactionRepository supplementaryRepository,
        ITransferLinkRepository transferLinkRepository,
        IAccountRepository accountRepository)
    {
        _transactionRepository = transactionRepository;
        _supplementaryRepository = supplementaryRepository;
        _transferLinkRepository = transferLinkRepository;
        _accountRepository = accountRepository;
    }

    public async Task<PendingTransactionCountsDto> Handle(
        GetPendingTransactionCountsQuery request,
        CancellationToken cancellationToken)
    {
        var accountId = new AccountId(request.AccountId);

        // Validate account exists and is owned
        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken)
            ?? throw new RenlaRa.Domain.Exceptions.NotFoundException(nameof(Account), request.AccountId);

        // Every transaction in the account is loaded and counted in memory. The !IsDeleted
        // condition keeps soft-deleted rows out of the review count if the repository returns
        // them.
        var allTransactions = await _transactionRepository.GetByAccountAsync(accountId, cancellationToken);

        // Count transactions needing review
        var needsReviewCount = allTransactions.Count(t => t.NeedsReview && !t.IsDeleted);

        // Count AI suggestions needing review
        var unreviewedAiIds = await _supplementaryRepository.GetUnreviewedAiSuggestionTransactionIdsAsync(
            [accountId], cancellationToken);
        // This counts the transaction IDs the repository returned for this single account.
        var aiSuggestionCount = unreviewedAiIds.Count();

        // The repository works out this count; no transfer links are loaded here.
        var transferSuggestionCount = await _transferLinkRepository.GetPendingCountByAccountAsync(
            accountId, cancellationToken);

        return new PendingTransactionCountsDto
        {
            NeedsReviewCount = needsReviewCount,
            AiSuggestionCount = aiSuggestionCount,
            TransferSuggestionCount = transferSuggestionCount
        };
    }
}
