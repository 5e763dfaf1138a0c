/*
 * Pairs bank statement transactions with register transactions by scoring each candidate pair on
 * amount (50), date proximity (up to 30) and payee text (up to 20). Match walks the statement list
 * in order; for each entry FindBestMatch scores every register transaction not yet claimed, drops
 * any whose amount differs, and keeps the highest total. A result is kept only at or above the
 * options' confidence threshold, and its register id is then marked used, so earlier statement
 * entries claim register transactions first and each register transaction is matched at most once.
 * GetUnmatched takes those results and returns the statement entries left over.
 */
using RenlaRa.Application.Reconciliation.Models;
using RenlaRa.Application.Transactions.DTOs;
using RenlaRa.Domain.Reconciliation.ValueObjects;

namespace RenlaRa.Application.Reconciliation.Services;

/// <summary>
/// Service for matching statement transactions to register transactions using fuzzy matching.
/// </summary>
public class TransactionMatchingService : ITransactionMatchingService
{
    /// <inheritdoc />
    public IReadOnlyList<TransactionMatchResult> Match(
        IReadOnlyList<ParsedStatementTransaction> statementTransactions,
        IReadOnlyList<TransactionDto> registerTransactions)
    {
        return Match(statementTransactions, registerTransactions, TransactionMatchingOptions.Default);
    }

    /// <inheritdoc />
    public IReadOnlyList<TransactionMatchResult> Match(
        IReadOnlyList<ParsedStatementTransaction> statementTransactions,
        IReadOnlyList<TransactionDto> registerTransactions,
        TransactionMatchingOptions options)
    {
        if (statementTransactions == null || statementTransactions.Count == 0)
            return Array.Empty<TransactionMatchResult>();

        if (registerTransactions == null || registerTransactions.Count == 0)
            return Array.Empty<TransactionMatchResult>();

        var results = new List<TransactionMatchResult>();
        // Shared with FindBestMatch across the loop so that a register transaction already paired
        // is skipped for every later statement entry.
        var matchedRegisterIds = new HashSet<Guid>();

        foreach (var stmtTx in statementTransactions)
        {
            var bestMatch = FindBestMatch(stmtTx, registerTransactions, matchedRegisterIds, options);

            // A best match below the threshold is dropped without marking its register id, so that
            // register transaction stays available to later statement entries.
            if (bestMatch != null && bestMatch.Score.TotalScore >= options.MinimumConfidenceThreshold)
            {
                results.Add(bestMatch);
                matchedRegisterIds.Add(bestMatch.RegisterTransactionId);
            }
        }

        return results;
    }

    /// <inheritdoc />
    public TransactionMatchScore CalculateScore(ParsedStatementTransaction statementTransaction, TransactionDto registerTransaction)
    {
        return CalculateScoreInternal(statementTransaction, registerTransaction, TransactionMatchingOptions.Default);
    }

    /// <inheritdoc />
    public IReadOnlyList<ParsedStatementTransaction> GetUnmatched(
        IReadOnlyList<ParsedStatementTransaction> statementTransactions,
        IReadOnlyList<TransactionMatchResult> matchResults)
    {
        if (statementTransactions == null || statementTransactions.Count == 0)
            return Array.Empty<ParsedStatementTransaction>();

        // Matching is by each transaction's Index property, not its position in the list, so the
        // results must carry the same Index values as the parsed statement entries.
        var matchedIndices = matchResults.Select(m => m.StatementIndex).ToHashSet();

        return statementTransactions
            .Where(tx => !matchedIndices.Contains(tx.Index))
            .ToList();
    }

    /// <summary>
    /// Finds the best matching register transaction for a statement transaction.
    /// </summary>
    private static TransactionMatchResult? FindBestMatch(
        ParsedStatementTransaction stmtTx,
        IReadOnlyList<TransactionDto> registerTransactions,
        HashSet<Guid> usedRegisterIds,
        TransactionMatchingOptions options)
    {
        TransactionMatchResult? bestMatch = null;
        // Starting at zero and using a strict greater-than means a tie keeps the register
        // transaction that appears first in the list.
        int bestScore = 0;

        foreach (var regTx in registerTransactions)
        {
            if (usedRegisterIds.Contains(regTx.Id))
                continue;

            // When the amount fails, the score is TotalScore.Zero, so the AmountScore check below
            // skips it before any comparison.
            var score = CalculateScoreInternal(stmtTx, regTx, options);

            // Amount must match at minimum
            if (score.AmountScore == 0)
                continue;

            if (score.TotalScore > bestScore)
            {
                bestScore = score.TotalScore;
                bestMatch = TransactionMatchResult.Create(
                    stmtTx.Index,
                    regTx.Id,
                    score,
                    stmtTx.Amount,
                    regTx.Amount,
                    stmtTx.Date.ToDateTime(TimeOnly.MinValue),
                    regTx.Date.ToDateTime(TimeOnly.MinValue));
            }
        }

        return bestMatch;
    }

