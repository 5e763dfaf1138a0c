/*
 * Pairs bank statement transactions with register transactions in stages that share one list of
 * matches and two sets of claimed statement indices and register IDs. A scored first pass gives
 * each statement entry, in statement order, the highest-scoring register entry that reaches 70
 * points. An amount-only pass then pairs leftovers by amount within a wide date window, and a date
 * check drops matches whose register date lies too far outside the statement period. A final pass
 * re-pairs what is still unmatched by amount and closeness of date. The stages must run in this
 * order because each reads and updates the shared state left by the one before.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using RenlaRa.Application.Reconciliation.Models;

namespace RenlaRa.Application.Reconciliation.Services;

public class ReconciliationMatchingEngine : IReconciliationMatchingEngine
{
    /// <summary>
    /// Captures the digits after CHECK, CHK or CK, with optional spaces and '#', so "Chk #1042"
    /// yields "1042"; only the first match in a description is used.
    /// </summary>
    private static readonly Regex CheckPattern = new(@"(?:CHECK|CHK|CK)\s*#?\s*(\d+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Each pattern captures a four-digit group; all of them are run over a text and their hits are
    /// merged, so one description can yield several candidate account endings.
    /// </summary>
    private static readonly Regex[] AccountPatterns =
    {
        new(@"(?:ending\s+in|account|acct\.?#?)\s*(\d{4})\b", RegexOptions.IgnoreCase | RegexOptions.Compiled),
        new(@"(?:checking|savings|card)\s*[-–—]\s*(\d{4})\b", RegexOptions.IgnoreCase | RegexOptions.Compiled),
        new(@"[-–—]\s*\$?(\d{4})\b", RegexOptions.IgnoreCase | RegexOptions.Compiled),
        new(@"\b[Xx]{2,}\d*(\d{4})\b", RegexOptions.IgnoreCase | RegexOptions.Compiled),
    };

    /// <summary>
    /// Optional; when null, every log call in the engine is skipped through the null-conditional
    /// operator.
    /// </summary>
    private readonly ILogger<ReconciliationMatchingEngine>? _logger;

    public ReconciliationMatchingEngine(ILogger<ReconciliationMatchingEngine>? logger = null)
    {
        _logger = logger;
    }

    public ReconciliationMatchingResult RunMatching(ReconciliationMatchingRequest request)
    {
        var matches = new List<ReconciliationMatchPair>();
        // Register entries flagged as outstanding are excluded from every stage, including the
        // date check and the final rematch, which receive this filtered list.
        var remainingRegister = request.RegisterTransactions.Where(r => !r.IsOutstanding).ToList();

        // With nothing to pair on either side the result is empty, which also keeps Min and Max
        // below from throwing on an empty statement list.
        if (request.StatementTransactions.Count == 0 || remainingRegister.Count == 0)
        {
            return new ReconciliationMatchingResult { Matches = matches };
        }

        var matchedStatementIndices = new HashSet<int>();
        var matchedRegisterIds = new HashSet<Guid>();

        var stmtMinDate = request.StatementTransactions.Min(s => s.Date);
        var stmtMaxDate = request.StatementTransactions.Max(s => s.Date);
        var isLoan = request.IsLoanAccount;
        // Non-loan accounts allow register dates from 14 days before the earliest statement date
        // to 7 days after the latest; loans allow 35 on both sides. Example: a statement spanning
        // day numbers 100 to 130 accepts non-loan register dates from 86 to 137.
        var loanExpansionDays = isLoan ? 35 : 14;
        var loanExpansionEnd = isLoan ? 35 : 7;
        var periodStart = stmtMinDate.AddDays(-loanExpansionDays);
        var periodEnd = stmtMaxDate.AddDays(loanExpansionEnd);

        // A separate copy is consumed here so that remainingRegister stays complete for the date
        // check and the final rematch.
        var availableRegister = new List<MatchingRegisterTransaction>(remainingRegister);

        // Matching is greedy: an earlier statement entry claims its best register entry, which is
        // removed, so a later entry with the same amount must settle for another candidate or
        // none.
        foreach (var stmtTx in request.StatementTransactions)
        {
            var bestMatch = FindBestMatch(stmtTx, availableRegister, periodStart, periodEnd);
            if (bestMatch is { } match)
            {
                var (regTx, confidenceScore, reasons) = match;
                matches.Add(new ReconciliationMatchPair
                {
                    StatementIndex = stmtTx.Index,
                    RegisterTransactionId = regTx.Id,
                    ConfidencePercent = confidenceScore,
                    MatchReasons = reasons
                });
                matchedStatementIndices.Add(stmtTx.Index);
                matchedRegisterIds.Add(regTx.Id);
                availableRegister.Remove(regTx);
            }
        }

        // The amount-only pass receives only register entries that the first pass left unclaimed.
        RunAmountOnlyRematch(request.StatementTransactions, availableRegister, matchedStatementIndices, matchedRegisterIds, matches, stmtMinDate, stmtMaxDate, isLoan);
        // Runs after both pairing passes, so it can remove matches made by either of them.
        ValidateMatchDates(matches, remainingRegister, matchedStatementIndices, matchedRegisterIds, stmtMinDate, stmtMaxDate, isLoan);
        // Receives the full remainingRegister and filters by matchedRegisterIds itself, so
        // register entries freed by the date check can be paired again here.
        RunDateProximityRematch(request.StatementTransactions, remainingRegister, matchedStatementIndices, matchedRegisterIds, matches, stmtMinDate, stmtMaxDate);

        return new ReconciliationMatchingResult { Matches = matches };
    }

    private void RunAmountOnlyRematch(
        IReadOnlyList<MatchingStatementTransaction> allStatements,
        List<MatchingRegisterTransaction> remainingRegister,
        HashSet<int> matchedStatementIndices,
        HashSet<Guid> matchedRegisterIds,
        List<ReconciliationMatchPair> matches,
        DateOnly stmtMinDate,
        DateOnly stmtMaxDate,
        bool isLoan)
    {
        // Statement entries and register entries already claimed are filtered out through the
        // shared sets.
        var unmatchedStmts = allStatements.Where(s => !matchedStatementIndices.Contains(s.Index)).ToList();
        var unmatchedRegs = remainingRegister.Where(r => !matchedRegisterIds.Contains(r.Id)).ToList();

        if (unmatchedStmts.Count == 0 || unmatchedRegs.Count == 0)
        {
            return;
        }

        var widenedStart = stmtMinDate.AddDays(isLoan ? -35 : -14);
        var widenedEnd = stmtMaxDate.AddDays(isLoan ? 35 : 7);
        var rematchCount = 0;

        foreach (var stmtTx in unmatchedStmts)
        {
            // Skips a statement entry whose Index was claimed earlier in this loop, which can only
            // happen when entries share an Index.
            if (matchedStatementIndices.Contains(stmtTx.Index)) continue;

            MatchingRegisterTransaction? best = null;
            var bestSim = 0.0;
            var bestIsSignFlipped = false;

            foreach (var regTx in unmatchedRegs)
            {
                if (matchedRegisterIds.Contains(regTx.Id)) continue;
                if (regTx.Date < widenedStart || regTx.Date > widenedEnd) continue;

                // Amounts count as equal within one cent. The flipped test compares absolute
                // values, so a statement amount of -25.00 against a register amount of 25.00 fails
                // the exact test and passes the flipped one.
                var exactAmountMatch = Math.Abs(stmtTx.Amount - regTx.Amount) <= 0.01m;
                var flippedAmountMatch = !exactAmountMatch && Math.Abs(Math.Abs(stmtTx.Amount) - Math.Abs(regTx.Amount)) <= 0.01m;

                if (!exactAmountMatch && !flippedAmountMatch) continue;

                var sim = CalculateDescriptionSimilarity(stmtTx.Description, regTx.Payee);
                var isSignFlipped = flippedAmountMatch && !exactAmountMatch;
                var candidateDateDist = Math.Abs(stmtTx.Date.DayNumber - regTx.Date.DayNumber);
                var bestDateDist = best != null ? Math.Abs(stmtTx.Date.DayNumber - best.Date.DayNumber) : int.MaxValue;

                // A same-sign candidate always replaces a sign-flipped best. Within the same sign
                // class, higher description similarity wins, and when similarities differ by less
                // than 0.01 the candidate closer in date wins; otherwise the first candidate found
                // is kept.
                if (best == null
                    || (!isSignFlipped && bestIsSignFlipped)
                    || (isSignFlipped == bestIsSignFlipped && sim > bestSim)
                    || (isSignFlipped == bestIsSignFlipped && Math.Abs(sim - bestSim) < 0.01 && candidateDateDist < bestDateDist))
                {
                    bestSim = sim;
                    best = regTx;
                    bestIsSignFlipped = isSignFlipped;
                }
            }

            if (best != null)
            {
                var reasons = new List<string> { "Amount matches", "Matched by amount (date outside normal range)" };
                if (bestIsSignFlipped)
                {
                    reasons.Add("Sign mismatch (absolute value match)");
                }
                if (bestSim > 0.5)
                {
                    reasons.Add("Description partially matches payee");
                }

                // Confidence is 50 for a sign-flipped match, 65 for a same-sign match whose
                // similarity exceeds 0.5, and 55 otherwise, all below the 70 needed in the first
                // pass.
                var confidence = bestIsSignFlipped ? 50 : bestSim > 0.5 ? 65 : 55;

                matches.Add(new ReconciliationMatchPair
                {
                    StatementIndex = stmtTx.Index,
                    RegisterTransactionId = best.Id,
                    ConfidencePercent = confidence,
                    MatchReasons = reasons
                });
                matchedStatementIndices.Add(stmtTx.Index);
                matchedRegisterIds.Add(best.Id);
                // Removing the claimed entry, together with the set check in the inner loop, keeps
                // a register entry from being paired with two statement entries.
                unmatchedRegs.Remove(best);
                rematchCount++;

                _logger?.LogInformation(
                    "[Reconciliation] Amount-only rematch: stmt '{Desc}' ({StmtDate}) -> reg '{Payee}' ({RegDate}), amount={Amount:C2}, similarity={Sim:F2}, signFlipped={SignFlipped}",
                    stmtTx.Description, stmtTx.Date, best.Payee, best.Date, stmtTx.Amount, bestSim, bestIsSignFlipped);
            }
        }

        if (rematchCount > 0)
        {
            _logger?.LogInformation("[Reconciliation] Amount-only rematch found {Count} additional matches", rematchCount);
        }
    }

    private void ValidateMatchDates(
        List<ReconciliationMatchPair> matches,
        List<MatchingRegisterTransaction> allRegister,
        HashSet<int> matchedStatementIndices,
        HashSet<Guid> matchedRegisterIds,
        DateOnly stmtMinDate,
        DateOnly stmtMaxDate,
        bool isLoan)
    {
        // For non-loan accounts the register date must fall within 2 days of the statement period,
        // far tighter than the 14-before and 7-after windows of the pairing passes. Example: with
        // statement dates 100 to 130 the valid range is 98 to 132, so a first-pass match at day 90
        // is removed.
        var dateTolerance = isLoan ? 35 : 2;
        var validStart = stmtMinDate.AddDays(-dateTolerance);
        var validEnd = stmtMaxDate.AddDays(dateTolerance);

        // Register IDs must be unique in this list, because ToDictionary throws on a duplicate
        // key.
        var registerById = allRegister.ToDictionary(r => r.Id);
        // The offending matches are materialized before the loop, so removing them from matches
        // does not disturb the enumeration.
        var invalidMatches = matches.Where(m =>
            registerById.TryGetValue(m.RegisterTransactionId, out var reg)
            && (reg.Date < validStart || reg.Date > validEnd)).ToList();

        foreach (var match in invalidMatches)
        {
            registerById.TryGetValue(match.RegisterTransactionId, out var reg);
            _logger?.LogWarning(
                "[Reconciliation] Removing invalid match: stmt index {StmtIdx} -> reg '{RegPayee}' ({RegDate}) — register date outside statement period {ValidStart} to {ValidEnd}",
                match.StatementIndex, reg?.Payee, reg?.Date, validStart, validEnd);
            matches.Remove(match);
            // Clearing both sets releases the statement entry and the register entry so the
            // date-proximity pass can pair them again.
            matchedStatementIndices.Remove(match.StatementIndex);
            matchedRegisterIds.Remove(match.RegisterTransactionId);
        }

        if (invalidMatches.Count > 0)
        {
            _logger?.LogInformation("[Reconciliation] Date validation removed {Count} invalid matches", invalidMatches.Count);
        }
    }

    private void RunDateProximityRematch(
        IReadOnlyList<MatchingStatementTransaction> allStatements,
        List<MatchingRegisterTransaction> allRegister,
        HashSet<int> matchedStatementIndices,
        HashSet<Guid> matchedRegisterIds,
        List<ReconciliationMatchPair> matches,
        DateOnly stmtMinDate,
        DateOnly stmtMaxDate)
    {
        var unmatchedStmts = allStatements.Where(s => !matchedStatementIndices.Contains(s.Index)).ToList();
        var unmatchedRegs = allRegister.Where(r => !matchedRegisterIds.Contains(r.Id)).ToList();

        if (unmatchedStmts.Count == 0 || unmatchedRegs.Count == 0)
        {
            return;
        }

        // Register dates must lie within 10 days of the statement period and within 10 days of the
        // individual statement entry, whether or not the account is a loan.
        var widenedStart = stmtMinDate.AddDays(-10);
        var widenedEnd = stmtMaxDate.AddDays(10);
        var rematchCount = 0;

        foreach (var stmtTx in unmatchedStmts)
        {
            if (matchedStatementIndices.Contains(stmtTx.Index)) continue;

            MatchingRegisterTransaction? best = null;
            var bestDateDist = int.MaxValue;
            var bestIsSignFlipped = false;

            foreach (var regTx in unmatchedRegs)
            {
                if (matchedRegisterIds.Contains(regTx.Id)) continue;
                if (regTx.Date < widenedStart || regTx.Date > widenedEnd) continue;

                var dateDist = Math.Abs(stmtTx.Date.DayNumber - regTx.Date.DayNumber);
                if (dateDist > 10) continue;

                var exactAmountMatch = Math.Abs(stmtTx.Amount - regTx.Amount) <= 0.01m;
                var flippedAmountMatch = !exactAmountMatch && Math.Abs(Math.Abs(stmtTx.Amount) - Math.Abs(regTx.Amount)) <= 0.01m;

                if (!exactAmountMatch && !flippedAmountMatch) continue;

                var isSignFlipped = flippedAmountMatch && !exactAmountMatch;

                // A same-sign amount match beats a sign-flipped one; otherwise the smaller date
                // distance wins, and on equal distance the first candidate found is kept.
                if (best == null || (!isSignFlipped && bestIsSignFlipped) || (isSignFlipped == bestIsSignFlipped && dateDist < bestDateDist))
                {
                    best = regTx;
                    bestDateDist = dateDist;
                    bestIsSignFlipped = isSignFlipped;
                }
            }

            if (best != null)
            {
                var reasons = new List<string> { "Amount matches", $"Date within {bestDateDist} days", "Matched by amount + date proximity (description ignored)" };
                if (bestIsSignFlipped)
                {
                    reasons.Add("Sign mismatch (absolute value match)");
                }

                // Confidence is 45 for a sign-flipped match, 60 when the dates are at most 3 days
                // apart, and 50 otherwise. Example: same-sign amounts 5 days apart give 50.
                var confidence = bestIsSignFlipped ? 45 : bestDateDist <= 3 ? 60 : 50;

                matches.Add(new ReconciliationMatchPair
                {
                    StatementIndex = stmtTx.Index,
                    RegisterTransactionId = best.Id,
                    ConfidencePercent = confidence,
                    MatchReasons = reasons
                });
                matchedStatementIndices.Add(stmtTx.Index);
                matchedRegisterIds.Add(best.Id);
                unmatchedRegs.Remove(best);
                rematchCount++;

                _logger?.LogInformation(
                    "[Reconciliation] Date-proximity rematch: stmt '{Desc}' ({StmtDate}) -> reg '{Payee}' ({RegDate}), amount={Amount:C2}, dateDist={DateDist}d, signFlipped={SignFlipped}",
                    stmtTx.Description, stmtTx.Date, best.Payee, best.Date, stmtTx.Amount, bestDateDist, bestIsSignFlipped);
            }
        }

        if (rematchCount > 0)
        {
            _logger?.LogInformation("[Reconciliation] Date-proximity rematch found {Count} additional matches", rematchCount);
        }
    }

    /// <summary>
    /// Returns null when no candidate inside the period scores at least 70. Because bestScore
    /// starts at 0, the first qualifying candidate is always taken, and a later one replaces it
    /// only with a higher score or an equal score and a closer date.
    /// </summary>
    private (MatchingRegisterTransaction TransactionRegister, int ConfidenceScore, List<string> Reasons)? FindBestMatch(
        MatchingStatementTransaction stmtTx,
        List<MatchingRegisterTransaction> candidates,
        DateOnly periodStart,
        DateOnly periodEnd)
    {
        MatchingRegisterTransaction? bestMatch = null;
        var bestScore = 0;
        var bestReasons = new List<string>();

        foreach (var regTx in candidates)
        {
            if (regTx.Date < periodStart || regTx.Date > periodEnd)
            {
                continue;
            }

            var (score, reasons) = CalculateMatchScore(stmtTx, regTx);
            // The 70-point floor needs more than an amount match: exact amount plus a date within
            // 3 days gives 50 + 20 = 70, while a sign-flipped amount with the same date gap gives
            // only 65 and needs a description, account or check bonus.
            if (score < 70)
            {
                continue;
            }

            if (score > bestScore || (score == bestScore && bestMatch != null && Math.Abs(stmtTx.Date.DayNumber - regTx.Date.DayNumber) < Math.Abs(stmtTx.Date.DayNumber - bestMatch.Date.DayNumber)))
            {
                bestScore = score;
                bestMatch = regTx;
                bestReasons = reasons;
            }
        }

        return bestMatch == null ? null : (bestMatch, bestScore, bestReasons);
    }

    private const int AmountWeight = 50;
    private const int SignSwappedAmountWeight = 45;
    private const int DateExactWeight = 30;
    private const int Date3DaysWeight = 20;
    private const int Date7DaysWeight = 10;
    private const int DescriptionClosedWeight = 20;
    private const int DescriptionPartialWeight = 10;
    private const int AccountNumberWeight = 15;
    private const int CheckNumberWeight = 25;

    /// <summary>
    /// The amount test gates everything: with no exact or sign-flipped amount match the score is 0
    /// and the reasons are empty. Otherwise it adds an amount weight, at most one date tier, at
    /// most one description tier, and bonuses for shared account endings and for a matching check
    /// number.
    /// </summary>
    private (int Score, List<string> Reasons) CalculateMatchScore(MatchingStatementTransaction stmtTx, MatchingRegisterTransaction regTx)
    {
        var score = 0;
        var reasons = new List<string>();

        var exactAmountMatch = Math.Abs(stmtTx.Amount - regTx.Amount) <= 0.01m;
        var flippedAmountMatch = !exactAmountMatch && Math.Abs(Math.Abs(stmtTx.Amount) - Math.Abs(regTx.Amount)) <= 0.01m;

        if (!exactAmountMatch && !flippedAmountMatch)
        {
            return (0, reasons);
        }

        score += exactAmountMatch ? AmountWeight : SignSwappedAmountWeight;
        reasons.Add(exactAmountMatch ? "Amount matches" : "Amount matches (sign-flipped)");

        if (stmtTx.Date == regTx.Date)
        {
            score += DateExactWeight;
            reasons.Add("Date matches exactly");
        }
        else if (Math.Abs(stmtTx.Date.DayNumber - regTx.Date.DayNumber) <= 3)
        {
            score += Date3DaysWeight;
            reasons.Add("Date within 3 days");
        }
        else if (Math.Abs(stmtTx.Date.DayNumber - regTx.Date.DayNumber) <= 7)
        {
            score += Date7DaysWeight;
            reasons.Add("Date within 7 days");
        }

        var descriptionSimilarity = CalculateDescriptionSimilarity(stmtTx.Description, regTx.Payee);
        if (descriptionSimilarity > 0.8)
        {
            score += DescriptionClosedWeight;
            reasons.Add("Description closely matches payee");
        }
        else if (descriptionSimilarity > 0.5)
        {
            score += DescriptionPartialWeight;
            reasons.Add("Description partially matches payee");
        }
        else if (IsPaymentOrTransferDescription(stmtTx.Description) || IsPaymentOrTransferDescription(regTx.Payee))
        {
            score += 15;
            reasons.Add("Payment/transfer type (description mismatch expected)");
        }

        var stmtAccountNumbers = ExtractAccountNumbers(stmtTx.Description);
        var regAccountNumbers = ExtractAccountNumbers(regTx.Payee);
        // Any single four-digit ending found in both texts earns the bonus.
        if (stmtAccountNumbers.Count > 0 && regAccountNumbers.Count > 0 && stmtAccountNumbers.Intersect(regAccountNumbers).Any())
        {
            score += AccountNumberWeight;
            reasons.Add("Account number matches");
        }

        if (regTx.IsCheck)
        {
            // The statement's ReferenceNumber takes precedence, and only when it is null is a
            // number parsed from the description. The comparison is an exact string match, so
            // "0123" does not equal "123".
            var stmtCheckNumber = stmtTx.ReferenceNumber ?? ExtractCheckNumber(stmtTx.Description);
            if (!string.IsNullOrEmpty(stmtCheckNumber) && stmtCheckNumber == regTx.CheckNumber)
            {
                score += CheckNumberWeight;
                reasons.Add("Check number matches");
            }
        }

        // The total is capped at 100. Example: exact amount 50 + exact date 30 + close description
        // 20 + account 15 + check 25 = 140, reported as 100.
        return (Math.Min(score, MaxTotalScore), reasons);
    }

    private const int MaxTotalScore = 100;

    private static double CalculateDescriptionSimilarity(string? description, string? payee)
    {
        if (string.IsNullOrEmpty(description) || string.IsNullOrEmpty(payee))
        {
            return 0;
        }

        var stmtLower = description.ToLowerInvariant();
        var payeeLower = payee.ToLowerInvariant();

        // Containment in either direction scores 0.9, above the 0.8 threshold for a close match.
        // Example: "acme hardware store #12" contains "acme hardware".
        if (stmtLower.Contains(payeeLower) || payeeLower.Contains(stmtLower))
        {
            return 0.9;
        }

        var stmtWords = stmtLower.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var payeeWords = payeeLower.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        // Otherwise the score is distinct shared words divided by the longer word count, splitting
        // on spaces only. Example: "city water dept" and "water utility city" share 2 of 3 words,
        // giving about 0.67, a partial match.
        var common = stmtWords.Intersect(payeeWords, StringComparer.OrdinalIgnoreCase).Count();
        var maxLen = Math.Max(stmtWords.Length, payeeWords.Length);

        // Texts that hold only spaces split into no words; this guard avoids dividing by zero.
        if (maxLen == 0)
        {
            return 0;
        }

        return (double)common / maxLen;
    }

    public static string? ExtractCheckNumber(string? description)
    {
        if (string.IsNullOrEmpty(description))
        {
            return null;
        }

        var match = CheckPattern.Match(description);
        return match.Success ? match.Groups[1].Value : null;
    }

    private static HashSet<string> ExtractAccountNumbers(string? description)
    {
        var accountNumbers = new HashSet<string>();

        if (string.IsNullOrEmpty(description))
        {
            return accountNumbers;
        }

        foreach (var pattern in AccountPatterns)
        {
            // The set removes duplicates when several patterns capture the same digits. The greedy
            // \d* in the last pattern backtracks to leave exactly four digits, so "XX123456"
            // yields "3456".
            foreach (Match match in pattern.Matches(description))
            {
                accountNumbers.Add(match.Groups[1].Value);
            }
        }

        return accountNumbers;
    }

    private static bool IsPaymentOrTransferDescription(string? description)
    {
        if (string.IsNullOrEmpty(description))
        {
            return false;
        }

        // Upper-casing makes the keyword test case-insensitive. "PMT " and "TFR " include a
        // trailing space, so they count only when followed by a space.
        var upper = description.ToUpperInvariant();
        if (upper.Contains("PAYMENT") || upper.Contains("AUTOPAY") || upper.Contains("AUTO PAY") || upper.Contains("AUTO-PAY")
            || upper.Contains("BILL PAY") || upper.Contains("BILLPAY") || upper.Contains("PYMT") || upper.Contains("PMT "))
        {
            return true;
        }

        if (upper.Contains("TRANSFER") || upper.Contains("XFER") || upper.Contains("TFR ") || upper.Contains("WIRE"))
        {
            return true;
        }

        return false;
    }

}
