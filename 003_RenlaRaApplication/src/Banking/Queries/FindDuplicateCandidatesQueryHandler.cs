/*
 * Answers a MediatR query listing transactions in one account that may duplicate a given source
 * transaction, shaped for display. Handle asks the transaction repository for same-amount
 * transactions within five days of the requested date, excluding the source itself. When the
 * source carries an external transaction id, candidates with a different external id are dropped.
 * Each remaining candidate becomes a DTO with the account name and, for transfers, the name of the
 * account holding the paired leg.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Banking.DTOs;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Queries;

/// <summary>
/// Finds potential duplicate transactions in a given account around a specified date/amount.
///
/// Free-tier heuristic: matching amount, date within ±5 days, not self.
///
/// INVARIANTS enforced:
/// - Uses ITransactionRepository (never DbContext directly)
/// - Uses IUnitOfWork.ClearChangeTracker after read operations
/// - Does not modify state — read-only query
/// </summary>
public class FindDuplicateCandidatesQueryHandler
    : IRequestHandler<FindDuplicateCandidatesQuery, IReadOnlyList<DuplicateCandidateDto>>
{
    private readonly ITransactionRepository _transactionRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<FindDuplicateCandidatesQueryHandler> _logger;

    public FindDuplicateCandidatesQueryHandler(
        ITransactionRepository transactionRepository,
        IAccountRepository accountRepository,
        IUnitOfWork unitOfWork,
        ILogger<FindDuplicateCandidatesQueryHandler> logger)
    {
        _transactionRepository = transactionRepository;
        _accountRepository = accountRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<IReadOnlyList<DuplicateCandidateDto>> Handle(
        FindDuplicateCandidatesQuery request,
        CancellationToken cancellationToken)
    {
        // Wraps the raw request Guids in typed ids; excludeId is used both to leave the source out
        // of the search and to load the source afterwards.
        var accountId = new AccountId(request.AccountId);
        var excludeId = new TransactionId(request.SourceTransactionId);

        // Find raw duplicate candidates (±5 days)
        var candidates = await _transactionRepository.FindPotentialDuplicatesAsync(
            accountId,
            request.Amount,
            request.Date,
            excludeId,
            dateToleranceDays: 5,
            cancellationToken);

        // Returning early here skips loading the source, the account and any transfer pairs when
        // nothing matched.
        if (candidates.Count == 0)
        {
            return Array.Empty<DuplicateCandidateDto>();
        }

        // Load source transaction's ExternalTransactionId for provider-format filtering.
        // Only bank-synced transactions carry ExternalTransactionId; manual entries do not.
        var sourceTransaction = await _transactionRepository.GetByIdAsync(excludeId, cancellationToken);
        // A missing source and a manual entry both give null here, so neither triggers the
        // external-id filter below.
        var sourceExternalId = sourceTransaction?.ExternalTransactionId;

        if (!string.IsNullOrEmpty(sourceExternalId))
        {
            var beforeFilterCount = candidates.Count;
            // Example: source id "A" with candidates holding "A", null and "B" keeps the first two
            // and drops "B"; candidates without an external id stay because they may be manual
            // entries.
            candidates = candidates
                .Where(c => string.IsNullOrEmpty(c.ExternalTransactionId)
                         || c.ExternalTransactionId == sourceExternalId)
                .ToList();

            if (candidates.Count < beforeFilterCount)
            {
                _logger.LogDebug(
                    "Filtered {Removed} candidate(s) with distinct ExternalTransactionId (source: {SourceId})",
                    beforeFilterCount - candidates.Count, sourceExternalId);
            }

            // The filter can remove every candidate, so this returns empty before any account
            // lookups.
            if (candidates.Count == 0)
            {
                return Array.Empty<DuplicateCandidateDto>();
            }
        }

        // Load account name for display
        var account = await _accountRepository.GetByIdAsync(accountId, cancellationToken);
        // The account is looked up once and its name is shared by every result; a missing account
        // shows as "Unknown".
        var accountName = account?.Name ?? "Unknown";

        var results = new List<DuplicateCandidateDto>();

        foreach (var transaction in candidates)
        {
            // Load transfer account name if applicable
            string? transferAccountName = null;
            // Each transfer candidate costs two more lookups in sequence, first the paired
            // transaction and then its account; a missing pair or account leaves the name null.
            if (transaction.TransferPairId is not null)
            {
                var pairTransaction = await _transactionRepository
                    .GetByIdAsync(transaction.TransferPairId, cancellationToken);

                if (pairTransaction is not null)
                {
                    var pairAccount = await _accountRepository
                        .GetByIdAsync(pairTransaction.AccountId, cancellationToken);

                    transferAccountName = pairAccount?.Name;
                }
            }

            // PayeeName prefers the display name, then the original name, then an empty string, so
            // it is never null.
            results.Add(new DuplicateCandidateDto
            {
                TransactionId = transaction.Id.Value,
                AccountName = accountName,
                Date = transaction.Date,
                Amount = transaction.Amount.Amount,
                PayeeName = transaction.PayeeDisplayName ?? transaction.PayeeOriginalName ?? string.Empty,
                Status = transaction.Status.ToString(),
                IsTransfer = transaction.TransferPairId is not null,
                TransferAccountName = transferAccountName
            });
        }

        _logger.LogDebug(
            "Found {Count} potential duplicate(s) in account {AccountId} for amount {Amount} near date {Date}",
            results.Count, request.AccountId, request.Amount, request.Date);

        // Placed after the loop so it also covers the per-candidate transfer lookups.
        _unitOfWork.ClearChangeTracker();

        return results;
    }
}
