/*
 * Returns the first existing transaction dated the same day, with an amount within tolerance,
 * whose normalized original or display payee equals the candidate's normalized payee, at
 * confidence 98; otherwise it returns null. Payees are compared after
 * PayeeSimilarityHelper.NormalizePayee, so differences that normalization removes don't block a
 * match.
 */
namespace RenlaRa.Application.Import.Matching.Handlers;

/// <summary>
/// Matches a transaction with the same date, the same amount (within AmountTolerance) and the
/// same payee once normalized (original or display name).
/// </summary>
public class ExactFingerprintMatchingHandler : ITransactionMatchingHandler
{
    public string Name => "ExactFingerprint";

    public int Priority => 1;

    public Task<TransactionMatchResult?> TryMatchAsync(
        MatchCandidate candidate,
        IReadOnlyList<ExistingTransaction> existingTransactions,
        MatchingOptions options,
        CancellationToken ct = default)
    {
        var payee = PayeeSimilarityHelper.NormalizePayee(candidate.PayeeName);
        // An empty normalized payee returns early; otherwise it would equal any existing payee
        // that also normalizes to empty, and the match would rest on date and amount alone.
        if (payee.Length == 0)
        {
            return Task.FromResult<TransactionMatchResult?>(null);
        }

        foreach (var existing in existingTransactions)
        {
            ct.ThrowIfCancellationRequested();

            // The cheap date and amount tests come first, so payees are normalized only for rows
            // that pass them.
            if (existing.Date != candidate.Date ||
                Math.Abs(existing.Amount - candidate.Amount) > options.AmountTolerance)
            {
                continue;
            }

            if (payee == PayeeSimilarityHelper.NormalizePayee(existing.PayeeOriginalName) ||
                payee == PayeeSimilarityHelper.NormalizePayee(existing.PayeeDisplayName))
            {
                return Task.FromResult<TransactionMatchResult?>(new TransactionMatchResult
                {
                    MatchedTransactionId = existing.Id,
                    ConfidencePercent = 98,
                    MatchType = "ExactFingerprint",
                    HandlerName = Name,
                    MatchReasons =
                    [
                        $"Same date: {candidate.Date:d}",
                        $"Same amount: {candidate.Amount:C}",
                        $"Same payee: {candidate.PayeeName}"
                    ]
                });
            }
        }

        return Task.FromResult<TransactionMatchResult?>(null);
    }
}
