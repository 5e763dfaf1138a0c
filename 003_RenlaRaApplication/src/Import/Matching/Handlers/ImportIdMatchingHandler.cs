/*
 * Returns a confidence-100 match for the first existing transaction that shares a non-blank
 * identifier with the candidate. The candidate's import id and external id are each compared
 * ordinally against both of the existing transaction's id fields, so a difference in case means no
 * match. Returns null when the candidate has no id or no transaction shares one.
 */
namespace RenlaRa.Application.Import.Matching.Handlers;

/// <summary>
/// Matches on an identifier the bank or file gave the transaction: the candidate's import id or
/// external transaction id equal to the existing transaction's import id or external id.
/// </summary>
public class ImportIdMatchingHandler : ITransactionMatchingHandler
{
    public string Name => "ImportId";

    public int Priority => 0;

    public Task<TransactionMatchResult?> TryMatchAsync(
        MatchCandidate candidate,
        IReadOnlyList<ExistingTransaction> existingTransactions,
        MatchingOptions options,
        CancellationToken ct = default)
    {
        // Blank ids are dropped because a null candidate id would otherwise equal a null existing
        // id and pair two unrelated transactions.
        var candidateIds = new[] { candidate.ImportId, candidate.ExternalTransactionId }
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .ToList();
        if (candidateIds.Count == 0)
        {
            return Task.FromResult<TransactionMatchResult?>(null);
        }

        foreach (var existing in existingTransactions)
        {
            ct.ThrowIfCancellationRequested();

            // Cross matches count: a candidate import id equal to an existing external id is a
            // hit.
            var sameId = candidateIds.FirstOrDefault(id =>
                string.Equals(id, existing.ImportId, StringComparison.Ordinal) ||
                string.Equals(id, existing.ExternalTransactionId, StringComparison.Ordinal));
            if (sameId is not null)
            {
                return Task.FromResult<TransactionMatchResult?>(new TransactionMatchResult
                {
                    MatchedTransactionId = existing.Id,
                    ConfidencePercent = 100,
                    MatchType = "ImportId",
                    HandlerName = Name,
                    MatchReasons = [$"Same transaction id: {sameId}"]
                });
            }
        }

        return Task.FromResult<TransactionMatchResult?>(null);
    }
}
