/*
 * Pairs bank statement lines with register transactions by scoring each candidate on amount, date
 * and description. Match walks the statement lines in date order, and for each one FindBestMatch
 * scores every register transaction not yet claimed. A candidate reaching the threshold is
 * recorded and excluded from later lines, so earlier lines get first pick. CalculateMatchScore
 * gives 50 points for the amount, up to 30 for date closeness and up to 20 for the description,
 * 100 at most. The remaining public helpers filter finished matches by confidence and list the
 * statement lines left without one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenlaRa.Application.Import.Matching;
using RenlaRa.Application.Reconciliation.Models;
using RenlaRa.Application.Transactions.DTOs;

namespace RenlaRa.Desktop.Services.Reconciliation;

public static class SimpleTransactionMatcher
{
    /// <summary>
    /// An amount match alone gives 50, so an accepted match needs at least 20 more points from the
    /// date or the description.
    /// </summary>
    public const int MinimumConfidenceThreshold = 70;

    public static List<TransactionMatch> Match(
        List<ParsedStatementTransaction> statementTransactions,
        List<TransactionDto> registerTransactions)
    {
        if (statementTransactions == null || statementTransactions.Count == 0)
        {
            return new List<TransactionMatch>();
        }

        if (registerTransactions == null || registerTransactions.Count == 0)
        {
            return new List<TransactionMatch>();
        }

        var matches = new List<TransactionMatch>();
        var usedRegisterIds = new HashSet<Guid>();

        // OrderBy is stable, so lines on the same date keep their input order. The recorded index
        // comes from each line's own Index value, not from its position here.
        var sortedStatement = statementTransactions.OrderBy(t => t.Date).ToList();

        foreach (var stmtTx in sortedStatement)
        {
            var (bestMatch, confidence, reasons) = FindBestMatch(stmtTx, registerTransactions, usedRegisterIds);

            if (bestMatch != null && confidence >= MinimumConfidenceThreshold)
            {
                matches.Add(new TransactionMatch
                {
                    StatementIndex = stmtTx.Index,
                    RegisterTransactionId = bestMatch.Id,
                    ConfidencePercent = Math.Min(confidence, 100),
                    MatchReasons = reasons,
                });

                // Claiming the register transaction here keeps any later statement line from
                // matching it.
                usedRegisterIds.Add(bestMatch.Id);
            }
        }

        return matches;
    }

    private static (TransactionDto? Match, int Confidence, List<string> Reasons) FindBestMatch(
        ParsedStatementTransaction stmtTx,
        List<TransactionDto> registerTransactions,
        HashSet<Guid> usedRegisterIds)
    {
        TransactionDto? bestMatch = null;
        var bestConfidence = 0;
        var bestDescriptionScore = 0;
        var bestReasons = new List<string>();

        foreach (var regTx in registerTransactions)
        {
            if (usedRegisterIds.Contains(regTx.Id))
            {
                continue;
            }

            var (confidence, reasons) = CalculateMatchScore(stmtTx, regTx);
            // A zero score means the amounts differ by more than a cent, so the candidate is
            // dropped before ranking.
            if (confidence == 0)
            {
                continue;
            }

            var amountScore = CalculateAmountScore(stmtTx.Amount, regTx.Amount);
            var descriptionScore = CalculateDescriptionScore(stmtTx.Description, regTx).Score;
            // Candidates are ranked by the full confidence, which includes the date score.
            // The variable bestDescriptionScore holds this value.
            var oldScore = confidence;

            var isBetter = false;
            if (bestMatch == null)
            {
                isBetter = true;
            }
            else
            {
                if (oldScore > bestDescriptionScore)
                {
                    isBetter = true;
                }
                else if (oldScore == bestDescriptionScore && oldScore > 0)
                {
                    // When the ranking scores tie, the register date closest to the statement date wins.
                    isBetter = Math.Abs(regTx.Date.DayNumber - stmtTx.Date.DayNumber)
                        < Math.Abs(bestMatch.Date.DayNumber - stmtTx.Date.DayNumber);
                }
                else if (oldScore < bestDescriptionScore)
                {
                    isBetter = false;
                }
                else 
                {
                    // This branch is reached only when both ranking scores are zero. The confidence
                    // is never zero here, so in practice this branch does not run.
                    isBetter = confidence > bestConfidence;
                }
            }

            if (isBetter)
            {
                bestConfidence = confidence;
                bestDescriptionScore = oldScore;
                bestMatch = regTx;
                bestReasons = reasons;
            }
        }

        return (bestMatch, bestConfidence, bestReasons);
    }

    /// <summary>
    /// Some totals: equal amount, exact date and a 20-point description give 100. Equal amount, a
    /// date two days off and a 15-point description give 85.
    /// </summary>
    public static (int Score, List<string> Reasons) CalculateMatchScore(
        ParsedStatementTransaction stmtTx,
        TransactionDto regTx)
    {
        var score = 0;
        var reasons = new List<string>();

        var amountScore = CalculateAmountScore(stmtTx.Amount, regTx.Amount);
        // Without an amount match no other evidence counts, and an empty reasons list is returned.
        if (amountScore == 0)
        {
            return (0, reasons);
        }

        score += amountScore;
        reasons.Add("Amount matches");

        var (dateScore, dateReason) = CalculateDateScore(stmtTx.Date, regTx.Date);
        score += dateScore;
        if (!string.IsNullOrEmpty(dateReason))
        {
            reasons.Add(dateReason);
        }

        var (descScore, descReason) = CalculateDescriptionScore(stmtTx.Description, regTx);
        score += descScore;
        if (!string.IsNullOrEmpty(descReason))
        {
            reasons.Add(descReason);
        }

        // Equal amount and exact date with a description that matches nothing would score 80, but
        // this cap lowers it to 60, below the threshold. When the statement has no description the
        // cap does not apply, and the same case keeps 80.
        if (!string.IsNullOrEmpty(stmtTx.Description) && descScore == 0)
        {
            score = Math.Min(score, 60);
        }

        return (score, reasons);
    }

    public static int CalculateAmountScore(decimal statementAmount, decimal registerAmount)
    {
        var difference = Math.Abs(statementAmount - registerAmount);
        // The amounts must lie within one cent of each other, signs included. 10.00 against 10.01
        // scores 50; against 10.02 or -10.00 it scores 0.
        return difference <= 0.01m ? 50 : 0;
    }

    public static (int Score, string? Reason) CalculateDateScore(DateOnly statementDate, DateOnly registerDate)
    {
        // The difference is in whole days in either direction. 0 days gives 30, 1 to 3 give 20, 4
        // to 7 give 10, and more than 7 gives 0 with no reason.
        var dayDifference = Math.Abs(statementDate.DayNumber - registerDate.DayNumber);
        if (dayDifference == 0)
        {
            return (30, "Exact date match");
        }

        if (dayDifference <= 3)
        {
            return (20, $"Date within {dayDifference} days");
        }

        if (dayDifference <= 7)
        {
            return (10, $"Date within {dayDifference} days");
        }

        return (0, null);
    }

    public static (int Score, string? Reason) CalculatePayeeScore(string? statementDescription, string? registerPayee)
    {
        if (string.IsNullOrEmpty(statementDescription) || string.IsNullOrEmpty(registerPayee))
        {
            return (0, null);
        }

        var stmtNorm = statementDescription.ToLowerInvariant();
        var regNorm = registerPayee.ToLowerInvariant();

        // Containment in either direction after lowercasing scores 20, so 'acme' against 'acme
        // store 12' counts as a full match.
        if (stmtNorm.Contains(regNorm) || regNorm.Contains(stmtNorm))
        {
            return (20, "Payee matches description");
        }

        // Otherwise any shared space-separated word scores 10, for example 'acme' in 'acme fuel'
        // and 'acme grocery'.
        var stmtWords = stmtNorm.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var regWords = regNorm.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var commonWords = stmtWords.Intersect(regWords).Count();

        if (commonWords > 0)
        {
            return (10, "Partial payee match");
        }

        return (0, null);
    }

    public static (int Score, string? Reason) CalculateDescriptionScore(string? statementDescription, TransactionDto regTx)
    {
        if (string.IsNullOrEmpty(statementDescription))
        {
            return (0, null);
        }

        var normalizedSt = PayeeSimilarityHelper.NormalizePayee(statementDescription);
        if (string.IsNullOrEmpty(normalizedSt))
        {
            return (0, null);
        }

        // Each non-empty register field is compared with the normalized description, and the
        // highest similarity is kept. On a tie, the earlier field in memo, payee, original-payee
        // order names the reason, because the comparison is strict.
        double maxSimilarity = 0;
        string sourceField = "";

        var regFields = new[]
        {
            (Value: regTx.Memo, Name: "Memo"),
            (Value: regTx.PayeeDisplayName, Name: "Payee"),
            (Value: regTx.PayeeOriginalName, Name: "Original payee"),
        };

        foreach (var field in regFields)
        {
            if (string.IsNullOrEmpty(field.Value))
            {
                continue;
            }

            var normalizedReg = PayeeSimilarityHelper.NormalizePayee(field.Value);
            if (string.IsNullOrEmpty(normalizedReg))
            {
                continue;
            }

            var similarity = PayeeSimilarityHelper.CalculateSimilarity(normalizedSt, normalizedReg);
            if (similarity > maxSimilarity)
            {
                maxSimilarity = similarity;
                sourceField = field.Name;
            }
        }

        // The similarity bands 0.8, 0.5 and 0.3 give 20, 15 and 10 points.
        if (maxSimilarity >= 0.8)
        {
            return (20, $"{sourceField} matches description");
        }

        if (maxSimilarity >= 0.5)
        {
            return (15, $"{sourceField} partially matches description");
        }

        if (maxSimilarity >= 0.3)
        {
            return (10, $"{sourceField} weakly matches description");
        }

        // Below the weakest band, a description that reads as a payment or transfer still earns 10
        // points, even when the register row has no usable text.
        if (IsPaymentOrTransferDescription(statementDescription))
        {
            return (10, "Payment/transfer type match");
        }

        return (0, null);
    }

    private static bool IsPaymentOrTransferDescription(string description)
    {
        var desc = description.ToUpperInvariant();
        // PMT and TFR carry a trailing space, so they match only when a space follows them; a
        // description ending in PMT does not count.
        if (desc.Contains("PAYMENT") || desc.Contains("AUTOPAY") || desc.Contains("AUTO PAY") || 
            desc.Contains("AUTO-PAY") || desc.Contains("BILL PAY") || desc.Contains("BILLPAY") ||
            desc.Contains("PYMT") || desc.Contains("PMT "))
        {
            return true;
        }

        if (desc.Contains("TRANSFER") || desc.Contains("XFER") || desc.Contains("TFR ") || desc.Contains("WIRE"))
        {
            return true;
        }

        return false;
    }

    public static List<TransactionMatch> FilterHighConfidenceMatches(List<TransactionMatch> matches, int minimumConfidence = MinimumConfidenceThreshold)
    {
        // The threshold is inclusive, 70 by default, and applies to the confidence stored in each
        // match.
        return matches.Where(m => m.ConfidencePercent >= minimumConfidence).ToList();
    }

    public static List<ParsedStatementTransaction> GetUnmatchedStatementTransactions(
        List<ParsedStatementTransaction> statementTransactions,
        List<TransactionMatch> matches,
        int minimumConfidence = 50)
    {
        // Statement lines are matched by their Index value. A match counts only at or above the
        // threshold, 50 by default, so lines whose only matches fall below it are returned as
        // unmatched.
        var matchedIndices = matches
            .Where(m => m.ConfidencePercent >= minimumConfidence)
            .Select(m => m.StatementIndex)
            .ToHashSet();

        return statementTransactions
            .Where(p => !matchedIndices.Contains(p.Index))
            .ToList();
    }
}
