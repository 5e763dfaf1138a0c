/*
 * Looks for the first existing transaction with the same normalized check number and an amount
 * within tolerance, and returns it at a fixed confidence of 95. Returns null when the option is
 * off, the candidate has no usable number, or nothing fits. Both sides go through Normalize, so
 * '000123' and '123' compare equal.
 */
namespace RenlaRa.Application.Import.Matching.Handlers;

/// <summary>
/// Matches a check by its number (leading zeros ignored) and amount (within AmountTolerance),
/// whatever the dates, since checks clear long after they are written. Off when
/// EnableCheckNumberMatching is false.
/// </summary>
public class CheckNumberMatchingHandler : ITransactionMatchingHandler
{
    public string Name => "CheckNumber";

    public int Priority => 6;

    public Task<TransactionMatchResult?> TryMatchAsync(
        MatchCandidate candidate,
        IReadOnlyList<ExistingTransaction> existingTransactions,
        MatchingOptions options,
        CancellationToken ct = default)
    {
        var checkNumber = Normalize(candidate.CheckNumber);
        // A number made only of zeros or blanks normalizes to null and ends the search here.
        if (!options.EnableCheckNumberMatching || checkNumber is null)
        {
            return Task.FromResult<TransactionMatchResult?>(null);
        }

        foreach (var existing in existingTransactions)
        {
            ct.ThrowIfCancellationRequested();

            if (Normalize(existing.CheckNumber) == checkNumber &&
                Math.Abs(existing.Amount - candidate.Amount) <= options.AmountTolerance)
            {
                return Task.FromResult<TransactionMatchResult?>(new TransactionMatchResult
                {
                    MatchedTransactionId = existing.Id,
                    ConfidencePercent = 95,
                    MatchType = "CheckNumber",
                    HandlerName = Name,
                    MatchReasons = [$"Same check number: {checkNumber}", $"Same amount: {candidate.Amount:C}"]
                });
            }
        }

        return Task.FromResult<TransactionMatchResult?>(null);
    }

    private static string? Normalize(string? checkNumber)
    {
        // Example: ' 00420 ' trims to '00420', then to '420'; '000' becomes empty and so gives
        // null.
        var trimmed = checkNumber?.Trim().TrimStart('0');
        return string.IsNullOrEmpty(trimmed) ? null : trimmed;
    }
}