    /// <summary>
    /// Calculates the match score between a statement and register transaction.
    /// </summary>
    private static TransactionMatchScore CalculateScoreInternal(
        ParsedStatementTransaction stmtTx,
        TransactionDto regTx,
        TransactionMatchingOptions options)
    {
        var builder = TransactionMatchScore.Builder();

        // Amount score
        var amountScore = CalculateAmountScore(stmtTx.Amount, regTx.Amount, options.AmountTolerance);
        if (amountScore > 0)
        {
            builder.WithAmountScore(amountScore, "Amount matches");
        }
        else
        {
            // Returning early skips the date and payee work, because a pair with the wrong amount
            // can never be a match.
            return TransactionMatchScore.Zero; // No match if amount doesn't match
        }

        // Date score
        var (dateScore, dateReason) = CalculateDateScore(stmtTx.Date, regTx.Date, options.MaxDateDifferenceInDays);
        // The reason is null only when the date score is zero, so dates beyond the allowed window
        // simply add nothing.
        if (dateScore > 0 && dateReason != null)
        {
            builder.WithDateScore(dateScore, dateReason);
        }

        // Payee score
        var (payeeScore, payeeReason) = CalculatePayeeScore(stmtTx.Description, regTx.PayeeDisplayName);
        if (payeeScore > 0 && payeeReason != null)
        {
            builder.WithPayeeScore(payeeScore, payeeReason);
        }

        return builder.Build();
    }

    /// <summary>
    /// Calculates the amount match score (0-50).
    /// </summary>
    public static int CalculateAmountScore(decimal statementAmount, decimal registerAmount, decimal tolerance = 0.01m)
    {
        var difference = Math.Abs(statementAmount - registerAmount);
        // The tolerance is inclusive and sign-sensitive: 10.00 against 10.01 with 0.01 tolerance
        // scores 50, but -10.00 against 10.00 differs by 20 and scores 0.
        return difference <= tolerance ? 50 : 0;
    }

    /// <summary>
    /// Calculates the date proximity score (0-30).
    /// </summary>
    public static (int Score, string? Reason) CalculateDateScore(DateOnly statementDate, DateOnly registerDate, int maxDaysDifference = 7)
    {
        // Worked scores: 0 days gives 30; 1, 2, 3 days give 27, 24, 21; 4, 5, 6 days give 17, 14,
        // 11; 7 days gives 10 (the floor). With the default maximum of 7, 8 days or more gives 0.
        var daysDifference = Math.Abs(statementDate.DayNumber - registerDate.DayNumber);

        if (daysDifference == 0)
            return (30, "Exact date match");

        if (daysDifference <= 3)
            return (Math.Max(20, 30 - (daysDifference * 3)), $"Date within {daysDifference} day(s)");

        if (daysDifference <= maxDaysDifference)
            return (Math.Max(10, 20 - ((daysDifference - 3) * 3)), $"Date within {daysDifference} days");

        return (0, null);
    }

    /// <summary>
    /// Calculates the payee/description match score (0-20).
    /// Uses simple string containment matching.
    /// </summary>
    public static (int Score, string? Reason) CalculatePayeeScore(string? statementDescription, string? registerPayee)
    {
        // A missing or empty description or payee adds no payee score, so the match then rests on
        // amount and date alone.
        if (string.IsNullOrEmpty(statementDescription) || string.IsNullOrEmpty(registerPayee))
            return (0, null);

        var statementLower = statementDescription.ToLowerInvariant();
        var payeeLower = registerPayee.ToLowerInvariant();

        // Exact match
        if (statementLower == payeeLower)
            return (20, "Payee matches exactly");

        // Statement contains payee (e.g., "AMAZON.COM" contains "Amazon")
        if (statementLower.Contains(payeeLower) || payeeLower.Contains(statementLower))
            return (15, "Payee matches description");

        // Check for significant word overlap
        var statementWords = GetSignificantWords(statementLower);
        var payeeWords = GetSignificantWords(payeeLower);

        // Example: "shell oil 1234" and "shell oil station" fail the containment checks but share
        // "shell" and "oil", so they score 12.
        var commonWords = statementWords.Intersect(payeeWords).Count();
        if (commonWords >= 2)
            return (12, "Multiple payee words match");

        if (commonWords == 1)
            return (8, "Partial payee match");

        return (0, null);
    }

    /// <summary>
    /// Gets significant words from a string (excludes common stop words).
    /// </summary>
    private static HashSet<string> GetSignificantWords(string text)
    {
        // Text is split only on spaces, so punctuation stays attached and "amazon.com" counts as
        // one word; words of two letters or fewer are also dropped by the length filter.
        var stopWords = new HashSet<string>
        {
            "the", "a", "an", "and", "or", "of", "in", "on", "at", "to", "for",
            "inc", "llc", "ltd", "corp", "co", "company"
        };

        return text
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Where(w => w.Length > 2 && !stopWords.Contains(w))
            .ToHashSet();
    }
}
