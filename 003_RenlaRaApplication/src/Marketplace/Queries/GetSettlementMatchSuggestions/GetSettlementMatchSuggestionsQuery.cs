/*
 * Suggests bank transactions that could be the deposit for one unreconciled marketplace
 * settlement. It works out the payout the settlement should produce and the date it is expected to
 * land. It then asks the transaction repository, for every active account, for candidates within
 * seven days of that date. Candidates more than five cents from the payout are dropped, and the
 * rest are scored and sorted best first. A missing or already reconciled settlement yields an
 * empty list.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common;
using RenlaRa.Application.Marketplace.DTOs;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Marketplace;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Marketplace.Queries.GetSettlementMatchSuggestions;

/// <summary>
/// Query to get suggested bank transaction matches for a specific settlement.
/// Matches against the estimated bank deposit date and net payout amount.
/// </summary>
public record GetSettlementMatchSuggestionsQuery(Guid SettlementId) : IQuery<IReadOnlyList<SettlementMatchSuggestionDto>>;

/// <summary>
/// Handler for GetSettlementMatchSuggestionsQuery.
/// </summary>
public class GetSettlementMatchSuggestionsQueryHandler
    : IRequestHandler<GetSettlementMatchSuggestionsQuery, IReadOnlyList<SettlementMatchSuggestionDto>>
{
    private readonly ISettlementRepository _settlementRepository;
    private readonly IAccountRepository _accountRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly ILogger<GetSettlementMatchSuggestionsQueryHandler> _logger;

    public GetSettlementMatchSuggestionsQueryHandler(
        ISettlementRepository settlementRepository,
        IAccountRepository accountRepository,
        ITransactionRepository transactionRepository,
        ILogger<GetSettlementMatchSuggestionsQueryHandler> logger)
    {
        _settlementRepository = settlementRepository;
        _accountRepository = accountRepository;
        _transactionRepository = transactionRepository;
        _logger = logger;
    }

    /// <summary>
    /// Returns an empty list rather than failing when the settlement is missing or already
    /// reconciled, so callers only need to handle an empty result.
    /// </summary>
    public async Task<IReadOnlyList<SettlementMatchSuggestionDto>> Handle(
        GetSettlementMatchSuggestionsQuery request,
        CancellationToken cancellationToken)
    {
        var settlementId = SettlementId.From(request.SettlementId);
        var settlement = await _settlementRepository.GetByIdAsync(settlementId, cancellationToken);

        if (settlement == null)
        {
            return Array.Empty<SettlementMatchSuggestionDto>();
        }

        if (settlement.IsReconciled)
        {
            return Array.Empty<SettlementMatchSuggestionDto>();
        }

        // Use NetPayout if set, otherwise calculate from components
        var effectiveNetPayout = settlement.NetPayout.Amount != 0
            ? settlement.NetPayout.Amount
            : settlement.GrossSales.Amount - settlement.TotalFees.Amount - settlement.TotalRefunds.Amount;

        // The repository search uses the absolute amount, but variance below is taken from the
        // signed effectiveNetPayout. A zero NetPayout is read as unset, so a settlement that truly
        // nets to zero falls back to gross minus fees minus refunds.
        var netPayoutAmount = Math.Abs(effectiveNetPayout);
        // An undeposited settlement is searched around its period end date.
        var searchDate = settlement.DepositDate ?? settlement.PeriodEnd;

        // Get all active accounts
        var accounts = await _accountRepository.GetActiveAccountsAsync(cancellationToken);

        var suggestions = new List<SettlementMatchSuggestionDto>();

        foreach (var account in accounts)
        {
            // Runs one repository query per active account, in sequence.
            var candidates = await _transactionRepository.FindTransferMatchCandidatesAsync(
                account.Id,
                netPayoutAmount,
                searchDate,
                excludeTransactionId: null,
                dateToleranceDays: 7, // Look at a +/- 7 day window for marketplace settlements
                cancellationToken);

            foreach (var candidate in candidates)
            {
                var candidateAmount = candidate.Amount.Amount;
                var variance = effectiveNetPayout - candidateAmount;
                var absVariance = Math.Abs(variance);

                // The bound is inclusive: a variance of exactly 0.05 is still suggested.
                if (absVariance > 0.05m) continue; // Only suggest matches with <= 5 cents difference

                // Example: a payout of 100.00 and a candidate of 99.97 two days away give variance
                // 0.03 and confidence 1 - 0.30 - 0.086 = 0.614, rounded to 0.61.
                var confidence = CalculateConfidence(variance, searchDate, candidate.Date);

                suggestions.Add(new SettlementMatchSuggestionDto
                {
                    TransactionId = candidate.Id.Value,
                    AccountId = account.Id.Value,
                    AccountName = account.Name,
                    Amount = candidateAmount,
                    Date = candidate.Date,
                    PayeeName = candidate.PayeeDisplayName ?? candidate.PayeeOriginalName,
                    Variance = variance,
                    Confidence = confidence
                });
            }
        }

        // Sort by confidence descending, then variance ascending
        var sortedSuggestions = suggestions
            .OrderByDescending(s => s.Confidence)
            .ThenBy(s => Math.Abs(s.Variance))
            .ToList();

        _logger.LogDebug(
            "Found {Count} match suggestions for settlement {SettlementId}",
            sortedSuggestions.Count,
            request.SettlementId);

        return sortedSuggestions;
    }

    /// <summary>
    /// Each cent of variance costs 0.10, so the 0.05 limit alone takes confidence down to 0.50.
    /// Each day away costs 0.043, so seven days cost 0.301. At both limits the score is 0.199,
    /// which rounds to 0.20. Math.Round on a decimal uses banker's rounding, and the result is
    /// clamped to the range 0 to 1.
    /// </summary>
    private static decimal CalculateConfidence(decimal variance, DateOnly expectedDate, DateOnly candidateDate)
    {
        var confidence = 1.0m;
        var absVariance = Math.Abs(variance);

        // Reduce slightly for amount variance
        confidence -= absVariance * 10;

        // Reduce for date variance (each day away reduces confidence by 0.043)
        var daysAway = Math.Abs(candidateDate.DayNumber - expectedDate.DayNumber);
        confidence -= daysAway * 0.043m;

        return Math.Max(0, Math.Min(1, Math.Round(confidence, 2)));
    }
}
