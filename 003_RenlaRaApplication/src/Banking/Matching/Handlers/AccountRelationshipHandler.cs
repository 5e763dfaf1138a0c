/*
 * Matches a transaction to an inverse-amount candidate on another account by the pair of account
 * types involved, looked up in a fixed table keyed by (this transaction's account type,
 * candidate's account type). TryMatchAsync loads the source account, then each candidate's account
 * from IAccountRepository, keeps pairs found in the table, picks the closest by date and scores it
 * 85 to 90. Priority 3 places it after lower-numbered handlers in the pipeline's ascending order.
 */
using Microsoft.Extensions.Logging;

using RenlaRa.Domain.Accounts;

namespace RenlaRa.Application.Banking.Matching.Handlers;

/// <summary>
/// Handler that uses known account relationships to match transfers.
/// For example: checking -> credit card payment, savings -> checking transfer, etc.
/// </summary>
public class AccountRelationshipHandler : ITransferMatchHandler
{
    private readonly IAccountRepository _accountRepository;
    private readonly ILogger<AccountRelationshipHandler> _logger;

    public int Priority => 3;
    public string Name => "AccountRelationship";

    // Known patterns: (sourceAccountType, targetAccountType, description)
    private static readonly Dictionary<(AccountType, AccountType), string> KnownPatterns = new()
    {
        // Credit card payments
        { (AccountType.Checking, AccountType.CreditCard), "CreditCardPayment" },
        { (AccountType.Savings, AccountType.CreditCard), "CreditCardPayment" },
        
        // Savings/Checking transfers
        { (AccountType.Checking, AccountType.Savings), "SavingsTransfer" },
        { (AccountType.Savings, AccountType.Checking), "SavingsTransfer" },
        { (AccountType.Checking, AccountType.MoneyMarket), "SavingsTransfer" },
        { (AccountType.MoneyMarket, AccountType.Checking), "SavingsTransfer" },
        
        // Loan payments
        { (AccountType.Checking, AccountType.PersonalLoan), "LoanPayment" },
        { (AccountType.Checking, AccountType.Mortgage), "LoanPayment" },
        { (AccountType.Checking, AccountType.AutoLoan), "LoanPayment" },
        { (AccountType.Checking, AccountType.HELOC), "LoanPayment" },
        { (AccountType.Checking, AccountType.StudentLoan), "LoanPayment" },
        
        // Investment contributions
        { (AccountType.Checking, AccountType.Brokerage), "InvestmentContribution" },
        { (AccountType.Checking, AccountType.RothIRA), "InvestmentContribution" },
        { (AccountType.Checking, AccountType.Account401k), "InvestmentContribution" },
        { (AccountType.Checking, AccountType.TraditionalIRA), "InvestmentContribution" },
        { (AccountType.Checking, AccountType.HSA), "InvestmentContribution" },
        { (AccountType.Savings, AccountType.Brokerage), "InvestmentContribution" },
    };

    public AccountRelationshipHandler(
        IAccountRepository accountRepository,
        ILogger<AccountRelationshipHandler> logger)
    {
        _accountRepository = accountRepository;
        _logger = logger;
    }

    /// <summary>
    /// Returns null when the source account is unknown or no candidate fits a pattern. Lookup is
    /// directional from the transaction being matched: starting from a credit card transaction
    /// gives (CreditCard, Checking), which the table lacks, so only a match started from the
    /// checking side succeeds.
    /// </summary>
    public async Task<TransferMatchResult?> TryMatchAsync(
        Domain.Transactions.Transaction transaction,
        IReadOnlyList<Domain.Transactions.Transaction> candidates,
        TransferMatchingContext context,
        CancellationToken ct = default)
    {
        // A missing source account ends the handler at once, since every table key needs its type.
        var sourceAccount = await _accountRepository.GetByIdAsync(transaction.AccountId, ct);
        if (sourceAccount is null)
            return null;

        var transactionAmount = transaction.Amount.Amount;

        // Find inverse-amount candidates with matching account patterns
        var matchesWithPatterns = new List<(Domain.Transactions.Transaction Candidate, string Pattern, int DaysDiff)>();

        // Each candidate that passes the amount check costs one repository lookup; through the
        // pipeline, candidates already passed the same inverse test, so the check drops none
        // there.
        foreach (var candidate in candidates)
        {
            // Check if amounts are inverse
            if (!TransferMatchingPipeline.IsInverseAmount(transactionAmount, candidate.Amount.Amount))
                continue;

            var targetAccount = await _accountRepository.GetByIdAsync(candidate.AccountId, ct);
            // An account that can't be loaded skips only that candidate, not the whole match.
            if (targetAccount is null)
                continue;

            // Check if this is a known pattern
            if (KnownPatterns.TryGetValue((sourceAccount.AccountType, targetAccount.AccountType), out var pattern))
            {
                // Absolute distance, so a candidate before or after the transaction counts alike.
                var daysDiff = Math.Abs(candidate.Date.DayNumber - transaction.Date.DayNumber);
                matchesWithPatterns.Add((candidate, pattern, daysDiff));
            }
        }

        if (!matchesWithPatterns.Any())
            return null;

        // Prefer transactions with closer dates
        var bestMatch = matchesWithPatterns
            .OrderBy(x => x.DaysDiff)
            .First();

        // Calculate confidence based on pattern and date proximity
        const int baseConfidence = 85; // Pattern-based matches are high confidence
        // OrderBy is stable, so among equally close candidates the earliest in the input list
        // wins. Scores: 0 or 1 days gives 90, 2 or 3 gives 87, farther gives 85.
        var dateBonus = bestMatch.DaysDiff switch
        {
            <= 1 => 5,
            <= 3 => 2,
            _ => 0
        };

        // The largest bonus gives 85 + 5 = 90, so the cap leaves every current score unchanged.
        var confidence = Math.Min(90, baseConfidence + dateBonus);

        // Loads the candidate's account a second time just for this entry; if it is gone the
        // target type logs as null.
        _logger.LogDebug(
            "Account relationship match: {Pattern} from {SourceType} to {TargetType}",
            bestMatch.Pattern,
            sourceAccount.AccountType,
            (await _accountRepository.GetByIdAsync(bestMatch.Candidate.AccountId, ct))?.AccountType);

        // The reason shows the absolute amount, so -1250.5 prints as $1,250.50.
        return new TransferMatchResult
        {
            MatchedTransaction = bestMatch.Candidate,
            Confidence = confidence,
            Method = Name,
            Reason = $"Known transfer pattern: {FormatPattern(bestMatch.Pattern)} (${Math.Abs(transactionAmount):N2})"
        };
    }

    /// <summary>
    /// Any value not listed passes through unchanged.
    /// </summary>
    private static string FormatPattern(string pattern) => pattern switch
    {
        "CreditCardPayment" => "Credit Card Payment",
        "SavingsTransfer" => "Savings Transfer",
        "LoanPayment" => "Loan Payment",
        "InvestmentContribution" => "Investment Contribution",
        _ => pattern
    };
}
