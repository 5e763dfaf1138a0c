using System.Text.RegularExpressions;
using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Banking.Services;

/// <summary>
///     Result of transfer detection attempt
/// </summary>
public record TransferDetectionResult
{
    /// <summary>
    ///     Whether a transfer was detected
    /// </summary>
    public bool IsTransfer { get; init; }

    /// <summary>
    ///     Whether the transfer was matched to a known account
    /// </summary>
    public bool IsMatched => MatchedAccount != null;

    /// <summary>
    ///     The matched account (if found)
    /// </summary>
    public Account? MatchedAccount { get; init; }

    /// <summary>
    ///     The extracted account number digits (last 4)
    /// </summary>
    public string? ExtractedAccountDigits { get; init; }

    /// <summary>
    ///     Suggested payee name for the transaction
    /// </summary>
    public string? SuggestedPayee { get; init; }

    /// <summary>
    ///     Suggested category for the transaction
    /// </summary>
    public string? SuggestedCategory { get; init; }

    /// <summary>
    ///     Whether this is an outgoing transfer (money leaving this account)
    /// </summary>
    public bool IsOutgoing { get; init; }
}

/// <summary>
///     Service for detecting and parsing transfer transactions from imported data
/// </summary>
public partial class TransferDetectionService : ITransferDetectionService
{
    // Transfer detection keywords - focusing on clear transfer indicators
    private static readonly string[] TransferKeywords =
    {
        "transfer", "xfer", "online transfer", "internet transfer", "mobile transfer",
        "ach transfer", "wire transfer", "internal transfer", "external transfer",
        "funds transfer", "account transfer", "from savings", "to savings",
        "from checking", "to checking", "payment to", "payment from",
        "automatic payment", "autopay", "bill pay", "crd autopay", "credit crd autopay", "chase credit crd"
    };

    // Regex to extract last 4 digits from account references like:
    // "XXXX1234", "*1234", "Account 1234", "ending in 1234"
    [GeneratedRegex(@"(?:X+|[*]+)(\d{4})|\b(\d{4})\s*$|#(\d{4,})", RegexOptions.IgnoreCase)]
    private static partial Regex AccountNumberPattern();

    // Regex to detect direction indicators
    [GeneratedRegex(@"\b(to|from)\b", RegexOptions.IgnoreCase)]
    private static partial Regex DirectionPattern();

    /// <summary>
    ///     Detects if a transaction payee text indicates a transfer and matches against accounts
    /// </summary>
    /// <param name="payeeText">The raw payee/description text from transaction</param>
    /// <param name="accounts">Available accounts to match against</param>
    /// <param name="currentAccountId">The account this transaction belongs to</param>
    /// <returns>Detection result with matched account if found</returns>
    public TransferDetectionResult DetectTransfer(string? payeeText, IEnumerable<Account> accounts, AccountId currentAccountId)
    {
        if (string.IsNullOrWhiteSpace(payeeText))
            return new TransferDetectionResult { IsTransfer = false };

        // Keyword checks are lowercase, so "TRANSFER" and "Transfer" both hit. Short keywords such
        // as "transfer" also cover the longer phrases.
        var lowerPayee = payeeText.ToLowerInvariant();

        // Check if payee contains transfer keywords
        var hasTransferKeyword = TransferKeywords.Any(keyword => lowerPayee.Contains(keyword));
        if (!hasTransferKeyword)
            return new TransferDetectionResult { IsTransfer = false };

        // Determine transfer direction
        var directionMatch = DirectionPattern().Match(lowerPayee);
        // Only an explicit "from" makes the transfer incoming; no direction word, or "to", counts
        // as outgoing. Only the first "to" or "from" is read, so "transfer to x from y" is
        // outgoing.
        var isOutgoing = !directionMatch.Success || directionMatch.Groups[1].Value.Equals("to", StringComparison.OrdinalIgnoreCase);

        // Extract account number digits
        string? extractedDigits = null;
        // Matches against the original text, not the lowercased copy; IgnoreCase still lets a
        // lowercase "x" prefix match. The first alternative found wins, so "XXXX1234 ... 5678"
        // yields 1234.
        var digitsMatch = AccountNumberPattern().Match(payeeText);
        if (digitsMatch.Success)
        {
            // Account number could be in groups 1, 2, or 3
            extractedDigits = digitsMatch.Groups[1].Success ? digitsMatch.Groups[1].Value :
                              digitsMatch.Groups[2].Success ? digitsMatch.Groups[2].Value :
                              digitsMatch.Groups[3].Success ? digitsMatch.Groups[3].Value : null;

            // Trim to 4 digits
            if (extractedDigits != null && extractedDigits.Length > 4)
            {
                // "#123456789" gives "6789"; only the "#" form can be longer than four digits.
                extractedDigits = extractedDigits[^4..]; // Last 4 digits
            }
        }

        // Find matching account by last 4 digits
        Account? matchedAccount = null;
        // Without digits no account is searched, so keyword-only text such as "online transfer" is
        // never treated as a transfer.
        if (!string.IsNullOrEmpty(extractedDigits))
        {
            // The first account whose last four digits match is taken; two other accounts ending
            // in the same four digits give whichever comes first in the sequence.
            matchedAccount = accounts
                .Where(a => a.Id != currentAccountId) // Exclude current account
                .FirstOrDefault(a => a.AccountNumber != null &&
                                     a.AccountNumber.LastFourDigits.Equals(extractedDigits, StringComparison.OrdinalIgnoreCase));
        }

        // Without a matching account it is not treated as a transfer
        if (matchedAccount == null)
            return new TransferDetectionResult
            {
                IsTransfer = false,
                ExtractedAccountDigits = extractedDigits
            };

        // Generate suggested payee and category
        var direction = isOutgoing ? "to" : "from";
        // With direction "from" and an account named Savings this gives "Transfer from Savings";
        // the category becomes "[Savings]".
        var suggestedPayee = $"Transfer {direction} {matchedAccount.Name}";

        var suggestedCategory = $"[{matchedAccount.Name}]";

        return new TransferDetectionResult
        {
            IsTransfer = true,
            MatchedAccount = matchedAccount,
            ExtractedAccountDigits = extractedDigits,
            SuggestedPayee = suggestedPayee,
            SuggestedCategory = suggestedCategory,
            IsOutgoing = isOutgoing
        };
    }
}
