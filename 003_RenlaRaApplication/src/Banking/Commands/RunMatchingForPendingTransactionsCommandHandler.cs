/*
 * Matches an account's pending bank transactions that are in review and not yet matched against
 * its booked transactions from the last 90 days. Booked transactions are projected into
 * ExistingTransaction records and enriched with invoice payment links. Pending rows become
 * MatchCandidate objects, and the matching pipeline returns results keyed by candidate id. Each
 * matched pending row gets its match info and, if it has none, the matched transaction's category.
 * Changes are saved only when at least one match was made, and any exception becomes a failed
 * result instead of propagating.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Common.Interfaces;
using RenlaRa.Application.Import.Matching;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Banking;
using RenlaRa.Domain.Invoicing;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Commands;

public class RunMatchingForPendingTransactionsCommandHandler
    : IRequestHandler<RunMatchingForPendingTransactionsCommand, RunMatchingResult>
{
    private readonly IPendingBankTransactionRepository _pendingRepository;
    private readonly ITransactionRepository _transactionRepository;
    private readonly ITransactionMatchingPipeline _matchingPipeline;
    private readonly IInvoicePaymentRepository _invoicePaymentRepository;
    private readonly IUnitOfWork _unitOfWork;
    /// <summary>
    /// Optional logger; every logging call below uses the null-conditional operator, so the handler
    /// runs the same without one.
    /// </summary>
    private readonly ILogger<RunMatchingForPendingTransactionsCommandHandler>? _logger;

    public RunMatchingForPendingTransactionsCommandHandler(
        IPendingBankTransactionRepository pendingRepository,
        ITransactionRepository transactionRepository,
        ITransactionMatchingPipeline matchingPipeline,
        IInvoicePaymentRepository invoicePaymentRepository,
        IUnitOfWork unitOfWork,
        ILogger<RunMatchingForPendingTransactionsCommandHandler>? logger = null)
    {
        _pendingRepository = pendingRepository;
        _transactionRepository = transactionRepository;
        _matchingPipeline = matchingPipeline;
        _invoicePaymentRepository = invoicePaymentRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    /// <summary>
    /// The Ok result carries the number of unmatched pending rows considered and the number newly
    /// matched. For example, 5 unmatched rows with 2 matches give Ok(5, 2), no unmatched rows give
    /// Ok(0, 0), and no recent booked transactions give Ok(5, 0).
    /// </summary>
    public async Task<RunMatchingResult> Handle(
        RunMatchingForPendingTransactionsCommand request,
        CancellationToken cancellationToken)
    {
        try
        {
            var accountId = new AccountId(request.AccountId);

            // 1. Get unmatched pending transactions
            var allPending = await _pendingRepository.GetByAccountAsync(accountId, PendingTransactionStatus.ForReview, cancellationToken);
            // Rows that already carry a MatchedTransactionId are left out, so rerunning the
            // command never overwrites an earlier match.
            var unmatchedPending = allPending.Where(p => p.MatchedTransactionId == null).ToList();

            if (unmatchedPending.Count == 0)
            {
                _logger?.LogDebug("[RunMatching] No unmatched pending transactions for account {AccountId}", request.AccountId);
                return RunMatchingResult.Ok(0, 0);
            }

            _logger?.LogInformation("[RunMatching] Found {Count} unmatched pending transactions for account {AccountId}",
                unmatchedPending.Count, request.AccountId);

            // 2. Get transactions from last 90 days
            var sinceDate = DateOnly.FromDateTime(DateTime.UtcNow.AddDays(-90));
            // All transactions for the account are loaded and the 90-day window is applied in
            // memory. The date comparison is inclusive, so a transaction dated exactly on
            // sinceDate is kept.
            var allTxns = await _transactionRepository.GetByAccountAsync(accountId, true, cancellationToken);

            // Payee names fall back to the display name and then to an empty string, so the
            // pipeline never receives a null payee.
            var existingTxns = allTxns
                .Where(t => t.Date >= sinceDate)
                .Select(t => new ExistingTransaction
                {
                    Id = t.Id.Value,
                    Date = t.Date,
                    Amount = t.Amount.Amount,
                    PayeeOriginalName = t.PayeeOriginalName ?? t.PayeeDisplayName ?? string.Empty,
                    PayeeDisplayName = t.PayeeDisplayName ?? string.Empty,
                    ImportId = t.ImportId,
                    CheckNumber = t.CheckNumber,
                    Memo = t.Memo,
                    CategoryId = t.CategoryId?.Value,
                    ExternalTransactionId = t.ExternalTransactionId,
                    IsTransfer = t.IsTransfer
                })
                .ToList();

            // Enrichment returns a sequence, which is materialised again so the emptiness check
            // and the category lookup both see the enriched set.
            existingTxns = (await existingTxns.WithInvoicePaymentLinksAsync(
                _invoicePaymentRepository,
                cancellationToken)).ToList();

            // This check runs after the 90-day filter and enrichment, so an account whose
            // transactions are all older still counts as having nothing to match against.
            if (existingTxns.Count == 0)
            {
                _logger?.LogDebug("[RunMatching] No existing transactions to match against for account {AccountId}", request.AccountId);
                return RunMatchingResult.Ok(unmatchedPending.Count, 0);
            }
            
            // Build lookup of matched transaction IDs to their category IDs (for auto-categorization)
            var existingTxnCategoryLookup = existingTxns
                .Where(t => t.CategoryId.HasValue)
                .ToDictionary(t => t.Id, t => t.CategoryId!.Value);

            _logger?.LogDebug("[RunMatching] Loaded {Count} existing transactions for matching", existingTxns.Count);
            
            // Log sample amounts for debugging
            if (existingTxns.Count > 0)
            {
                // These samples are only written to the debug log and do not affect matching. The
                // amounts use the current culture's currency format.
                var sampleTxns = existingTxns.Take(10).Select(t => $"{t.Amount:C} ({t.Date:d})").ToList();
                _logger?.LogDebug("[RunMatching] Sample existing transaction amounts: {Samples}",
                    string.Join(", ", sampleTxns));
                
                // Pending dates are DateTime values and are converted to DateOnly, just as the
                // candidates below are built.
                var samplePending = unmatchedPending.Take(10).Select(p => $"{p.Amount:C} ({DateOnly.FromDateTime(p.Date):d})").ToList();
                _logger?.LogDebug("[RunMatching] Sample pending transaction amounts: {Samples}",
                    string.Join(", ", samplePending));
            }

            // 3. Build match candidates
            var candidates = unmatchedPending.Select(p => new MatchCandidate
            {
                CandidateId = p.Id.Value.ToString(),
                Date = DateOnly.FromDateTime(p.Date),
                Amount = p.Amount,
                PayeeName = p.PayeeName,
                Memo = p.MerchantName,
                ImportId = p.ExternalTransactionId,
                ExternalTransactionId = p.ExternalTransactionId,
                Source = "PendingReview"
            }).ToList();

            // 4. Run matching pipeline
            var matchResults = await _matchingPipeline.FindMatchesAsync(
                candidates,
                existingTxns,
                MatchingOptions.Default,
                cancellationToken);

            _logger?.LogInformation("[RunMatching] Matching complete: {Matched} matches found for {Total} candidates",
                matchResults.Count, candidates.Count);

            // 5. Update pending transactions with match info
            int newMatches = 0;
            foreach (var pending in unmatchedPending)
            {
                var candidateId = pending.Id.Value.ToString();
                // Candidate ids are the pending Guid rendered with ToString, so rebuilding the
                // same string finds this row's result. Rows with no entry in the results are left
                // unchanged.
                if (matchResults.TryGetValue(candidateId, out var match))
                {
                    // Pipeline reasons are joined with semicolons, and the handler name is used
                    // only when the pipeline supplied no reasons.
                    var matchReasonText = match.MatchReasons.Count > 0 
                        ? string.Join("; ", match.MatchReasons) 
                        : $"Matched by {match.HandlerName}";
                    
                    pending.SetMatchInfo(
                        new TransactionId(match.MatchedTransactionId),
                        match.ConfidencePercent,
                        match.MatchType,
                        matchReasonText);
                    
                    // Auto-assign category from matched transaction if pending has no category
                    if (pending.AssignedCategoryId == null && 
                        existingTxnCategoryLookup.TryGetValue(match.MatchedTransactionId, out var matchedCategoryId))
                    {
                        // The lookup holds only existing transactions that have a category, and
                        // assignment happens only when the pending row has none. A category
                        // already on the pending row is therefore kept.
                        pending.AssignCategory(new CategoryId(matchedCategoryId));
                        _logger?.LogDebug("[RunMatching] Pending {PendingId} auto-assigned category from match: {CategoryId}",
                            pending.Id.Value, matchedCategoryId);
                    }
                    
                    newMatches++;
                    
                    _logger?.LogDebug("[RunMatching] Pending {PendingId} matched to {MatchId} ({Confidence}% {Type})",
                        pending.Id.Value, match.MatchedTransactionId, match.ConfidencePercent, match.MatchType);
                }
            }

            // When nothing matched, no entity was changed, so the save is skipped.
            if (newMatches > 0)
            {
                await _unitOfWork.SaveChangesAsync(cancellationToken);
                _logger?.LogInformation("[RunMatching] Saved {Count} new matches for account {AccountId}",
                    newMatches, request.AccountId);
            }

            // Returned when at least one existing transaction was available to match against,
            // whether or not any match was found.
            return RunMatchingResult.Ok(unmatchedPending.Count, newMatches);
        }
        catch (Exception ex)
        {
            // All exceptions are caught here, including cancellation and failures from the
            // repositories, the pipeline or the save. They are logged and reported as Failed, so
            // callers must check Success instead of relying on an exception.
            _logger?.LogError(ex, "[RunMatching] Failed to run matching for account {AccountId}: {Message}", 
                request.AccountId, ex.Message);
            return RunMatchingResult.Failed($"Failed to run matching: {ex.Message}");
        }
    }
}
