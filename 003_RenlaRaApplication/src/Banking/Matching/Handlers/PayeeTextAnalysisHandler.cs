/*
 * Matches transfers from wording in the payee text. Payees containing a purchase/withdrawal/refund
 * word are rejected outright. Otherwise a transfer keyword is required. If the text carries a
 * masked or trailing four-digit account suffix, inverse-amount candidates are checked against each
 * candidate account's last four digits through the account repository. The first hit is scored by
 * date gap. Without such a hit, the inverse-amount candidate nearest in date is taken at base
 * confidence.
 */
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using RenlaRa.Domain.Accounts;
using RenlaRa.Domain.Transactions;

namespace RenlaRa.Application.Banking.Matching.Handlers;

public partial class PayeeTextAnalysisHandler(
    IAccountRepository accountRepository,
    ILogger<PayeeTextAnalysisHandler> logger)
    : ITransferMatchHandler
{
    public int Priority => 4;

    public string Name => "PayeeTextAnalysis";

    /// <summary>
    /// Keywords are matched as lowercase substrings anywhere in the payee, not as whole words.
    /// </summary>
    private static readonly string[] TransferKeywords =
    [
        "transfer", "xfer", "payment", "autopay", "auto pay",
        "online pmt", "bill pay", "credit card pmt", "cc payment",
        "from savings", "to savings", "from checking", "to checking"
    ];

    private static readonly string[] NonTransferKeywords =
    [
        "purchase", "pos", "debit card", "atm", "withdrawal",
        "refund", "return", "reversal"
    ];

    /// <summary>
    /// Group 1 captures digits after a run of X's or asterisks, as in "XXXX1234" or "**1234". Group
    /// 2 captures four digits ending the text, as in "Transfer to savings 5678". IgnoreCase lets
    /// lowercase "xxxx" mask too.
    /// </summary>
    [GeneratedRegex(@"(?:X+|[*]+)(\d{4})|\b(\d{4})\s*$", RegexOptions.IgnoreCase)]
    private static partial Regex AccountDigitsPattern();

    public async Task<TransferMatchResult?> TryMatchAsync(
        Transaction transaction,
        IReadOnlyList<Transaction> candidates,
        TransferMatchingContext context,
        CancellationToken ct = default)
    {
        var payeeText = transaction.PayeeDisplayName ?? transaction.PayeeOriginalName ?? string.Empty;
        if (string.IsNullOrWhiteSpace(payeeText))
        {
            return null;
        }

        var payeeLower = payeeText.ToLowerInvariant();

        // Check if this looks like a non-transfer (purchase, withdrawal, etc.)
        if (NonTransferKeywords.Any(k => payeeLower.Contains(k)))
        {
            return null;
        }

        // Check for transfer keywords
        var containsTransferKeyword = TransferKeywords.Any(k => payeeLower.Contains(k));
        if (!containsTransferKeyword)
        {
            return null;
        }

        // Extract account digits from payee text
        var transactionAmount = transaction.Amount.Amount;
        string? extractedDigits = null;
        // The regex runs on the original text, not the lowercased copy. When it succeeds, one of
        // the two groups has matched, so the extracted digits are never empty.
        var regexMatch = AccountDigitsPattern().Match(payeeText);
        if (regexMatch.Success)
        {
            extractedDigits = regexMatch.Groups[1].Success
                ? regexMatch.Groups[1].Value
                : regexMatch.Groups[2].Value;
        }

        Transaction? matchedCandidate = null;
        var confidence = 75; // Base for transfer keyword match

        if (!string.IsNullOrEmpty(extractedDigits))
        {
            // Try to find candidate whose account matches the digits
            foreach (var candidate in candidates)
            {
                // The inverse-amount filter runs first, so the repository is only queried for
                // candidates that could pair by amount.
                if (!TransferMatchingPipeline.IsInverseAmount(transactionAmount, candidate.Amount.Amount))
                {
                    continue;
                }

                var account = await accountRepository.GetByIdAsync(candidate.AccountId, ct);
                // Candidates are scanned in input order and the first account whose last four
                // digits match wins, even if a later match is closer in date.
                if (account?.AccountNumber?.LastFourDigits?.Equals(extractedDigits, StringComparison.OrdinalIgnoreCase) == true)
                {
                    var dateDiff = Math.Abs(candidate.Date.DayNumber - transaction.Date.DayNumber);
                    matchedCandidate = candidate;
                    // The date gap picks the confidence: 0-1 days gives 85, 2-3 days gives 82, and
                    // anything further gives 80. For example, a 2-day gap gives 82.
                    confidence = dateDiff switch
                    {
                        <= 1 => 85,
                        <= 3 => 82,
                        _ => 80
                    };
                    break;
                }
            }
        }

        // The reason is fixed before the fallback below. A fallback match after unmatched digits
        // therefore keeps the "not matched" wording.
        var reason = matchedCandidate != null
            ? $"Transfer keyword + account digits '{extractedDigits}' matched"
            : extractedDigits != null
                ? $"Transfer keyword found but account '{extractedDigits}' not matched"
                : "Transfer keyword detected";

        // If no specific account match, take the inverse-amount candidate closest in date
        if (matchedCandidate == null)
        {
            matchedCandidate = candidates
                .Where(c => TransferMatchingPipeline.IsInverseAmount(transactionAmount, c.Amount.Amount))
                .OrderBy(c => Math.Abs(c.Date.DayNumber - transaction.Date.DayNumber))
                .FirstOrDefault();

            if (matchedCandidate == null)
            {
                // With no inverse-amount candidate at all, the keyword evidence alone is not
                // enough and nothing is returned.
                return null;
            }

            confidence = 75; // Keyword match without account verification
        }

        logger.LogDebug("Payee text analysis match: '{Payee}' -> {Confidence}% confidence", payeeText, confidence);

        return new TransferMatchResult
        {
            MatchedTransaction = matchedCandidate,
            Confidence = confidence,
            Method = Name,
            Reason = reason,
        };
    }
}
